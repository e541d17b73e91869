using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using ESObjects;
using Microsoft.Win32;
using Newtonsoft.Json;
using RendaTro.Properties;

namespace RendaTro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: start-up, the connection lists, settings files,
    /// compare details and loading the objects of a TM1 server into the tree.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Private Data Members

        private Connections _tm1Connections;
        private Connections _allConnections;

        /// <summary>
        /// Compare tasks started while RunAsync is set; CompareBackground waits for all of them.
        /// Guarded by _lock.
        /// </summary>
        private List<Task> _tasks = new List<Task>();
        private object _lock = new object();

        /// <summary>
        /// Hashes of the objects being compared, used as a set. Guarded by _objectsInProgressLock.
        /// </summary>
        private Hashtable _objectsInProgress = new Hashtable();
        private object _objectsInProgressLock = new object();

        #endregion

        #region Constructors

        public MainWindow()
        {
            InitializeComponent();
            LoadConnectionLists(Settings.Default.NumSnapshotsToDisplay, Settings.Default.NumMigrationPackagesToDisplay);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The program's version, written into saved connections, snapshots and packages.
        /// </summary>
        public static Version ApplicationVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        /// <summary>
        /// The "All Objects" item of the loaded tree; null until a load has finished.
        /// </summary>
        public TreeItem AllObjectsTreeItem
        {
            get { return _allObjectsTreeItem; }
        }

        public Migration MigrationProfile
        {
            get { return _migrationProfile; }
        }

        public Snapshot SnapshotProfile
        {
            get { return _snapshotProfile; }
        }

        #endregion

        #region Connections

        private void SourceConnectionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _sourceConnection = SourceConnectionList.SelectedItem as Connection;
            SetConnectionStatusColumnHeaders();
        }

        private void DestinationConnectionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _destinationConnection = DestinationConnectionList.SelectedItem as Connection;
            SetConnectionStatusColumnHeaders();
            SetMigrateCheckedMenuItemHeader();
        }

        /// <summary>
        /// Adds the migration package in filename to the connection lists, named after the file
        /// unless name is given. unpackFiles reads its definitions at once, removeExisting first
        /// drops a package connection of that name (otherwise one throws), and setAsSource makes
        /// it the source connection. Returns true once it is added.
        /// </summary>
        public bool LoadMigrationPackage(string filename, bool unpackFiles = false, bool removeExisting = false, string name = null, bool setAsSource = false)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("File \"" + filename + "\" not found", filename);
            }

            var connection = new MigrationPackageConnection();
            connection.Name = string.IsNullOrEmpty(name) ? Path.GetFileNameWithoutExtension(filename) : name;
            connection.SnapshotPath = filename;
            if (unpackFiles)
            {
                connection.EnsureLoaded();
            }

            foreach (Connection existingConnection in _allConnections.Items.Where(x => x is MigrationPackageConnection && x.Name == connection.Name).ToList())
            {
                if (!removeExisting)
                {
                    throw new Exception("Migration package connection [" + connection.Name + "] already exists in the connection list");
                }
                _allConnections.Remove(existingConnection);
            }

            _allConnections.Items.Add(connection);
            if (setAsSource)
            {
                SourceConnectionList.SelectedItem = connection;
            }
            return true;
        }

        #endregion

        #region Options

        /// <summary>
        /// Opens the options; a changed number of snapshots or migration packages to show reloads
        /// the connection lists.
        /// </summary>
        private void btnOptions_Click(object sender, RoutedEventArgs e)
        {
            var optionsWindow = new OptionsWindow();
            optionsWindow.Owner = this;
            if (optionsWindow.ShowDialog() == true)
            {
                LoadConnectionLists(Settings.Default.NumSnapshotsToDisplay, Settings.Default.NumMigrationPackagesToDisplay);
            }
        }

        #endregion

        #region Settings Files

        /// <summary>
        /// Asks for a migration settings file (.cms) and loads it into MigrationProfile; the
        /// objects it lists are checked in the tree and given their saved migrate actions. Returns
        /// the file's path, or null when none was loaded.
        /// </summary>
        public string LoadMigrationSettings()
        {
            // Check the lite version expiration date.
            if (Utils.IsTrialExpired())
            {
                MessageBox.Show("Migration features not available in Lite version");
                return null;
            }

            var dialog = new OpenFileDialog();
            dialog.Title = "Load Migration Settings";
            dialog.DefaultExt = ".cms";
            dialog.Filter = "RendaTro Migration Settings (*.cms)|*.cms|All Files (*.*)|*.*";
            if (dialog.ShowDialog() != true)
            {
                return null;
            }

            try
            {
                // MigrationItems is left out: the property has no setter, and a data contract read
                // does not make the list behind it.
                XDocument document = XDocument.Load(dialog.FileName);
                document.Root.Elements("MigrationItems").Remove();
                var settings = (Migration)new DataContractSerializer(typeof(Migration)).ReadObject(document.CreateReader());
                CopyDataMembers(settings, _migrationProfile);

                if (settings.CompareDefns != null && _allObjectsTreeItem != null)
                {
                    foreach (CompareDefn compareDefn in settings.CompareDefns)
                    {
                        // An object no longer in the tree is skipped.
                        try
                        {
                            TreeItem treeItem = _allObjectsTreeItem.FindChildTreeItemByCompareDefn(compareDefn);
                            treeItem.SetMigrateAction(compareDefn.MigrateAction);
                            CheckTreeItem(treeItem, true);
                            CheckTreeItemParentRecursive(treeItem);
                        }
                        catch (KeyNotFoundException)
                        {
                        }
                    }
                }
                return dialog.FileName;
            }
            catch (Exception ex)
            {
                Log.WriteToErrorLog(ex);
                MessageBox.Show("Unable to load migration settings." + Environment.NewLine + Utils.GetExceptionMessage(ex), "Error");
                return null;
            }
        }

        /// <summary>
        /// Asks for a snapshot settings file (.csp) and loads it into SnapshotProfile. Returns the
        /// file's path, or null when none was loaded.
        /// </summary>
        public string LoadSnapshotSettings()
        {
            var dialog = new OpenFileDialog();
            dialog.Title = "Load Snapshot Settings";
            dialog.DefaultExt = ".csp";
            dialog.Filter = "RendaTro Snapshot Settings (*.csp)|*.csp|All Files (*.*)|*.*";
            if (dialog.ShowDialog() != true)
            {
                return null;
            }

            try
            {
                LoadSnapshotProfile(dialog.FileName);
                return dialog.FileName;
            }
            catch (Exception ex)
            {
                Log.WriteToErrorLog(ex);
                MessageBox.Show(Utils.GetExceptionMessage(ex), "Error");
                return null;
            }
        }

        /// <summary>
        /// Loads the snapshot settings file into SnapshotProfile, made first when there is none;
        /// the profile keeps this window as its owner.
        /// </summary>
        internal Snapshot LoadSnapshotProfile(string filename)
        {
            if (_snapshotProfile == null)
            {
                _snapshotProfile = new Snapshot(this);
            }

            Snapshot settings = _snapshotProfile.LoadSettings(filename);
            if (settings != null)
            {
                CopyDataMembers(settings, _snapshotProfile);
            }
            return _snapshotProfile;
        }

        /// <summary>
        /// Copies the saved settings, the data member properties other than lists, onto a
        /// profile; a null value leaves the profile's own.
        /// </summary>
        private static void CopyDataMembers(object from, object to)
        {
            foreach (PropertyInfo property in from.GetType().GetProperties().Where(x => x.CanWrite && x.IsDefined(typeof(DataMemberAttribute), true)))
            {
                object value = property.GetValue(from);
                if (value != null && !(value is IEnumerable && !(value is string)))
                {
                    property.SetValue(to, value);
                }
            }
        }

        #endregion

        #region Compare Details

        /// <summary>
        /// Shows both sides of a compared item: in the file comparison utility set in Options when
        /// there is one, otherwise in the Viewer with the differences marked. Xml shows the
        /// content as XML rather than JSON.
        /// </summary>
        void ViewCompareResultDetails(TreeItem treeItem, OutputFormat outputFormat)
        {
            if (treeItem == null)
            {
                return;
            }

            try
            {
                string sourceText = GetDetailsText(treeItem.SourceContent, treeItem, outputFormat);
                string destinationText = GetDetailsText(treeItem.DestinationContent, treeItem, outputFormat);
                string sourceName = _sourceConnection != null ? _sourceConnection.Name : string.Empty;
                string destinationName = _destinationConnection != null ? _destinationConnection.Name : string.Empty;

                if (!string.IsNullOrEmpty(Settings.Default.FileComparisonUtilityPath))
                {
                    string extension = outputFormat == OutputFormat.Xml ? ".xml" : ".json";
                    string sourceFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
                    string destinationFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
                    File.WriteAllText(sourceFile, sourceText);
                    File.WriteAllText(destinationFile, destinationText);
                    Options.GetFileComparisonUtility(sourceFile, destinationFile, sourceName + " " + treeItem.GetDescriptiveName(), destinationName + " " + treeItem.GetDescriptiveName());
                    return;
                }

                var viewer = new Viewer(sourceText, destinationText);
                viewer.Owner = this;
                viewer.ObjectName.Content = treeItem.GetDescriptiveName();
                viewer.ObjectInfo.Content = treeItem.CompareResult.ToString();
                viewer.ServerName1.Content = sourceName;
                viewer.ServerName2.Content = destinationName;
                viewer.GenerateDiff();
                viewer.Show();
            }
            catch (Exception ex)
            {
                Log.WriteToErrorLog(ex);
                MessageBox.Show(Utils.GetExceptionMessage(ex), "Compare Details");
            }
        }

        /// <summary>
        /// The content as shown; for Xml the JSON content becomes XML under an element named after
        /// the object type.
        /// </summary>
        private static string GetDetailsText(string content, TreeItem treeItem, OutputFormat outputFormat)
        {
            if (string.IsNullOrEmpty(content) || outputFormat != OutputFormat.Xml)
            {
                return content ?? string.Empty;
            }
            return JsonConvert.DeserializeXNode(content, treeItem.Object.ToString()).ToString();
        }

        #endregion

        #region Load Objects

        /// <summary>
        /// Loads the objects of one connection into a new tree on the calling thread, as the
        /// snapshot load does, for a run without the window; a load error throws.
        /// </summary>
        internal TreeItem LoadSnapshotTreeItems(Connection connection)
        {
            connection.IsSourceConnection = true;
            _treeItemArgs = new TreeItemArgs();
            _treeItemArgs.SourceConnection = connection;
            _treeItemArgs.BackgroundWorker = new BackgroundWorker { WorkerReportsProgress = true };
            GetTreeItemsForSnapshotBackground(_treeItemArgs.BackgroundWorker, new DoWorkEventArgs(_treeItemArgs));
            if (_treeItemArgs.Error != null)
            {
                throw new Exception(_treeItemArgs.Error.Message);
            }

            _allObjectsTreeItem = _treeItemArgs.RootTreeItem;
            _allObjectsTreeItem.UpdateConnectionObjectStatuses(false);
            return _allObjectsTreeItem;
        }

        /// <summary>
        /// Adds the objects of a connected server under the groups of the "All Objects" item,
        /// merging by name with those of the other connection. A cancel stops the load.
        /// </summary>
        void PopulateTM1ServerObjects(TreeItem objectTree, TM1Server tm1Server, bool isSourceConnection, DoWorkEventArgs eargs)
        {
            PopulateTM1Applications(tm1Server.Applications(), objectTree.FindChildTreeItemByName("Applications"), tm1Server, isSourceConnection, eargs);
            if (!eargs.Cancel)
            {
                PopulateTM1Chores(objectTree, tm1Server, isSourceConnection, eargs);
            }
            if (!eargs.Cancel)
            {
                PopulateTM1Cubes(objectTree, tm1Server, isSourceConnection, eargs);
            }
            if (!eargs.Cancel)
            {
                PopulateTM1Dimensions(objectTree, tm1Server, isSourceConnection, eargs);
            }
            if (!eargs.Cancel)
            {
                PopulateTM1Processes(objectTree, tm1Server, isSourceConnection, eargs);
            }
        }

        /// <summary>
        /// Adds applications and folders, with the contents of each folder under it. External
        /// and reference entries show as their plain kind, as in a snapshot.
        /// </summary>
        void PopulateTM1Applications(List<ESApplication> applications, TreeItem parentTreeItem, TM1Server tm1Server, bool isSourceConnection, DoWorkEventArgs eargs)
        {
            if (applications == null)
            {
                return;
            }
            foreach (ESApplication application in applications.Where(x => !string.IsNullOrEmpty(x.Name)))
            {
                if (IsLoadCanceled(eargs))
                {
                    return;
                }
                bool isFolder = application.ApplicationTypeEnum == ESApplicationType.Folder || application.ApplicationTypeEnum == ESApplicationType.FolderExternal || application.ApplicationTypeEnum == ESApplicationType.FolderReference;
                TreeItem applicationTreeItem = AddServerTreeItem(parentTreeItem, application.Name, GroupType.NotApplicable, isFolder ? ObjectType.Folder : ObjectType.Application, tm1Server, isSourceConnection);
                if (isFolder)
                {
                    applicationTreeItem.ApplicationType = ESApplicationType.Folder;
                }
                else if (application.ApplicationTypeEnum == ESApplicationType.BlobExternal)
                {
                    applicationTreeItem.ApplicationType = ESApplicationType.Blob;
                }
                else if (application.ApplicationTypeEnum == ESApplicationType.URLExternal)
                {
                    applicationTreeItem.ApplicationType = ESApplicationType.URL;
                }
                else
                {
                    applicationTreeItem.ApplicationType = application.ApplicationTypeEnum;
                }
                PopulateTM1Applications(application.Children, applicationTreeItem, tm1Server, isSourceConnection, eargs);
            }
        }

        /// <summary>
        /// Adds each cube with its dimensions, its rule when it has one, its views (private ones
        /// too when the server includes private objects) and, for the source connection, the view
        /// data objects defined on it.
        /// </summary>
        void PopulateTM1Cubes(TreeItem objectTree, TM1Server tm1Server, bool isSourceConnection, DoWorkEventArgs eargs)
        {
            ESCubeList cubes = tm1Server.Cubes;
            if (cubes == null)
            {
                return;
            }
            TreeItem cubesTreeItem = objectTree.FindChildTreeItemByName("Cubes");
            foreach (ESCubeItem cube in cubes.Items.Where(x => !string.IsNullOrEmpty(x.Name)))
            {
                if (IsLoadCanceled(eargs))
                {
                    return;
                }
                Log.DEBUG("Adding cube [" + cube.Name + "]...", EventLogEntryType.Information);
                TreeItem cubeTreeItem = AddServerTreeItem(cubesTreeItem, cube.Name, GroupType.Cube, ObjectType.Cube, tm1Server, isSourceConnection);

                TreeItem dimensionsTreeItem = AddServerTreeItem(cubeTreeItem, "Dimensions", GroupType.Parent, ObjectType.Dimensions, tm1Server, isSourceConnection);
                foreach (ESDimension dimension in tm1Server.TM1APINetManager.TM1CubeDimensions(cube.Name))
                {
                    AddServerTreeItem(dimensionsTreeItem, dimension.Name, GroupType.Dimension, ObjectType.Dimension, tm1Server, isSourceConnection);
                }

                ESRuleDefn rule = tm1Server.TM1APINetManager.TM1CubeRuleDefnGet(cube.Name);
                if (rule != null && !string.IsNullOrEmpty(rule.Rule))
                {
                    AddServerTreeItem(cubeTreeItem, "Rule", GroupType.NotApplicable, ObjectType.Rule, tm1Server, isSourceConnection);
                }

                // The private views are those listed with them but not without.
                List<ESListItem> views = tm1Server.TM1APINetManager.TM1CubeViews(cube.Name, false, false, null).Items;
                List<ESListItem> privateViews = new List<ESListItem>();
                if (tm1Server.IncludePrivateObjects)
                {
                    privateViews = tm1Server.TM1APINetManager.TM1CubeViews(cube.Name, true, false, null).Items.Where(x => !views.Exists(y => y.Name == x.Name)).ToList();
                }
                if (views.Count > 0 || privateViews.Count > 0)
                {
                    TreeItem viewsTreeItem = AddServerTreeItem(cubeTreeItem, "Views", GroupType.Parent, ObjectType.Views, tm1Server, isSourceConnection);
                    foreach (ESListItem view in views)
                    {
                        AddServerTreeItem(viewsTreeItem, view.Name, GroupType.NotApplicable, ObjectType.View, tm1Server, isSourceConnection);
                    }
                    foreach (ESListItem view in privateViews)
                    {
                        AddServerTreeItem(viewsTreeItem, view.Name, GroupType.NotApplicable, ObjectType.PrivateView, tm1Server, isSourceConnection);
                    }
                }

                // View data definitions live in the source connection.
                if (isSourceConnection && tm1Server.Connection.ViewDataDefns != null)
                {
                    foreach (CompareViewDataDefn viewDataDefn in tm1Server.Connection.ViewDataDefns.Where(x => x.CubeName == cube.Name))
                    {
                        TreeItem viewDatasTreeItem = AddServerTreeItem(cubeTreeItem, "View Data", GroupType.Parent, ObjectType.ViewDatas, tm1Server, isSourceConnection);
                        AddServerTreeItem(viewDatasTreeItem, viewDataDefn.Name, GroupType.NotApplicable, ObjectType.ViewData, tm1Server, isSourceConnection).SourceCompareDefn = viewDataDefn;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the dimensions, all of them or those named in nameFilters, each hierarchy with its
        /// public subsets, the user's private ones when the server includes private objects, and
        /// its attributes.
        /// </summary>
        void PopulateTM1Dimensions(TreeItem objectTree, TM1Server tm1Server, bool isSourceConnection, DoWorkEventArgs eargs, List<string> nameFilters = null)
        {
            ESDimensionList dimensions = tm1Server.Dimensions(nameFilters);
            if (dimensions == null)
            {
                return;
            }
            TreeItem dimensionsTreeItem = objectTree.FindChildTreeItemByName("Dimensions");
            foreach (ESDimensionItem dimension in dimensions.Items.Where(x => !string.IsNullOrEmpty(x.Name)))
            {
                if (IsLoadCanceled(eargs))
                {
                    return;
                }
                Log.DEBUG("Adding dimension [" + dimension.Name + "]...", EventLogEntryType.Information);
                foreach (ESHierarchyItem hierarchy in dimension.Hierarchies.Items)
                {
                    hierarchy.Subsets = tm1Server.DimensionSubsets(dimension.Name, hierarchy.Name);
                    hierarchy.PrivateSubsets = tm1Server.DimensionPrivateSubsets(dimension.Name, hierarchy.Name);
                    hierarchy.Attributes = tm1Server.DimensionAttributes(dimension.Name, hierarchy.Name);
                }
                AddDimensionItem(dimensionsTreeItem, dimension, isSourceConnection, tm1Server, eargs);
            }
        }

        /// <summary>
        /// Adds the subsets under the hierarchy's "Subsets" item, made when there is any; those
        /// typed PrivateSubset become private subset items.
        /// </summary>
        void PopulateTM1Subsets(ESSubsetList subsets, TreeItem hierarchyTreeItem, TM1Server tm1Server, bool isSourceConnection, DoWorkEventArgs eargs)
        {
            if (subsets == null || subsets.Items.Count == 0)
            {
                return;
            }
            TreeItem subsetsTreeItem = AddServerTreeItem(hierarchyTreeItem, "Subsets", GroupType.Parent, ObjectType.Subsets, tm1Server, isSourceConnection);
            foreach (ESSubsetItem subset in subsets.Items.Where(x => !string.IsNullOrEmpty(x.Name)))
            {
                if (IsLoadCanceled(eargs))
                {
                    return;
                }
                AddServerTreeItem(subsetsTreeItem, subset.Name, GroupType.NotApplicable, subset.Type == ESObjectType.PrivateSubset ? ObjectType.PrivateSubset : ObjectType.Subset, tm1Server, isSourceConnection);
            }
        }

        /// <summary>
        /// Adds the attributes under the hierarchy's "Attributes" item.
        /// </summary>
        void PopulateTM1Attributes(List<ESAttribute> attributes, TreeItem hierarchyTreeItem, TM1Server tm1Server, bool isSourceConnection, DoWorkEventArgs eargs)
        {
            if (attributes == null)
            {
                return;
            }
            TreeItem attributesTreeItem = AddAttributesItem(hierarchyTreeItem, isSourceConnection, tm1Server);
            foreach (ESAttribute attribute in attributes.Where(x => !string.IsNullOrEmpty(x.Name)))
            {
                if (IsLoadCanceled(eargs))
                {
                    return;
                }
                AddServerTreeItem(attributesTreeItem, attribute.Name, GroupType.NotApplicable, ObjectType.Attribute, tm1Server, isSourceConnection);
            }
        }

        /// <summary>
        /// Finds the child by name or adds it, then records tm1Server on the side being loaded.
        /// </summary>
        private static TreeItem AddServerTreeItem(TreeItem parentTreeItem, string name, GroupType groupType, ObjectType objectType, TM1Server tm1Server, bool isSourceConnection)
        {
            TreeItem treeItem = parentTreeItem.FindChildTreeItemByName(name);
            if (treeItem == null)
            {
                treeItem = new TreeItem(parentTreeItem, name, groupType, objectType, tm1Server, isSourceConnection);
                parentTreeItem.TreeItems.Add(treeItem);
            }
            else if (isSourceConnection)
            {
                treeItem.SourceServer = tm1Server;
            }
            else
            {
                treeItem.DestinationServer = tm1Server;
            }
            return treeItem;
        }

        /// <summary>
        /// True, with the load marked cancelled, once the user has asked to cancel.
        /// </summary>
        private static bool IsLoadCanceled(DoWorkEventArgs eargs)
        {
            if ((eargs.Argument as TreeItemArgs).BackgroundWorker.CancellationPending)
            {
                eargs.Cancel = true;
            }
            return eargs.Cancel;
        }

        #endregion
    }
}
