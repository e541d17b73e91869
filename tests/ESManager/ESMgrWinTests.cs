/*
 * Runs ESMgrWin end to end over OData against a local REST server that loads a JSON model, with a
 * new server for each test. Each test logs in through LogIn, which records the manager so that
 * Dispose can disconnect it before the server stops. The tests cover login and logout and listing
 * cubes, views, dimensions and subsets. They also cover reading, running, creating and deleting
 * processes, creating, reading and deleting views, and reading subset and dimension members.
 * Results are checked both through the manager and through the server's model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESManager;
using ESObjects;
using RenneNia;
using TM1RestServer;
using Xunit;

namespace Backend.Tests.ESManager
{
    /// <summary>
    /// ESMgrWin built from an ESConfig over OData, against the TM1 REST stand-in started for each test on a free
    /// loopback port with the shipped model.json.
    /// </summary>
    public class ESMgrWinTests : IDisposable
    {
        /// <summary>
        /// Built in the constructor. xUnit makes a new instance of the test class for each test, so
        /// every test gets its own server and model.
        /// </summary>
        private readonly RestServer _server;
        /// <summary>
        /// Every manager made by LogIn is kept here, including those whose login failed, so that
        /// Dispose can disconnect each one.
        /// </summary>
        private readonly List<ESMgrWin> _managers = new List<ESMgrWin>();

        public ESMgrWinTests()
        {
            // The model file is read from the test output folder.
            _server = new RestServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "model.json"));
            _server.Start();
        }

        /// <summary>
        /// Closes the sessions first: the manager's finalizer would close them over HTTP while the test domain
        /// unloads, where Mono's web requests never finish.
        /// </summary>
        public void Dispose()
        {
            _managers.ForEach(x => x.Disconnect());
            _server.Stop();
        }

        /// <summary>
        /// Builds an OData connection to the local server as Admin and logs in. A wrong password
        /// still returns the manager, now disconnected, and still tracks it.
        /// </summary>
        private ESMgrWin LogIn(string password = "apple")
        {
            TM1Connection connection = new TM1Connection { ConnectionType = "TM1OData", ODATAUrl = _server.BaseUrl, UserName = "Admin", Password = password };
            ESMgrWin manager = new ESMgrWin(new ESConfig { TM1Connection = connection, LanguagePath = Path.GetTempPath() });
            manager.Login(connection);
            _managers.Add(manager);
            return manager;
        }

        [Fact]
        public void LogsInAndRefusesAWrongPassword()
        {
            // A wrong password does not throw; the failure shows only as IsConnected returning
            // false.
            ESMgrWin refused = LogIn("wrong");

            Assert.True(LogIn().IsConnected());
            Assert.False(refused.IsConnected());
            // A manager without a session returns null for the cube list instead of throwing.
            Assert.Null(refused.TM1Cubes(false));
        }

        [Fact]
        public void LogsInByAdminHostAndServerNameToTheConfiguredServer()
        {
            // The manager starts disconnected, so the true result below must come from the host
            // and server name overload itself.
            ESMgrWin manager = LogIn("wrong");

            Assert.True(manager.Login("127.0.0.1", "Sales", "Admin", "apple", null, null));
            // Two cubes show that the session reached the configured model.
            Assert.Equal(2, manager.TM1Cubes(false).Items.Count);
        }

        [Fact]
        public void LogsOut()
        {
            ESMgrWin manager = LogIn();

            manager.Disconnect();
            Assert.False(manager.IsConnected());
            Assert.Null(manager.TM1Cubes(false));
        }

        [Fact]
        public void ListsCubesViewsDimensionsAndSubsets()
        {
            ESMgrWin manager = LogIn();

            // Assert.Equal on sequences checks order as well as content, so each list must come
            // back in exactly this order.
            Assert.Equal(new[] { "Sales", "Plan" }, manager.TM1Cubes(false).Items.Select(x => x.Name));
            Assert.Equal(new[] { "Europe Q1", "Units by Region" }, manager.TM1CubeViews("Sales").Items.Select(x => x.Name));
            Assert.Equal(new[] { "Region", "Month", "Measure" }, manager.TM1CubeDimensions("Sales").Select(x => x.Name));
            Assert.Equal(new[] { "Europe", "Countries" }, manager.TM1DimensionSubsets("Region", "Region").Items.Select(x => x.Name));
        }

        [Fact]
        public void ReadsExecutesCreatesAndDeletesProcesses()
        {
            ESMgrWin manager = LogIn();
            // Load Sales is defined in the model with two parameters.
            ESProcessDefn loadSales = manager.TM1ProcessDefn("Load Sales");

            Assert.Equal(new[] { "pYear", "pFactor" }, loadSales.Parameters.Select(x => x.Name));
            manager.TM1ExecuteProcessByName("Load Sales");
            // Running the process by name records exactly one execution on the server, and its
            // pYear value is read back from the server model.
            Assert.Equal("2024", (string)_server.Model.Executions.Single().Parameters["pYear"]);

            // Creates a process whose datasource is the Sales cube's Europe Q1 view, with the
            // given prolog text. The generated name is taken from the returned definition.
            ESProcessDefn fromCube = manager.TM1CreateProcess("Sales", sProlog: "# clear", sTypeName: "Europe Q1");
            ESProcessDefn copy = manager.TM1CreateProcessByDefn(loadSales);
            ESProcessDefn stored = manager.TM1ProcessDefn(fromCube.Name);

            Assert.Equal("Sales", stored.Datasource.Cube);
            // There is one generic column for each of the three Sales dimensions, followed by
            // value.
            Assert.Equal(new[] { "col1", "col2", "col3", "value" }, stored.Datasource.Columns.Select(x => x.Name));
            Assert.Contains("# clear", stored.Prolog);
            // The copy keeps the source process's prolog, which contains a CellPutN call.
            Assert.Contains("CellPutN", manager.TM1ProcessDefn(copy.Name).Prolog);
            manager.TM1DeleteProcess(fromCube.Name);
            manager.TM1DeleteProcess(copy.Name);
            // After both deletes, only the original process is left in the server model.
            Assert.Equal(new[] { "Load Sales" }, _server.Model.Processes.Select(x => x.Name));
        }

        [Fact]
        public void CreatesReadsAndDeletesViews()
        {
            ESMgrWin manager = LogIn();
            // A view with one title, one row and one column dimension, each chosen a different
            // way: a member list, a named subset and MDX.
            ESViewDefn defn = new ESViewDefn
            {
                CubeName = "Sales",
                ViewName = "Countries",
                TitleDims = { new ESTitleDefn { Name = "Measure", Members = { "Units" } } },
                RowDims = { new ESRowDefn { Name = "Region", Subset = "Europe" } },
                ColumnDims = { new ESColumnDefn { Name = "Month", MDX = "{[Month].[Q1].Children}" } }
            };

            Assert.True(manager.TM1ViewCreateByDefn(defn));
            Assert.Equal("Europe", manager.TM1ViewDefnGet("Sales", "Countries").RowDims.Single().Subset);
            ESView view = manager.TM1View("Sales", "Countries");
            // Rows follow the members of the Europe subset, and the first row dimension's ID is
            // the element name.
            Assert.Equal(new[] { "France", "Germany" }, view.RowSet.Rows.Select(x => x.RowDimensions[0].ID));
            // Cell values come back as objects, so they are converted before comparing.
            Assert.Equal(20.0, Convert.ToDouble(view.RowSet.Rows[1].Columns[0].Value));
            manager.TM1ViewDelete("Sales", "Countries");
            // Reading the definition of a deleted view gives null instead of throwing.
            Assert.Null(manager.TM1ViewDefnGet("Sales", "Countries"));
        }

        [Fact]
        public void ReadsSubsetAndDimensionMembers()
        {
            ESMgrWin manager = LogIn();

            // A subset given by name and a selection given by MDX both resolve to lists of
            // members.
            Assert.Equal(new[] { "France", "Germany" }, manager.TM1SubsetByDefn(new ESRowDefn { Name = "Region", Subset = "Europe" }).Members.Select(x => x.ID));
            Assert.Equal(new[] { "Jan", "Feb", "Mar" }, manager.TM1SubsetByDefn(new ESColumnDefn { Name = "Month", MDX = "{[Month].[Q1].Children}" }).Members.Select(x => x.ID));
            // The whole Region dimension has seven members, more than the two in the Europe
            // subset.
            Assert.Equal(7, manager.TM1DimensionMembers("Region", "Region").Members.Count);
        }
    }
}
