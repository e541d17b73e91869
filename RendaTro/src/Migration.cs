/*
 * Collects TM1 objects chosen in the comparison tree into migration items and writes them to a
 * target server, snapshot or package server, or into a migration package file, with an optional
 * preview report first. Migrate opens the servers, starts a BackgroundWorker and blocks on a modal
 * progress window. MigrateBackground walks the tree through AddMigrationItem, waits for its
 * extraction tasks, orders the items and asks about issues, then previews, saves a package or
 * writes through ProcessMigrationItems. MigrateCompleted runs on the UI thread, reports results
 * and may start a real run after a preview. Extraction and write tasks share _migrationItems,
 * _objectsInProgress, ImportErrorList, MigrateLog and _hasWarnings.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using ESObjects;
using Telerik.Windows.Controls.Navigation;
using Telerik.Windows.Controls.RibbonView;
using Telerik.Windows.Documents;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.Layout;

namespace RendaTro
{
    /// <summary>
    /// With DataContract on the class, a DataContractSerializer writes only the members marked
    /// DataMember. The selection mode, package settings, CompareDefns and MigrationItems therefore
    /// travel with the job, while the window, worker state, locks, log and error list do not. The
    /// empty namespace keeps the element names unqualified in the written XML.
    /// </summary>
    [DataContract(Namespace = "")]
    public class Migration : ExportJob
    {
        /// <summary>
        /// Created anew by each Migrate call and shown modally there. Progress reports resize it,
        /// step it or change its status text, extraction and write tasks switch its cancel button
        /// through the main window's dispatcher, and MigrateCompleted closes it and sets this field
        /// back to null.
        /// </summary>
        private ProgressWindow _progressWindow;
        /// <summary>
        /// Set only by the constructor that takes a window. It owns every dialog and report window,
        /// and its Dispatcher is how the background worker and the tasks reach the UI thread, so a
        /// migration run needs this field set.
        /// </summary>
        private MainWindow _mainWindow;
        /// <summary>
        /// Copied from Migrate so that the tree walk in MigrateBackground and the real run started
        /// after a confirmed preview receive the same direction flag as the original call.
        /// </summary>
        private bool _toSource;
        /// <summary>
        /// Raised by any extraction or write task that records a warning on a tree node.
        /// MigrateCompleted reads it only when there were no import errors, to choose between the
        /// plain completion message and the one that mentions warnings.
        /// </summary>
        private bool _hasWarnings;
        IntPtr _workPoolHandle = IntPtr.Zero;
        /// <summary>
        /// Created in Migrate only when OutputToMigrationPackageFile is set, and before the worker
        /// starts. Extraction tasks append compare definitions to it and SaveMigrationPackage
        /// serializes it, and every other use in this class sits behind the same flag.
        /// </summary>
        private MigrationPackage _migrationPackage;
        /// <summary>
        /// A BlockingCollection, so parallel extraction tasks can add items at the same time
        /// without further locking. MigrateBackground replaces it with the ordered collection from
        /// OrderMigrationItems, and MigrateCompleted replaces it with an empty one after showing a
        /// preview.
        /// </summary>
        private BlockingCollection<MigrationItem> _migrationItems = new BlockingCollection<MigrationItem>();
        /// <summary>
        /// Not a DataMember. When true, Migrate does not connect a TM1 target, MigrateBackground
        /// saves a package file instead of writing to the target, and each extracted definition is
        /// also copied into _migrationPackage.
        /// </summary>
        public bool OutputToMigrationPackageFile { get; set; }
        /// <summary>
        /// The getter hands back whatever _migrationItems holds at that moment. After ordering it
        /// exposes the ordered replacement, and after a preview it exposes the empty collection,
        /// not the one filled during extraction.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public BlockingCollection<MigrationItem> MigrationItems { get { return _migrationItems; } }
        /// <summary>
        /// Chooses how MigrateBackground walks the tree, and is also passed to IsIncludedInExport
        /// for every node, so it filters both which nodes are visited and which visited nodes are
        /// kept.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SelectionType MigrateSelection { get; set; }
        /// <summary>
        /// Folder that receives the package file. SaveMigrationPackage creates it when it does not
        /// exist and combines it with the package name to build MigrationPackageFilename.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string MigrationPackageDirectory { get; set; }
        /// <summary>
        /// Set by SaveMigrationPackage to the directory plus the package name and ".cmp". Any value
        /// set before a save is replaced, so it reflects the last file written.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string MigrationPackageFilename { get; set; }
        /// <summary>
        /// When AppendDateTime is set, SaveMigrationPackage overwrites this with the time-stamped
        /// name, and that stamped name is the one recorded in the package list and used for the
        /// file name.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string MigrationPackageName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool AppendDateTime { get; set; }
        /// <summary>
        /// Starts empty in the constructor and is filled by PopulateCompareDefnsRecursive with the
        /// base definitions of qualifying tree nodes.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<CompareDefn> CompareDefns { get; set; }
        /// <summary>
        /// Used as a set of reference hash codes whose values are all null. A key means some task
        /// has claimed that object for extraction, so an object reached through several tree nodes
        /// or parallel tasks is extracted once. Guarded by _objectsInProgressLock and cleared at
        /// the start and end of each run.
        /// </summary>
        private Hashtable _objectsInProgress = new Hashtable();
        /// <summary>
        /// Hash codes of attribute migration items already added. Attribute items are checked here
        /// in addition to the reference claim, so equal attribute items produced by different tree
        /// nodes enter the collection once. Guarded by its own lock below.
        /// </summary>
        private List<int> _migrationItemHashCodes = new List<int>();
        /// <summary>
        /// Guards only _migrationItemHashCodes, so attribute de-duplication does not wait on the
        /// lock used for the in-progress set.
        /// </summary>
        private object __migrationItemHashCodesLock = new object();
        /// <summary>
        /// Guards every read and write of _objectsInProgress, including the check and add in
        /// TryClaimObject, which must happen as one step for the claim to be exclusive.
        /// </summary>
        private object _objectsInProgressLock = new object();
        /// <summary>
        /// Each entry pairs an object description with a list of message pairs. Extraction tasks
        /// add per-node failures, write tasks add per-item failures, and after a real migration
        /// MigrateCompleted shows the list in a report window whenever it holds any entry.
        /// </summary>
        public List<KeyValuePair<string, List<KeyValuePair<string, string>>>> ImportErrorList { get; set; }
        /// <summary>
        /// Replaced with a new Log on every Migrate call. Its file is opened in Migrate and closed
        /// in MigrateCompleted only when migration logging is enabled in the settings.
        /// </summary>
        public Log MigrateLog { get; set; }

        /// <summary>
        /// An instance array rather than a constant, built from the constant names below. It names
        /// the control dimensions deleted in the final sequential delete group, and the same names
        /// are excluded from the general control-dimension delete group so they are not deleted
        /// earlier.
        /// </summary>
        private string[] CONTROL_DIMS_DELETE_LAST = new string[] { CONTROL_DIM_DIMENSIONS, CONTROL_DIM_CLIENTS, CONTROL_DIM_CLIENTSETTINGS, CONTROL_DIM_CLIENTPROPERTIES, CONTROL_DIM_CONNECTIONS, CONTROL_DIM_GROUPS };
        /// <summary>
        /// Prefixes of per-object control dimensions. The text after the prefix is a base dimension
        /// or cube name, so "}Subsets_Region" belongs to dimension "Region", and
        /// GetObjectNameFromControlObject strips the prefix to get that name back.
        /// </summary>
        private const string CONTROL_DIM_SUBSETS = "}Subsets_";
        private const string CONTROL_DIM_HIERARCHIES = "}Hierarchies_";
        private const string CONTROL_DIM_ATTRIBUTES = "}ElementAttributes_";
        private const string CONTROL_DIM_FORMATSTYLES = "}DimensionFormatStyles_";
        private const string CONTROL_DIM_GROUPS = "}Groups";
        private const string CONTROL_DIM_CLIENT_GROUPS = "xClientGroups";
        private const string CONTROL_DIM_CLIENTPROPERTIES = "}ClientProperties";
        private const string CONTROL_DIM_CLIENTSETTINGS = "}ClientSettings";
        /// <summary>
        /// Used as a prefix. Dimension, hierarchy and member copies whose names start with it are
        /// kept out of the earlier control copy groups and run in their own groups after them.
        /// </summary>
        private const string CONTROL_DIM_DIMENSIONS = "}Dimensions";
        /// <summary>
        /// Left out of every earlier delete group and deleted in the very last group of the delete
        /// phase, one item at a time.
        /// </summary>
        private const string CONTROL_DIM_DIMENSIONPROPERTIES = "}DimensionProperties";
        private const string CONTROL_DIM_CONNECTIONS = "}Connections";
        private const string CONTROL_DIM_CLIENTS = "}Clients";
        /// <summary>
        /// A dimension with this prefix carries a cube name after it. The general control-dimension
        /// delete group uses that name to skip the dimension when its cube is already being
        /// deleted.
        /// </summary>
        private const string CONTROL_DIM_VIEWS = "}Views_";

        /// <summary>
        /// Chains to the main constructor with no window and SelectionType.None, so the include
        /// flags still come from the settings.
        /// </summary>
        public Migration() : this(null)
        {
        }
        /// <summary>
        /// Reads the include flags from the user settings at construction, so a later change to the
        /// settings does not affect this job. Attribute values are included no matter what the
        /// settings say.
        /// </summary>
        public Migration(MainWindow mainWindow, SelectionType treeItemSelectionType = SelectionType.None)
        {
            this.CompareDefns = new List<CompareDefn>();
            // Starts empty; extraction and write tasks add entries during a run and
            // MigrateCompleted reads them afterwards.
            this.ImportErrorList = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();
            this._mainWindow = mainWindow;
            this.MigrateSelection = treeItemSelectionType;
            this.IncludeApplicationContent = Properties.Settings.Default.ApplicationContent;
            this.IncludeControlObjects = Properties.Settings.Default.DisplayControlObjects;
            this.IncludePrivateObjects = Properties.Settings.Default.DisplayPrivateObjects;
            this.IncludeAttributeValues = true;
        }
        /// <summary>
        /// Runs one migration from the UI thread and returns only after the modal progress window
        /// closes. It builds server objects for both connections, checks the TM1 target's version,
        /// sizes the progress bar, opens the log and the package, and starts MigrateBackground on a
        /// worker. With preview set no server is connected and only a report is produced;
        /// fromConnection may be null.
        /// </summary>
        public void Migrate(TreeItem rootTreeItem, bool toSource, Connection toConnection, Connection fromConnection = null, bool preview = false)
        {
            // Both stay null when a connection is of none of the three handled kinds, and the
            // later code uses null checks on them.
            Server toServer = null;
            Server fromServer = null;

            // An expired trial ends the call silently, with no message, no window and no worker.
            if (Utils.IsTrialExpired()) { return; }
            
            _toSource = toSource;
            try
            {
                if (toConnection is TM1Connection)
                {
                    // A TM1 target is connected only for a real run that writes to the server. For
                    // a preview or a package-only run the server object is built but left
                    // unconnected.
                    toServer = new TM1Server((TM1Connection)toConnection);
                    // if not only publishing migration package
                    if (!preview && !OutputToMigrationPackageFile)
                    {
                        toServer.Connect();
                    }
                }
                else if (toConnection is MigrationPackageConnection)
                {
                    // Package and snapshot targets are built without any Connect call.
                    toServer = new MigrationPackageServer((MigrationPackageConnection)toConnection);
                }
                else if (toConnection is SnapshotConnection)
                {
                    toServer = new SnapshotServer((SnapshotConnection)toConnection);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to connect to " + toServer.Name, ex);
            }
            // The version check applies to a TM1 target whenever preview is off, which includes
            // package-only runs.
            if (toServer is TM1Server && !preview)
            {
                TM1Server toTM1Server = toServer as TM1Server;
                toTM1Server.IncludeControlObjects = IncludeControlObjects;
                toTM1Server.IncludePrivateObjects = IncludePrivateObjects;
                bool validVersion = true;
                // The minimum is compared on the major version first and on the minor version only
                // when the majors are equal. With a minimum of 10.2, a server at 9.5 or 10.1
                // fails, while 10.2 and 11.0 pass.
                if (toTM1Server.MajorVersion < Properties.Settings.Default.MigrateMinVersionMajor)
                {
                    validVersion = false;
                }
                else if (toTM1Server.MajorVersion == Properties.Settings.Default.MigrateMinVersionMajor && toTM1Server.MinorVersion < Properties.Settings.Default.MigrateMinVersionMinor)
                {
                    validVersion = false;
                }
                if (!validVersion)
                {
                    string versionMessage = string.Format("\nMinimum TM1 server version required for migrations is {0}.{1}\n", Properties.Settings.Default.MigrateMinVersionMajor, Properties.Settings.Default.MigrateMinVersionMinor);
                    // A major or minor of -1 marks a version that could not be read. A -1 major is
                    // below any minimum of zero or more, so such a server fails the check and gets
                    // its own message here.
                    if (toTM1Server.MajorVersion == -1 || toTM1Server.MinorVersion == -1)
                    {
                        versionMessage += string.Format("Unable to determine the version of your destination TM1 server ({0})", toTM1Server.Name);
                    }
                    else
                    {
                        versionMessage += string.Format("Current version of your destination TM1 server ({0}) is {1}.{2}", toTM1Server.Name, toTM1Server.MajorVersion, toTM1Server.MinorVersion);
                    }
                    // The exception leaves Migrate before any worker or progress window exists,
                    // and reaches the caller with the required and found versions.
                    throw new Exception(versionMessage);
                }
            }
            // The source is optional. Without it, deletes and preview items are still built from
            // the tree, while most other nodes end with the error "Unable to get object from
            // source".
            if (fromConnection != null)
            {
                try
                {
                    if ((fromConnection is TM1Connection))
                    {
                        fromServer = new TM1Server((TM1Connection)fromConnection);
                        // Unlike the target, the source is also connected for package-only runs,
                        // because extraction reads definitions from it through GetCompareDefn.
                        if (!preview) fromServer.Connect();
                        ((TM1Server)fromServer).IncludeControlObjects = this.IncludeControlObjects;
                        ((TM1Server)fromServer).IncludePrivateObjects = this.IncludePrivateObjects;
                    }
                    else if (fromConnection is MigrationPackageConnection)
                    {
                        fromServer = new MigrationPackageServer((MigrationPackageConnection)fromConnection);
                    }
                    else if (fromConnection is SnapshotConnection)
                    {
                        fromServer = new SnapshotServer((SnapshotConnection)fromConnection);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Unable to connect to " + fromServer.Name, ex);
                }
            }
            // Built on the calling thread, which must be the UI thread because ShowDialog is
            // called on this window below.
            _progressWindow = new ProgressWindow(null, false);
            // Sized at twice the item count. Each item can report a step of 1 twice: once while it
            // is added to the migration and once while it is written to the target.
            _progressWindow.SetProgressBarSize(rootTreeItem.GetTreeItemCountBothConnections(MigrateSelection, this) * 2d);

            // A fresh worker per run. Its completed and progress events are raised on the thread
            // that called RunWorkerAsync when that thread has a synchronization context, which is
            // how MigrateCompleted and MigrateProgressChanged can touch the windows.
            BackgroundWorker bw = new BackgroundWorker();
            // Everything the background work needs travels in this object. MigrateBackground
            // returns it as the result on success, and the preview report content is stored on it
            // for MigrateCompleted.
            MigrationArgs ma = new MigrationArgs
            {
                FromServer = fromServer,
                ToServer = toServer,
                Preview = preview,
                RootTreeItem = rootTreeItem,
                TreeItemSelection = MigrateSelection,
                IncludeApplicationContent = IncludeApplicationContent,
                IncludeAttributeValues = IncludeAttributeValues,
                IncludePrivateObjects = IncludePrivateObjects
            };

            // A new log object for every run, whether or not logging is enabled, because
            // extraction and write tasks call it without checking the setting.
            MigrateLog = new Log();
            if (Properties.Settings.Default.MigrationLoggingEnabled)
            {
                // The file name is "MigrateLog" plus the UTC time as yyyyMMddhhmmss and ".xml", in
                // a folder under the roaming application data folder. The hh part is a 12-hour
                // clock, so two runs twelve hours apart on one day, at the same minute and second,
                // get the same name.
                MigrateLog.InitMigrationLog(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\EvviTix\RendaTro" + @"\" + "MigrateLog" + System.DateTime.UtcNow.ToString("yyyyMMddhhmmss") + ".xml");
            }

            if (OutputToMigrationPackageFile)
            {
                // Created before the worker starts, so extraction tasks can add definitions to it
                // as soon as they run.
                _migrationPackage = new MigrationPackage(MigrationPackageDirectory, MigrationPackageName, AppendDateTime);
            }

            // Handlers are attached before RunWorkerAsync so no event is missed. The worker
            // reports progress and accepts cancellation, which the dialogs and the progress window
            // both use.
            bw.DoWork += new DoWorkEventHandler(MigrateBackground);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(MigrateCompleted);
            bw.ProgressChanged += new ProgressChangedEventHandler(MigrateProgressChanged);

            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;

            // Starts the work before the dialog opens. ShowDialog then runs a nested message loop,
            // so progress and completion events still reach the UI thread while this method waits.
            bw.RunWorkerAsync(ma);

            _progressWindow.Owner = _mainWindow;
            // A false result means the dialog ended without confirmation, so cancellation is
            // requested. The worker checks CancellationPending only between its stages and in the
            // tree walk, so a stage already running continues.
            if (_progressWindow.ShowDialog() == false)
            {
                bw.CancelAsync();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread with the MigrationArgs built in Migrate. It clears the
        /// per-run state, collects items from the tree, waits for extraction, orders the items and
        /// shows any issues for confirmation. It then previews, saves a package or writes to the
        /// target, and disconnects both servers at the end. Success puts the args in Result and
        /// failure puts a RenneNia.Error there.
        /// </summary>
        private void MigrateBackground(object sender, DoWorkEventArgs eargs)
         {
            if (Utils.IsTrialExpired()) { return; }
            // Clears state left from an earlier run of the same job, so objects claimed then do
            // not block extraction now.
            _migrationItemHashCodes.Clear();
            _objectsInProgress.Clear();

            // The shared list that AddMigrationItem fills with started tasks when extraction is
            // asynchronous.
            tasks.Clear();

            BackgroundWorker worker = (BackgroundWorker)sender;
            MigrationArgs args = eargs.Argument as MigrationArgs;
            try
            {
                // Selected mode adds the root and the chosen children; every other mode walks the
                // whole subtree under the root.
                if (args.TreeItemSelection == SelectionType.Selected)
                {
                    AddMigrationItemsSelected(args, _toSource, worker);
                }
                else
                {
                    AddMigrationItemRecursive(args, args.RootTreeItem, _toSource, worker);
                }

                // Extraction tasks started asynchronously must finish before the items are ordered
                // and counted.
                Task.WaitAll(tasks.ToArray());
                // Cleared so the finished extraction tasks are not waited on again in a later
                // stage.
                tasks.Clear();

                if (_migrationItems != null)
                {
                    // The items are ordered into two phases: deletes in dependency order, then
                    // copies and updates in the reverse dependency order. Ignore items are
                    // dropped.
                    _migrationItems = OrderMigrationItems();
                }

                // An empty collection ends in a message and cancellation. The later stages still
                // run through, but find CancellationPending set and write nothing.
                if (_migrationItems.Count == 0)
                {
                    // Message boxes must run on the UI thread, so they are sent through the
                    // dispatcher.
                    _mainWindow.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show("There are no objects selected for migration.");
                        // Setting Cancel inside the dialog callback still lets CancellationPending
                        // block the migrate steps below.
                        eargs.Cancel = true;
                        worker.CancelAsync();
                        return;
                    });
                }

                // Issues are attached to items by AddMigrationItem, and in practice come from the
                // member type and orphan check in PreprocessMemberDefns.
                List<MigrationIssue> issues = new List<MigrationIssue>();
                foreach (MigrationItem migrationItem in _migrationItems)
                {
                    if (migrationItem.MigrationIssues != null && migrationItem.MigrationIssues.Count > 0)
                    {
                        issues.AddRange(migrationItem.MigrationIssues);
                    }
                }
                if (issues.Count > 0)
                {
                    // Invoke is synchronous, so this worker waits until the issues window is
                    // closed and nothing is written while the user decides.
                    _mainWindow.Dispatcher.Invoke(() =>
                    {
                        bool? isOkToContinue = new MigrateIssuesWindow(issues)
                        {
                            Owner = _mainWindow,
                            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                        }.ShowDialog();

                        // Closing the issues window without confirming counts as a refusal, the
                        // same as choosing No.
                        if (!isOkToContinue.HasValue || (isOkToContinue.Value == false))
                        {
                            eargs.Cancel = true;
                            worker.CancelAsync();
                            return;
                        }
                    });
                }

                if (!worker.CancellationPending)
                {
                    // A package file always gets a preview report as well, and the report is
                    // stored with the package arguments.
                    if (args.Preview == true || OutputToMigrationPackageFile)
                    {
                        // A progress value of 0 changes only the status text; the bar does not
                        // move.
                        worker.ReportProgress(0, new RenneNia.ProgressInfo("Generating migrate preview report"));
                        // The report content is stored on args, where MigrateCompleted picks it up
                        // to fill the preview window.
                        GenerateMigratePreviewReport(args);
                    }

                    // A real run either saves the package or writes to the target, never both; a
                    // preview reaches neither branch.
                    if (args.Preview == false && OutputToMigrationPackageFile == true)
                    {
                        worker.ReportProgress(0, new RenneNia.ProgressInfo("Saving Migration Package"));
                        SaveMigrationPackage(args, worker);
                    }
                    else if (args.Preview == false && OutputToMigrationPackageFile == false)
                    {
                        worker.ReportProgress(0, new RenneNia.ProgressInfo("Migrating items to " + args.ToServer.Name));
                        System.Diagnostics.Stopwatch s = new System.Diagnostics.Stopwatch();
                        s.Start();
                        // Writes every ordered item to the target, either in parallel task groups
                        // or one item at a time, depending on the same setting that controls
                        // asynchronous extraction.
                        ProcessMigrationItems(args, worker);
                        s.Stop();
                    }
                }

                // MigrateCompleted reads this only when the run was not cancelled.
                eargs.Result = args;
            }
            catch (Exception e)
            {
                RendaTro.Log.WriteToErrorLog(e);
                // The exception is logged and handed back as an Error built from an empty string,
                // its message text and the exception itself; MigrateCompleted shows its Message
                // and Details.
                eargs.Result = new RenneNia.Error(string.Empty, Utils.GetExceptionMessage(e), e);
            }
            finally
            {
                // Both servers are disconnected on every exit path, including errors and
                // cancellation.
                if (args.ToServer != null)
                    {
                        // Disconnect steps only change the status text, so the bar is not moved by
                        // them.
                        worker.ReportProgress(0, new RenneNia.ProgressInfo("Disconnecting from " + args.ToServer.Name));
                        args.ToServer.Disconnect();
                }
                if (args.FromServer != null)
                {
                    worker.ReportProgress(0, new RenneNia.ProgressInfo("Disconnecting from " + args.FromServer.Name));
                    args.FromServer.Disconnect();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread after MigrateBackground ends, whatever the outcome. It resets the
        /// shared run state, closes the progress window so the waiting Migrate call returns, drops
        /// dependency definitions, and then reports according to the outcome. A confirmed preview
        /// starts a new Migrate call from inside this handler.
        /// </summary>
        private void MigrateCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Utils.IsTrialExpired()) { return; }

            // Both sets are cleared at the end of a run as well as at its start.
            _objectsInProgress.Clear();
            _migrationItemHashCodes.Clear();

            if (_progressWindow != null)
            {
                // Closing the window ends the modal loop in Migrate, which then returns to its
                // caller.
                _progressWindow.Close();
            }
            _progressWindow = null;

            // Dependency definitions attached to shared references during writing are dropped
            // after every run, so a later run builds them again from its own items.
            foreach (MigrationItem migrationItem in _migrationItems)
            {
                if (migrationItem.TreeItem != null && migrationItem.TreeItem.Reference != null)
                {
                    migrationItem.TreeItem.Reference.DependencyCompareDefn = null;
                }
            }

            // Result must not be read on a cancelled run, because RunWorkerCompletedEventArgs
            // throws when Result is read in that case. A cancelled run therefore gets no result
            // message, only the log close below.
            if (!e.Cancelled)
            {
                // MigrationArgs in Result means success. A RenneNia.Error means the background work
                // failed.
                if (e.Result is MigrationArgs)
                {
                    MigrationArgs args = e.Result as MigrationArgs;
                    // A real migration to the target. Import errors take priority, and the warning
                    // flag only changes the wording of the success message.
                    if (args.Preview == false && OutputToMigrationPackageFile == false)
                    {
                        if (ImportErrorList != null && ImportErrorList.Count > 0)
                        {
                            // The report window is created and filled here; no completion message
                            // box appears from this method when there are errors.
                            ReportWindow reportWindow = new ReportWindow("Migration Error Report");
                            reportWindow.ShowReport(ImportErrorList);
                        }
                        else
                        {
                            if (_hasWarnings) MessageBox.Show("Operation completed (with warnings)");
                            else MessageBox.Show("Operation completed");
                        }

                        foreach (MigrationItem migrationItem in _migrationItems)
                        {
                            if (migrationItem.TreeItem != null)
                            {
                                // Migrate permissions for each migrated node are recomputed
                                // against the main window's current source and destination
                                // connections.
                                migrationItem.TreeItem.SetMigrateActionPermissions(_mainWindow.SourceConnection, _mainWindow.DestinationConnection, false);
                            }
                        }
                        // After migrating highlighted or selected items, their action is reset to
                        // Ignore so a second run does not repeat them.
                        if (args.TreeItemSelection == SelectionType.Highlighted
                            || args.TreeItemSelection == SelectionType.Selected)
                        {
                            // Checked mode keeps each node's action after the run, so a checked
                            // tree can be migrated again as it stands.
                            foreach (MigrationItem migrationItem in _migrationItems)
                            {
                                if (migrationItem.TreeItem != null)
                                {
                                    migrationItem.TreeItem.SetMigrateAction(MigrateActionType.Ignore, false, MigrateActionSetterType.ContextMenuMigrate);
                                }
                            }
                        }
                    }
                    else if (args.Preview == true || (OutputToMigrationPackageFile == true && MessageBox.Show("Migration Package created. View Migrate Preview Report?", "Migration Package", MessageBoxButton.YesNo) == MessageBoxResult.Yes))
                    {
                        // The window is filled from the PreviewDocumentContent that
                        // GenerateMigratePreviewReport stored on args.
                        MigrateReportWindow migrateReport = new MigrateReportWindow();
                        migrateReport.HeaderLabel.Content = "Migrate Preview";
                        if (OutputToMigrationPackageFile == true)
                        {
                            // The package is already written, so the report is shown without its
                            // Migrate button and cannot start a migration.
                            migrateReport.MigrateButton.Visibility = Visibility.Collapsed;
                        }
                        RadDocument document = new RadDocument();
                        BuildMigrationReport(args, ref document);
                        migrateReport.ContentTextBox.Document = document;

                        // The preview's items are discarded, so the real run started below
                        // collects into an empty collection.
                        _migrationItems = new BlockingCollection<MigrationItem>();

                        migrateReport.Owner = _mainWindow;
                        // ShowDialog returns true only when the report window confirmed; false or
                        // null ends the handler without migrating.
                        bool? isOkToContinue = migrateReport.ShowDialog();
                        // Confirming the preview runs the real migration again with preview off
                        // and the same connections.
                        if (isOkToContinue == true)
                        {
                            try
                            {
                                // The real run reuses the connections of the preview's server
                                // objects, the same root and the same direction. Its own progress
                                // window opens modally from inside this handler, and any failure
                                // is shown here instead of propagating.
                                Migrate(args.RootTreeItem, _toSource, args.ToServer.Connection, args.FromServer != null ? args.FromServer.Connection : null, false);
                            }
                            catch (Exception ex)
                            {
                                RendaTro.Log.WriteToErrorLog(ex);
                                MessageBox.Show("Migration report failed." + System.Environment.NewLine + Utils.GetExceptionMessage(ex), "Migration report");
                            }
                        }
                    }
                }
                else if (e.Result is RenneNia.Error)
                {
                    RenneNia.Error error = e.Result as RenneNia.Error;
                    // Message and details are joined with a space in a single message box.
                    MessageBox.Show(error.Message + " " + error.Details);
                }
            }

            // The log is closed here, after all writes from the background tasks are done.
            if (Properties.Settings.Default.MigrationLoggingEnabled)
            {
                // Closing only when logging is enabled matches the opening in Migrate.
                MigrateLog.CloseMigrationLog();
            }
        }

        /// <summary>
        /// Runs on the UI thread once for each ReportProgress call made by the worker or the tasks.
        /// </summary>
        private void MigrateProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (Utils.IsTrialExpired()) { return; }
            try
            {
                // A report without a ProgressInfo, or one that arrives after the window field was
                // cleared, throws inside this try and is dropped by the empty catch.
                RenneNia.ProgressInfo progressInfo = e.UserState as RenneNia.ProgressInfo;
                // ProgressPercentage is used only as a flag. Any value above 0 advances the bar
                // one step, while 0 only replaces the status text, so "Disconnecting" and similar
                // messages never move the bar.
                if (progressInfo.ProgressEvent == RenneNia.ProgressInfo.ProgressEventType.NumStepsReceived)
                {
                    // A NumStepsReceived report replaces the bar size set in Migrate with the step
                    // count it carries.
                    _progressWindow.SetProgressBarSize(progressInfo.NumSteps);
                }
                else if (e.ProgressPercentage > 0)
                {
                    _progressWindow.NextStep(progressInfo.Status);
                }
                else
                {
                    _progressWindow.UpdateStatus(progressInfo.Status);
                }
            }
            catch { }
        }

        /// <summary>
        /// Walks the subtree depth-first, offering each node's definition before its children's.
        /// Duplicates are not removed, so a base definition shared by two nodes is added once per
        /// node.
        /// </summary>
        public void PopulateCompareDefnsRecursive(TreeItem treeItem, SelectionType treeItemSelection)
        {
            if (Utils.IsTrialExpired()) { return; }
            // In Checked mode, only checked or custom-export nodes are taken. In other modes every
            // node is tried, and PopulateCompareDefn filters them further.
            if (treeItemSelection == SelectionType.Checked)
            {
                // In Checked mode a node qualifies when it is checked or part of a custom export,
                // and then still has to pass PopulateCompareDefn's own filter.
                if (treeItem.Checked == true
                    || (treeItem.IsIncludedInCustomExport(this) == true))
                {
                    PopulateCompareDefn(treeItem);
                }
            }
            else
            {
                PopulateCompareDefn(treeItem);
            }

            if (treeItem.TreeItems != null)
            {
                foreach (TreeItem childTreeItem in treeItem.TreeItems)
                {
                    // Children are walked whether or not their parent qualified.
                    PopulateCompareDefnsRecursive(childTreeItem, treeItemSelection);
                }
            }
        }

        /// <summary>
        /// Filters with the job's MigrateSelection, not with the selection passed to the recursive
        /// caller.
        /// </summary>
        private void PopulateCompareDefn(TreeItem treeItem)
        {
            if (Utils.IsTrialExpired()) { return; }
            // Group nodes and nodes with no migrate action never add a definition.
            if (!treeItem.IsGroup() && treeItem.HasMigrateAction()
                && treeItem.IsIncludedInExport(this.MigrateSelection, this))
            {
                // The base definition is added as it is, without setting its MigrateAction.
                CompareDefns.Add(treeItem.BaseCompareDefn);
            }
        }

        /// <summary>
        /// Builds the preview into two sections of the passed document: a header paragraph, then a
        /// one-column fixed-layout table with a grey heading row and one banded row per report
        /// line, followed by an empty paragraph. The document reference is only added to, not
        /// replaced.
        /// </summary>
        private void BuildMigrationReport(MigrationArgs migrationArgs, ref RadDocument document)
        {
            if (Utils.IsTrialExpired()) { return; }

            Section currentSection = new Section();
            Paragraph paragraph = new Paragraph();
            paragraph.TextAlignment = RadTextAlignment.Left;
            // The header text holds the report title and the generation time built in
            // GenerateMigratePreviewReport.
            Span span = new Span(migrationArgs.PreviewDocumentContent.Header);
            paragraph.Inlines.Add(span);
            currentSection.Blocks.Add(paragraph);
            Section section = new Section();

            Table table = new Table();
            table.LayoutMode = TableLayoutMode.Fixed;

            TableRow tableRow = new TableRow();
            TableCell tableCell1 = new TableCell();
            // The heading row is a mid grey, darker than the light grey used on alternate body
            // rows.
            tableCell1.Background = Color.FromRgb(192, 192, 192);
            Paragraph tableParagraph1 = new Paragraph();
            tableParagraph1.FontSize = 12;
            Span tableSpan1 = new Span(migrationArgs.PreviewDocumentContent.TableHeader);
            tableSpan1.FontSize = 12;
            tableParagraph1.Inlines.Add(tableSpan1);
            tableCell1.Blocks.Add(tableParagraph1);
            tableRow.Cells.Add(tableCell1);
            table.Rows.Add(tableRow);
            bool colorBanding = false;

            // One row per report line; when there were no items the single "No migration actions
            // to perform" line still forms a row.
            foreach (string item in migrationArgs.PreviewDocumentContent.ReportLineItems)
            {
                TableRow tableRowItem = new TableRow();
                TableCell bodyTableCell = new TableCell();
                // Rows alternate between light grey and white, starting with white for the first
                // item row.
                if (colorBanding)
                {
                    bodyTableCell.Background = Color.FromRgb(224, 224, 224);
                }
                else
                {
                    bodyTableCell.Background = Color.FromRgb(255, 255, 255);
                }
                colorBanding = !colorBanding;
                Paragraph bodyTableParagraph = new Paragraph();
                bodyTableParagraph.FontSize = 8;
                Span bodyTableSpan = new Span(item);
                bodyTableSpan.FontSize = 10;
                bodyTableParagraph.Inlines.Add(bodyTableSpan);
                bodyTableCell.Blocks.Add(bodyTableParagraph);
                tableRowItem.Cells.Add(bodyTableCell);
                table.Rows.Add(tableRowItem);
            }
            section.Blocks.Add(table);

            section.Blocks.Add(new Paragraph());
            document.Sections.Add(currentSection);
            document.Sections.Add(section);
        }
        /// <summary>
        /// Compares a dimension's target members with its source members. Target members are
        /// matched to source members by ID; a type change becomes an error issue, and a target leaf
        /// with no source match is added to orphans and reported as a warning. Target
        /// consolidations missing from the source are ignored. Returns the issue list, empty when
        /// either side has no lookup.
        /// </summary>
        private List<MigrationIssue> PreprocessMemberDefns(CompareTM1MemberDefns srcCompareDefn, CompareTM1MemberDefns dstCompareDefn, MigrationArgs args, ref List<ESMember> orphans)
        {
            List<MigrationIssue> issues = new List<MigrationIssue>();
            // No issues are reported when either side has no member lookup.
            if (srcCompareDefn == null || dstCompareDefn == null || srcCompareDefn.MemberLookup == null || dstCompareDefn.MemberLookup == null)
            {
                return issues;
            }
            string dimName = dstCompareDefn.DimName;
            MigrationIssue currentIssue = null;
            foreach (string dstMemberName in dstCompareDefn.MemberLookup.Keys)
            {
                ESMember dstMember = (ESMember)dstCompareDefn.MemberLookup[dstMemberName];
                // Members are matched across servers by element ID. A type change is always an
                // error, and it is marked as data loss when it moves between numeric, string and
                // consolidated in the listed ways.
                if (srcCompareDefn.MemberLookup.ContainsKey(dstMember.ID))
                {
                    ESMember srcMember = (ESMember)srcCompareDefn.MemberLookup[dstMember.ID];
                    if (srcMember.Type != dstMember.Type)
                    {
                        currentIssue = new MigrationIssue();
                        currentIssue.IsError = true;
                        currentIssue.ObjectDescription = "Dimension Member";
                        currentIssue.ObjectName = dimName;
                        // For element 'Jan' that is Numeric on the source and String on the
                        // target, the message reads "Element 'Jan' in dimension Period is Numeric
                        // in A but String in B. " before any data-loss sentence.
                        currentIssue.Message = "Element '"+ dstMember.ID + "' in dimension " + dimName + " is " + (srcMember.Type).ToString() + " in " + args.FromServer.Name + " but " + (dstMember.Type).ToString() + " in " + args.ToServer.Name + ". ";
                        // In effect this flags numeric to string and back, and any consolidated
                        // source element that is a leaf on the target. A source Numeric element
                        // that is String on the target is data loss, while a source Numeric
                        // element that is Consolidated on the target stays an error without the
                        // data-loss flag.
                        if ((srcMember.Type == ESMemberType.Numeric && dstMember.Type == ESMemberType.String)
                            || (srcMember.Type == ESMemberType.String && dstMember.Type == ESMemberType.Numeric)
                            || (srcMember.Type == ESMemberType.Consolidated && dstMember.Type != ESMemberType.Consolidated)
                            || (srcMember.Type == ESMemberType.Consolidated && dstMember.Type == ESMemberType.Numeric)
                            || (dstMember.Type == ESMemberType.Numeric && srcMember.Type == ESMemberType.Consolidated)
                            || (dstMember.Type == ESMemberType.String && srcMember.Type == ESMemberType.Consolidated)
                            )
                        {
                            currentIssue.Message += "Data loss may occur if you continue with this operation.";
                            currentIssue.WillCauseDataLoss = true;
                        }
                        issues.Add(currentIssue);
                    }
                }
                else if (dstMember.Level == 0)
                {
                    // Only leaves are orphaned. The list goes back to AddMigrationItem, which may
                    // blank their attributes and appends them to the source member list.
                    orphans.Add(dstMember);

                    currentIssue = new MigrationIssue();
                    // Orphan issues are warnings, not errors, in the issues dialog.
                    currentIssue.IsError = false;
                    currentIssue.ObjectDescription = "Dimension Member";
                    currentIssue.ObjectName = dimName;
                    currentIssue.Message = "Element '" + dstMember.ID + "' is not in " + args.FromServer.Name + " and will be orphaned in " + args.ToServer.Name;
                    issues.Add(currentIssue);
                }
            }
            return issues;
        }

        /// <summary>
        /// Picks the snapshot side whose server name matches the source server and tags it with the
        /// node's action. The definition object is changed in place, so the action set here is also
        /// seen by every other holder of that object.
        /// </summary>
        private CompareDefn GetCompareDefnFromSnapshot(TreeItem treeItem, MigrationArgs migrationArgs)
        {
            CompareDefn compareDefn = null;
            // The snapshot side is chosen by matching the server name. A missing side-specific
            // definition falls back to the base definition, and if neither server name matches,
            // null is returned.
            if (treeItem.SourceServer.Name == migrationArgs.FromServer.Name)
            {
                compareDefn = treeItem.SourceCompareDefn;
                if (compareDefn == null) { compareDefn = treeItem.BaseCompareDefn; }
                compareDefn.MigrateAction = treeItem.MigrateAction;
            }
            else if (treeItem.DestinationServer.Name == migrationArgs.FromServer.Name)
            {
                compareDefn = treeItem.DestinationCompareDefn;
                if (compareDefn == null) { compareDefn = treeItem.BaseCompareDefn; }
                compareDefn.MigrateAction = treeItem.MigrateAction;
            }
            return compareDefn;

        }
        /// <summary>
        /// Reads the shared in-progress set under its lock, because extraction tasks may run in
        /// parallel.
        /// </summary>
        private bool IsObjectAdded(int hashCode)
        {
            bool isAdded = false;
            lock (_objectsInProgressLock)
            {
                isAdded = _objectsInProgress.ContainsKey(hashCode);
            }
            return isAdded;
        }

        /// <summary>
        /// Checks and records the key in one step under the lock, so only the first of several
        /// parallel tasks gets true.
        /// </summary>
        private bool TryClaimObject(int hashCode)
        {
            lock (_objectsInProgressLock)
            {
                if (_objectsInProgress.ContainsKey(hashCode))
                {
                    return false;
                }
                // The stored value is null; only the key matters, and ContainsKey finds a key
                // whatever its value.
                _objectsInProgress[hashCode] = null;
                return true;
            }
        }

        /// <summary>
        /// The default hierarchy is the one whose name equals its dimension's name.
        /// </summary>
        private TreeItem FindDefaultHierarchyItem(TreeItem treeItem)
        {
            if (treeItem != null)
            {
                // Returns null when the node has no dimension ancestor or that dimension has no
                // hierarchy of the same name.
                TreeItem dimNode = treeItem.FirstParentOfType(ObjectType.Dimension);
                if (dimNode != null)
                {
                    List<TreeItem> hierarchyList = dimNode.FindChildTreeItemsByObjectType(ObjectType.Hierarchy, true);
                    return hierarchyList.FirstOrDefault(item => item.Name == dimNode.Name);
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a parent object as a migration item only when the target lacks it and no other task
        /// has claimed it yet. The claim uses the same in-progress set as AddMigrationItem.
        /// </summary>
        private void AddItemIfMissing(TreeItem treeItem, TM1Server server, MigrationArgs args)
        {
            // The existence check asks the target server on each call, and a parent already
            // present there is not added.
            if (treeItem != null && !server.ObjectExistsOnServer(treeItem))
            {
                int hashCode = treeItem.Reference.GetHashCode();
                // The claim uses the parent's reference hash, so a parent that is also chosen
                // directly in the tree is extracted once, by whichever task claims it first.
                if (TryClaimObject(hashCode))
                {
                    // The definition is read from the source with the passed args, whose
                    // MigrateAction the callers set to Copy, and that action is then stamped on
                    // the result.
                    CompareDefn compareDefn = args.FromServer.GetCompareDefn(treeItem, args);
                    compareDefn.MigrateAction = args.MigrateAction;
                    // Parent items skip the attribute hash check and carry no issues.
                    MigrationItem migrationItem = new MigrationItem(compareDefn, RelationshipType.None, null, treeItem);
                    _migrationItems.Add(migrationItem);
                    if (OutputToMigrationPackageFile)
                    {
                        _migrationPackage.CompareDefns.Add(compareDefn);
                    }
                    lock (_objectsInProgressLock)
                    {
                        _objectsInProgress[hashCode] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Flags collected per dimension or cube name while the delete and copy groups are built.
        /// Later groups use them to skip work that a broader operation already covers.
        /// </summary>
        private struct MigrationContext
        {
            /// <summary>
            /// Keyed by the base dimension name. Set when a whole }ElementAttributes_ dimension, or
            /// members or hierarchies inside it, are deleted, and read to drop single attribute
            /// deletes for that dimension.
            /// </summary>
            public bool DeletingAllAttributes { get; set; }
            public bool CopyingAllAttributes { get; set; }
            public bool CopyingAnyAttributes { get; set; }
            public bool CopyingAnyHierarchies { get; set; }
            public bool CopyingAnySubsets { get; set; }
            public bool CopyingAnyViews { get; set; }
            /// <summary>
            /// Set for a dimension or cube deleted whole. For a control dimension the key is its
            /// full control name, and for a real dimension or cube its plain name.
            /// </summary>
            public bool DeletingObject { get; set; }
            /// <summary>
            /// Saved under the control dimension's full name when hierarchies of an
            /// }ElementAttributes_ dimension are deleted, and read by the subset delete group.
            /// </summary>
            public bool DeletingAllHierarchies { get; set; }
            public bool DeletingAllMembers { get; set; }
        }

        /// <summary>
        /// Deleting and ControlObjects must match exactly. Prefixes keep only matching names, or
        /// drop them when ExcludeByPrefix is true. An empty Prefixes list applies no prefix test.
        /// </summary>
        private struct MigrationItemFilter
        {
            /// <summary>
            /// The default false selects items whose action is not Delete, so a filter that sets
            /// only ControlObjects, as in several copy groups, picks copies and updates.
            /// </summary>
            public bool Deleting;
            /// <summary>
            /// The default false keeps only names without a leading "}", so an empty filter means
            /// non-control items that are not being deleted.
            /// </summary>
            public bool ControlObjects;
            /// <summary>
            /// Has an effect only when Prefixes holds at least one entry.
            /// </summary>
            public bool ExcludeByPrefix;
            public string[] Prefixes;
        }
        /// <summary>
        /// Wraps the work for one tree node in a task: skip by reference claim and filters, take
        /// the tree's definition for previews and deletes or read it from the source, extract and
        /// clear view data, add missing parents, check member orphans, then add MigrationItems.
        /// Errors stay inside the task and go to the log and ImportErrorList. The task is started
        /// for joining later or run inline, per settings.
        /// </summary>
        private void AddMigrationItem(MigrationArgs migrationArgs, TreeItem treeItem, bool toSource, BackgroundWorker worker)
        {
            // Hidden nodes are skipped before a task exists, though the recursive caller still
            // visits their children.
            if (!treeItem.IsVisible) return;

            Task t = new Task(() =>
            {
                if (Utils.IsTrialExpired()) { return; }

                // The hash of the shared Reference is the dedupe key. The same object can be
                // reached through several tree nodes or parallel tasks, and only the first one
                // continues.
                int hashCode = treeItem.Reference.GetHashCode();
                // A quick test without claiming. TryClaimObject below repeats it atomically, so
                // this only saves running the remaining filters for objects already taken.
                if (IsObjectAdded(hashCode))
                {
                    return;
                }
                // Group parent nodes only organise the tree and carry no object of their own.
                if (treeItem.Group == GroupType.Parent)
                {
                    return;
                }

                // Nodes with no migrate action chosen are not migrated.
                if (!treeItem.HasMigrateAction())
                {
                    return;
                }

                // The node must also be included for the job's selection mode; IsIncludedInExport
                // receives the mode and the job.
                if (!treeItem.IsIncludedInExport(MigrateSelection, this))
                {
                    return;
                }

                // The key is claimed before the slow extraction work starts, so a task that
                // checks later skips this object.
                if (!TryClaimObject(hashCode))
                {
                    return;
                }
                // Stays null unless the member orphan check runs, and items receive whatever it
                // holds at the time they are built.
                List<MigrationIssue> currentIssues = null;
                // Gathers every failure for this node, from clearing, reading or exceptions; the
                // finally block writes them out once.
                List<KeyValuePair<string, string>> errorInfo = new List<KeyValuePair<string, string>>();
                try
                {
                    CompareDefn compareDefn = null;
                    // A preview never contacts the source. It reuses the definition already held
                    // by the tree item and only tags it with the chosen action.
                    if (migrationArgs.Preview)
                    {
                        // A preview item takes its action from the node and needs no source
                        // server.
                        compareDefn = treeItem.BaseCompareDefn;
                        compareDefn.MigrateAction = treeItem.MigrateAction;
                        MigrationItem migrationItem = new MigrationItem(compareDefn, RelationshipType.None, null, treeItem);
                        _migrationItems.Add(migrationItem);
                    }
                    else if (!migrationArgs.Preview)
                    {
                        if (!OutputToMigrationPackageFile)
                        {
                            // Stale comparison results are cleared for a live migration only. A
                            // package-only run leaves the tree as it was.
                            MainWindow.ClearComparisonResults(treeItem);
                        }

                        // Deletes are built from the tree's base definition and never read the
                        // source, so they work without a source server.
                        if (treeItem.MigrateAction == MigrateActionType.Delete)
                        {
                            worker.ReportProgress(0, new RenneNia.ProgressInfo("Getting definition for " + treeItem.GetDescriptiveName()));
                            compareDefn = treeItem.BaseCompareDefn;
                            compareDefn.MigrateAction = treeItem.MigrateAction;
                            // A deleted application needs its folder path and type, because the
                            // delete groups order folders by the depth of that path.
                            if (compareDefn.ObjectDefn is CompareTM1ApplicationDefn)
                            {
                                ((CompareTM1ApplicationDefn)compareDefn.ObjectDefn).TM1Path = GetTM1Path(treeItem);
                                // Only a Folder node changes the application type; other
                                // application nodes keep the type already on their definition.
                                if (treeItem.Object == ObjectType.Folder)
                                {
                                    ((CompareTM1ApplicationDefn)compareDefn.ObjectDefn).ApplicationTypeEnum = ESApplicationType.Folder;
                                }
                            }
                        }
                        else if (treeItem.MigrateAction != MigrateActionType.Delete)
                        {
                            if (treeItem.Object == ObjectType.ViewData)
                            {
                                // The node's source-side definition is used as a view-data
                                // definition; it names the view, the view to clear and the stored
                                // results.
                                CompareViewDataDefn vdd = treeItem.SourceCompareDefn as CompareViewDataDefn;
                                string warningInfo = string.Empty;
                                CompareTM1ViewDefn viewDefn = null;
                                // A fresh view definition can be read only from a live TM1 source;
                                // snapshot and package sources keep the stored one.
                                if (migrationArgs.FromServer is TM1Server)
                                {
                                    TM1Server fromTM1Server = migrationArgs.FromServer as TM1Server;
                                    try
                                    {
                                        TreeItem cube = treeItem.FirstParentOfType(ObjectType.Cube);
                                        if (cube != null)
                                        {
                                            // The view is looked up by name under the first Views
                                            // container of the cube, and its definition is read
                                            // only when the view exists on the source.
                                            List<TreeItem> viewList = cube.FindChildTreeItemsByObjectType(ObjectType.Views);
                                            if (viewList != null && viewList.Count > 0)
                                            {
                                                TreeItem viewItem = viewList.First().FindChildTreeItemByName(vdd.ViewName);
                                                if (viewItem != null)
                                                {
                                                    if (fromTM1Server.ObjectExistsOnServer(viewItem))
                                                    {
                                                        viewDefn = fromTM1Server.GetViewDefn(vdd, migrationArgs);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        RendaTro.Log.WriteToErrorLog(ex);
                                        // Extraction continues with the stored definition; the
                                        // warning is put on the node further down and also logged.
                                        warningInfo = "Could not get updated view definition for [" + vdd.ViewName + "]. View data object uses definition from time of creation.";
                                    }
                                }
                                // If no fresh view definition could be read, the definition stored
                                // when the view-data object was created is used instead.
                                viewDefn = viewDefn ?? vdd.ViewDefn;

                                // view carries the data that will be written; visualView is the
                                // cleaned copy that only package runs keep.
                                ESView view = null;
                                ESView visualView = null;

                                CompareTM1ViewDefn visualViewDefn = null;

                                if (viewDefn != null)
                                {
                                    if (migrationArgs.FromServer is TM1Server)
                                    {
                                        // A copy is taken before PrepareViewDefn changes viewDefn,
                                        // so the package can also hold a view shaped as the user
                                        // saw it. This happens only when drill-to-detail is off.
                                        if (OutputToMigrationPackageFile && !vdd.DrillToDetailOnCompare)
                                        {
                                            visualViewDefn = RenneNia.JavaScriptSerializerExtensions.Clone(viewDefn);
                                        }
                                        // The large-view flags are passed by reference, so values
                                        // the method sets stay in the fields and apply to later
                                        // views in the same run.
                                        Utils.PrepareViewDefn(viewDefn, treeItem.Name, migrationArgs.FromServer as TM1Server, true, ref _suppressLargeViewMessages, ref _processLargeView);
                                    }
                                    // Cancel is disabled while view data is read. It is enabled
                                    // again only after extraction completes below.
                                    _mainWindow.Dispatcher.Invoke(() =>
                                    {
                                        // Invoke returns only after the UI thread has disabled the
                                        // button.
                                        _progressWindow.SetCancelEnabled(false);
                                    });

                                    CompareTM1ViewDefn viewToClearDefn = null;
                                    // Clearing happens only for a live TM1 target outside package
                                    // runs, and only when the view-data object names a view to
                                    // clear.
                                    if (!OutputToMigrationPackageFile
                                        && !string.IsNullOrEmpty(vdd.ViewToClear)
                                        && migrationArgs.ToServer is TM1Server)
                                    {
                                        TM1Server toTM1Server = migrationArgs.ToServer as TM1Server;
                                        worker.ReportProgress(0, new RenneNia.ProgressInfo("Clearing " + vdd.ViewToClear + " on " + migrationArgs.ToServer.Name));
                                        // Stays false unless the cube exists on the target, which
                                        // blocks creating, zeroing and deleting the temporary
                                        // view.
                                        bool clearable = false;
                                        TreeItem cube = null;
                                        try
                                        {
                                            cube = treeItem.FirstParentOfType(ObjectType.Cube);
                                            if (cube != null)
                                            {
                                                List<TreeItem> viewList = cube.FindChildTreeItemsByObjectType(ObjectType.Views);
                                                if (viewList != null && viewList.Count > 0)
                                                {
                                                    TreeItem viewItem = viewList.First().FindChildTreeItemByName(vdd.ViewToClear);
                                                    if (viewItem != null)
                                                    {
                                                        if (toTM1Server.ObjectExistsOnServer(viewItem))
                                                        {
                                                            // The target's current definition of the view to
                                                            // clear is read only when that view exists on the
                                                            // target.
                                                            viewToClearDefn = toTM1Server.GetViewDefn(vdd, migrationArgs, false);
                                                        }
                                                    }
                                                }
                                                clearable = toTM1Server.ObjectExistsOnServer(cube);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            RendaTro.Log.WriteToErrorLog(ex);
                                            if (!string.IsNullOrEmpty(warningInfo))
                                            {
                                                warningInfo += Environment.NewLine;
                                            }
                                            // Warnings from the two reads are joined on separate
                                            // lines.
                                            warningInfo += "Could not get updated view definition to clear [" + vdd.ViewToClear + "]. View data object uses definition from time of creation.";
                                        }
                                        // When no fresh definition came back, the clear definition
                                        // stored at creation time is used.
                                        viewToClearDefn = viewToClearDefn ?? vdd.ViewToClearDefn;

                                        RenneNia.Error error = new RenneNia.Error();
                                        // The temporary view name has one-second resolution, for
                                        // example "temp" followed by yyyyMMddHHmmss.
                                        string tempViewName = "temp" + System.DateTime.Now.ToString("yyyyMMddHHmmss");
                                        // The clearing view is created under the temporary name on
                                        // the target. The zero-out then works on a copy of the
                                        // definition and not on a view the user owns.
                                        if (viewToClearDefn != null && clearable)
                                        {
                                            // Dimension definitions are prepared first, and the
                                            // view name is then replaced with the temporary name.
                                            Utils.PrepareDimensionDefns(viewToClearDefn, true);
                                            viewToClearDefn.ViewName = tempViewName;
                                            // The same error object is passed by reference to the
                                            // create, zero-out and delete calls.
                                            toTM1Server.TM1APINetManager.TM1ViewCreateByDefn(TM1Server.ConvertToESViewDefn(viewToClearDefn), ref error, false);
                                        }
                                        if (clearable)
                                        {
                                            // Zero-out runs only when creating the temporary view
                                            // reported no error. The delete below runs whenever
                                            // the cube exists, so a half-created temporary view is
                                            // still removed.
                                            if (string.IsNullOrEmpty(error.Message))
                                            {
                                                if (error.ErrorList == null || error.ErrorList.Count == 0)
                                                {
                                                    // The zero-out is applied through the temporary
                                                    // view, which carries the clear definition's cube
                                                    // and selections.
                                                    toTM1Server.TM1APINetManager.TM1ViewZeroOut(viewToClearDefn.CubeName, tempViewName, ref error, false);
                                                }
                                            }
                                            toTM1Server.TM1APINetManager.TM1ViewDelete(viewToClearDefn.CubeName, tempViewName, ref error, false);
                                        }

                                        // Failures while clearing are collected into errorInfo and
                                        // reported through the finally block. They do not stop the
                                        // extraction that follows.
                                        if (error != null)
                                        {
                                            // The top-level message and each listed error become
                                            // separate entries under the node's name.
                                            if (!string.IsNullOrEmpty(error.Message))
                                            {
                                                errorInfo.Add(new KeyValuePair<string, string>(treeItem.GetDescriptiveName(), error.Message));
                                            }
                                            if (error.ErrorList != null && error.ErrorList.Count > 0)
                                            {
                                                foreach (RenneNia.Error e in error.ErrorList)
                                                {
                                                    errorInfo.Add(new KeyValuePair<string, string>(treeItem.GetDescriptiveName(), e.Message));
                                                }
                                            }
                                        }
                                    }
                                    // A warning sets a Warning result on the node before
                                    // extraction, raises the job's warning flag and goes to the
                                    // log.
                                    if (!string.IsNullOrEmpty(warningInfo))
                                    {
                                        treeItem.SetMigrateResult(MigrateResultType.Warning, "", warningInfo, new KeyValuePair<string, List<KeyValuePair<string, string>>>(), "");
                                        _hasWarnings = true;
                                        MigrateLog.WriteToMigrateLog(warningInfo, treeItem.GetDescriptiveName());
                                    }
                                    // A progress value above zero moves the bar one step for this
                                    // node's extraction.
                                    worker.ReportProgress(1, new RenneNia.ProgressInfo("Extracting " + treeItem.GetDescriptiveName() + " from " + migrationArgs.FromServer.Name));
                                    if (migrationArgs.FromServer is TM1Server)
                                    {
                                        TM1Server fromTM1Server = (TM1Server)migrationArgs.FromServer;
                                        // The data is read from the source through the prepared
                                        // definition, as a public or private view according to the
                                        // view-data object.
                                        view = fromTM1Server.TM1APINetManager.TM1ViewByDefn(TM1Server.ConvertToESViewDefn(viewDefn), vdd.ViewIsPrivate);
                                        if (visualViewDefn != null)
                                        {
                                            // The visual view is read only when visualViewDefn was
                                            // cloned, that is for package runs without
                                            // drill-to-detail.
                                            visualView = fromTM1Server.TM1APINetManager.TM1ViewByDefn(TM1Server.ConvertToESViewDefn(visualViewDefn), vdd.ViewIsPrivate);
                                        }
                                    }
                                    else
                                    {
                                        // For a snapshot or package source, the view result stored
                                        // with the view-data object is used as the data.
                                        if (vdd.Results != null && vdd.Results.Results != null && vdd.Results.Results is ESView)
                                        {
                                            // When the stored result is not an ESView, view stays
                                            // null and the stored result is kept.
                                            view = vdd.Results.Results as ESView;
                                        }
                                    }
                                    _mainWindow.Dispatcher.Invoke(() =>
                                    {
                                        // Cancel comes back here only on the path that disabled
                                        // it; nodes without a view definition never disabled it.
                                        _progressWindow.SetCancelEnabled(true);
                                    });
                                }
                                // Freshly extracted data replaces the stored result on the
                                // view-data definition.
                                if (view != null)
                                {
                                    // The response wraps the view so it sits where the stored
                                    // result sat.
                                    ESResponse tempResponse = new ESResponse();
                                    tempResponse.Results = view;
                                    vdd.Results = tempResponse;
                                }
                                // The view-data definition itself becomes the migration item's
                                // definition.
                                compareDefn = vdd;
                                if (compareDefn != null)
                                {
                                    // Its ObjectDefn is pointed at the view definition held on
                                    // vdd.
                                    compareDefn.MigrateAction = treeItem.MigrateAction;
                                    ((CompareViewDataDefn)compareDefn).ObjectDefn = vdd.ViewDefn;
                                    // The visual view falls back to a clone of the extracted data.
                                    // CleanESView then works on the clone and leaves the data that
                                    // will be written untouched.
                                    if (OutputToMigrationPackageFile == true && (view != null || visualView != null))
                                    {
                                        // Without a separate visual read, a clone of the data view
                                        // is cleaned instead.
                                        if (visualView == null)
                                        {
                                            visualView = RenneNia.JavaScriptSerializerExtensions.Clone(view);
                                        }
                                        // The cleaned view is stored as ObjectDefnVisual, apart
                                        // from the data that is written.
                                        Utils.CleanESView(visualView);
                                        ((CompareViewDataDefn)compareDefn).ObjectDefnVisual = visualView;
                                    }
                                }
                            }
                            else if (migrationArgs.FromServer != null)
                            {
                                // One bar step for adding this node from the source.
                                worker.ReportProgress(1, new RenneNia.ProgressInfo("Adding " + treeItem.GetDescriptiveName() + " from " + migrationArgs.FromServer.Name + " to migration"));
                                // The MigrateAction changes below are made on argsFrom, the clone,
                                // and leave migrationArgs as it was.
                                MigrationArgs argsFrom = migrationArgs.Clone();
                                bool migrateParents = false;
                                if (treeItem.Object == ObjectType.Attribute)
                                {
                                    // Attribute value migration first adds a Copy of the attribute
                                    // definition, so the attribute exists on the target before
                                    // values are written. migrateParents also pulls in the default
                                    // hierarchy below.
                                    if (treeItem.MigrateAction == MigrateActionType.OverwriteValues || treeItem.MigrateAction == MigrateActionType.CopyValues)
                                    {
                                        // Any dependency left on the shared reference is cleared
                                        // before the Copy definition is requested;
                                        // MigrateCompleted clears it again after the run.
                                        treeItem.Reference.DependencyCompareDefn = null;
                                        migrateParents = true;
                                        argsFrom.MigrateAction = MigrateActionType.Copy;
                                        // The attribute's Copy definition is requested with the
                                        // Copy action set on argsFrom.
                                        compareDefn = migrationArgs.FromServer.GetCompareDefn(treeItem, argsFrom);
                                        if (compareDefn != null)
                                        {
                                            compareDefn.MigrateAction = argsFrom.MigrateAction;
                                            MigrationItem migrationItem = new MigrationItem(compareDefn, RelationshipType.None, null, treeItem);
                                            // currentIssues is still null here, because the member
                                            // check has not run yet.
                                            migrationItem.MigrationIssues = currentIssues;
                                            bool addedItem = false;
                                            // Several attribute tree nodes can yield an equal
                                            // migration item, so attribute items are deduplicated
                                            // by their own hash under a separate lock.
                                            lock (__migrationItemHashCodesLock)
                                            {
                                                // The hash test and the add happen under one lock,
                                                // so two tasks with equal items cannot both add.
                                                int migrationItemHashCode = migrationItem.GetHashCode();
                                                if (!_migrationItemHashCodes.Contains(migrationItemHashCode))
                                                {
                                                    _migrationItemHashCodes.Add(migrationItemHashCode);
                                                    addedItem = true;
                                                }
                                            }
                                            if (addedItem == true)
                                            {
                                                _migrationItems.Add(migrationItem);
                                                if (OutputToMigrationPackageFile)
                                                {
                                                    _migrationPackage.CompareDefns.Add(compareDefn);
                                                }
                                            }
                                        }
                                    }
                                }
                                // A parent dimension or hierarchy that is missing on the target is
                                // added as a Copy. Without it, children such as members or
                                // attributes would have nothing to be written into.
                                if (migrationArgs.ToServer != null && migrationArgs.ToServer is TM1Server)
                                {
                                    // Parents are checked only against a live TM1 target; other
                                    // targets get no parent additions.
                                    TM1Server toTM1Server = (TM1Server)migrationArgs.ToServer;

                                    TreeItem dimItem = treeItem.FirstParentOfType(ObjectType.Dimension);
                                    if (dimItem != null)
                                    {
                                        argsFrom.MigrateAction = MigrateActionType.Copy;
                                        // Each parent addition reads from the source and claims
                                        // the parent's reference, so a dimension shared by many
                                        // child nodes is added once.
                                        AddItemIfMissing(dimItem, toTM1Server, argsFrom);
                                    }

                                    TreeItem hierItem = treeItem.FirstParentOfType(ObjectType.Hierarchy);
                                    if (hierItem != null)
                                    {
                                        argsFrom.MigrateAction = MigrateActionType.Copy;
                                        AddItemIfMissing(hierItem, toTM1Server, argsFrom);
                                    }

                                    if (migrateParents)
                                    {
                                        TreeItem defaultHierItem = FindDefaultHierarchyItem(treeItem);
                                        if (defaultHierItem != null)
                                        {
                                            argsFrom.MigrateAction = MigrateActionType.Copy;
                                            AddItemIfMissing(defaultHierItem, toTM1Server, argsFrom);
                                        }
                                    }
                                }
                                // The action is reset to the item's own action after the parent
                                // Copy additions above changed argsFrom.
                                argsFrom.MigrateAction = treeItem.MigrateAction;
                                // The node's own definition, read with its own action. The member
                                // check below may extend its member list before it is added.
                                compareDefn = migrationArgs.FromServer.GetCompareDefn(treeItem, argsFrom);
                                compareDefn.MigrateAction = treeItem.MigrateAction;

                                // The orphan and type check runs only for a member copy where the
                                // object exists on both sides and the target is a live server
                                // connection.
                                if (compareDefn.ObjectDefn != null
                                    && compareDefn.ObjectDefn is CompareTM1MemberDefns
                                    && treeItem.MigrateAction == MigrateActionType.Copy
                                    && treeItem.DestinationStatus != TreeItemStatus.None
                                    && treeItem.SourceStatus != TreeItemStatus.None
                                    && migrationArgs.ToServer is TM1Server
                                    && ((TM1Server)migrationArgs.ToServer).TM1APINetManager != null)
                                {
                                    // argsTo carries only the root, the selection and the
                                    // no-update flag, not the source or target servers.
                                    MigrationArgs argsTo = new MigrationArgs();
                                    argsTo.RootTreeItem = migrationArgs.RootTreeItem;
                                    argsTo.TreeItemSelection = migrationArgs.TreeItemSelection;
                                    // The target definition is read for comparison only, so
                                    // dependency definitions on the tree are not rewritten.
                                    argsTo.UpdateDependencyDefns = false;
                                    // The target's current member definition for the same node.
                                    CompareTM1MemberDefns dstCompareTM1MemberDefns = (CompareTM1MemberDefns)migrationArgs.ToServer.GetCompareDefn(treeItem, argsTo).ObjectDefn;
                                    CompareTM1MemberDefns srcCompareTM1MemberDefns = (CompareTM1MemberDefns)compareDefn.ObjectDefn;

                                    List<ESMember> orphans = new List<ESMember>();
                                    currentIssues = PreprocessMemberDefns(srcCompareTM1MemberDefns, dstCompareTM1MemberDefns, migrationArgs, ref orphans);
                                    if (orphans.Count > 0)
                                    {
                                        // Attributes of orphaned leaf elements are blanked only
                                        // for attributes being overwritten in this run: numeric
                                        // ones become 0 and string ones become empty. The
                                        // attribute names are taken from the first orphan, and the
                                        // parent must be a hierarchy node.
                                        if (orphans[0].Attributes != null
                                            && orphans[0].Attributes.Count > 0
                                            && treeItem.ParentTreeItem != null
                                            && treeItem.ParentTreeItem.Object == ObjectType.Hierarchy)
                                        {
                                            // Only the first Attributes container under the
                                            // hierarchy node is searched for attribute nodes, by
                                            // name.
                                            TreeItem attributes = treeItem.ParentTreeItem.FindChildTreeItemsByObjectType(ObjectType.Attributes).FirstOrDefault();
                                            if (attributes != null && attributes.TreeItems != null)
                                            {
                                                Hashtable attributesInMigration = new Hashtable();
                                                foreach (ESAttribute attr in orphans[0].Attributes)
                                                {
                                                    TreeItem ti = attributes.FindChildTreeItemByName(attr.Name);
                                                    // Only attributes whose own action is
                                                    // OverwriteValues qualify; CopyValues attributes
                                                    // leave orphan values as they are.
                                                    if (ti != null && ti.MigrateAction == MigrateActionType.OverwriteValues)
                                                    {
                                                        attributesInMigration[attr.Name] = true;
                                                    }
                                                }
                                                if (attributesInMigration.Count > 0)
                                                {
                                                    foreach (ESMember member in orphans)
                                                    {
                                                        if (member.Attributes != null)
                                                        {
                                                            foreach (ESAttribute attr in member.Attributes)
                                                            {
                                                                // For an orphan with a string attribute Colour set
                                                                // to "Red" and a numeric attribute Weight set to 5,
                                                                // where only Weight is being overwritten, Weight
                                                                // becomes 0 and Colour stays "Red".
                                                                if (attributesInMigration.ContainsKey(attr.Name))
                                                                {
                                                                    if (attr.DataType == ESAttributeType.Numeric)
                                                                    {
                                                                        attr.Value = 0;
                                                                    }
                                                                    else
                                                                    {
                                                                        attr.Value = string.Empty;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Target-only leaf elements are appended to the source
                                        // member list, so the copy keeps them on the target
                                        // instead of removing them.
                                        srcCompareTM1MemberDefns.Members.AddRange(orphans);
                                    }
                                }
                            }
                        }
                        // View data and attributes are kept even without an ObjectDefn. Any other
                        // type with no definition counts as a failed read.
                        if (compareDefn != null
                            && (compareDefn is CompareViewDataDefn || treeItem.Object == ObjectType.Attribute || compareDefn.ObjectDefn != null))
                        {
                            // Attribute items also pass the hash check below, while all others
                            // rely on the reference claim made earlier.
                            MigrationItem migrationItem = new MigrationItem(compareDefn, RelationshipType.None, null, treeItem);
                            migrationItem.MigrationIssues = currentIssues;
                            if (treeItem.Object == ObjectType.Attribute)
                            {
                                bool addedItem = false;
                                lock (__migrationItemHashCodesLock)
                                {
                                    int migrationItemHashCode = migrationItem.GetHashCode();
                                    if (!_migrationItemHashCodes.Contains(migrationItemHashCode))
                                    {
                                        _migrationItemHashCodes.Add(migrationItemHashCode);
                                        addedItem = true;
                                    }
                                }
                                if (addedItem == true)
                                {
                                    _migrationItems.Add(migrationItem);
                                    if (OutputToMigrationPackageFile)
                                    {
                                        _migrationPackage.CompareDefns.Add(compareDefn);
                                    }
                                }
                            }
                            else
                            {
                                // Non-attribute items are added directly, since the reference
                                // claim already keeps them to one per object.
                                _migrationItems.Add(migrationItem);
                                if (OutputToMigrationPackageFile)
                                {
                                    _migrationPackage.CompareDefns.Add(compareDefn);
                                }
                            }
                        }
                        else if (errorInfo.Count == 0 && treeItem.ApplicationType != ESApplicationType.Folder && treeItem.Object != ObjectType.ViewData && treeItem.Object != ObjectType.ViewDatas)
                        {
                            // Reached only when nothing else was recorded for this node. Folder
                            // and view-data nodes without a definition are dropped with no error
                            // at all.
                            string extractErrorMessage = "Unable to get object from source";
                            errorInfo.Add(new KeyValuePair<string, string>(treeItem.GetDescriptiveName(), extractErrorMessage));
                            treeItem.SetMigrateResult(MigrateResultType.Error, extractErrorMessage, "", new KeyValuePair<string, List<KeyValuePair<string, string>>>(), "");
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception ends this node's extraction only; other tasks and the tree walk
                    // go on, and the message is recorded under the node's name.
                    RendaTro.Log.WriteToErrorLog(e);
                    errorInfo.Add(new KeyValuePair<string, string>(treeItem.GetDescriptiveName(), Utils.GetExceptionMessage(e)));
                    treeItem.SetMigrateResult(MigrateResultType.Error, Utils.GetExceptionMessage(e), "", new KeyValuePair<string, List<KeyValuePair<string, string>>>(), "");
                }
                finally
                {
                    // Errors are written to the log and the error list whatever path the task
                    // took, including an exception.
                    if (errorInfo.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> pair in errorInfo)
                        {
                            // The log receives the message first and the node name second.
                            MigrateLog.WriteToMigrateLog(pair.Value, pair.Key);
                        }
                        KeyValuePair<string, List<KeyValuePair<string, string>>> pairList = new KeyValuePair<string, List<KeyValuePair<string, string>>>(treeItem.GetDescriptiveName(), errorInfo);
                        // All of the node's failures form one entry under its descriptive name.
                        ImportErrorList.Add(pairList);
                    }
                }
            });
            // With async on, extraction tasks start at once and are joined by Task.WaitAll in
            // MigrateBackground. Otherwise each runs inline before the tree walk continues.
            if (Properties.Settings.Default.MigrateObjectsAsync)
            {
                // Only the worker thread walks the tree, so tasks is appended from that one
                // thread, while the started tasks themselves may run in parallel.
                t.Start();
                tasks.Add(t);
            }
            else
            {
                // Inline running keeps extraction in tree order, one node at a time.
                t.RunSynchronously();
            }
        }
        
        /// <summary>
        /// Visits the tree depth-first, handing each qualifying node to AddMigrationItem before its
        /// children. In asynchronous mode a parent's task may still run while its children's tasks
        /// start. Pending cancellation stops new additions but not the walk itself.
        /// </summary>
        private void AddMigrationItemRecursive(MigrationArgs migrationArgs, TreeItem treeItem, bool toSource, BackgroundWorker worker)
        {
            if (Utils.IsTrialExpired()) { return; }

            if (!worker.CancellationPending)
            {
                if (migrationArgs.TreeItemSelection == SelectionType.Checked)
                {
                    // A checked Attributes container node is not migrated itself. Its individual
                    // attribute children are visited by the recursion.
                    if ((treeItem.Checked == true && treeItem.Object != ObjectType.Attributes)
                        || treeItem.IsIncludedInCustomExport(this) == true)
                    {
                        AddMigrationItem(migrationArgs, treeItem, toSource, worker);
                    }
                }
                else
                {
                    // In other modes every node is passed on, and AddMigrationItem's own checks
                    // decide.
                    AddMigrationItem(migrationArgs, treeItem, toSource, worker);
                }
            }

            // Children are visited even when cancellation is pending. Each child then skips adding
            // itself.
            if (treeItem.TreeItems != null)
            {
                foreach (TreeItem childTreeItem in treeItem.TreeItems)
                {
                    AddMigrationItemRecursive(migrationArgs, childTreeItem, toSource, worker);
                }
            }
        }
        /// <summary>
        /// For Selected mode: the root is added first, then each chosen child, with folders
        /// expanded into their whole subtrees.
        /// </summary>
        private void AddMigrationItemsSelected(MigrationArgs migrationArgs, bool toSource, BackgroundWorker worker)
        {
            if (Utils.IsTrialExpired()) { return; }

            if (!worker.CancellationPending)
            {
                // The root passes through the same filters as any other node.
                AddMigrationItem(migrationArgs, migrationArgs.RootTreeItem, toSource, worker);
            }

            IEnumerable<TreeItem> treeItemsToMigrate;

            // A folder chosen as the root takes all of its children, not only the selected ones.
            if (migrationArgs.RootTreeItem.ApplicationType == ESApplicationType.Folder)
            {
                // The children list is copied, so the loop runs over a fixed list.
                treeItemsToMigrate = new List<TreeItem>(migrationArgs.RootTreeItem.TreeItems);
            }
            else
            {
                // SelectedTreeItems supplies the children chosen under a root that is not a
                // folder.
                treeItemsToMigrate = migrationArgs.RootTreeItem.SelectedTreeItems;
            }

            foreach (TreeItem childTreeItem in treeItemsToMigrate)
            {
                if (!worker.CancellationPending)
                {
                    // A folder child brings its whole subtree. Any other selected child is added
                    // alone.
                    if (childTreeItem.ApplicationType == ESApplicationType.Folder)
                    {
                        AddMigrationItemRecursive(migrationArgs, childTreeItem, toSource, worker);
                    }
                    else
                    {
                        AddMigrationItem(migrationArgs, childTreeItem, toSource, worker);
                    }
                }
            }
        }
        /// <summary>
        /// Flattens the collected items into one sequence: a delete phase, then a copy or update
        /// phase, each grouped by object type. Items with the Ignore action are left out, and the
        /// result is a new collection that replaces the one filled during extraction.
        /// </summary>
        private BlockingCollection<MigrationItem> OrderMigrationItems()
        {
            if (Utils.IsTrialExpired()) { return null; }
            List<MigrationItem> orderedMigrationItems = new List<MigrationItem>();

            // A fixed list is taken once; every bucket below filters this same snapshot.
            List<MigrationItem> migrationItems = _migrationItems.ToList();
            
            // Items are bucketed by declared definition type, and an item whose type fits no
            // bucket here does not appear in the result.
            List<MigrationItem> applicationItems = migrationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.CompareObjectType == typeof(CompareTM1ApplicationDefn); });
            List<MigrationItem> choreItems = migrationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.CompareObjectType == typeof(CompareTM1ChoreDefn); });
            List<MigrationItem> processItems = migrationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.CompareObjectType == typeof(CompareTM1ProcessDefn); });
            List<MigrationItem> ruleItems = migrationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.CompareObjectType == typeof(CompareTM1RuleDefn); });
            List<MigrationItem> viewItems = migrationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.CompareObjectType == typeof(CompareTM1ViewDefn); });
            List<MigrationItem> cubeItems = migrationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.CompareObjectType == typeof(CompareTM1CubeDefn); });
            List<MigrationItem> subsetItems = migrationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.CompareObjectType == typeof(CompareTM1SubsetDefn); });
            List<MigrationItem> attributeValueItems = migrationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.CompareObjectType == typeof(CompareTM1AttributeValueDefn); });
            List<MigrationItem> attributeItems = migrationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.CompareObjectType == typeof(CompareTM1AttributeDefns); });
            // Single and unified attribute definitions share one attribute bucket.
            attributeItems.AddRange(migrationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.CompareObjectType == typeof(CompareTM1AttributeDefn); }));
            List<MigrationItem> memberItems = migrationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.CompareObjectType == typeof(CompareTM1MemberDefns); });
            List<MigrationItem> dimensionItems = migrationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.CompareObjectType == typeof(CompareTM1DimensionDefn); });
            List<MigrationItem> hierarchyItems = migrationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.CompareObjectType == typeof(CompareTM1HierarchyDefn); });
            // View data is bucketed by the definition's own class rather than its declared type.
            List<MigrationItem> viewDataItems = migrationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.CompareDefn is CompareViewDataDefn; });

            // order 1: delete applications, application folders, chores, processes, rules, views, cubes, subsets, attribute values, attributes, members, hierarchies, dimensions
            //       2: add/update processes, chores, dimensions, hierarchies, members, attributes, subsets, cubes, views, rules, view data, application folders, applications

            orderedMigrationItems.AddRange(applicationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction == MigrateActionType.Delete && !(migrationItem.TreeItem.Object == ObjectType.Folder); }));
            // Application documents are deleted before folders, so a folder's contents are gone
            // before the folder.
            orderedMigrationItems.AddRange(applicationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction == MigrateActionType.Delete && migrationItem.TreeItem.Object == ObjectType.Folder; }));
            orderedMigrationItems.AddRange(choreItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction == MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(processItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction == MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(ruleItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction == MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(viewItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction == MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(cubeItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction == MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(subsetItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction == MigrateActionType.Delete; }));
            // Attribute value items appear only in the delete phase; with any other action they
            // are not carried into the result.
            orderedMigrationItems.AddRange(attributeValueItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction == MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(attributeItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction == MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(memberItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction == MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(hierarchyItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction == MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(dimensionItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction == MigrateActionType.Delete; }));

            // The second phase takes each bucket again and keeps items that are neither Ignore nor
            // Delete, so Copy, Overwrite and both value actions all land here.
            orderedMigrationItems.AddRange(processItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction != MigrateActionType.Ignore && migrationItem.MigrateAction != MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(choreItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction != MigrateActionType.Ignore && migrationItem.MigrateAction != MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(dimensionItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction != MigrateActionType.Ignore && migrationItem.MigrateAction != MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(hierarchyItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction != MigrateActionType.Ignore && migrationItem.MigrateAction != MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(memberItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction != MigrateActionType.Ignore && migrationItem.MigrateAction != MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(attributeItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction != MigrateActionType.Ignore && migrationItem.MigrateAction != MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(subsetItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction != MigrateActionType.Ignore && migrationItem.MigrateAction != MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(cubeItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction != MigrateActionType.Ignore && migrationItem.MigrateAction != MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(viewItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction != MigrateActionType.Ignore && migrationItem.MigrateAction != MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(ruleItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction != MigrateActionType.Ignore && migrationItem.MigrateAction != MigrateActionType.Delete; }));
            orderedMigrationItems.AddRange(viewDataItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction != MigrateActionType.Ignore && migrationItem.MigrateAction != MigrateActionType.Delete; }));
            // Folders are created before the applications that may sit in them.
            orderedMigrationItems.AddRange(applicationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction != MigrateActionType.Ignore && migrationItem.MigrateAction != MigrateActionType.Delete && migrationItem.TreeItem.Object == ObjectType.Folder; }));
            orderedMigrationItems.AddRange(applicationItems.FindAll(delegate (MigrationItem migrationItem) { return migrationItem != null && migrationItem.MigrateAction != MigrateActionType.Ignore && migrationItem.MigrateAction != MigrateActionType.Delete && !(migrationItem.TreeItem.Object == ObjectType.Folder); }));

            // A ConcurrentQueue enumerates in the order items were queued, so the item-by-item
            // writer sees this exact order.
            return new BlockingCollection<MigrationItem>(new ConcurrentQueue<MigrationItem>(orderedMigrationItems));
        }

        /// <summary>
        /// Builds the preview text: a header with the local date and time, a table heading, and one
        /// line per item naming the action, the object and the target server. An empty or null
        /// collection gives a single line saying there is nothing to do. A failure on any item is
        /// rethrown with the object's description and ends the report.
        /// </summary>
        private void GenerateMigratePreviewReport(MigrationArgs migrationArgs)
        {
            if (Utils.IsTrialExpired()) { return; }
            PreviewDocumentContent content = new PreviewDocumentContent();

            // Date and time use the local short formats.
            content.Header = string.Format("RendaTro Migration Preview Report{0}Report generated on {1} at {2}", System.Environment.NewLine, System.DateTime.Now.ToShortDateString(), System.DateTime.Now.ToShortTimeString());
            content.TableHeader = "Migration will perform the following actions:";

            if (_migrationItems == null || _migrationItems.Count == 0)
            {
                content.ReportLineItems.Add("No migration actions to perform");
            }
            else
            {
                foreach (MigrationItem migrationItem in _migrationItems)
                {
                    StringBuilder deltaRow = new StringBuilder();
                    string objectString = string.Empty;
                    string warningInfo = string.Empty;
                    try
                    {
                        TreeItem parent = migrationItem.TreeItem.ParentTreeItem;
                        objectString = GetObjectString(migrationItem, out warningInfo);
                        // The wording follows the tree node's action. A Copy of cube Sales to
                        // server Prod reads "Copy Cube [Sales] to Prod"; any other action gives
                        // just the server name.
                        switch (migrationItem.TreeItem.MigrateAction)
                        {
                            case MigrateActionType.Copy:
                                deltaRow.AppendFormat("Copy {0} to ", objectString);
                                break;
                            case MigrateActionType.CopyValues:
                                deltaRow.AppendFormat("Copy attribute values for {0} to ", objectString);
                                break;
                            case MigrateActionType.OverwriteValues:
                                deltaRow.AppendFormat("Overwrite attribute values for {0} on ", objectString);
                                break;
                            case MigrateActionType.Delete:
                                deltaRow.AppendFormat("Delete {0} from ", objectString);
                                break;
                            case MigrateActionType.Overwrite:
                                deltaRow.AppendFormat("Overwrite {0} on ", objectString);
                                break;
                        }
                        deltaRow.Append(migrationArgs.ToServer.Name);
                    }
                    catch (Exception e)
                    {
                        RendaTro.Log.WriteToErrorLog(e);
                        // The wrapped exception reaches MigrateBackground's catch, so one broken
                        // item stops the whole preview.
                        throw new Exception(string.Format("Error occurred while adding {0} : {1}", objectString, e.Message), e);
                    }
                    content.ReportLineItems.Add(deltaRow.ToString());
                }
            }
            migrationArgs.PreviewDocumentContent = content;
        }
        /// <summary>
        /// Shared between AddMigrationItem, which appends started extraction tasks, and
        /// MigrateBackground, which waits on and clears them. The write phase uses local lists of
        /// the same name instead.
        /// </summary>
        List<Task> tasks = new List<Task>();
        /// <summary>
        /// Builds one unstarted task per item; the caller decides whether they start in parallel or
        /// run inline. Each task writes its item through the target's MigrateCompareDefn, turns the
        /// returned error into message pairs, sets Error, Warning or Success on every tree node of
        /// the item, updates those nodes' server sides and clears their comparison results.
        /// </summary>
        private List<Task> CreateTaskGroup(List<MigrationItem> items, MigrationArgs migrationArgs, BackgroundWorker worker)
        {
            // Both actions are run through the dispatcher, because the progress window belongs to
            // the UI thread.
            var beginProgress = new Action(() =>
            {
                _progressWindow.SetCancelEnabled(false);
            });

            var endProgress = new Action(() =>
            {
                _progressWindow.SetCancelEnabled(true);
            });

            List<Task> migrationTasks = new List<Task>();
            foreach (var migrationItem in items)
            {
                // A foreach variable is a fresh variable per iteration in C#, so each task
                // captures its own item.
                migrationTasks.Add(new Task(() =>
                {
                    var objectString = string.Empty;
                    var successMessage = string.Empty;
                    var warningInfo = string.Empty;

                    objectString = GetObjectString(migrationItem, out warningInfo);
                    if (migrationItem.CompareDefn is CompareViewDataDefn)
                    {
                        // Cancel is disabled for view-data writes; every item's task re-enables it
                        // after its write.
                        worker.ReportProgress(1, new RenneNia.ProgressInfo("Writing " + objectString));
                        _mainWindow.Dispatcher.Invoke(beginProgress);
                    }
                    else
                    {
                        // One bar step per written item with the present-tense action, for example
                        // "Copying Cube [Sales]".
                        worker.ReportProgress(1, new RenneNia.ProgressInfo(GetMigrateActionString(migrationItem.MigrateAction) + objectString));
                    }

                    RenneNia.Error error = new RenneNia.Error();
                    List<KeyValuePair<string, string>> errorInfo = new List<KeyValuePair<string, string>>();
                    // The target fills error and may add to warningInfo, which already holds any
                    // warning from GetObjectString.
                    migrationArgs.ToServer.MigrateCompareDefn(migrationItem.CompareDefn, ref error, ref warningInfo);

                    _mainWindow.Dispatcher.Invoke(endProgress);
                    if (error != null)
                    {
                        string message = "";
                        string details = "";
                        // When the error carries a list, only the listed errors are reported and
                        // the top-level message is not.
                        if (error.ErrorList != null && error.ErrorList.Count > 0)
                        {
                            foreach (RenneNia.Error e in error.ErrorList)
                            {
                                if (e.Exception != null)
                                {
                                    // An exception's message takes the place of the error's own
                                    // Message text.
                                    message = Utils.GetExceptionMessage(e.Exception);
                                }
                                else
                                {
                                    message = e.Message;
                                    details = e.Details;
                                }
                                errorInfo.Add(new KeyValuePair<string, string>(message, details));
                            }
                        }
                        else if (!string.IsNullOrEmpty(error.Message))
                        {
                            if (error.Exception != null)
                            {
                                message = Utils.GetExceptionMessage(error.Exception);
                            }
                            else
                            {
                                message = error.Message;
                                details = error.Details;
                            }
                            errorInfo.Add(new KeyValuePair<string, string>(message, details));
                        }
                    }

                    // A unified attribute item carries several tree nodes, while other items carry
                    // one. Results go to all of them.
                    List<TreeItem> treeItems = migrationItem.TreeItems;
                    // When the item has a TreeItems list, TreeItem is appended to that same list.
                    if (treeItems == null)
                    {
                        treeItems = new List<TreeItem>();
                    }
                    if (migrationItem.TreeItem != null)
                    {
                        treeItems.Add(migrationItem.TreeItem);
                    }
                    // Errors take priority: when any exist, no warning or success is recorded for
                    // this item.
                    if (errorInfo.Count > 0)
                    {
                        var errorPair = new KeyValuePair<string, List<KeyValuePair<string, string>>>(objectString, errorInfo);
                        foreach (var treeItem in treeItems)
                        {
                            treeItem.SetMigrateResult(MigrateResultType.Error, "Migrate Error List", "", errorPair, "");
                        }
                        foreach (KeyValuePair<string, string> pair in errorInfo)
                        {
                            MigrateLog.WriteToMigrateLog(pair.Value, pair.Key);
                        }
                        // One ImportErrorList entry per failed item, under the item's description.
                        ImportErrorList.Add(errorPair);
                    }
                    else if (!string.IsNullOrEmpty(warningInfo))
                    {
                        foreach (var treeItem in treeItems)
                        {
                            treeItem.SetMigrateResult(MigrateResultType.Warning, "", warningInfo, new KeyValuePair<string, List<KeyValuePair<string, string>>>(), "");
                            // Each node with a warning is logged separately under its own name.
                            _hasWarnings = true;
                            MigrateLog.WriteToMigrateLog(warningInfo, treeItem.GetDescriptiveName());
                        }
                    }
                    else
                    {
                        // A copy from server A to B reads "Copied Cube [Sales] from A to B"; a
                        // delete reads "Deleted Cube [Sales] on B" with no source named.
                        successMessage = GetMigrateActionString(migrationItem.MigrateAction, true) + objectString;
                        if (migrationArgs.FromServer != null && migrationItem.MigrateAction != MigrateActionType.Delete)
                        {
                            successMessage += " from " + migrationArgs.FromServer.Name;
                        }
                        else
                        {
                            successMessage += string.Empty;
                        }
                        successMessage += (migrationItem.MigrateAction == MigrateActionType.Delete ? " on " : " to ") + migrationArgs.ToServer.Name;
                        {
                            foreach (var treeItem in treeItems)
                            {
                                treeItem.SetMigrateResult(MigrateResultType.Success, "", "", new KeyValuePair<string, List<KeyValuePair<string, string>>>(), successMessage);
                            }
                            MigrateLog.WriteToMigrateLog(successMessage);
                        }
                    }

                    // The tree's server sides are updated only when the write produced no error.
                    if (errorInfo.Count == 0)
                    {
                        if (migrationItem.MigrateAction == MigrateActionType.Delete)
                        {
                            foreach (var treeItem in treeItems)
                            {
                                if (treeItem.Object == ObjectType.Attribute)
                                {
                                    // Deleting an attribute clears the attribute with the same
                                    // name under every hierarchy of the dimension, but only on the
                                    // side that belongs to the target server.
                                    TreeItem hierarchies = treeItem.FirstParentOfType(ObjectType.Dimension);
                                    // Every hierarchy under the attribute's dimension is searched,
                                    // so the same attribute shown under several hierarchies is
                                    // updated in each.
                                    foreach (TreeItem hierarchy in hierarchies.FindChildTreeItemsByObjectType(ObjectType.Hierarchy, true))
                                    {
                                        foreach (TreeItem attribute in hierarchy.FindChildTreeItemsByObjectType(ObjectType.Attribute, true))
                                        {
                                            if (attribute.Name == treeItem.Name)
                                            {
                                                // ClearServerRecursive gets true for the source side
                                                // and false for the destination side, on whichever
                                                // side shows the target server.
                                                if (attribute.SourceServer != null && attribute.SourceServer.Name == migrationArgs.ToServer.Name)
                                                {
                                                    attribute.ClearServerRecursive(true);
                                                }
                                                if (attribute.DestinationServer != null && attribute.DestinationServer.Name == migrationArgs.ToServer.Name)
                                                {
                                                    attribute.ClearServerRecursive(false);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (treeItem.SourceServer != null && treeItem.SourceServer.Name == migrationArgs.ToServer.Name)
                                    {
                                        treeItem.ClearServerRecursive(true);
                                    }
                                    if (treeItem.DestinationServer != null && treeItem.DestinationServer.Name == migrationArgs.ToServer.Name)
                                    {
                                        treeItem.ClearServerRecursive(false);
                                    }
                                }
                            }
                        }
                        else if (migrationItem.MigrateAction == MigrateActionType.Copy || migrationItem.MigrateAction == MigrateActionType.CopyValues)
                        {
                            foreach (TreeItem treeItem in treeItems)
                            {
                                if (migrationItem.MigrateAction == MigrateActionType.Copy && treeItem.Object == ObjectType.Attribute)
                                {
                                    TreeItem hierarchies = treeItem.FirstParentOfType(ObjectType.Dimension);
                                    foreach (TreeItem hierarchy in hierarchies.FindChildTreeItemsByObjectType(ObjectType.Hierarchy, true))
                                    {
                                        foreach (TreeItem attribute in hierarchy.FindChildTreeItemsByObjectType(ObjectType.Attribute, true))
                                        {
                                            if (attribute.Name == treeItem.Name)
                                            {
                                                // The target server fills whichever side of the node
                                                // is empty, so the tree shows the copied object as
                                                // present.
                                                if (attribute.SourceServer == null)
                                                {
                                                    attribute.SourceServer = migrationArgs.ToServer;
                                                    attribute.SourceCompareDefn = migrationItem.CompareDefn;
                                                }
                                                else if (attribute.DestinationServer == null)
                                                {
                                                    attribute.DestinationServer = migrationArgs.ToServer;
                                                    attribute.DestinationCompareDefn = migrationItem.CompareDefn;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The first empty side takes the target server and the written
                                    // definition; a node with both sides set is not changed.
                                    if (treeItem.SourceServer == null)
                                    {
                                        treeItem.SourceServer = migrationArgs.ToServer;
                                        treeItem.SourceCompareDefn = migrationItem.CompareDefn;
                                    }
                                    else if (treeItem.DestinationServer == null)
                                    {
                                        treeItem.DestinationServer = migrationArgs.ToServer;
                                        treeItem.DestinationCompareDefn = migrationItem.CompareDefn;
                                    }
                                }
                            }
                        }
                    }

                    // Comparison results for the item, its parent and its children are cleared,
                    // because they no longer match the target.
                    foreach (TreeItem item in treeItems)
                    {
                        // Results are reset only one level up and one level down from each node.
                        item.CompareResult = CompareResultType.None;
                        item.SourceContent = string.Empty;
                        item.DestinationContent = string.Empty;
                        if (item.ParentTreeItem != null)
                        {
                            item.ParentTreeItem.CompareResult = CompareResultType.None;
                            item.ParentTreeItem.SourceContent = string.Empty;
                            item.ParentTreeItem.DestinationContent = string.Empty;
                        }
                        if (item.TreeItems != null)
                        {
                            foreach (TreeItem child in item.TreeItems)
                            {
                                child.CompareResult = CompareResultType.None;
                                child.SourceContent = string.Empty;
                                child.DestinationContent = string.Empty;
                            }
                        }
                    }
                }));
            }
            return migrationTasks;
        }

        /// <summary>
        /// Chooses between grouped parallel writing and item-by-item writing with the same setting
        /// that controls asynchronous extraction.
        /// </summary>
        private void ProcessMigrationItems(MigrationArgs migrationArgs, BackgroundWorker worker)
        {
            if (Properties.Settings.Default.MigrateObjectsAsync)
            {
                ProcessMigrationItemsAsync(migrationArgs, worker);
            }
            else
            {
                ProcessMigrationItemsSync(migrationArgs, worker);
            }
        }
        
        /// <summary>
        /// Returns items whose declared and actual definition types are T and whose name passes the
        /// filter. The name is the dimension name for members and hierarchies, the object name for
        /// dimensions and cubes, and the cube name for rules and views; other types get no name and
        /// are never returned. A Delete of members in "}ElementAttributes_Region" passes a filter
        /// with Deleting, ControlObjects and that prefix.
        /// </summary>
        private List<MigrationItem> FindMigrationItems<T>(List<MigrationItem> allItems, MigrationItemFilter filter)
        {
            List<MigrationItem> result = new List<MigrationItem>();
            foreach (MigrationItem migrationItem in allItems)
            {
                // Items are matched both on declared type and on the actual definition type. The
                // name used for filtering depends on the definition kind.
                if (migrationItem.CompareObjectType == typeof(T) && migrationItem.CompareDefn != null && migrationItem.CompareDefn.ObjectDefn != null && migrationItem.CompareDefn.ObjectDefn is T)
                {
                    // Starts empty, so a definition kind not listed below leaves the item out.
                    string objectName = "";
                    if (migrationItem.CompareDefn.ObjectDefn is CompareTM1MemberDefns)
                    {
                        objectName = (migrationItem.CompareDefn.ObjectDefn as CompareTM1MemberDefns).DimName;
                    }
                    else if (migrationItem.CompareDefn.ObjectDefn is CompareTM1HierarchyDefn)
                    {
                        objectName = (migrationItem.CompareDefn.ObjectDefn as CompareTM1HierarchyDefn).DimName;
                    }
                    else if (migrationItem.CompareDefn.ObjectDefn is CompareTM1DimensionDefn)
                    {
                        objectName = (migrationItem.CompareDefn.ObjectDefn as CompareTM1DimensionDefn).Name;
                    }
                    else if (migrationItem.CompareDefn.ObjectDefn is CompareTM1CubeDefn)
                    {
                        objectName = (migrationItem.CompareDefn.ObjectDefn as CompareTM1CubeDefn).Name;
                    }
                    else if (migrationItem.CompareDefn.ObjectDefn is CompareTM1RuleDefn)
                    {
                        objectName = (migrationItem.CompareDefn.ObjectDefn as CompareTM1RuleDefn).CubeName;
                    }
                    else if (migrationItem.CompareDefn.ObjectDefn is CompareTM1ViewDefn)
                    {
                        objectName = (migrationItem.CompareDefn.ObjectDefn as CompareTM1ViewDefn).CubeName;
                    }

                    // An item whose name cannot be found is never returned, whatever the filter
                    // says.
                    if (!string.IsNullOrEmpty(objectName))
                    {
                        // Control objects are recognised by a leading "}".
                        if (filter.ControlObjects == true && !objectName.StartsWith(@"}"))
                        {
                            // ControlObjects true keeps only names with a leading "}"; false keeps
                            // only names without one.
                            continue;
                        }
                        if (filter.ControlObjects == false && objectName.StartsWith(@"}"))
                        {
                            continue;
                        }
                        // Deleting true keeps only Delete items; false keeps every other action.
                        if (filter.Deleting == true && migrationItem.MigrateAction != MigrateActionType.Delete)
                        {
                            continue;
                        }
                        if (filter.Deleting == false && migrationItem.MigrateAction == MigrateActionType.Delete)
                        {
                            continue;
                        }

                        // With ExcludeByPrefix false a name must start with one of the prefixes,
                        // and with true any match drops it. For the prefix "}Subsets_", the name
                        // "}Subsets_Region" is kept in include mode and dropped in exclude mode.
                        if (filter.Prefixes != null && filter.Prefixes.Length > 0)
                        {
                            bool hasPrefix = false;
                            foreach (string prefix in filter.Prefixes)
                            {
                                if (objectName.StartsWith(prefix))
                                {
                                    hasPrefix = true;
                                    break;
                                }
                            }
                            if (filter.ExcludeByPrefix == true && hasPrefix == true)
                            {
                                continue;
                            }
                            else if (filter.ExcludeByPrefix == false && hasPrefix == false)
                            {
                                continue;
                            }
                        }
                        result.Add(migrationItem);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Each of these wrappers only fixes T for FindMigrationItems.
        /// </summary>
        private List<MigrationItem> FindMemberItems(List<MigrationItem> allItems, MigrationItemFilter filter)
        {
            return FindMigrationItems<CompareTM1MemberDefns>(allItems, filter);
        }

        private List<MigrationItem> FindHierarchyItems(List<MigrationItem> allItems, MigrationItemFilter filter)
        {
            return FindMigrationItems<CompareTM1HierarchyDefn>(allItems, filter);
        }

        private List<MigrationItem> FindDimensionItems(List<MigrationItem> allItems, MigrationItemFilter filter)
        {
            return FindMigrationItems<CompareTM1DimensionDefn>(allItems, filter);
        }
        private List<MigrationItem> FindCubeItems(List<MigrationItem> allItems, MigrationItemFilter filter)
        {
            return FindMigrationItems<CompareTM1CubeDefn>(allItems, filter);
        }
        private List<MigrationItem> FindViewItems(List<MigrationItem> allItems, MigrationItemFilter filter)
        {
            return FindMigrationItems<CompareTM1ViewDefn>(allItems, filter);
        }
        private List<MigrationItem> FindRuleItems(List<MigrationItem> allItems, MigrationItemFilter filter)
        {
            return FindMigrationItems<CompareTM1RuleDefn>(allItems, filter);
        }

        /// <summary>
        /// Strips the first matching control prefix, for example "}ElementAttributes_Region"
        /// becomes "Region". Names without a known prefix come back unchanged.
        /// </summary>
        private string GetObjectNameFromControlObject(string controlObjectName)
        {
            // Prefixes are tested in a fixed order and only the first match is stripped, so
            // "}Views_}ElementAttributes_Region" comes back as "}ElementAttributes_Region".
            string prefix = CONTROL_DIM_ATTRIBUTES;
            if (controlObjectName.StartsWith(prefix))
            {
                return controlObjectName.Substring(prefix.Length);
            }
            prefix = CONTROL_DIM_HIERARCHIES;
            if (controlObjectName.StartsWith(prefix))
            {
                return controlObjectName.Substring(prefix.Length);
            }
            prefix = CONTROL_DIM_SUBSETS;
            if (controlObjectName.StartsWith(prefix))
            {
                return controlObjectName.Substring(prefix.Length);
            }
            prefix = CONTROL_DIM_FORMATSTYLES;
            if (controlObjectName.StartsWith(prefix))
            {
                return controlObjectName.Substring(prefix.Length);
            }
            prefix = CONTROL_DIM_VIEWS;
            if (controlObjectName.StartsWith(prefix))
            {
                return controlObjectName.Substring(prefix.Length);
            }
            return controlObjectName;
        }

        /// <summary>
        /// Records what the migration will do to a named dimension or cube, merging with any
        /// context saved earlier under that name. A null lookup or an empty name is ignored.
        /// </summary>
        private void SaveMigrationContext(string objName, MigrationContext context, Dictionary<string, MigrationContext> lookup)
        {
            if (lookup != null && !string.IsNullOrEmpty(objName))
            {
                if (lookup.ContainsKey(objName))
                {
                    // The stored struct is boxed into an object so reflection can set its
                    // properties in place. SetValue on an unboxed struct copy would be lost. The
                    // boxed copy is unboxed and written back below.
                    object currentMigrationContext = lookup[objName];
                    // The property list is taken from the new context; both values are
                    // MigrationContext, so the same properties apply to the stored one.
                    System.Reflection.PropertyInfo[] migrationContextProperties = context.GetType().GetProperties();
                    foreach (System.Reflection.PropertyInfo migrationContextProperty in migrationContextProperties)
                    {
                        object value = migrationContextProperty.GetValue(context);
                        // Flags are merged by OR: a true in the new context sets the stored flag,
                        // and a false never clears one. This lets several delete and copy groups
                        // each add facts about the same dimension or cube name.
                        if (migrationContextProperty.PropertyType == typeof(bool) && Convert.ToBoolean(value))
                        {
                            migrationContextProperty.SetValue(currentMigrationContext, true, null);
                        }
                    }
                    lookup[objName] = ((MigrationContext)currentMigrationContext);
                }
                else
                {
                    // A first save stores the new context as given, false flags included.
                    lookup[objName] = context;
                }
            }
        }

        /// <summary>
        /// These helpers return false when the name is empty or nothing has been recorded for it.
        /// </summary>
        private bool IsDeletingEntireDimension(string dimName, Dictionary<string, MigrationContext> dimMigrationContexts)
        {
            if (!string.IsNullOrEmpty(dimName) && dimMigrationContexts != null && dimMigrationContexts.ContainsKey(dimName))
            {
                return dimMigrationContexts[dimName].DeletingObject;
            }
            return false;
        }

        /// <summary>
        /// Set by the control hierarchy delete group under the control dimension's full name.
        /// </summary>
        private bool IsDeletingAllHierarchies(string dimName, Dictionary<string, MigrationContext> dimMigrationContexts)
        {
            if (!string.IsNullOrEmpty(dimName) && dimMigrationContexts != null && dimMigrationContexts.ContainsKey(dimName))
            {
                return dimMigrationContexts[dimName].DeletingAllHierarchies;
            }
            return false;
        }

        /// <summary>
        /// Keyed by the base dimension name, as saved by the attribute control dimension delete
        /// groups.
        /// </summary>
        private bool IsDeletingAllAttributes(string dimName, Dictionary<string, MigrationContext> dimMigrationContexts)
        {
            if (!string.IsNullOrEmpty(dimName) && dimMigrationContexts != null && dimMigrationContexts.ContainsKey(dimName))
            {
                return dimMigrationContexts[dimName].DeletingAllAttributes;
            }
            return false;
        }

        /// <summary>
        /// Set by the attribute definition copy group under the dimension name of each unified
        /// item.
        /// </summary>
        private bool IsCopyingAnyAttributes(string dimName, Dictionary<string, MigrationContext> dimMigrationContexts)
        {
            if (!string.IsNullOrEmpty(dimName) && dimMigrationContexts != null && dimMigrationContexts.ContainsKey(dimName))
            {
                return dimMigrationContexts[dimName].CopyingAnyAttributes;
            }
            return false;
        }

        /// <summary>
        /// Set by the subset copy group for each subset's dimension.
        /// </summary>
        private bool IsCopyingAnySubsets(string dimName, Dictionary<string, MigrationContext> dimMigrationContexts)
        {
            if (!string.IsNullOrEmpty(dimName) && dimMigrationContexts != null && dimMigrationContexts.ContainsKey(dimName))
            {
                return dimMigrationContexts[dimName].CopyingAnySubsets;
            }
            return false;
        }

        /// <summary>
        /// Set by both hierarchy copy groups for each hierarchy's dimension.
        /// </summary>
        private bool IsCopyingAnyHierarchies(string dimName, Dictionary<string, MigrationContext> dimMigrationContexts)
        {
            if (!string.IsNullOrEmpty(dimName) && dimMigrationContexts != null && dimMigrationContexts.ContainsKey(dimName))
            {
                return dimMigrationContexts[dimName].CopyingAnyHierarchies;
            }
            return false;
        }

        /// <summary>
        /// Reads the cube lookup, which is keyed by cube name rather than by dimension name.
        /// </summary>
        private bool IsCopyingAnyViews(string cubeName, Dictionary<string, MigrationContext> cubeMigrationContexts)
        {
            if (!string.IsNullOrEmpty(cubeName) && cubeMigrationContexts != null && cubeMigrationContexts.ContainsKey(cubeName))
            {
                return cubeMigrationContexts[cubeName].CopyingAnyViews;
            }
            return false;
        }

        /// <summary>
        /// Returns the dimension a definition belongs to, or an empty string for null input or an
        /// unlisted type such as a cube. Callers treat the empty string as having no dimension
        /// context.
        /// </summary>
        private string GetDimensionName(CompareDefn compareDefn)
        {
            if (compareDefn != null && compareDefn.ObjectDefn != null)
            {
                if (compareDefn.ObjectDefn is CompareTM1MemberDefns)
                {
                    return (compareDefn.ObjectDefn as CompareTM1MemberDefns).DimName;
                }
                else if (compareDefn.ObjectDefn is CompareTM1HierarchyDefn)
                {
                    return (compareDefn.ObjectDefn as CompareTM1HierarchyDefn).DimName;
                }
                else if (compareDefn.ObjectDefn is CompareTM1DimensionDefn)
                {
                    return (compareDefn.ObjectDefn as CompareTM1DimensionDefn).Name;
                }
                else if (compareDefn.ObjectDefn is CompareTM1AttributeDefn)
                {
                    return (compareDefn.ObjectDefn as CompareTM1AttributeDefn).DimName;
                }
                else if (compareDefn.ObjectDefn is CompareTM1AttributeDefns)
                {
                    return (compareDefn.ObjectDefn as CompareTM1AttributeDefns).DimName;
                }
                else if (compareDefn.ObjectDefn is CompareTM1SubsetDefn)
                {
                    return (compareDefn.ObjectDefn as CompareTM1SubsetDefn).DimName;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the owning cube for cube, view and rule definitions, or an empty string for
        /// anything else.
        /// </summary>
        private string GetCubeName(CompareDefn compareDefn)
        {
            if (compareDefn != null && compareDefn.ObjectDefn != null)
            {
                if (compareDefn.ObjectDefn is CompareTM1CubeDefn)
                {
                    return (compareDefn.ObjectDefn as CompareTM1CubeDefn).Name;
                }
                else if (compareDefn.ObjectDefn is CompareTM1ViewDefn)
                {
                    return (compareDefn.ObjectDefn as CompareTM1ViewDefn).CubeName;
                }
                else if (compareDefn.ObjectDefn is CompareTM1RuleDefn)
                {
                    return (compareDefn.ObjectDefn as CompareTM1RuleDefn).CubeName;
                }
            }
            return "";
        }

        /// <summary>
        /// Builds an ordered list of task groups from _migrationItems with fixed filters, then runs
        /// the groups one after another, each finished before the next starts. Tasks inside a group
        /// run in parallel unless the group is marked to run synchronously. While building, it
        /// records per-dimension and per-cube contexts so later groups skip work that a broader
        /// delete or copy already covers. Items that match no filter are not written.
        /// </summary>
        private void ProcessMigrationItemsAsync(MigrationArgs migrationArgs, BackgroundWorker worker)
        {
            if (Utils.IsTrialExpired()) { return; }
            if (_migrationItems != null)
            {
                // every block of item group creates a TaskGroup, which can contain multiple tasks performed in parallel
                string message = "Running {0} separate task group(s). Groups run synchronously, but tasks in each group run in parallel. If you wish to run migrations synchronously, change the setting in the \"Options\" menu.\n";
                // Each group's tasks are created now but started only in the run loop at the end.
                List<TaskGroup> taskGroups = new List<TaskGroup>();

                // Despite the name, these lookups also collect copy flags in the copy phase below.
                Dictionary<string, MigrationContext> dimMigrationContextsForDeleting = new Dictionary<string, MigrationContext>();
                Dictionary<string, MigrationContext> cubeMigrationContextsForDeleting = new Dictionary<string, MigrationContext>();

                List<MigrationItem> items = new List<MigrationItem>();
                // Format of each line added to the summary: group number, label and task count.
                const string groupHeader = "\n  Group {0}: {1} ({2} task(s))";

                // these items are to be *deleted*
                // delete server applications (based on folder depth)
                items = (from migrationItem in _migrationItems where migrationItem.MigrateAction == MigrateActionType.Delete && migrationItem.CompareObjectType == typeof(CompareTM1ApplicationDefn) && ((CompareTM1ApplicationDefn)migrationItem.CompareDefn.ObjectDefn).ApplicationTypeEnum != ESApplicationType.Folder select migrationItem).ToList();
                // Application documents form the first group, ahead of any folder.
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Server Applications (DELETE)", taskGroup.Tasks.Count); ;
                }
                // delete server application folders (based on folder depth)
                items = (from migrationItem in _migrationItems where migrationItem.MigrateAction == MigrateActionType.Delete && migrationItem.CompareObjectType == typeof(CompareTM1ApplicationDefn) && ((CompareTM1ApplicationDefn)migrationItem.CompareDefn.ObjectDefn).ApplicationTypeEnum == ESApplicationType.Folder select migrationItem).ToList();
                // Folder deletes are split into separate groups by path depth.
                if (items.Count > 0)
                {
                    // Folders are deleted deepest first, so a folder is emptied before its parent
                    // is removed. TM1Path comes from GetTM1Path and ends in "/", so "B/A/" splits
                    // into 3 parts and "B/" into 2. The depth-3 group runs, and finishes, before
                    // the depth-2 group starts.
                    var groups = from x in items group x by ((CompareTM1ApplicationDefn)x.CompareDefn.ObjectDefn).TM1Path.Split('/').Length into groupedItems orderby groupedItems.Key descending select groupedItems;
                    foreach (var group in groups)
                    {
                        List<Task> tasks = CreateTaskGroup(group.ToList(), migrationArgs, worker);
                        TaskGroup taskGroup = new TaskGroup
                        {
                            Tasks = tasks
                        };
                        taskGroups.Add(taskGroup);
                        message += string.Format(groupHeader, taskGroups.Count, "Server Application Folders (DELETE)", taskGroup.Tasks.Count); ;
                    }
                }

                // delete chores
                items = (from migrationItem in _migrationItems where migrationItem.MigrateAction == MigrateActionType.Delete && migrationItem.CompareObjectType == typeof(CompareTM1ChoreDefn) select migrationItem).ToList();
                // Chore deletes finish before process deletes start, since each group waits for
                // the one before it.
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Chores (DELETE)", taskGroup.Tasks.Count); ;
                }

                // delete processes
                items = (from migrationItem in _migrationItems where migrationItem.MigrateAction == MigrateActionType.Delete && migrationItem.CompareObjectType == typeof(CompareTM1ProcessDefn) select migrationItem).ToList();
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Processes (DELETE)", taskGroup.Tasks.Count); ;
                }

                // delete cube rules
                items = (from migrationItem in _migrationItems where migrationItem.MigrateAction == MigrateActionType.Delete && migrationItem.CompareObjectType == typeof(CompareTM1RuleDefn) select migrationItem).ToList();
                // Rule deletes run before view deletes, which run before cube deletes.
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Cube Rules (DELETE)", taskGroup.Tasks.Count); ;
                }

                // delete cube views
                items = (from migrationItem in _migrationItems where migrationItem.MigrateAction == MigrateActionType.Delete && migrationItem.CompareObjectType == typeof(CompareTM1ViewDefn) select migrationItem).ToList();
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Cube Views (DELETE)", taskGroup.Tasks.Count); ;
                }

                // control cubes next, so as not to break rights/drill-through
                MigrationItemFilter filter = new MigrationItemFilter();
                // No prefixes are set, so every control cube delete is taken.
                filter.Deleting = true;
                filter.ControlObjects = true;

                // Each group filters a fresh snapshot of the same collection.
                items = FindCubeItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Control Cube (DELETE)", taskGroup.Tasks.Count);

                    // Deleted cubes are recorded by name so a }Views_ dimension of the same cube
                    // can be skipped in a later group.
                    foreach (MigrationItem cubeItem in items)
                    {
                        string cubeName = GetCubeName(cubeItem.CompareDefn);
                        if (!string.IsNullOrEmpty(cubeName))
                        {
                            SaveMigrationContext(cubeName, new MigrationContext() { DeletingObject = true }, cubeMigrationContextsForDeleting);
                        }
                    }
                }

                // delete server cubes
                filter = new MigrationItemFilter();
                // Regular cube deletes follow control cube deletes in their own group.
                filter.Deleting = true;
                filter.ControlObjects = false;
                items = FindCubeItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Cube (DELETE)", taskGroup.Tasks.Count);
                    foreach (MigrationItem cubeItem in items)
                    {
                        string cubeName = GetCubeName(cubeItem.CompareDefn);
                        if (!string.IsNullOrEmpty(cubeName))
                        {
                            SaveMigrationContext(cubeName, new MigrationContext() { DeletingObject = true }, cubeMigrationContextsForDeleting);
                        }
                    }
                }

                // delete control dims, for example }}ElementAttributes_xClientGroups (which will wipe out all xClientGroup attributes!)
                filter = new MigrationItemFilter();
                // Only }ElementAttributes_ control dimensions are taken here.
                filter.ControlObjects = true;
                filter.Deleting = true;
                filter.Prefixes = new string[] { CONTROL_DIM_ATTRIBUTES };
                items = FindDimensionItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Control Dimensions (DELETE)", taskGroup.Tasks.Count);
                    foreach (MigrationItem controlDimItem in items)
                    {
                        string dimName = GetDimensionName(controlDimItem.CompareDefn);
                        if (!string.IsNullOrEmpty(dimName))
                        {
                            // Deleting a }ElementAttributes_ dimension removes every attribute of
                            // the base dimension. Individual attribute deletes for it are then
                            // dropped below.
                            SaveMigrationContext(GetObjectNameFromControlObject(dimName), new MigrationContext() { DeletingAllAttributes = true }, dimMigrationContextsForDeleting);
                            // The control dimension's full name is marked as deleted, and the
                            // member and hierarchy groups below check it.
                            SaveMigrationContext(dimName, new MigrationContext() { DeletingObject = true }, dimMigrationContextsForDeleting);
                        }
                    }
                }

                // delete atts from control dims
                filter = new MigrationItemFilter();
                filter.ControlObjects = true;
                filter.Deleting = true;
                filter.Prefixes = new string[] { CONTROL_DIM_ATTRIBUTES };
                // Member deletes inside }ElementAttributes_ control dimensions.
                items = FindMemberItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<MigrationItem> filteredItems = new List<MigrationItem>();
                    foreach (MigrationItem migrationItem in items)
                    {
                        bool alreadyDeleting = false;
                        string dimName = GetDimensionName(migrationItem.CompareDefn);
                        // Member deletes in a control dimension that is itself being deleted are
                        // skipped, because the dimension delete already removes them.
                        if (!string.IsNullOrEmpty(dimName) && IsDeletingEntireDimension(dimName, dimMigrationContextsForDeleting))
                        {
                            alreadyDeleting = true;
                        }
                        if (!alreadyDeleting)
                        {
                            filteredItems.Add(migrationItem);
                        }
                    }
                    if (filteredItems.Count > 0)
                    {
                        foreach (MigrationItem memberItem in filteredItems)
                        {
                            string dimName = GetDimensionName(memberItem.CompareDefn);
                            if (!string.IsNullOrEmpty(dimName))
                            {
                                // A surviving member delete marks every attribute of the base
                                // dimension as going, so "}ElementAttributes_Region" sets the flag
                                // for "Region" and single attribute deletes there are dropped
                                // later.
                                SaveMigrationContext(GetObjectNameFromControlObject(dimName), new MigrationContext() { DeletingAllAttributes = true }, dimMigrationContextsForDeleting);
                            }
                        }
                        List<Task> tasks = CreateTaskGroup(filteredItems, migrationArgs, worker);
                        TaskGroup taskGroup = new TaskGroup
                        {
                            Tasks = tasks
                        };
                        taskGroups.Add(taskGroup);
                        message += string.Format(groupHeader, taskGroups.Count, "Control Dimension Members (DELETE)", taskGroup.Tasks.Count);
                    }
                }
                // delete hiers from control dims
                filter = new MigrationItemFilter();
                filter.ControlObjects = true;
                filter.Deleting = true;
                filter.Prefixes = new string[] { CONTROL_DIM_ATTRIBUTES };
                // Hierarchy deletes inside }ElementAttributes_ control dimensions.
                items = FindHierarchyItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<MigrationItem> filteredItems = new List<MigrationItem>();
                    foreach (MigrationItem hierarchyItem in items)
                    {
                        bool alreadyDeleting = false;
                        string dimName = GetDimensionName(hierarchyItem.CompareDefn);
                        if (!string.IsNullOrEmpty(dimName) && IsDeletingEntireDimension(dimName, dimMigrationContextsForDeleting))
                        {
                            alreadyDeleting = true;
                        }
                        if (!alreadyDeleting)
                        {
                            filteredItems.Add(hierarchyItem);
                        }
                    }
                    if (filteredItems.Count > 0)
                    {
                        // The context is saved for every item in the original list, including
                        // those skipped as already deleting.
                        foreach (MigrationItem hierarchyItem in items)
                        {
                            string dimName = GetDimensionName(hierarchyItem.CompareDefn);
                            if (!string.IsNullOrEmpty(dimName))
                            {
                                SaveMigrationContext(GetObjectNameFromControlObject(dimName), new MigrationContext() { DeletingAllAttributes = true }, dimMigrationContextsForDeleting);
                                // The hierarchy flag is stored under the control dimension's full
                                // name.
                                SaveMigrationContext(dimName, new MigrationContext() { DeletingAllHierarchies = true }, dimMigrationContextsForDeleting);
                            }
                        }
                        List<Task> tasks = CreateTaskGroup(filteredItems, migrationArgs, worker);
                        TaskGroup taskGroup = new TaskGroup
                        {
                            Tasks = tasks
                        };
                        taskGroups.Add(taskGroup);
                        message += string.Format(groupHeader, taskGroups.Count, "Control Dimension Hierarchies (DELETE)", taskGroup.Tasks.Count);
                    }
                }
                // delete element attributes
                items = (from migrationItem in _migrationItems where migrationItem.MigrateAction == MigrateActionType.Delete && migrationItem.CompareObjectType == typeof(CompareTM1AttributeDefn) select migrationItem).ToList();
                // Attribute deletes are taken by declared type, with no control or prefix test.
                List<MigrationItem> attributeDeleteItems = new List<MigrationItem>();
                foreach (MigrationItem attributeItem in items)
                {
                    bool alreadyDeleting = false;
                    string dimName = GetDimensionName(attributeItem.CompareDefn);
                    // Per-attribute deletes are dropped when the whole attribute control dimension
                    // is deleted or emptied.
                    if (!string.IsNullOrEmpty(dimName) && IsDeletingAllAttributes(dimName, dimMigrationContextsForDeleting))
                    {
                        // Skipped because this dimension's attribute control dimension is already
                        // being deleted or emptied by an earlier group.
                        alreadyDeleting = true;
                    }
                    if (!alreadyDeleting)
                    {
                        attributeDeleteItems.Add(attributeItem);
                    }
                }
                if (attributeDeleteItems.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(attributeDeleteItems, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Element Attributes (DELETE)", taskGroup.Tasks.Count);
                }
                // delete real dims
                filter = new MigrationItemFilter();
                filter.ControlObjects = false;
                filter.Deleting = true;
                // Regular dimension deletes come after all attribute-related deletes.
                items = FindDimensionItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Dimensions (DELETE)", taskGroup.Tasks.Count);

                    foreach (MigrationItem dimItem in items)
                    {
                        string dimName = GetDimensionName(dimItem.CompareDefn);
                        if (!string.IsNullOrEmpty(dimName))
                        {
                            // Recorded under the plain name; later groups that strip a control
                            // prefix compare against it.
                            SaveMigrationContext(dimName, new MigrationContext() { DeletingObject = true }, dimMigrationContextsForDeleting);
                        }
                    }
                }

                // delete real dim members
                filter = new MigrationItemFilter();
                filter.ControlObjects = false;
                filter.Deleting = true;
                // Members of a dimension deleted whole are skipped.
                items = FindMemberItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<MigrationItem> filteredItems = new List<MigrationItem>();
                    foreach (MigrationItem migrationItem in items)
                    {
                        bool alreadyDeleting = false;
                        string dimName = GetDimensionName(migrationItem.CompareDefn);
                        if (!string.IsNullOrEmpty(dimName) && IsDeletingEntireDimension(dimName, dimMigrationContextsForDeleting))
                        {
                            alreadyDeleting = true;
                        }
                        if (!alreadyDeleting)
                        {
                            filteredItems.Add(migrationItem);
                        }
                    }
                    if (filteredItems.Count > 0)
                    {
                        List<Task> tasks = CreateTaskGroup(filteredItems, migrationArgs, worker);
                        TaskGroup taskGroup = new TaskGroup
                        {
                            Tasks = tasks
                        };
                        taskGroups.Add(taskGroup);
                        message += string.Format(groupHeader, taskGroups.Count, "Dimension Hierarchy Members (DELETE)", taskGroup.Tasks.Count);
                    }
                }

                // delete real dim hiers
                filter = new MigrationItemFilter();
                filter.ControlObjects = false;
                filter.Deleting = true;
                // Hierarchies of a dimension deleted whole are skipped.
                items = FindHierarchyItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<MigrationItem> filteredItems = new List<MigrationItem>();
                    foreach (MigrationItem hierarchyItem in items)
                    {
                        bool alreadyDeleting = false;
                        string dimName = GetDimensionName(hierarchyItem.CompareDefn);
                        if (!string.IsNullOrEmpty(dimName) && IsDeletingEntireDimension(dimName, dimMigrationContextsForDeleting))
                        {
                            alreadyDeleting = true;
                        }
                        if (!alreadyDeleting)
                        {
                            filteredItems.Add(hierarchyItem);
                        }
                    }
                    if (filteredItems.Count > 0)
                    {
                        List<Task> tasks = CreateTaskGroup(filteredItems, migrationArgs, worker);
                        TaskGroup taskGroup = new TaskGroup
                        {
                            Tasks = tasks
                        };
                        taskGroups.Add(taskGroup);
                        message += string.Format(groupHeader, taskGroups.Count, "Dimension Hierarchies (DELETE)", taskGroup.Tasks.Count);
                    }
                }

                // delete attributes, subsets, hierarchies (happens for all control dims)
                filter = new MigrationItemFilter();
                filter.ControlObjects = true;
                filter.Deleting = true;
                // Subset, hierarchy and format-style control dimensions; their members are skipped
                // when the base dimension is being deleted.
                filter.Prefixes = new string[] { CONTROL_DIM_SUBSETS, CONTROL_DIM_HIERARCHIES, CONTROL_DIM_FORMATSTYLES };
                items = FindMemberItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<MigrationItem> filteredItems = new List<MigrationItem>();
                    foreach (MigrationItem migrationItem in items)
                    {
                        bool alreadyDeleting = false;
                        string dimName = GetDimensionName(migrationItem.CompareDefn);
                        if (!string.IsNullOrEmpty(dimName))
                        {
                            // "}Subsets_Region" becomes "Region", which is then checked for a
                            // whole-dimension delete.
                            dimName = GetObjectNameFromControlObject(dimName);
                            if (IsDeletingEntireDimension(dimName, dimMigrationContextsForDeleting))
                            {
                                alreadyDeleting = true;
                            }
                        }
                        if (!alreadyDeleting)
                        {
                            filteredItems.Add(migrationItem);
                        }
                    }
                    if (filteredItems.Count > 0)
                    {
                        List<Task> tasks = CreateTaskGroup(filteredItems, migrationArgs, worker);
                        TaskGroup taskGroup = new TaskGroup
                        {
                            Tasks = tasks
                        };
                        taskGroups.Add(taskGroup);
                        message += string.Format(groupHeader, taskGroups.Count, "Control Dimension Members (DELETE)", taskGroup.Tasks.Count);
                    }
                }
                filter = new MigrationItemFilter();
                filter.ControlObjects = true;
                filter.Deleting = true;
                filter.Prefixes = new string[] { CONTROL_DIM_SUBSETS, CONTROL_DIM_HIERARCHIES, CONTROL_DIM_FORMATSTYLES };
                // The same test for hierarchies of these control dimensions.
                items = FindHierarchyItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<MigrationItem> filteredItems = new List<MigrationItem>();
                    foreach (MigrationItem hierarchyItem in items)
                    {
                        bool alreadyDeleting = false;
                        string dimName = GetDimensionName(hierarchyItem.CompareDefn);
                        if (!string.IsNullOrEmpty(dimName))
                        {
                            dimName = GetObjectNameFromControlObject(dimName);
                            if (IsDeletingEntireDimension(dimName, dimMigrationContextsForDeleting))
                            {
                                alreadyDeleting = true;
                            }
                        }
                        if (!alreadyDeleting)
                        {
                            filteredItems.Add(hierarchyItem);
                        }
                    }
                    if (filteredItems.Count > 0)
                    {
                        List<Task> tasks = CreateTaskGroup(filteredItems, migrationArgs, worker);
                        TaskGroup taskGroup = new TaskGroup
                        {
                            Tasks = tasks
                        };
                        taskGroups.Add(taskGroup);
                        message += string.Format(groupHeader, taskGroups.Count, "Control Dimension Hierarchies (DELETE)", taskGroup.Tasks.Count);
                    }
                }
                filter = new MigrationItemFilter();
                filter.ControlObjects = true;
                filter.Deleting = true;
                filter.Prefixes = new string[] { CONTROL_DIM_SUBSETS, CONTROL_DIM_HIERARCHIES, CONTROL_DIM_FORMATSTYLES };
                // And for the control dimensions themselves; "}Hierarchies_Region" is dropped when
                // "Region" is being deleted.
                items = FindDimensionItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<MigrationItem> filteredItems = new List<MigrationItem>();
                    foreach (MigrationItem dimensionItem in items)
                    {
                        bool alreadyDeleting = false;
                        string dimName = GetDimensionName(dimensionItem.CompareDefn);
                        if (!string.IsNullOrEmpty(dimName))
                        {
                            dimName = GetObjectNameFromControlObject(dimName);
                            if (IsDeletingEntireDimension(dimName, dimMigrationContextsForDeleting))
                            {
                                alreadyDeleting = true;
                            }
                        }
                        if (!alreadyDeleting)
                        {
                            filteredItems.Add(dimensionItem);
                        }
                    }
                    if (filteredItems.Count > 0)
                    {
                        List<Task> tasks = CreateTaskGroup(filteredItems, migrationArgs, worker);
                        TaskGroup taskGroup = new TaskGroup
                        {
                            Tasks = tasks
                        };
                        taskGroups.Add(taskGroup);
                        message += string.Format(groupHeader, taskGroups.Count, "Control Dimensions (DELETE)", taskGroup.Tasks.Count);
                    }
                }
                // delete subsets
                items = (from migrationItem in _migrationItems where migrationItem.MigrateAction == MigrateActionType.Delete && migrationItem.CompareObjectType == typeof(CompareTM1SubsetDefn) select migrationItem).ToList();
                // Subset deletes run after all dimension deletes.
                if (items.Count > 0)
                {
                    List<MigrationItem> filteredItems = new List<MigrationItem>();
                    foreach (MigrationItem subsetItem in items)
                    {
                        bool alreadyDeleting = false;
                        string dimName = GetDimensionName(subsetItem.CompareDefn);
                        if (!string.IsNullOrEmpty(dimName))
                        {
                            // A subset is skipped when its dimension, or every hierarchy of it, is
                            // already being deleted.
                            if (IsDeletingEntireDimension(dimName, dimMigrationContextsForDeleting) ||
                                IsDeletingAllHierarchies(dimName, dimMigrationContextsForDeleting))
                            {
                                alreadyDeleting = true;
                            }
                        }
                        if (!alreadyDeleting)
                        {
                            filteredItems.Add(subsetItem);
                        }
                    }
                    if (filteredItems.Count > 0)
                    {
                        List<Task> tasks = CreateTaskGroup(filteredItems, migrationArgs, worker);
                        TaskGroup taskGroup = new TaskGroup
                        {
                            Tasks = tasks
                        };
                        taskGroups.Add(taskGroup);
                        message += string.Format(groupHeader, taskGroups.Count, "Dimension Subsets (DELETE)", taskGroup.Tasks.Count);
                    }
                }
                // delete empty dims/dim hiers/dim elements (remaining control objects that do not have and attribes, hiers, subsets, or formatstyles
                List<string> excludedControlDimPrefixes = new List<string>() { CONTROL_DIM_SUBSETS, CONTROL_DIM_HIERARCHIES, CONTROL_DIM_ATTRIBUTES, CONTROL_DIM_FORMATSTYLES, CONTROL_DIM_DIMENSIONPROPERTIES };
                // The delete-last set is excluded here, so it is deleted only in its own groups
                // below.
                excludedControlDimPrefixes.AddRange(CONTROL_DIMS_DELETE_LAST);
                items = new List<MigrationItem>();

                filter = new MigrationItemFilter();
                filter.ControlObjects = true;
                filter.Deleting = true;
                filter.Prefixes = excludedControlDimPrefixes.ToArray(); ;
                // ExcludeByPrefix makes this group take every control dimension delete whose name
                // starts with none of these prefixes.
                filter.ExcludeByPrefix = true;
                if (filter.Prefixes != null)
                {
                    List<MigrationItem> dimItems = FindDimensionItems(_migrationItems.ToList(), filter);
                    if (dimItems.Count > 0)
                    {
                        List<MigrationItem> filteredItems = new List<MigrationItem>();
                        foreach (MigrationItem dimItem in dimItems)
                        {
                            bool alreadyDeleting = false;
                            string dimName = GetDimensionName(dimItem.CompareDefn);
                            if (!string.IsNullOrEmpty(dimName))
                            {
                                // The cube name is taken from a }Views_ dimension. If that cube is
                                // being deleted, its view dimension goes with it.
                                if (dimName.StartsWith(CONTROL_DIM_VIEWS))
                                {
                                    // "}Views_Sales" gives cube "Sales", which is looked up among
                                    // the cubes recorded as deleted.
                                    string cubeName = GetObjectNameFromControlObject(dimName);
                                    if (cubeMigrationContextsForDeleting.ContainsKey(cubeName))
                                    {
                                        if (cubeMigrationContextsForDeleting[cubeName].DeletingObject)
                                        {
                                            alreadyDeleting = true;
                                        }
                                    }
                                    // For a nested name that also holds the attributes prefix, two
                                    // prefix strips give the base dimension. The delete is skipped
                                    // when all its attributes are already going.
                                    const string dimPrefix = CONTROL_DIM_ATTRIBUTES;
                                    if (!alreadyDeleting && dimName.Contains(dimPrefix))
                                    {
                                        // For "}Views_}ElementAttributes_Region", the first strip
                                        // gives "}ElementAttributes_Region" and the second gives
                                        // "Region".
                                        string viewName = GetObjectNameFromControlObject(dimName);
                                        dimName = GetObjectNameFromControlObject(viewName);
                                        if (IsDeletingAllAttributes(dimName, dimMigrationContextsForDeleting))
                                        {
                                            alreadyDeleting = true;
                                        }
                                    }
                                }
                            }
                            if (!alreadyDeleting)
                            {
                                filteredItems.Add(dimItem);
                            }
                        }
                        if (filteredItems.Count > 0)
                        {
                            List<Task> tasks = CreateTaskGroup(filteredItems, migrationArgs, worker);
                            TaskGroup taskGroup = new TaskGroup
                            {
                                Tasks = tasks
                            };
                            taskGroups.Add(taskGroup);
                            message += string.Format(groupHeader, taskGroups.Count, "Control Dimensions (DELETE)", taskGroup.Tasks.Count);
                        }
                    }
                }
                // These control dimensions are deleted only after every other control-dimension
                // delete. Their group has RunSynchronously set, so its items go one at a time
                // rather than in parallel.
                items = FindDimensionItems(_migrationItems.ToList(), new MigrationItemFilter() { ControlObjects = true, Deleting = true, Prefixes = CONTROL_DIMS_DELETE_LAST });

                // RunSynchronously makes the run loop execute each task in turn on this thread.
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks,
                        RunSynchronously = true
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Control Dimensions (DELETE)", taskGroup.Tasks.Count);
                }
                // }DimensionProperties is left out of the earlier prefix groups and deleted in a
                // group of its own after the delete-last set, also one item at a time.
                items = FindDimensionItems(_migrationItems.ToList(), new MigrationItemFilter() { ControlObjects = true, Deleting = true, Prefixes = new string[] { CONTROL_DIM_DIMENSIONPROPERTIES } });

                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks,
                        RunSynchronously = true
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Control Dimensions (DELETE)", taskGroup.Tasks.Count);
                }

                // these items are te be *copied/updated*

                // control dims (all dim/hier members, and nativedata elems
                // AND hierarchies (to swap elems in/out of shared consolidations in default dim hiers (needed for when we're dealing with mass control dim migration)
                items = FindDimensionItems(_migrationItems.ToList(), new MigrationItemFilter() { ControlObjects = true, Deleting = false, Prefixes = new string[] { CONTROL_DIM_ATTRIBUTES, CONTROL_DIM_SUBSETS, CONTROL_DIM_HIERARCHIES, CONTROL_DIM_DIMENSIONS }, ExcludeByPrefix = true });
                // The copy phase opens with control dimensions outside the attributes, subsets,
                // hierarchies and }Dimensions families.
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Control Dimensions (COPY)", taskGroup.Tasks.Count);
                }
                // Hierarchies of those same control dimensions; their dimensions are recorded as
                // having hierarchies copied.
                items = FindHierarchyItems(_migrationItems.ToList(), new MigrationItemFilter() { ControlObjects = true, Deleting = false, Prefixes = new string[] { CONTROL_DIM_ATTRIBUTES, CONTROL_DIM_SUBSETS, CONTROL_DIM_HIERARCHIES, CONTROL_DIM_DIMENSIONS }, ExcludeByPrefix = true });
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Control Dimension Hierarchies (COPY)", taskGroup.Tasks.Count);
                    foreach (MigrationItem hierarchyItem in items)
                    {
                        string dimName = GetDimensionName(hierarchyItem.CompareDefn);
                        // Recorded so the matching }Hierarchies_ control dimension copy below can
                        // be skipped.
                        SaveMigrationContext(dimName, new MigrationContext() { CopyingAnyHierarchies = true }, dimMigrationContextsForDeleting);
                    }
                }
                // Members of those control dimensions follow the hierarchies.
                items = FindMemberItems(_migrationItems.ToList(), new MigrationItemFilter() { ControlObjects = true, Deleting = false, Prefixes = new string[] { CONTROL_DIM_ATTRIBUTES, CONTROL_DIM_SUBSETS, CONTROL_DIM_HIERARCHIES, CONTROL_DIM_DIMENSIONS }, ExcludeByPrefix = true });
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Control Dimension Members (COPY)", taskGroup.Tasks.Count);
                }

                // all other real dims, just dims
                filter = new MigrationItemFilter();
                filter.ControlObjects = false;
                // Regular dimensions with any action other than Delete.
                items = FindDimensionItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Dimensions (COPY)", taskGroup.Tasks.Count);
                }
                // and just all hiers
                filter = new MigrationItemFilter();
                filter.ControlObjects = false;
                items = FindHierarchyItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Hierarchies (COPY)", taskGroup.Tasks.Count);
                    foreach (MigrationItem hierarchyItem in items)
                    {
                        string dimName = GetDimensionName(hierarchyItem.CompareDefn);
                        // Recorded for regular dimensions as well.
                        SaveMigrationContext(dimName, new MigrationContext() { CopyingAnyHierarchies = true }, dimMigrationContextsForDeleting);
                    }
                }
                filter = new MigrationItemFilter();
                filter.ControlObjects = false;
                // Regular dimension members follow their hierarchies.
                items = FindMemberItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Dimension Members (COPY)", taskGroup.Tasks.Count);
                }

                // Only attribute definitions with the Copy action; value copies come later in
                // their own group.
                items = (from migrationItem in _migrationItems where migrationItem.CompareObjectType == typeof(CompareTM1AttributeDefn) && migrationItem.MigrateAction == MigrateActionType.Copy select migrationItem).ToList();
                if (items.Count > 0)
                {
                    List<MigrationItem> attributeItems = new List<MigrationItem>();
                    // Attribute definition copies are merged per dimension into one item, so the
                    // member list is produced once. Duplicates are removed with
                    // CompareTM1AttributeDefnComparer.
                    var dimAttributes = from x in items group x by ((CompareTM1AttributeDefn)x.CompareDefn.ObjectDefn).DimName into dimGroup select dimGroup;
                    // One unified item is built per dimension name.
                    foreach (var dimGroup in dimAttributes.ToList())
                    {
                        // create unified compare defn for all attribute info in the dim so we can generate the list of members once ...
                        CompareTM1AttributeDefns unifiedCompareAttributeDefn = new CompareTM1AttributeDefns();
                        unifiedCompareAttributeDefn.DimName = dimGroup.Key;
                        unifiedCompareAttributeDefn.AttributeDefinitions = (from x in dimGroup select (CompareTM1AttributeDefn)x.CompareDefn.ObjectDefn).ToList();
                        // Definitions the comparer treats as equal are listed once.
                        unifiedCompareAttributeDefn.AttributeDefinitions = (from attributeDef in unifiedCompareAttributeDefn.AttributeDefinitions select attributeDef).Distinct(new CompareTM1AttributeDefnComparer()).ToList();

                        CompareDefn unifiedCompareDefn = new CompareDefn();
                        unifiedCompareDefn.ObjectDefn = unifiedCompareAttributeDefn;
                        unifiedCompareDefn.MigrateAction = MigrateActionType.Copy;

                        // The unified item has no single tree item, and its definition type is the
                        // plural attribute definitions class.
                        MigrationItem unifiedMigrationItem = new MigrationItem(unifiedCompareDefn, RelationshipType.None, null, null);
                        // The unified item has no single tree item. Results are applied to every
                        // tree node in TreeItems instead.
                        unifiedMigrationItem.TreeItems = (from x in dimGroup select x.TreeItem).ToList();

                        TreeItem firstTreeItem = unifiedMigrationItem.TreeItems.FirstOrDefault();
                        if (firstTreeItem != null)
                        {
                            // The unified definition's tree item is the Attributes container above
                            // the first node, and its hierarchy name comes from that node's
                            // hierarchy.
                            unifiedCompareDefn.TreeItem = firstTreeItem.FirstParentOfType(ObjectType.Attributes);
                            TreeItem hierTreeItem = firstTreeItem.FirstParentOfType(ObjectType.Hierarchy);
                            if (hierTreeItem != null)
                            {
                                unifiedCompareAttributeDefn.HierarchyName = hierTreeItem.Name;
                            }
                        }
                        attributeItems.Add(unifiedMigrationItem);
                        // Marks the dimension so its }ElementAttributes_ control dimension copy
                        // below is skipped.
                        SaveMigrationContext(unifiedCompareAttributeDefn.DimName, new MigrationContext() { CopyingAnyAttributes = true }, dimMigrationContextsForDeleting);
                    }
                    if (attributeItems.Count > 0)
                    {
                        List<Task> tasks = CreateTaskGroup(attributeItems, migrationArgs, worker);
                        TaskGroup taskGroup = new TaskGroup
                        {
                            Tasks = tasks
                        };
                        taskGroups.Add(taskGroup);
                        message += string.Format(groupHeader, taskGroups.Count, "Attribute Definitions (COPY)", taskGroup.Tasks.Count);
                    }
                }

                // Subset copies include both Copy and Overwrite actions.
                items = (from migrationItem in _migrationItems where migrationItem.CompareObjectType == typeof(CompareTM1SubsetDefn) && migrationItem.MigrateAction != MigrateActionType.Delete select migrationItem).ToList();
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Dimension Subsets (COPY)", taskGroup.Tasks.Count);

                    foreach (MigrationItem subsetItem in items)
                    {
                        string dimName = GetDimensionName(subsetItem.CompareDefn);
                        SaveMigrationContext(dimName, new MigrationContext() { CopyingAnySubsets = true }, dimMigrationContextsForDeleting);
                    }
                }
                filter = new MigrationItemFilter();
                filter.ControlObjects = true;
                filter.Deleting = false;
                // Control dimensions for attributes, subsets and hierarchies, filtered by what the
                // earlier copy groups recorded.
                filter.Prefixes = new string[] { CONTROL_DIM_ATTRIBUTES, CONTROL_DIM_SUBSETS, CONTROL_DIM_HIERARCHIES };
                items = FindDimensionItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<MigrationItem> filteredItems = new List<MigrationItem>();
                    foreach (MigrationItem dimItem in items)
                    {
                        bool alreadyDealtWith = false;
                        string dimName = GetDimensionName(dimItem.CompareDefn);
                        if (!string.IsNullOrEmpty(dimName))
                        {
                            // "}ElementAttributes_Region" gives "Region", which is checked against
                            // the copy flags.
                            string objectName = GetObjectNameFromControlObject(dimName);
                            // A control dimension for attributes, subsets or hierarchies is not
                            // copied on its own when the base objects of that kind are already
                            // being copied for the same dimension.
                            if (dimName.StartsWith(CONTROL_DIM_ATTRIBUTES))
                            {
                                if (IsCopyingAnyAttributes(objectName, dimMigrationContextsForDeleting))
                                {
                                    alreadyDealtWith = true;
                                }
                            }
                            else if (dimName.StartsWith(CONTROL_DIM_SUBSETS))
                            {
                                if (IsCopyingAnySubsets(objectName, dimMigrationContextsForDeleting))
                                {
                                    alreadyDealtWith = true;
                                }
                            }
                            else if (dimName.StartsWith(CONTROL_DIM_HIERARCHIES))
                            {
                                if (IsCopyingAnyHierarchies(objectName, dimMigrationContextsForDeleting))
                                {
                                    alreadyDealtWith = true;
                                }
                            }
                        }
                        if (!alreadyDealtWith)
                        {
                            filteredItems.Add(dimItem);
                        }
                    }
                    if (filteredItems.Count > 0)
                    {
                        List<Task> tasks = CreateTaskGroup(filteredItems, migrationArgs, worker);
                        TaskGroup taskGroup = new TaskGroup
                        {
                            Tasks = tasks
                        };
                        taskGroups.Add(taskGroup);
                        message += string.Format(groupHeader, taskGroups.Count, "Control Dimensions (COPY)", taskGroup.Tasks.Count);
                    }
                }

                filter = new MigrationItemFilter();
                filter.ControlObjects = true;
                filter.Deleting = false;
                filter.Prefixes = new string[] { CONTROL_DIM_ATTRIBUTES, CONTROL_DIM_SUBSETS, CONTROL_DIM_HIERARCHIES };
                // The same test for hierarchies of these control dimensions.
                items = FindHierarchyItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<MigrationItem> filteredItems = new List<MigrationItem>();
                    foreach (MigrationItem hierarchyItem in items)
                    {
                        bool alreadyDealtWith = false;
                        string dimName = GetDimensionName(hierarchyItem.CompareDefn);
                        if (!string.IsNullOrEmpty(dimName))
                        {
                            string objectName = GetObjectNameFromControlObject(dimName);
                            if (dimName.StartsWith(CONTROL_DIM_ATTRIBUTES))
                            {
                                if (IsCopyingAnyAttributes(objectName, dimMigrationContextsForDeleting))
                                {
                                    alreadyDealtWith = true;
                                }
                            }
                            else if (dimName.StartsWith(CONTROL_DIM_SUBSETS))
                            {
                                if (IsCopyingAnySubsets(objectName, dimMigrationContextsForDeleting))
                                {
                                    alreadyDealtWith = true;
                                }
                            }
                            else if (dimName.StartsWith(CONTROL_DIM_HIERARCHIES))
                            {
                                if (IsCopyingAnyHierarchies(objectName, dimMigrationContextsForDeleting))
                                {
                                    alreadyDealtWith = true;
                                }
                            }
                        }
                        if (!alreadyDealtWith)
                        {
                            filteredItems.Add(hierarchyItem);
                        }
                    }
                    if (filteredItems.Count > 0)
                    {
                        List<Task> tasks = CreateTaskGroup(filteredItems, migrationArgs, worker);
                        TaskGroup taskGroup = new TaskGroup
                        {
                            Tasks = tasks
                        };
                        taskGroups.Add(taskGroup);
                        message += string.Format(groupHeader, taskGroups.Count, "Control Dimension Hierarchies (COPY)", taskGroup.Tasks.Count);
                    }
                }
                filter = new MigrationItemFilter();
                filter.ControlObjects = true;
                filter.Deleting = false;
                filter.Prefixes = new string[] { CONTROL_DIM_ATTRIBUTES, CONTROL_DIM_SUBSETS, CONTROL_DIM_HIERARCHIES };
                // Members here are checked only against the attribute flag, so subset and
                // hierarchy control members are copied whenever they reach this group.
                items = FindMemberItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<MigrationItem> filteredItems = new List<MigrationItem>();
                    foreach (MigrationItem memberItem in items)
                    {
                        bool alreadyDealtWith = false;
                        string dimName = GetDimensionName(memberItem.CompareDefn);
                        if (!string.IsNullOrEmpty(dimName))
                        {
                            string objectName = GetObjectNameFromControlObject(dimName);
                            if (dimName.StartsWith(CONTROL_DIM_ATTRIBUTES))
                            {
                                if (IsCopyingAnyAttributes(objectName, dimMigrationContextsForDeleting))
                                {
                                    alreadyDealtWith = true;
                                }
                            }
                        }
                        if (!alreadyDealtWith)
                        {
                            filteredItems.Add(memberItem);
                        }
                    }
                    if (filteredItems.Count > 0)
                    {
                        List<Task> tasks = CreateTaskGroup(filteredItems, migrationArgs, worker);
                        TaskGroup taskGroup = new TaskGroup
                        {
                            Tasks = tasks
                        };
                        taskGroups.Add(taskGroup);
                        message += string.Format(groupHeader, taskGroups.Count, "Control Dimension Members (COPY)", taskGroup.Tasks.Count);
                    }
                }
                filter = new MigrationItemFilter();
                filter.ControlObjects = true;
                filter.Deleting = false;
                // }Dimensions control objects are copied after every other control dimension
                // group, as dimensions, then hierarchies, then members.
                filter.Prefixes = new string[] { CONTROL_DIM_DIMENSIONS };
                items = FindDimensionItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Control Dimensions (COPY)", taskGroup.Tasks.Count);
                }
                filter = new MigrationItemFilter();
                filter.ControlObjects = true;
                filter.Deleting = false;
                filter.Prefixes = new string[] { CONTROL_DIM_DIMENSIONS };
                items = FindHierarchyItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Control Dimension Hierarchies (COPY)", taskGroup.Tasks.Count);
                }
                filter = new MigrationItemFilter();
                filter.ControlObjects = true;
                filter.Deleting = false;
                filter.Prefixes = new string[] { CONTROL_DIM_DIMENSIONS };
                items = FindMemberItems(_migrationItems.ToList(), filter);
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Control Dimension Members (COPY)", taskGroup.Tasks.Count);
                }

                // Attribute values are written after all dimensions, members and attribute
                // definitions exist.
                items = (from migrationItem in _migrationItems where migrationItem.CompareObjectType == typeof(CompareTM1AttributeDefn) && (migrationItem.MigrateAction == MigrateActionType.CopyValues || migrationItem.MigrateAction == MigrateActionType.OverwriteValues) select migrationItem).ToList();
                // Value copies run as one task per attribute item, unlike the unified definition
                // copy.
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Attribute Values (COPY)", taskGroup.Tasks.Count);
                }

                // control cubes 
                items = FindCubeItems(_migrationItems.ToList(), new MigrationItemFilter() { ControlObjects = true });
                // Control cube copies come before regular cubes.
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Control Cubes (COPY)", taskGroup.Tasks.Count);
                }
                // server cubes
                items = FindCubeItems(_migrationItems.ToList(), new MigrationItemFilter() { });
                // An empty filter picks non-control cubes with any action other than Delete.
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Server Cubes (COPY)", taskGroup.Tasks.Count);
                }
                // rules and views
                items = (from migrationItem in _migrationItems where migrationItem.CompareObjectType == typeof(CompareTM1ViewDefn) && migrationItem.MigrateAction != MigrateActionType.Delete select migrationItem).ToList();
                // Views are written before rules.
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Cube Views (COPY)", taskGroup.Tasks.Count);
                }
                items = (from migrationItem in _migrationItems where migrationItem.CompareObjectType == typeof(CompareTM1RuleDefn) && migrationItem.MigrateAction != MigrateActionType.Delete select migrationItem).ToList();
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Cube Rules (COPY)", taskGroup.Tasks.Count);
                }
                // View data is written only for the Copy action.
                items = (from migrationItem in _migrationItems where migrationItem.CompareDefn != null && migrationItem.CompareDefn is CompareViewDataDefn && migrationItem.MigrateAction == MigrateActionType.Copy select migrationItem).ToList();
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "View Data (COPY)", taskGroup.Tasks.Count);
                }

                // processes and chores (which must be added after dims/views) and just before apps
                items = (from migrationItem in _migrationItems where migrationItem.CompareObjectType == typeof(CompareTM1ProcessDefn) && migrationItem.MigrateAction != MigrateActionType.Delete select migrationItem).ToList();
                // Processes are written before chores.
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Processes (COPY)", taskGroup.Tasks.Count);
                }
                items = (from migrationItem in _migrationItems where migrationItem.CompareObjectType == typeof(CompareTM1ChoreDefn) && migrationItem.MigrateAction != MigrateActionType.Delete select migrationItem).ToList();
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Chores (COPY)", taskGroup.Tasks.Count);
                }

                // add server application folders (based on folder depth)
                items = (from migrationItem in _migrationItems where migrationItem.CompareObjectType == typeof(CompareTM1ApplicationDefn) && migrationItem.MigrateAction != MigrateActionType.Delete && ((CompareTM1ApplicationDefn)migrationItem.CompareDefn.ObjectDefn).ApplicationTypeEnum == ESApplicationType.Folder select migrationItem).ToList();
                // Folders are created in depth order after every other object type.
                if (items.Count > 0)
                {
                    // Folders are created shallowest first, the reverse of the delete order, so
                    // each parent folder exists before its children are written. Each depth is its
                    // own task group, so siblings at one depth run in parallel.
                    var groups = from x in items group x by ((CompareTM1ApplicationDefn)x.CompareDefn.ObjectDefn).TM1Path.Split('/').Length into groupedItems orderby groupedItems.Key select groupedItems;
                    // An empty path splits into 1 part and "B/" into 2, so top-level folders form
                    // the first group.
                    foreach (var group in groups)
                    {
                        List<Task> tasks = CreateTaskGroup(group.ToList(), migrationArgs, worker);
                        TaskGroup taskGroup = new TaskGroup
                        {
                            Tasks = tasks
                        };
                        taskGroups.Add(taskGroup);
                        message += string.Format(groupHeader, taskGroups.Count, "Server Application Folders (COPY)", taskGroup.Tasks.Count);
                    }
                }
                // Except drops the folder items already scheduled just above, leaving only
                // non-folder applications. These run last, once every folder they may live in
                // exists.
                items = (from migrationItem in _migrationItems where migrationItem.CompareObjectType == typeof(CompareTM1ApplicationDefn) && migrationItem.MigrateAction != MigrateActionType.Delete select migrationItem).ToList().Except(items).ToList();
                // Applications run last, in one parallel group.
                if (items.Count > 0)
                {
                    List<Task> tasks = CreateTaskGroup(items, migrationArgs, worker);
                    TaskGroup taskGroup = new TaskGroup
                    {
                        Tasks = tasks
                    };
                    taskGroups.Add(taskGroup);
                    message += string.Format(groupHeader, taskGroups.Count, "Server Applications (COPY)", taskGroup.Tasks.Count);
                }


                // Each group is started and awaited before the next. A faulted task makes WaitAll
                // throw an AggregateException, which leaves this loop so later groups do not run
                // and reaches MigrateBackground's catch.
                foreach (TaskGroup taskGroup in taskGroups)
                {
                    foreach (var t in taskGroup.Tasks)
                    {
                        if (taskGroup.RunSynchronously)
                        {
                            // A synchronous group runs its tasks in list order on this worker
                            // thread.
                            t.RunSynchronously();
                        }
                        else
                        {
                            t.Start();
                        }
                    }
                    Task.WaitAll(taskGroup.Tasks.ToArray());
                }
            }
        }

        /// <summary>
        /// Writes the ordered items one at a time on the worker thread, in the order from
        /// OrderMigrationItems. For a snapshot source it first attaches a trimmed member set to the
        /// last attribute value item of each run of same-dimension items, so those values are
        /// written against that set. Each write task then reports, writes, records results and
        /// updates the item's single tree node, much as CreateTaskGroup does.
        /// </summary>
        private void ProcessMigrationItemsSync(MigrationArgs migrationArgs, BackgroundWorker worker)
        {
            var beginProgress = new Action(() =>
            {
                _progressWindow.SetCancelEnabled(false);
            });

            var endProgress = new Action(() =>
            {
                _progressWindow.SetCancelEnabled(true);
            });

            if (Utils.IsTrialExpired()) { return; }
            if (_migrationItems != null)
            {
                // Type of the previous item, used to close a batch when the type changes.
                Type lastTypeProcessed = null;

                // Counts processed items so the last one can flush the final batch.
                int count = 0;
                // This dependency preparation runs only when the source is a snapshot. A live
                // source server supplies member definitions through GetCompareDefn.
                if (migrationArgs.FromServer is SnapshotServer)
                {
                    // Maps a dimension name to its member item; a later item for the same
                    // dimension replaces an earlier one.
                    Dictionary<string, MigrationItem> memberItemDimDictionary = new Dictionary<string, MigrationItem>();
                    List<MigrationItem> memberMigrationItems = (from x in _migrationItems where x.CompareObjectType == typeof(CompareTM1MemberDefns) select x).ToList();
                    if (memberMigrationItems != null)
                    {
                        foreach (MigrationItem item in memberMigrationItems)
                        {
                            string dimName = ((CompareTM1MemberDefns)item.CompareDefn.ObjectDefn).DimName;
                            memberItemDimDictionary[dimName] = item;
                        }
                    }

                    // The index also advances inside the body, so items consumed by the inner loop
                    // are not visited again.
                    for (int i = 0; i < _migrationItems.Count; i++)
                    {
                        MigrationItem migrationItem = _migrationItems.ElementAt(i);
                        if (migrationItem.CompareDefn != null && migrationItem.CompareDefn.ObjectDefn != null && migrationItem.CompareObjectType == typeof(CompareTM1AttributeDefn))
                        {
                            CompareDefn dependencyCompareDefn = null;
                            CompareTM1AttributeDefn attributeDefn = migrationItem.CompareDefn.ObjectDefn as CompareTM1AttributeDefn;
                            if (migrationItem.MigrateAction == MigrateActionType.CopyValues || migrationItem.MigrateAction == MigrateActionType.OverwriteValues)
                            {
                                // Tracks the last value-action item in the run; the dependency is
                                // attached to it.
                                MigrationItem lastMigrationItem = migrationItem;
                                List<string> attributeNames = new List<string>();
                                attributeNames.Add(attributeDefn.Name);
                                // This loop consumes the run of adjacent attribute items that
                                // share this dimension. It advances the outer index i, so the
                                // whole run is handled once and its value-copying attribute names
                                // are collected into one list. The run stops at the first item of
                                // another type or another dimension.
                                for (int j = i + 1; j < _migrationItems.Count; j++)
                                {
                                    // The run stops at the first item that is not an attribute
                                    // definition or belongs to another dimension.
                                    MigrationItem nextMigrationItem = _migrationItems.ElementAt(j);
                                    if (nextMigrationItem.CompareObjectType != typeof(CompareTM1AttributeDefn))
                                    {
                                        break;
                                    }
                                    CompareTM1AttributeDefn nextAttributeDefn = nextMigrationItem.CompareDefn.ObjectDefn as CompareTM1AttributeDefn;
                                    if (nextAttributeDefn.DimName != attributeDefn.DimName)
                                    {
                                        break;
                                    }
                                    // Value actions are read from the tree node here, not from the
                                    // item.
                                    if (nextMigrationItem.TreeItem.MigrateAction == MigrateActionType.CopyValues || nextMigrationItem.TreeItem.MigrateAction == MigrateActionType.OverwriteValues)
                                    {
                                        attributeNames.Add(nextAttributeDefn.Name);
                                        lastMigrationItem = nextMigrationItem;
                                    }
                                    // i moves forward for every item in the run, including
                                    // Copy-action attributes that are not added to attributeNames.
                                    // Those items are skipped by the outer loop here, but they are
                                    // still written in the task loop below.
                                    i += 1;
                                }
                                // A member item already in the migration is preferred as the
                                // dependency.
                                MigrationItem memberMigrationItem = null;
                                if (memberItemDimDictionary.ContainsKey(attributeDefn.DimName))
                                {
                                    memberMigrationItem = memberItemDimDictionary[attributeDefn.DimName];
                                }
                                if (memberMigrationItem == null)
                                {
                                    // Fallback when no member item for this dimension is in the
                                    // migration. The member definition is taken from the source
                                    // side of the first Members node in the main tree whose
                                    // dimension matches.
                                    List<TreeItem> memberTreeItems = _mainWindow.AllObjectsTreeItem.FindChildTreeItemsByObjectType(ObjectType.Members, true);
                                    // The first Members node whose dimension name matches is used.
                                    foreach (TreeItem memberTreeItem in memberTreeItems)
                                    {
                                        if (memberTreeItem.FirstParentOfType(ObjectType.Dimension).Name == attributeDefn.DimName)
                                        {
                                            dependencyCompareDefn = new CompareDefn();
                                            // Its source side supplies the member definition.
                                            dependencyCompareDefn.ObjectDefn = (CompareTM1MemberDefns)memberTreeItem.SourceCompareDefn.ObjectDefn;
                                            dependencyCompareDefn.TreeItem = memberTreeItem;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    dependencyCompareDefn = new CompareDefn();
                                    // Reuses the member item's definition and its tree item.
                                    dependencyCompareDefn.ObjectDefn = memberMigrationItem.CompareDefn.ObjectDefn;
                                    dependencyCompareDefn.TreeItem = memberMigrationItem.CompareDefn.TreeItem;
                                }

                                CompareTM1MemberDefns dependencyMemberDefns = (CompareTM1MemberDefns)dependencyCompareDefn.ObjectDefn;
                                // A new definition with the same dimension and hierarchy names
                                // receives the trimmed members.
                                CompareTM1MemberDefns newMemberDefns = new CompareTM1MemberDefns();
                                newMemberDefns.Members = new List<ESMember>();
                                newMemberDefns.DimName = dependencyMemberDefns.DimName;
                                newMemberDefns.HierarchyName = dependencyMemberDefns.HierarchyName;
                                // If the first member has 5 custom attributes and 2 are migrated,
                                // members are trimmed to those 2; if all 5 are migrated, nothing
                                // is trimmed and the original list stays.
                                if (dependencyMemberDefns.Members.Count > 0 && dependencyMemberDefns.Members[0].Attributes != null)
                                {
                                    // Members are trimmed to the listed attributes only when the
                                    // number of custom attributes on the first member differs from
                                    // the number of attributes being migrated. If the counts
                                    // match, the full member list is kept.
                                    if (dependencyMemberDefns.Members[0].Attributes.Count(x => x.IsCustom) != attributeNames.Count)
                                    {
                                        // GetMembersWithAttributes fills newMemberDefns.Members
                                        // from the dependency's members and the collected
                                        // attribute names.
                                        Utils.GetMembersWithAttributes(dependencyMemberDefns.Members, newMemberDefns.Members, attributeNames);
                                    }
                                }
                                // If filtering produced no members, the dependency keeps its
                                // original member definition, so an empty result never replaces
                                // it.
                                if (newMemberDefns.Members.Count > 0)
                                {
                                    dependencyCompareDefn.ObjectDefn = newMemberDefns;
                                }
                                // The dependency is attached to the last attribute item of the
                                // run. Every attribute value in the group is then written together
                                // with that single member set.
                                lastMigrationItem.CompareDefn.TreeItem.Reference.DependencyCompareDefn = dependencyCompareDefn;
                            }
                        }
                    }
                }
                // Holds the finished tasks of the current batch.
                List<Task> taskGroup = new List<Task>();
                foreach (MigrationItem migrationItem in _migrationItems)
                {
                    string objectString = string.Empty;
                    string warningInfo = string.Empty;
                    string successMessage = string.Empty;
                    // Exceptions inside a task are kept on the task by RunSynchronously and come
                    // out only when its batch is waited, wrapped in an AggregateException; this
                    // catch wraps that again and stops the loop.
                    try
                    {
                        Task t = new Task(() =>
                        {
                            // objectString and warningInfo are set inside the task but belong to
                            // this loop iteration.
                            objectString = GetObjectString(migrationItem, out warningInfo);
                            if (migrationItem.CompareDefn is CompareViewDataDefn)
                            {
                                worker.ReportProgress(1, new RenneNia.ProgressInfo("Writing " + objectString));
                                _mainWindow.Dispatcher.Invoke(beginProgress);
                            }
                            else
                            {
                                worker.ReportProgress(1, new RenneNia.ProgressInfo(GetMigrateActionString(migrationItem.MigrateAction) + objectString));
                            }

                            RenneNia.Error error = new RenneNia.Error();
                            List<KeyValuePair<string, string>> errorInfo = new List<KeyValuePair<string, string>>();
                            migrationArgs.ToServer.MigrateCompareDefn(migrationItem.CompareDefn, ref error, ref warningInfo);

                            _mainWindow.Dispatcher.Invoke(endProgress);
                            if (error != null)
                            {
                                string message = "";
                                string details = "";
                                if (error.ErrorList != null && error.ErrorList.Count > 0)
                                {
                                    foreach (RenneNia.Error e in error.ErrorList)
                                    {
                                        if (e.Exception != null)
                                        {
                                            message = Utils.GetExceptionMessage(e.Exception);
                                        }
                                        else
                                        {
                                            message = e.Message;
                                            details = e.Details;
                                        }
                                        errorInfo.Add(new KeyValuePair<string, string>(message, details));
                                    }
                                }
                                else if (!string.IsNullOrEmpty(error.Message))
                                {
                                    if (error.Exception != null)
                                    {
                                        message = Utils.GetExceptionMessage(error.Exception);
                                    }
                                    else
                                    {
                                        message = error.Message;
                                        details = error.Details;
                                    }
                                    errorInfo.Add(new KeyValuePair<string, string>(message, details));
                                }
                            }
                            // Only one outcome is recorded per item, in the order errors, then
                            // warning, then success.
                            if (errorInfo.Count > 0)
                            {
                                KeyValuePair<string, List<KeyValuePair<string, string>>> errorPair = new KeyValuePair<string, List<KeyValuePair<string, string>>>(objectString, errorInfo);
                                if (migrationItem.TreeItem != null)
                                {
                                    migrationItem.TreeItem.SetMigrateResult(MigrateResultType.Error, "Migrate Error List", "", errorPair, "");
                                }
                                foreach (KeyValuePair<string, string> pair in errorInfo)
                                {
                                    MigrateLog.WriteToMigrateLog(pair.Value, pair.Key);
                                }
                                ImportErrorList.Add(errorPair);
                            }
                            else if (!string.IsNullOrEmpty(warningInfo))
                            {
                                if (migrationItem.TreeItem != null)
                                {
                                    migrationItem.TreeItem.SetMigrateResult(MigrateResultType.Warning, "", warningInfo, new KeyValuePair<string, List<KeyValuePair<string, string>>>(), "");
                                }
                                _hasWarnings = true;
                                MigrateLog.WriteToMigrateLog(warningInfo, migrationItem.TreeItem.GetDescriptiveName());
                            }
                            else
                            {
                                successMessage = GetMigrateActionString(migrationItem.MigrateAction, true) + objectString;
                                if (migrationArgs.FromServer != null && migrationItem.MigrateAction != MigrateActionType.Delete)
                                {
                                    successMessage += " from " + migrationArgs.FromServer.Name; ;
                                }
                                else
                                {
                                    successMessage += string.Empty;
                                }
                                successMessage += (migrationItem.MigrateAction == MigrateActionType.Delete ? " on " : " to ") + migrationArgs.ToServer.Name;
                                // Success is set on the item's single tree node.
                                migrationItem.TreeItem.SetMigrateResult(MigrateResultType.Success, "", "", new KeyValuePair<string, List<KeyValuePair<string, string>>>(), successMessage);
                                MigrateLog.WriteToMigrateLog(successMessage);
                            }

                            if (migrationItem.TreeItem != null)
                            {
                                if (errorInfo.Count == 0)
                                {
                                    if (migrationItem.MigrateAction == MigrateActionType.Delete)
                                    {
                                        if (migrationItem.TreeItem.SourceServer != null && migrationItem.TreeItem.SourceServer.Name == migrationArgs.ToServer.Name)
                                        {
                                            migrationItem.TreeItem.ClearServerRecursive(true);
                                        }
                                        if (migrationItem.TreeItem.DestinationServer != null && migrationItem.TreeItem.DestinationServer.Name == migrationArgs.ToServer.Name)
                                        {
                                            migrationItem.TreeItem.ClearServerRecursive(false);
                                        }
                                    }
                                    else if (migrationItem.MigrateAction == MigrateActionType.Copy || migrationItem.MigrateAction == MigrateActionType.CopyValues)
                                    {
                                        // Only the side's server is set here; the node's compare
                                        // definition for that side is not replaced.
                                        if (migrationItem.TreeItem.SourceServer == null)
                                        {
                                            migrationItem.TreeItem.SourceServer = migrationArgs.ToServer;
                                        }
                                        else if (migrationItem.TreeItem.DestinationServer == null)
                                        {
                                            migrationItem.TreeItem.DestinationServer = migrationArgs.ToServer;
                                        }
                                    }
                                }
                                // The item's node, its parent and its direct children lose their
                                // comparison results.
                                migrationItem.TreeItem.CompareResult = CompareResultType.None;
                                migrationItem.TreeItem.SourceContent = string.Empty;
                                migrationItem.TreeItem.DestinationContent = string.Empty;
                                if (migrationItem.TreeItem.ParentTreeItem != null)
                                {
                                    migrationItem.TreeItem.ParentTreeItem.CompareResult = CompareResultType.None;
                                    migrationItem.TreeItem.ParentTreeItem.SourceContent = string.Empty;
                                    migrationItem.TreeItem.ParentTreeItem.DestinationContent = string.Empty;
                                }
                                if (migrationItem.TreeItem.TreeItems != null)
                                {
                                    foreach (TreeItem child in migrationItem.TreeItem.TreeItems)
                                    {
                                        child.CompareResult = CompareResultType.None;
                                        child.SourceContent = string.Empty;
                                        child.DestinationContent = string.Empty;
                                    }
                                }
                            }
                        });
                        // Each task runs to completion here on the background thread. The
                        // taskGroup waits further down only batch tasks that have already
                        // finished, grouped by consecutive object type.
                        t.RunSynchronously();

                        // A change of CompareObjectType closes the current batch. The list then
                        // holds tasks of one type only.
                        if (lastTypeProcessed != null && lastTypeProcessed != migrationItem.CompareObjectType && taskGroup.Count > 0)
                        {
                            // Waiting on tasks that have already finished returns at once unless
                            // one of them faulted.
                            Task.WaitAll(taskGroup.ToArray());
                            taskGroup.Clear();
                        }

                        // The current task joins the batch after any flush, so each batch holds
                        // one type.
                        taskGroup.Add(t);

                        // The final item flushes whatever batch remains.
                        if (count == _migrationItems.Count - 1)
                        {
                            Task.WaitAll(taskGroup.ToArray());
                            taskGroup.Clear();
                        }

                        lastTypeProcessed = migrationItem.CompareObjectType;
                        count += 1;
                    }
                    catch (Exception e)
                    {
                        RendaTro.Log.WriteToErrorLog(e);
                        throw new Exception("Error occurred while importing " + objectString + ": " + e.Message, e);
                    }
                }
            }
        }

        /// <summary>
        /// Saves a package: stamps the name when asked, builds the file path, records the package
        /// in the shared list file with its name, full path and application version, then writes
        /// the package with a DataContractSerializer. Any failure is logged and rethrown with a
        /// fixed prefix.
        /// </summary>
        private void SaveMigrationPackage(MigrationArgs migrationArgs, BackgroundWorker worker)
        {
            if (Utils.IsTrialExpired()) { return; }
            // The suffix uses a 12-hour clock (hh), so morning and evening times can look the
            // same.
            string second = string.Format("{0:yyyy-MM-dd hhmmss}", DateTime.Now);
            // With AppendDateTime, a package named Nightly becomes "Nightly", a space and the time
            // as yyyy-MM-dd hhmmss, and both this job and the package object take that name.
            if (this.AppendDateTime == true)
            {
                this.MigrationPackageName = this.MigrationPackageName + " " + second;
                this._migrationPackage.Name = this.MigrationPackageName;
            }
            // The package file takes the package name plus ".cmp" inside the package directory.
            this.MigrationPackageFilename = System.IO.Path.Combine(this.MigrationPackageDirectory, this.MigrationPackageName + ".cmp");
            // Everything from reading the list to writing the file is in one try, so any failure
            // surfaces as one wrapped exception.
            try
            {
                string migrationPackagesListFilePath = Connections.GetMigrationPackagesXMLFilePath();
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the list file from loading external entities.
                doc.XmlResolver = null;
                // Stays null when the list file is missing or has no root element, and a new
                // MigrationPackages element is then created.
                XmlNode root = null;
                if (File.Exists(migrationPackagesListFilePath))
                {
                    doc.Load(migrationPackagesListFilePath);
                }
                root = doc.DocumentElement;
                if (root == null)
                {
                    root = doc.CreateElement("MigrationPackages");
                    doc.AppendChild(root);
                }
                XmlNode existingChild = null;
                // Entries are matched on their MigrationPackageName attribute; nodes without that
                // attribute are passed over.
                foreach (XmlNode node in root.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element && node.Attributes != null && node.Attributes["MigrationPackageName"] != null
                        && node.Attributes["MigrationPackageName"].Value == this.MigrationPackageName)
                    {
                        existingChild = node;
                        break;
                    }
                }
                if (existingChild != null)
                {
                    // An entry with the same package name is replaced, so each name appears in the
                    // list only once.
                    root.RemoveChild(existingChild);
                }
                // The new entry goes at the end of the list.
                XmlNode child = doc.CreateElement("MigrationPackage");
                root.AppendChild(child);
                XmlAttribute a = doc.CreateAttribute("MigrationPackageName");
                a.Value = this.MigrationPackageName;
                child.Attributes.Append(a);
                if (!Directory.Exists(MigrationPackageDirectory))
                {
                    // The directory is created before the package file is written into it.
                    Directory.CreateDirectory(MigrationPackageDirectory);
                }
                a = doc.CreateAttribute("MigrationPackageFullPath");
                a.Value = this.MigrationPackageFilename;
                child.Attributes.Append(a);
                a = doc.CreateAttribute("ApplicationVersion");
                a.Value = MainWindow.ApplicationVersion.ToString();
                child.Attributes.Append(a);
                // The list is saved back to the same path, which creates the file when it did not
                // exist.
                doc.Save(migrationPackagesListFilePath);

                if (File.Exists(MigrationPackageFilename))
                {
                    // An older file of the same name is removed, so the new package replaces it.
                    File.Delete(MigrationPackageFilename);
                }
                using (FileStream fs = File.Create(this.MigrationPackageFilename))
                {
                    DataContractSerializer packageSerializer = new DataContractSerializer(typeof(MigrationPackage));
                    // The whole package object, its compare definitions included, is written as
                    // XML.
                    packageSerializer.WriteObject(fs, _migrationPackage);
                }
            }

            catch (Exception e)
            {
                RendaTro.Log.WriteToErrorLog(e);
                throw new Exception("Error writing migration package: " + System.Environment.NewLine + e.Message, e);
            }
        }

        /// <summary>
        /// Builds the action word for status and log lines, each ending in a space so the object
        /// description can follow directly. Copy has its own words, Delete and Overwrite are formed
        /// from the enum name, and every other action gets the generic wording. An expired trial
        /// gives an empty string.
        /// </summary>
        private static string GetMigrateActionString(MigrateActionType migrateAction, bool pastTense = false)
        {
            string migrateActionString = string.Empty;
            if (Utils.IsTrialExpired()) { return migrateActionString; }
            switch (migrateAction)
            {
                case MigrateActionType.Copy:
                    if (!pastTense)
                    {
                        migrateActionString = "Copying ";
                    }
                    else
                    {
                        migrateActionString = "Copied ";
                    }
                    break;
                case MigrateActionType.Delete:
                case MigrateActionType.Overwrite:
                    if (!pastTense)
                    {
                        // "Delete" becomes "Deleting" and "Overwrite" becomes "Overwriting". The
                        // past tense adds "d", giving "Deleted".
                        migrateActionString = migrateAction.ToString().TrimEnd('e') + "ing ";
                    }
                    else
                    {
                        migrateActionString = migrateAction.ToString() + "d ";
                    }
                    break;
                // Other actions, including CopyValues and OverwriteValues, get the generic
                // wording.
                default:
                    if (!pastTense)
                    {
                        migrateActionString = "Migrating ";
                    }
                    else
                    {
                        migrateActionString = "Migrated ";
                    }
                    break;
            }
            return migrateActionString;
        }

        /// <summary>
        /// Describes an item for status, log and error lines, and reports a warning for an empty
        /// subset through warningInfo. View data is named from its own definition; other items are
        /// matched on the simple name of their declared definition type, and an unlisted type gives
        /// an empty string.
        /// </summary>
        private static string GetObjectString(MigrationItem migrationItem, out string warningInfo)
        {
            string objectString = string.Empty;
            warningInfo = string.Empty;
            if (Utils.IsTrialExpired()) { return objectString; }
            if (migrationItem.CompareDefn is CompareViewDataDefn)
            {
                // For example "View Data [Sales Actuals]".
                objectString += "View Data [" + (migrationItem.CompareDefn as CompareViewDataDefn).Name + "]";
            }
            else
            {
                // The type's simple name, without namespace, selects the case.
                switch (migrationItem.CompareObjectType.Name)
                {
                    case "CompareTM1AttributeDefns":
                        objectString += "Attributes in Dimension [" + ((CompareTM1AttributeDefns)migrationItem.CompareDefn.ObjectDefn).DimName + "]";
                        break;
                    case "CompareTM1ApplicationDefn":
                        objectString += "Application [" + ((CompareTM1ApplicationDefn)migrationItem.CompareDefn.ObjectDefn).Name + "]";
                        break;
                    case "CompareTM1ChoreDefn":
                        objectString += "Chore [" + ((CompareTM1ChoreDefn)migrationItem.CompareDefn.ObjectDefn).Name + "]";
                        break;
                    case "CompareTM1CubeDefn":
                        objectString += "Cube [" + ((CompareTM1CubeDefn)migrationItem.CompareDefn.ObjectDefn).Name + "]";
                        break;
                    case "CompareTM1RuleDefn":
                        objectString += "Rule in Cube [" + ((CompareTM1RuleDefn)migrationItem.CompareDefn.ObjectDefn).CubeName + "]";
                        break;
                    case "CompareTM1ViewDefn":
                        objectString += "View [" + ((CompareTM1ViewDefn)migrationItem.CompareDefn.ObjectDefn).Name + "] in Cube [" + ((CompareTM1ViewDefn)migrationItem.CompareDefn.ObjectDefn).CubeName + "]";
                        break;
                    case "CompareTM1DimensionDefn":
                        objectString += "Dimension [" + ((CompareTM1DimensionDefn)migrationItem.CompareDefn.ObjectDefn).Name + "]";
                        break;
                    case "CompareTM1HierarchyDefn":
                        objectString += "Hierarchy [" + ((CompareTM1HierarchyDefn)migrationItem.CompareDefn.ObjectDefn).Name + "] in Dimension [" + ((CompareTM1HierarchyDefn)migrationItem.CompareDefn.ObjectDefn).DimName + "]";
                        break;
                    case "CompareTM1SubsetDefn":
                        CompareTM1SubsetDefn subsetDefn = (CompareTM1SubsetDefn)migrationItem.CompareDefn.ObjectDefn;
                        // A subset with no members, no MDX and no library is flagged as a warning
                        // when copied. Deleting it is allowed without one.
                        if (subsetDefn.Members.Count == 0 && string.IsNullOrEmpty(subsetDefn.MDX) && subsetDefn.Library == null && migrationItem.MigrateAction != MigrateActionType.Delete)
                        {
                            // The item is still written; the warning is shown on its node after
                            // the write unless errors take priority.
                            warningInfo += "An empty subset cannot be used as a migration source." + System.Environment.NewLine;
                        }
                        objectString += "Subset [" + ((CompareTM1SubsetDefn)migrationItem.CompareDefn.ObjectDefn).Subset + "] in Dimension [" + ((CompareTM1SubsetDefn)migrationItem.CompareDefn.ObjectDefn).DimName + "]";
                        break;
                    case "CompareTM1AttributeDefn":
                        // Attribute nodes name the attribute; other nodes get the dimension-level
                        // wording.
                        if (migrationItem.TreeItem.Object == ObjectType.Attribute)
                        {
                            objectString += "Attribute " + migrationItem.TreeItem.Name + " in Dimension [" + ((CompareTM1AttributeDefn)migrationItem.CompareDefn.ObjectDefn).DimName + "]";
                        }
                        else
                        {
                            objectString += "Attributes in Dimension[" + ((CompareTM1AttributeDefn)migrationItem.CompareDefn.ObjectDefn).DimName + "]";
                        }
                        break;
                    case "CompareTM1MemberDefns":
                        objectString += "Members in Dimension [" + ((CompareTM1MemberDefns)migrationItem.CompareDefn.ObjectDefn).DimName + "]";
                        break;
                    case "CompareTM1AttributeValueDefn":
                        CompareTM1AttributeValueDefn attributeDefn = (CompareTM1AttributeValueDefn)migrationItem.CompareDefn.ObjectDefn;
                        // A missing dimension name is taken from the parent member definition, and
                        // the shared definition is updated in place.
                        if (string.IsNullOrEmpty(attributeDefn.DimName) && attributeDefn.RefParent != null && attributeDefn.RefParent is CompareTM1MemberDefn)
                        {
                            // The dimension name is written back into the definition, so later
                            // calls find it already set.
                            attributeDefn.DimName = ((CompareTM1MemberDefn)attributeDefn.RefParent).DimName;
                        }
                        objectString += "Attribute Values for Member [" + attributeDefn.MemberID + "] Dimension [" + attributeDefn.DimName + "]";
                        break;
                    case "CompareTM1ProcessDefn":
                        objectString += "Process [" + ((CompareTM1ProcessDefn)migrationItem.CompareDefn.ObjectDefn).Name + "]";
                        break;
                }
            }
            return objectString;
        }

        /// <summary>
        /// Returns a node's folder path relative to the applications root, each folder followed by
        /// "/". A node directly under that root gives an empty string, and without such an ancestor
        /// the path runs up to the tree's top. An expired trial gives an empty string.
        /// </summary>
        private static string GetTM1Path(TreeItem treeItem)
        {
            string tm1Path = string.Empty;
            if (Utils.IsTrialExpired()) { return tm1Path; }
            TreeItem parent = treeItem.ParentTreeItem;
            // The path is built from the nearest parent upward and stops at the "applications"
            // node (any case). A node under B under Applications gives "B/A/", with a trailing
            // slash.
            while (parent != null)
            {
                // The comparison is made case-insensitive by lowering the name.
                if (parent.Name.ToLower() == "applications")
                {
                    break;
                }
                // Each parent goes in front, so for a node in C/B the walk gives "B/", then
                // "C/B/".
                tm1Path = tm1Path.Insert(0, parent.Name + "/");
                parent = parent.ParentTreeItem;
            }
            return tm1Path;
        }
    }
}
