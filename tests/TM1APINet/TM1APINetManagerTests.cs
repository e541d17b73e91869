/*
 * Drives OpenManager through each OData operation against a RestServer built from model.json, then
 * checks both the manager's return values and the server's Model directly. xUnit constructs the
 * class once per test, so every test gets a fresh server and changes made by one test never leak
 * into another. Connect registers each manager so Dispose can disconnect them all before the
 * server stops. Expected names, orders and values come from the model file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ESObjects;
using EvviTix.ES;
using RenneNia;
using TM1APINet;
using TM1RestServer;
using Xunit;

namespace Backend.Tests.TM1APINet
{
    /// <summary>
    /// TM1APINetManager over OData, set up as ESMgrWin and the desktop program set it up, against the TM1 REST
    /// stand-in started for each test on a free loopback port with the shipped model.json.
    /// </summary>
    public class TM1APINetManagerTests : IDisposable
    {
        private readonly RestServer _server;
        /// <summary>
        /// Every manager made through Connect, in creation order; Dispose walks this list.
        /// </summary>
        private readonly List<OpenManager> _managers = new List<OpenManager>();

        public TM1APINetManagerTests()
        {
            // The model file is read from the test output folder, so it has to be copied there
            // with the build.
            _server = new RestServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "model.json"));
            _server.Start();
        }

        /// <summary>
        /// Logs the managers out while the server still runs, so that their finalizers have no session to close.
        /// </summary>
        public void Dispose()
        {
            // Disconnect needs a running server, so it must come before Stop.
            _managers.ForEach(x => x.Disconnect());
            _server.Stop();
        }

        private TM1Connection Connection(string user = "Admin", string password = "apple")
        {
            // Admin with its password is the default login; LogsInAndKnowsTheCurrentUser passes
            // another user.
            return new TM1Connection { ConnectionType = "TM1OData", ODATAUrl = _server.BaseUrl, AuthType = "Basic", UserName = user, Password = password };
        }

        /// <summary>
        /// The manager set up as its callers do, then ConnectBasic.
        /// </summary>
        private OpenManager Connect(TM1Connection connection)
        {
            OpenManager manager = OpenManager.Create(connection);
            // Runs after Create, as callers do; FailsWhenNotConnected shows it returns rather than
            // throws when nothing listens at the URL.
            manager.ConnectBasic(connection);
            _managers.Add(manager);
            return manager;
        }

        private OpenManager Connect()
        {
            return Connect(Connection());
        }

        /// <summary>
        /// The 11.8 version and the CAM URI are known to the manager by the time Connect returns.
        /// </summary>
        [Fact]
        public void SetUpReadsTheServersVersionAndCamUri()
        {
            OpenManager manager = Connect();

            Assert.True(manager.Use_OData);
            Assert.Equal(11, manager.API_Major_Version);
            Assert.Equal(8, manager.API_Minor_Version);
            Assert.Equal(_server.Model.ClientCAMURI, manager.TM1CAMDispatchUriGet(Connection()));
        }

        /// <summary>
        /// Ann belongs only to the Sales group and is not an admin, so group and admin answers
        /// differ from the default Admin login.
        /// </summary>
        [Fact]
        public void LogsInAndKnowsTheCurrentUser()
        {
            OpenManager manager = Connect(Connection("Ann", "pear"));

            Assert.True(manager.IsConnected());
            Assert.Equal("Ann", manager.TM1ConnectionUsernameGet());
            Assert.Equal(new List<string> { "Sales" }, manager.UserGroups());
            Assert.False(manager.TM1IsAdmin());
            Assert.Equal("Sales", manager.TM1ServerName());
        }

        /// <summary>
        /// The new cube is listed after the model's Sales and Plan, and its dimensions keep the
        /// order given to CubeCreate.
        /// </summary>
        [Fact]
        public void ListsCreatesAndDeletesCubesAndReadsRules()
        {
            OpenManager manager = Connect();

            manager.CubeCreate("Budget", "Region", "Month");
            manager.RuleCreate("Budget", "SKIPCHECK;");

            Assert.Equal(new[] { "Sales", "Plan", "Budget" }, manager.TM1ServerCubes().Items.Select(x => x.Name));
            Assert.Equal(new[] { "Region", "Month" }, manager.TM1CubeDimensions("Budget").Select(x => x.Name));
            Assert.Equal("SKIPCHECK;", manager.TM1CubeRuleDefnGet("Budget").Rule);
            manager.CubeDelete("Budget");
            Assert.DoesNotContain(manager.TM1ServerCubes().Items, x => x.Name == "Budget");
        }

        [Fact]
        public void ListsCreatesAndDeletesDimensions()
        {
            OpenManager manager = Connect();

            manager.DimensionCreate("Product");
            // The empty parent puts All at the top and A goes under All, so the hierarchy has two
            // elements on two levels.
            manager.TM1DimensionElementInsert("Product", "Product", "", "All", "All", "Consolidated", 1);
            manager.TM1DimensionElementInsert("Product", "Product", "All", "A", "A", "Numeric", 1);

            Assert.Contains(manager.TM1ServerDimensions().Items, x => x.Name == "Product");
            Assert.Equal(2, manager.TM1DimensionSizeGet("Product", "Product"));
            Assert.Equal(2, manager.TM1DimensionDepthGet("Product", "Product"));
            manager.DimensionDelete("Product");
            Assert.False(manager.TM1DimensionExists("Product"));
        }

        [Fact]
        public void SetsAndReadsAttributes()
        {
            OpenManager manager = Connect();

            // Unlike TM1AttributeValueGet, the setter takes the value as its first argument.
            manager.TM1AttributeValueSet("CHF", "Region", "Region", "France", "Currency");

            Assert.Equal("CHF", manager.TM1AttributeValueGet("Region", "Region", "France", "Currency"));
            Assert.Equal(new[] { "Caption", "Currency", "Population" }, manager.TM1DimensionAttributes("Region", "Region").Select(x => x.Name));
        }

        [Fact]
        public void QueriesMembers()
        {
            OpenManager manager = Connect();

            // "None" keeps the model order; "desc" sorts by name, descending: USA, Germany,
            // France, Canada.
            Assert.Equal(new[] { "France", "Germany", "USA", "Canada" }, manager.TM1DimensionMembersByLevel("Region", "Region", 0, "None", null, null, null, null, null).Members.Select(x => x.ID));
            Assert.Equal(new[] { "USA", "Germany", "France", "Canada" }, manager.TM1DimensionMembersByLevel("Region", "Region", 0, "desc", null, null, null, null, null).Members.Select(x => x.ID));
            Assert.Equal(new[] { "USA", "Canada" }, manager.TM1MemberChildren("Region", "Region", "Americas", "None", null, null, null, null, null).Members.Select(x => x.ID));
            Assert.Equal(new[] { "Jan", "Feb", "Mar" }, manager.TM1DimensionMembersByMDX("Month", "Month", "{[Month].[Q1].Children}").Members.Select(x => x.ID));
        }

        /// <summary>
        /// The definition read from Load Sales is renamed and reused, so Load Plan inherits its
        /// parameters and defaults; run with no parameters, it still records pYear as "2024".
        /// </summary>
        [Fact]
        public void ListsProcessesReadsCreatesExecutesAndDeletesThem()
        {
            OpenManager manager = Connect();
            ESProcessDefn defn = manager.TM1ProcessDefnGet("Load Sales");

            Assert.Equal(new[] { "pYear", "pFactor" }, defn.Parameters.Select(x => x.Name));
            Assert.Equal(ESProcessParameterType.ESPPT_NUMERIC, defn.Parameters[1].Type);
            Assert.Contains("CellPutN", defn.Prolog);
            defn.Name = "Load Plan";
            defn.Datasource = new ESProcessDatasource { Cube = "Sales", View = "Europe Q1" };
            manager.TM1ProcessCreateByDefn(defn);
            defn.Epilog = "# done";
            // The Epilog read back below shows the patch landed, and the datasource set before
            // create is kept.
            manager.TM1ProcessPatchByDefn(defn);
            manager.TM1ProcessExecute("Load Plan", new List<Parameter>());

            Assert.Equal(new[] { "Load Sales", "Load Plan" }, manager.TM1ServerProcesses(false).Items.Select(x => x.Name));
            Assert.Equal("# done", manager.TM1ProcessDefnGet("Load Plan").Epilog);
            Assert.Equal("Sales", manager.TM1ProcessDefnGet("Load Plan").Datasource.Cube);
            // Single also proves that exactly one execution was recorded.
            Assert.Equal("Load Plan", _server.Model.Executions.Single().Name);
            Assert.Equal("2024", (string)_server.Model.Executions.Single().Parameters["pYear"]);
            manager.TM1ProcessDelete("Load Plan");
            Assert.Single(manager.TM1ServerProcesses(false).Items);
        }

        /// <summary>
        /// Only pFactor is passed: pYear falls back to its default "2024", and the "2" sent with
        /// type Numeric is stored as the number 2.0.
        /// </summary>
        [Fact]
        public void ExecutesAProcessWithTheGivenParameters()
        {
            OpenManager manager = Connect();

            manager.TM1ProcessExecute("Load Sales", new List<Parameter> { new Parameter { ParamName = "pFactor", ParamValue = "2", ParamType = "Numeric" } });

            Assert.Equal("2024", (string)_server.Model.Executions.Single().Parameters["pYear"]);
            Assert.Equal(2.0, (double)_server.Model.Executions.Single().Parameters["pFactor"]);
        }

        [Fact]
        public void ListsReadsCreatesAndDeletesChores()
        {
            OpenManager manager = Connect();
            // Nightly is the model's only chore; its single process step carries "2025" and "1" as
            // parameter values.
            ESChoreDefn nightly = manager.TM1ChoreDefnGet("Nightly");

            Assert.Equal(new[] { "Nightly" }, manager.TM1ServerChores(false).Items.Select(x => x.Name));
            Assert.Equal("2024-01-01T02:00:00Z", nightly.StartTime);
            Assert.Equal(1, nightly.Days);
            Assert.Equal(new[] { "2025", "1" }, nightly.Processes.Single().Parameters.Select(x => x.Value));
            nightly.Name = "Hourly";
            nightly.Active = true;
            nightly.Days = 0;
            nightly.Hours = 1;
            // With Frequency cleared, ChoreCreate builds it from Days and Hours: 0 days and 1 hour
            // give "P0DT01H00M00S".
            nightly.Frequency = null;
            manager.ChoreCreate(nightly);
            ESChoreDefn hourly = manager.TM1ChoreDefnGet("Hourly");

            Assert.True(hourly.Active);
            Assert.Equal("P0DT01H00M00S", hourly.Frequency);
            // Hourly copied Nightly's process step, so both chores now run Load Sales.
            Assert.Equal(new List<string> { "Nightly", "Hourly" }, manager.ProcessChores("Load Sales"));
            manager.ChoreDelete("Hourly");
            Assert.Single(manager.TM1ServerChores(false).Items);
        }

        /// <summary>
        /// No start time, frequency or process steps are set; the chore is still created and comes
        /// back active.
        /// </summary>
        [Fact]
        public void CreatesAndActivatesAChoreFromAPlainDefinition()
        {
            OpenManager manager = Connect();

            manager.ChoreCreate(new ESChoreDefn { Name = "Copy", Active = true, Days = 1 });

            Assert.True(manager.TM1ChoreDefnGet("Copy").Active);
        }

        [Fact]
        public void BrowsesAddsAndDeletesApplications()
        {
            OpenManager manager = Connect();

            // Add and delete calls take bare paths such as "Finance/Plans", while
            // TM1ApplicationDefnGet takes them prefixed with "Applications/".
            manager.FolderAdd("Finance/Plans");
            manager.TM1ApplicationURLAdd("http://127.0.0.1/plans", "Plans site", "Finance/Plans");
            manager.ApplicationCreate(new ESApplicationDefn { Name = "Q1", TM1Path = "Finance/Plans", ApplicationTypeEnum = ESApplicationType.View, Reference = "Cubes('Sales')/Views('Europe Q1')" });
            manager.ApplicationCreate(new ESApplicationDefn { ID = "Plan.txt", TM1Path = "Finance/Plans", ApplicationTypeEnum = ESApplicationType.Blob, Data = Convert.ToBase64String(Encoding.UTF8.GetBytes("plan")) });
            ESApplication finance = manager.TM1ApplicationEntries().Single();

            // The new Plans folder is the fourth child of the single root Finance, after the
            // model's three entries; inside it each ID carries a suffix for its type: .extr for
            // the URL, .view, .blob.
            Assert.Equal(new[] { "Sales", "Intranet", "Notes.txt", "Plans" }, finance.Children.Select(x => x.Name));
            Assert.Equal(new[] { "Plans site.extr", "Q1.view", "Plan.txt.blob" }, finance.Children[3].Children.Select(x => x.ID));
            Assert.Equal("Cubes('Sales')/Views('Europe Q1')", manager.TM1ApplicationDefnGet("Q1", "Applications/Finance/Plans", false).Reference);
            // The last argument true asks for the content in Data, base64-encoded.
            Assert.Equal("plan", Encoding.UTF8.GetString(Convert.FromBase64String(manager.TM1ApplicationDefnGet("Plan.txt", "Applications/Finance/Plans", true).Data)));
            Assert.Equal("Quarterly notes", Encoding.UTF8.GetString(Convert.FromBase64String(manager.TM1ApplicationDefnGet("Notes.txt", "Applications/Finance", true).Data)));
            manager.TM1ApplicationFileDelete("Plan.txt", "Finance/Plans");
            manager.TM1ApplicationURLDelete("Finance/Plans", "Plans site");
            // Q1 is never deleted on its own, yet only three children remain after this call, so
            // deleting a folder also removes what it still holds.
            manager.TM1FolderDelete("Finance/Plans");
            Assert.Equal(3, manager.TM1ApplicationEntries().Single().Children.Count);
        }

        [Fact]
        public void ReadsAndDeletesABlobInTheBlobStore()
        {
            OpenManager manager = Connect();

            // With type Blobs, Data goes to the blob store under Name; the application tree still
            // holds only the Finance folder, as the last check shows after the blob is gone.
            manager.ApplicationCreate(new ESApplicationDefn { Name = "Finance", ApplicationTypeEnum = ESApplicationType.Blobs, Data = Convert.ToBase64String(Encoding.UTF8.GetBytes("plan")) });

            Assert.Equal("plan", Encoding.UTF8.GetString(manager.TM1BlobContentGet("Finance")));
            manager.TM1BlobCreate("Empty.txt");
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "out", "empty.txt");
            manager.TM1BlobContentWriteToFile("Empty.txt", file);
            // The empty blob gives an empty file, not a missing one.
            Assert.Empty(File.ReadAllBytes(file));
            manager.TM1BlobDelete("Finance");
            // A deleted blob reads back as null rather than throwing.
            Assert.Null(manager.TM1BlobContentGet("Finance"));
            Assert.Equal("Finance", manager.TM1ApplicationEntries().Single().Name);
        }

        [Fact]
        public void ReadsViews()
        {
            OpenManager manager = Connect();
            ESView view = manager.TM1View("Sales", "Europe Q1");

            // Views are listed in model order; 10 below is France's Jan cell in the model.
            Assert.Equal(new[] { "Europe Q1", "Units by Region" }, manager.TM1CubeViews("Sales").Items.Select(x => x.Name));
            Assert.Equal(new[] { "France", "Germany" }, view.RowSet.Rows.Select(x => x.RowDimensions[0].ID));
            Assert.Equal(new[] { "Jan", "Feb", "Mar" }, view.RowSet.Rows[0].Columns.Select(x => x.ID));
            Assert.Equal(10.0, Convert.ToDouble(view.RowSet.Rows[0].Columns[0].Value));
        }

        [Fact]
        public void WritesZeroesOutCreatesAndDeletesViews()
        {
            OpenManager manager = Connect();
            ESViewDefn defn = manager.TM1ViewDefnGet("Sales", "Europe Q1");
            ESView view = manager.TM1View("Sales", "Europe Q1");
            Error error = null;

            // Row 0 is France and column 1 is Feb, so the write lands in the cell keyed
            // "France|Feb|Units": region, month and measure joined by "|".
            view.RowSet.Rows[0].Columns[1].Value = 7;
            manager.TM1ViewWrite(new ESPublishedView { ViewDefn = defn, Results = new ESResponse { Results = view } });
            Assert.Equal(7.0, (double)_server.Model.GetCube("Sales").Cells["France|Feb|Units"]);
            manager.TM1ViewZeroOut("Sales", "Europe Q1", ref error);
            // After zeroing, the view comes back with no rows at all.
            Assert.Empty(manager.TM1View("Sales", "Europe Q1").RowSet.Rows);
            // The definition read at the start is reused under a new name, so the copy has the
            // same dimensions and members.
            defn.ViewName = "Copy";
            manager.TM1ViewCreateByDefn(defn, ref error);
            Assert.Contains(manager.TM1CubeViews("Sales").Items, x => x.Name == "Copy");
            manager.TM1ViewDelete("Sales", "Copy");
            Assert.Equal(2, manager.TM1CubeViews("Sales").Items.Count);
        }

        /// <summary>
        /// The title members are listed directly rather than through a named subset, and the
        /// zero-out has to cover each of them.
        /// </summary>
        [Fact]
        public void ZeroesOutEveryMemberOfAnUnnamedTitleSubset()
        {
            OpenManager manager = Connect();
            Error error = null;

            manager.TM1ViewCreateByDefn(new ESViewDefn
            {
                CubeName = "Sales",
                ViewName = "Jan",
                TitleDims = { new ESTitleDefn { Name = "Region", Members = { "France", "Germany" } } },
                RowDims = { new ESRowDefn { Name = "Measure", Members = { "Units" } } },
                ColumnDims = { new ESColumnDefn { Name = "Month", Members = { "Jan" } } }
            }, ref error);
            manager.TM1ViewZeroOut("Sales", "Jan", ref error);

            // France held 10 for Jan before, so the absence of any "|Jan|Units" key shows zeroed
            // cells are removed from Cells, not stored as 0.
            Assert.DoesNotContain(_server.Model.GetCube("Sales").Cells.Keys, x => x.EndsWith("|Jan|Units"));
        }

        [Fact]
        public void ListsReadsCreatesAndDeletesSubsets()
        {
            OpenManager manager = Connect();

            manager.TM1SubsetCreateByDefn(new ESSubsetDefn { DimName = "Region", HierarchyName = "Region", Name = "Americas", MDX = "{[Region].[Americas].Children}" });

            // The new subset is listed after the model's Europe and Countries; Europe holds France
            // and Germany.
            Assert.Equal(new[] { "Europe", "Countries", "Americas" }, manager.TM1DimensionSubsets("Region", "Region").Items.Select(x => x.Name));
            Assert.Equal("{[Region].[Americas].Children}", manager.TM1SubsetDefnGet("Region", "Region", "Americas").MDX);
            Assert.Equal(new[] { "France", "Germany" }, manager.TM1SubsetMembers("Region", "Region", "Europe", false, null, null, null, null, null).Members.Select(x => x.ID));
            // SubsetDelete takes only the dimension and subset name, not the hierarchy.
            manager.SubsetDelete("Region", "Americas");
            Assert.Equal(2, manager.TM1DimensionSubsets("Region", "Region").Items.Count);
        }

        [Fact]
        public void FailsWhenNotConnected()
        {
            // Starting and stopping a second server over the same model yields a URL where nothing
            // listens.
            RestServer gone = new RestServer(_server.Model);
            gone.Start();
            gone.Stop();
            TM1Connection connection = Connection();
            connection.ODATAUrl = gone.BaseUrl;
            OpenManager manager = Connect(connection);

            // The failed connect leaves -1 as the major version instead of throwing.
            Assert.Equal(-1, manager.API_Major_Version);
            Assert.False(manager.IsConnected());
            // Passing true turns the failed check into an exception, while the plain call just
            // returns false.
            Assert.ThrowsAny<Exception>(() => manager.IsConnected(true));
            Assert.ThrowsAny<Exception>(() => manager.TM1ServerProcesses(false));
        }

        [Fact]
        public void FailsOnAnUnknownObject()
        {
            OpenManager manager = Connect();

            // A missing process, chore or process to run fails with the server's 404 in
            // ODataException.Status.
            Assert.Equal(404, Assert.Throws<ODataException>(() => manager.TM1ProcessDefnGet("Missing")).Status);
            Assert.Equal(404, Assert.Throws<ODataException>(() => manager.TM1ChoreDefnGet("Missing")).Status);
            Assert.Equal(404, Assert.Throws<ODataException>(() => manager.TM1ProcessExecute("Missing", new List<Parameter>())).Status);
            // Unlike those, an unknown application, chore list or dimension comes back empty or
            // false rather than throwing.
            Assert.Null(manager.TM1ApplicationDefnGet("Missing", "Applications/Finance", false).Name);
            Assert.Empty(manager.ProcessChores("Missing"));
            Assert.False(manager.TM1DimensionExists("Missing"));
        }
    }
}
