using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using ESObjects;
using Newtonsoft.Json.Linq;
using RendaTro;
using TM1RestServer;
using Xunit;
using Connection = RendaTro.Connection;
using TM1Connection = RendaTro.TM1Connection;

namespace Backend.Tests.RendaTro
{
    /// <summary>
    /// The desktop program's jobs against the TM1 REST stand-in, through the classes its handlers
    /// join (TM1Server, TreeItem, SnapshotServer, MigrationPackage, Connections). The handlers,
    /// Migration and Snapshot hold WPF windows, and TM1Server.Connect can show a message box or a
    /// login dialog, so Mono compiles none of them: each test starts below them, where they hand
    /// over to these classes. Migration and snapshot steps are the ones past the trial check.
    /// </summary>
    [Collection("Desktop")]
    public class ServerJobTests : IDisposable
    {
        private static readonly string ModelPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "model.json");

        private readonly List<RestServer> _hosts = new List<RestServer>();
        private readonly List<TM1Server> _servers = new List<TM1Server>();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ServerJobTests()
        {
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// Logs the servers out while their hosts still run, then stops the hosts.
        /// </summary>
        public void Dispose()
        {
            _servers.ForEach(x => x.Disconnect());
            _hosts.ForEach(x => x.Stop());
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A stand-in host with the shipped model, or with the model changed by edit.
        /// </summary>
        private RestServer Host(Action<JObject> edit = null)
        {
            string path = ModelPath;
            if (edit != null)
            {
                JObject model = JObject.Parse(File.ReadAllText(ModelPath));
                edit(model);
                path = Path.Combine(_folder, Path.GetRandomFileName() + ".json");
                File.WriteAllText(path, model.ToString());
            }
            var host = new RestServer(path);
            host.Start();
            _hosts.Add(host);
            return host;
        }

        private static TM1Connection Connection(RestServer host, string name, bool isSource = true, string password = "apple")
        {
            return new TM1Connection { Name = name, ODataURI = host.BaseUrl, Username = "Admin", Password = password, TM1ConnectionMethod = TM1ConnectionType.TM1Predefined, IsSourceConnection = isSource };
        }

        /// <summary>
        /// What TM1Server.Connect does for a predefined basic login (ConnectTM1Basic): a manager made
        /// from the connection's settings, given its credentials, is checked and kept by the server.
        /// </summary>
        private TM1Server Connect(TM1Connection connection)
        {
            TM1APINetManagerEx manager = TM1APINetManagerEx.Create(connection.GetESConfig());
            manager.ConnectBasic(new global::RenneNia.TM1Connection { AuthType = "Basic", ODATAUrl = connection.ODataURI, UserName = connection.Username, Password = connection.Password }, true);
            manager.IsConnected(true);
            var server = new TM1Server(connection);
            typeof(TM1Server).GetField("_tm1ApiNetManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(server, manager);
            _servers.Add(server);
            return server;
        }

        /// <summary>
        /// All Objects with a process, and a dimension with its hierarchy (and members), on the
        /// source side, as the tree load builds them.
        /// </summary>
        private static TreeItem Tree(Server source, string dimension, bool members = true)
        {
            var root = new TreeItem(null, "All Objects", GroupType.Parent, ObjectType.AllObjects);
            TreeItem processes = Add(root, "Processes", GroupType.Parent, ObjectType.Processes, null);
            Add(processes, "Load Sales", GroupType.NotApplicable, ObjectType.Process, source);
            TreeItem dimensions = Add(root, "Dimensions", GroupType.Parent, ObjectType.Dimensions, null);
            TreeItem hierarchy = Add(Add(dimensions, dimension, GroupType.Dimension, ObjectType.Dimension, source), dimension, GroupType.Hierarchy, ObjectType.Hierarchy, source);
            if (members)
            {
                Add(hierarchy, "Members", GroupType.NotApplicable, ObjectType.Members, source);
            }
            return root;
        }

        /// <summary>
        /// Statuses, permissions and then the action chosen for every item, as the tree load and a
        /// migrate menu set them.
        /// </summary>
        private static void SetMigrateActions(TreeItem root, Connection from, Connection to, MigrateActionType migrateAction)
        {
            root.UpdateConnectionObjectStatuses(false);
            root.SetMigrateActionPermissions(from, to, true);
            Items(root).ForEach(x => x.SetMigrateAction(migrateAction));
        }

        private static TreeItem Add(TreeItem parent, string name, GroupType groupType, ObjectType objectType, Server source)
        {
            var treeItem = new TreeItem(parent, name, groupType, objectType, source, source == null ? (bool?)null : true);
            parent.TreeItems.Add(treeItem);
            return treeItem;
        }

        /// <summary>
        /// The object items under root, groups left out.
        /// </summary>
        private static List<TreeItem> Items(TreeItem root)
        {
            return root.TreeItems.SelectMany(x => new[] { x }.Concat(Items(x))).Where(x => x.Group != GroupType.Parent).ToList();
        }

        private static string Content(CompareDefn compareDefn)
        {
            return Utils.ESObjectToString(compareDefn.ObjectDefn, OutputFormat.Json);
        }

        /// <summary>
        /// Migrates the items in the order Migration runs them (processes, dimensions, hierarchies,
        /// members), each read from the source and written to the destination; returns the errors.
        /// </summary>
        private static List<string> Migrate(TreeItem root, Server from, TM1Server to)
        {
            var errors = new List<string>();
            var args = new MigrationArgs { FromServer = from, ToServer = to, MigrateAction = MigrateActionType.Copy, RootTreeItem = root };
            foreach (TreeItem treeItem in Items(root).OrderBy(x => Array.IndexOf(new[] { ObjectType.Process, ObjectType.Dimension, ObjectType.Hierarchy, ObjectType.Members }, x.Object)))
            {
                var error = new global::RenneNia.Error();
                string warning = string.Empty;
                to.MigrateCompareDefn(from.GetCompareDefn(treeItem, args), ref error, ref warning);
                errors.AddRange(error.ErrorList.Select(x => x.Message).Concat(new[] { error.Message }).Where(x => !string.IsNullOrEmpty(x)));
            }
            return errors;
        }

        [Fact]
        public void TestConnectionReportsAWrongPassword()
        {
            RestServer host = Host();

            Exception refused = Assert.ThrowsAny<Exception>(() => Connect(Connection(host, "Sales", password: "wrong")));
            Assert.StartsWith("Invalid user name, password", Utils.GetExceptionMessage(refused));
            Assert.True(Connect(Connection(host, "Sales")).TM1APINetManager.ActiveUser().IsAdmin);
        }

        [Fact]
        public void ObjectTreeReadsTheServersObjects()
        {
            TM1Server server = Connect(Connection(Host(), "Sales"));

            Assert.Equal(new[] { "Sales", "Plan" }, server.Cubes.Items.Select(x => x.Name));
            Assert.Equal(new[] { "Region", "Month", "Measure" }, server.Dimensions().Items.Select(x => x.Name));
            Assert.Equal(new[] { "Caption", "Currency", "Population" }, server.DimensionAttributes("Region", "Region").Select(x => x.Name));
            Assert.Equal(new[] { "Europe", "Countries" }, server.DimensionSubsets("Region", "Region").Items.Select(x => x.Name));
            Assert.Equal(new[] { "Load Sales" }, server.Processes().Items.Select(x => x.Name));
            Assert.Equal(new[] { "Nightly" }, server.Chores().Items.Select(x => x.Name));
            Assert.Equal(new[] { "Finance" }, server.Applications().Select(x => x.Name));
        }

        [Fact]
        public void DimensionsAreListedWithTheirHierarchies()
        {
            TM1Server server = Connect(Connection(Host(model => ((JArray)model["Dimensions"][0]["Hierarchies"]).Add(new JObject { ["Name"] = "By Currency", ["Elements"] = new JArray() })), "Sales"));

            Assert.Equal(new[] { "Region", "By Currency" }, server.Dimensions().Items.Single(x => x.Name == "Region").Hierarchies.Items.Select(x => x.Name));
        }

        /// <summary>
        /// A user's private subsets are listed for the tree, as PrivateSubset items, only with
        /// private objects on, and are read as the compare reads them.
        /// </summary>
        [Fact]
        public void PrivateSubsetsAreListedWithPrivateObjectsOn()
        {
            TM1Connection connection = Connection(Host(), "Sales", password: "pear");
            connection.Username = "Ann";
            TM1Server server = Connect(connection);

            Assert.Null(server.DimensionPrivateSubsets("Region", "Region"));
            server.IncludePrivateObjects = true;
            ESSubsetItem mine = server.DimensionPrivateSubsets("Region", "Region").Items.Single();
            TreeItem hierarchy = Items(Tree(server, "Region", false)).Single(x => x.Object == ObjectType.Hierarchy);
            TreeItem subset = Add(Add(hierarchy, "Subsets", GroupType.Parent, ObjectType.Subsets, server), mine.Name, GroupType.NotApplicable, ObjectType.PrivateSubset, server);

            Assert.Equal(new[] { "Mine", "PrivateSubset" }, new[] { mine.Name, mine.Type.ToString() });
            Assert.Equal(new[] { "USA" }, ((CompareTM1SubsetDefn)server.GetCompareDefn(subset, new CompareArgs()).ObjectDefn).Members);
        }

        [Fact]
        public void DeletingAPrivateViewKeepsThePublicViewOfTheSameName()
        {
            TM1Server server = Connect(Connection(Host(model => ((JArray)model["Cubes"][0]["Views"]).Add(new JObject { ["Name"] = "Europe Q1", ["Private"] = true, ["Owner"] = "Admin", ["MDX"] = "SELECT {[Month].[Q1]} ON 0 FROM [Sales]" })), "Sales"));
            var error = new global::RenneNia.Error();

            server.DeleteViewDefn(new CompareTM1ViewDefn("Europe Q1", "Sales") { Private = true }, ref error);

            Assert.Equal(new[] { "Europe Q1", "Units by Region" }, server.TM1APINetManager.TM1CubeViews("Sales", true, false, null).Items.Select(x => x.Name));
        }

        /// <summary>
        /// The snapshot holds the definitions Snapshot.SaveItem collects with SnapshotArgs; the
        /// compare reads each side as CompareTreeItem does, the snapshot side through a TM1Server over
        /// the snapshot connection, from the definitions the snapshot load puts on the tree.
        /// </summary>
        [Fact]
        public void CompareWithASnapshotReportsTheChangedObject()
        {
            TM1Connection connection = Connection(Host(), "Sales");
            TM1Server server = Connect(connection);
            var snapshot = new SnapshotConnection(false) { Name = "Sales snapshot" };
            var snapshotServer = new SnapshotServer(snapshot);
            TreeItem root = Tree(server, "Month", false);
            foreach (TreeItem treeItem in Items(root))
            {
                snapshot.CompareDefns.Add(server.GetCompareDefn(treeItem, new SnapshotArgs(connection)));
                treeItem.DestinationServer = snapshotServer;
                treeItem.DestinationCompareDefn = snapshot.CompareDefns.Last();
            }

            ESProcessDefn process = server.TM1APINetManager.TM1ProcessDefnGet("Load Sales");
            process.Epilog = "ProcessQuit;";
            server.TM1APINetManager.TM1ProcessPatchByDefn(process);

            var snapshotSide = new TM1Server(snapshot);
            foreach (TreeItem treeItem in Items(root))
            {
                treeItem.UpdateSourceTableContent(server.GetTM1Object(treeItem));
                treeItem.UpdateDestinationTableContent(snapshotSide.GetTM1Object(treeItem));
            }
            root.UpdateCompareResultsRecursive(SelectionType.All);

            Assert.Equal(CompareResultType.Different, root.FindChildTreeItemByName("Load Sales", true).CompareResult);
            Assert.Equal(CompareResultType.Identical, root.FindChildTreeItemsByObjectType(ObjectType.Hierarchy).Single().CompareResult);
        }

        [Fact]
        public void MigrateCopiesADimensionAndAProcess()
        {
            TM1Server source = Connect(Connection(Host(), "Sales"));
            TM1Server destination = Connect(Connection(Host(model =>
            {
                model["Processes"] = new JArray();
                model["Cubes"] = new JArray(model["Cubes"].Where(x => (string)x["Name"] != "Sales"));
                model["Dimensions"] = new JArray(model["Dimensions"].Where(x => (string)x["Name"] != "Measure"));
            }), "Sales copy", false));
            TreeItem root = Tree(source, "Measure");
            SetMigrateActions(root, source.Connection, destination.Connection, MigrateActionType.Copy);

            Assert.Empty(Migrate(root, source, destination));

            var args = new MigrationArgs { MigrateAction = MigrateActionType.Copy };
            foreach (TreeItem treeItem in Items(root))
            {
                Assert.Equal(Content(source.GetCompareDefn(treeItem, args)), Content(destination.GetCompareDefn(treeItem, args)));
            }
        }

        [Fact]
        public void MigrationLogIsWellFormedXml()
        {
            string file = Path.Combine(_folder, "Migration.xml");
            var log = new Log();
            log.InitMigrationLog(file);
            log.WriteToMigrateLog("Copied [Measure]");
            log.WriteToMigrateLog("Copied [Load Sales]");
            log.CloseMigrationLog();

            Assert.Equal(new[] { "Copied [Measure]", "Copied [Load Sales]" }, XDocument.Load(file).Root.Elements("MigrateItem").Select(x => (string)x.Element("Message")));
        }

        /// <summary>
        /// A preview does not read the source: each item carries the definition its tree item
        /// holds, tagged with the chosen action, as Migration.AddMigrationItem makes it for the
        /// report.
        /// </summary>
        [Fact]
        public void PreviewItemsComeFromTheTreeWithoutTheSource()
        {
            TreeItem root = Tree(new TM1Server(new TM1Connection { Name = "Sales" }), "Measure");
            SetMigrateActions(root, new TM1Connection { Name = "Sales" }, new TM1Connection { Name = "Sales copy" }, MigrateActionType.Copy);

            List<MigrationItem> items = Items(root).Select(x =>
            {
                CompareDefn compareDefn = x.BaseCompareDefn;
                compareDefn.MigrateAction = x.MigrateAction;
                return new MigrationItem(compareDefn, RelationshipType.None, null, x);
            }).ToList();

            Assert.Equal(new[] { typeof(CompareTM1DimensionDefn), typeof(CompareTM1HierarchyDefn), typeof(CompareTM1MemberDefns), typeof(CompareTM1ProcessDefn) }, items.Select(x => x.CompareObjectType));
            Assert.All(items, x => Assert.Equal(MigrateActionType.Copy, x.MigrateAction));
        }

        /// <summary>
        /// The package holds the definitions a migration to a package file collects, written as
        /// Migration.SaveMigrationPackage writes them; it is loaded back as the Load Migration
        /// Package menu adds it to the connection lists, and serves as a migration source.
        /// </summary>
        [Fact]
        public void MigrationPackageIsLoadedBackAsAConnection()
        {
            TM1Server source = Connect(Connection(Host(), "Sales"));
            var package = new MigrationPackage(_folder, "Month and Load Sales", false);
            var args = new MigrationArgs { FromServer = source, MigrateAction = MigrateActionType.Copy };
            package.CompareDefns.AddRange(Items(Tree(source, "Month")).Select(x => source.GetCompareDefn(x, args)));
            string filename = Path.Combine(package.Directory, package.Name + ".cmp");
            using (FileStream stream = File.Create(filename))
            {
                new DataContractSerializer(typeof(MigrationPackage)).WriteObject(stream, package);
            }

            var connection = new MigrationPackageConnection { Name = package.Name, SnapshotPath = filename };
            connection.EnsureLoaded();
            var packageServer = new MigrationPackageServer(connection);
            TreeItem process = Items(Tree(packageServer, "Month")).Single(x => x.Object == ObjectType.Process);
            process.SourceCompareDefn = connection.CompareDefns.Single(x => x.ObjectDefn is CompareTM1ProcessDefn);

            Assert.Equal(package.CompareDefns.Select(Content), connection.CompareDefns.Select(Content));
            Assert.Equal(Content(process.SourceCompareDefn), Content(packageServer.GetCompareDefn(process, new MigrationArgs { FromServer = packageServer, MigrateAction = MigrateActionType.Copy })));
        }

        /// <summary>
        /// The view-data object as the View Data dialog fills it (its view's definition read for
        /// extract), then its data read as a compare reads it.
        /// </summary>
        [Fact]
        public void ViewDataObjectReadsItsViewsData()
        {
            TM1Server server = Connect(Connection(Host(), "Sales"));
            var viewData = new CompareViewDataDefn { Name = "Europe Q1 View Data", CubeName = "Sales", ViewName = "Europe Q1" };
            viewData.ViewDefn = server.GetTM1DefnView(viewData.ViewName, viewData.CubeName, viewData.ViewIsPrivate, new CompareArgs());
            viewData.ViewDefn.IsExtract = true;

            var treeItem = new TreeItem(null, viewData.Name, GroupType.NotApplicable, ObjectType.ViewData, server, true) { SourceCompareDefn = viewData };
            CompareTM1ViewDefn viewDefn;
            ESView storedView;
            viewData.GetViewDefn(CompareTableType.SourceTable, out viewDefn, out storedView);
            treeItem.UpdateSourceTableContent(new DataProvider(server.TM1CubeView(viewDefn, storedView), treeItem), false);

            ESView view = JObject.Parse(treeItem.SourceContent).ToObject<ESView>();
            Assert.Equal(new[] { "France", "Germany" }, view.RowSet.Rows.Select(x => x.RowDimensions[0].ID));
        }

        /// <summary>
        /// A view data compare reads both sides with the extract options CompareTreeItem sets:
        /// a destination that only adds an all-zero row is Identical, a changed value Different.
        /// </summary>
        [Fact]
        public void ViewDataCompareSuppressesZeroRows()
        {
            Action<JObject> unsuppressed = model => model["Cubes"][0]["Views"][0]["SuppressEmptyRows"] = false;
            TM1Server source = Connect(Connection(Host(unsuppressed), "Sales"));
            var viewData = new CompareViewDataDefn { Name = "Europe Q1 View Data", CubeName = "Sales", ViewName = "Europe Q1" };
            viewData.ViewDefn = source.GetTM1DefnView(viewData.ViewName, viewData.CubeName, false, new CompareArgs());
            viewData.ViewExtractOptions = new global::RenneNia.XMLViewOptions { bSkipRuleValues = true, bSkipZeros = true, bSuppressColZeros = true, bSuppressRowZeros = true };
            CompareTM1ViewDefn viewDefn;
            ESView storedView;
            viewData.GetViewDefn(CompareTableType.SourceTable, out viewDefn, out storedView);

            var results = new List<CompareResultType>();
            foreach (int germany in new[] { 20, 21 })
            {
                TM1Server destination = Connect(Connection(Host(model =>
                {
                    unsuppressed(model);
                    ((JArray)model["Dimensions"][0]["Hierarchies"][0]["Subsets"][0]["Elements"]).Add("Canada");
                    model["Cubes"][0]["Cells"]["Germany|Jan|Units"] = germany;
                }), "Sales copy", false));
                var viewDatas = new TreeItem(null, "View Data", GroupType.Parent, ObjectType.ViewDatas);
                TreeItem treeItem = Add(viewDatas, viewData.Name, GroupType.NotApplicable, ObjectType.ViewData, source);
                treeItem.UpdateSourceTableContent(new DataProvider(source.TM1CubeView(viewDefn, storedView), treeItem), false);
                treeItem.UpdateDestinationTableContent(new DataProvider(destination.TM1CubeView(viewDefn, storedView), treeItem), false);
                viewDatas.UpdateCompareResultsRecursive(SelectionType.All);
                results.Add(treeItem.CompareResult);
            }

            Assert.Equal(new[] { CompareResultType.Identical, CompareResultType.Different }, results.ToArray());
        }
    }
}
