/*
 * Builds a snapshot of the objects on one server connection. Save starts a background worker that
 * walks the tree of items, gathers a compare definition for each included item into CompareDefns,
 * and writes this object as JSON to a .tcs file in Directory. The worker and the UI-thread
 * progress and completion handlers share the modal progress window, the owner window and
 * ErrorList. Snapshots are also listed in a separate XML registry file, which AddSnapshotRecord
 * updates and Delete prunes along with the snapshot file. LoadSettings reads a saved profile back
 * with a DataContractSerializer and returns it as a new object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml;
using RenneNia;
using ESObjects;
using Newtonsoft.Json;
using RendaTro.Properties;
using RendaTro.UtilityClasses;

namespace RendaTro
{
    /// <summary>
    /// The KnownType list lets the data contract serializers handle a TM1Connection held in the
    /// Connection-typed SelectedConnection, and ESSubset objects in the serialized graph.
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType(typeof(Snapshot))]
    [KnownType(typeof(TM1Connection))]
    [KnownType(typeof(ESSubset))]
    public class Snapshot : ExportJob
    {
        /// <summary>
        /// Lives for one Save run only: Save creates it, SaveProgressChanged updates it, and
        /// SaveCompleted closes it and sets it back to null.
        /// </summary>
        private ProgressWindow _progressWindow;
        /// <summary>
        /// Owner of the progress dialog, and the window whose Dispatcher the worker uses to toggle
        /// the cancel button; only the window-taking constructor sets it.
        /// </summary>
        private System.Windows.Window _ownerWindow;
        private Connection _selectedConnection;
        /// <summary>
        /// Set by SaveBackground when the whole run fails; per-item failures go into ErrorList
        /// instead and leave this false.
        /// </summary>
        private bool _isError;

        public bool IsError => _isError;

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string SnapshotDirectory { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string PostExecuteCommand { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SelectionType SnapshotSelection { get; set; }

        /// <summary>
        /// Folder for the .tcs file; SaveBackground combines it with SnapshotName, so SnapshotName
        /// "Nightly" gives Directory\Nightly.tcs.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Directory { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string SnapshotName { get; set; }

        /// <summary>
        /// SaveBackground overwrites this with the computed path before serializing, so the saved
        /// JSON records its own location.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Filename { get; set; }

        /// <summary>
        /// When true, SaveBackground appends a timestamp to SnapshotName itself, so both the
        /// registry entry and the file name use the changed name.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool AppendDateTime { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [JsonConverter(typeof(ConnectionTypeConverter<TM1Connection>))]
        public Connection SelectedConnection
        {
            get => _selectedConnection;
            set
            {
                // Stores the result of value.Clone() rather than the passed object, then clears
                // ViewDataDefns on that stored connection.
                _selectedConnection = value.Clone();
                _selectedConnection.ViewDataDefns = null;
            }
        }

        /// <summary>
        /// Filled by SaveItem during a run and serialized with the snapshot; SaveItem also checks
        /// it to skip dimension-related items already captured.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<CompareDefn> CompareDefns = new List<CompareDefn>();

        /// <summary>
        /// Not a data member, so it is not serialized; each entry pairs an item's descriptive name
        /// with that item's (name, message) errors.
        /// </summary>
        public List<KeyValuePair<string, List<KeyValuePair<string, string>>>> ErrorList = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();

        /// <summary>
        /// Leaves the owner window unset and takes no defaults from Settings.
        /// </summary>
        public Snapshot() { }

        /// <summary>
        /// Sets up a new snapshot for the UI: nothing selected yet, attribute values always
        /// included, and the other Include flags taken from user Settings.
        /// </summary>
        public Snapshot(System.Windows.Window ownerWindow)
        {
            _ownerWindow = ownerWindow;

            SnapshotSelection = SelectionType.None;
            IncludeApplicationContent = Settings.Default.ApplicationContent;
            IncludeAttributeValues = true;
            IncludeControlObjects = Settings.Default.DisplayControlObjects;
            IncludePrivateObjects = Settings.Default.DisplayPrivateObjects;
        }

        /// <summary>
        /// Registers a snapshot by name in the registry XML file. Any SnapshotDefn with the same
        /// SnapshotName is removed, and a new one is appended with the name, the file path and the
        /// application version. Saving "A" twice leaves one "A" entry, now last.
        /// </summary>
        public static void AddSnapshotRecord(string snapshotName, string filename)
        {
            if (Utils.IsTrialExpired())
                return;

            var path = Connections.GetSnapshotsXMLFilePath();

            var doc = new XmlDocument();
            XmlNode parent = null;

            // A missing file and a document with no root element both start a fresh SnapshotDefns
            // root, so the first call works on an empty setup.
            if (!File.Exists(path))
            {
                parent = doc.CreateElement("SnapshotDefns");
                doc.AppendChild(parent);
            }
            else
            {
                doc.Load(path);
                parent = doc.DocumentElement;
                if (parent == null)
                {
                    parent = doc.CreateElement("SnapshotDefns");
                    doc.AppendChild(parent);
                }
            }

            // SelectSingleNode finds only the first child with this SnapshotName; removing it
            // before appending keeps names unique as long as every record is added through this
            // method.
            var snapshotNode = parent.SelectSingleNode("*[@SnapshotName=\"" + snapshotName + "\"]");
            if (snapshotNode != null)
            {
                parent.RemoveChild(snapshotNode);
            }

            var element = doc.CreateElement("SnapshotDefn");
            parent.AppendChild(element);

            var el = doc.CreateAttribute("SnapshotName");
            el.Value = snapshotName;
            element.Attributes.Append(el);

            el = doc.CreateAttribute("FullPath");
            el.Value = filename;
            element.Attributes.Append(el);

            el = doc.CreateAttribute("ApplicationVersion");
            el.Value = MainWindow.ApplicationVersion.ToString();
            element.Attributes.Append(el);

            doc.Save(path);
        }

        /// <summary>
        /// Removes the named registry entry, then deletes the snapshot file it pointed to. FullPath
        /// is read before the node is removed. If the registry file or the entry is absent, or
        /// FullPath is empty, no file is deleted.
        /// </summary>
        public static void Delete(string snapshotName)
        {
            if (Utils.IsTrialExpired())
                return;

            var path = Connections.GetSnapshotsXMLFilePath();

            if (!File.Exists(path))
                return;

            var filename = string.Empty;
            var doc = new XmlDocument();
            doc.Load(path);
            if (doc.DocumentElement != null)
            {
                var snapshotNode = doc.DocumentElement.SelectSingleNode("*[@SnapshotName=\"" + snapshotName + "\"]");
                if (snapshotNode != null)
                {
                    var fullPathNode = (XmlAttribute)snapshotNode.Attributes?.GetNamedItem("FullPath");
                    if (fullPathNode != null)
                        filename = fullPathNode.Value;
                    doc.DocumentElement.RemoveChild(snapshotNode);
                    // The registry is saved before the file is deleted, so the entry is already
                    // gone even if deleting the file then fails.
                    doc.Save(path);
                }
            }

            if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                File.Delete(filename);
        }

        /// <summary>
        /// Returns a new Snapshot read from an XML data contract file and leaves this instance
        /// unchanged, so callers must use the return value. Returns null when the trial has
        /// expired, throws when the file is absent, and logs any deserialization exception before
        /// rethrowing it wrapped.
        /// </summary>
        public Snapshot LoadSettings(string filename)
        {
            if (Utils.IsTrialExpired())
                return null;

            if (!File.Exists(filename))
                throw new Exception("File not found or is inaccessible.");

            using (var stream = new FileStream(filename, FileMode.Open))
            {
                try
                {
                    // TM1Connection is passed as a known type so SelectedConnection can be
                    // restored as that concrete class.
                    var serializer = new DataContractSerializer(typeof(Snapshot),
                        new List<Type> { typeof(TM1Connection) });
                    return (Snapshot)serializer.ReadObject(stream);
                }
                catch (Exception e)
                {
                    Log.WriteToErrorLog(e);
                    throw new Exception("Error occurred while loading snapshot profile.", e);
                }
            }
        }

        /// <summary>
        /// Looks synchronous to the caller: it prepares the dialog and the arguments, starts
        /// SaveBackground on a BackgroundWorker, then blocks in ShowDialog until SaveCompleted
        /// closes the dialog. SelectedConnection must be a TM1Connection; otherwise SnapshotArgs
        /// has no Server and the Connect call fails.
        /// </summary>
        public void Save(TreeItem rootTreeItem)
        {
            if (Utils.IsTrialExpired())
                return;

            _progressWindow = new ProgressWindow(null, false);

            // Set the expected values for the progress bar.
            var expected = rootTreeItem.GetTreeItemCountBothConnections(SnapshotSelection, this);
            _progressWindow.SetProgressBarSize(expected);

            var worker = new BackgroundWorker();

            // Strings and Root Tree Item.
            var snapshotArgs = new SnapshotArgs(_selectedConnection)
            {
                RootTreeItem = rootTreeItem,
                TreeItemSelection = SnapshotSelection,
                IncludeApplicationContent = IncludeApplicationContent,
                IncludeAttributeValues = IncludeAttributeValues,
                IncludePrivateObjects = IncludePrivateObjects
            };
            // Connected here on the calling thread before the worker starts; the finally block in
            // SaveBackground disconnects it.
            snapshotArgs.Server.Connect();

            // Started from a thread with a WPF synchronization context, the worker raises
            // ProgressChanged and RunWorkerCompleted back on that thread, so those handlers can
            // touch the progress window directly.
            worker.DoWork += SaveBackground;
            worker.RunWorkerCompleted += SaveCompleted;
            worker.ProgressChanged += SaveProgressChanged;
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerAsync(snapshotArgs);

            _progressWindow.Owner = _ownerWindow;
            var showDialogResult = _progressWindow.ShowDialog();
            // A false result only requests cancellation. SaveItemRecursive checks
            // CancellationPending before each item, so work stops at the next item, not partway
            // through one.
            if (showDialogResult != null && showDialogResult.Value == false)
                worker.CancelAsync();
        }

        /// <summary>
        /// Worker body: fixes the file name, registers the snapshot, walks the tree from
        /// RootTreeItem and serializes this object to JSON. Any exception is logged, sets IsError
        /// and is returned as an Error result for SaveCompleted. The finally block releases the
        /// writers and the server connection whether or not the run succeeded.
        /// </summary>
        private void SaveBackground(object sender, DoWorkEventArgs eargs)
        {
            if (Utils.IsTrialExpired())
                return;

            var worker = sender as BackgroundWorker;
            var snapshotArgs = eargs.Argument as SnapshotArgs;

            var dte = string.Empty;
            try
            {
                // The format uses hh, the 12-hour clock, with no AM/PM marker. With AppendDateTime
                // set, "Nightly" becomes "Nightly " followed by the formatted date and time.
                dte = string.Format("{0:yyyy-MM-dd hhmmss}", DateTime.Now);
                if (AppendDateTime)
                    SnapshotName = SnapshotName + " " + dte;
                Filename = Path.Combine(Directory, SnapshotName + ".tcs");

                // Add snapshot def to snapshots xml file.
                AddSnapshotRecord(SnapshotName, Filename);

                // checkedOnly is false, so every node is offered to SaveItem, which applies the
                // selection filters itself.
                SaveItemRecursive(ref snapshotArgs, snapshotArgs.RootTreeItem, worker, eargs, false);

                // Snapshot Object is saved to snapshot folder after all the above operations.
                if (File.Exists(Filename))
                    File.Delete(Filename);

                using (var stream = File.Create(Filename))
                {
                    // DataContractJsonSerializer writes only [DataMember] members such as
                    // CompareDefns and SelectedConnection, and leaves out ErrorList and the
                    // private fields.
                    var profileSerializer = new DataContractJsonSerializer(typeof(Snapshot));
                    profileSerializer.WriteObject(stream, this);
                }
            }
            catch (Exception ex)
            {
                _isError = true;

                Log.WriteToErrorLog(ex);
                eargs.Result = new Error("", Utils.GetExceptionMessage(ex));
            }
            finally
            {
                // Each writer is closed only if it is set on snapshotArgs; the two WriteEndElement
                // calls on SnapshotDefnWriter close two open elements before it is closed.
                if (snapshotArgs.SingleSnapshotWriter != null)
                    snapshotArgs.SingleSnapshotWriter.Close();

                if (snapshotArgs.SnapshotDefnWriter != null)
                {
                    snapshotArgs.SnapshotDefnWriter.WriteEndElement();
                    snapshotArgs.SnapshotDefnWriter.WriteEndElement();
                    snapshotArgs.SnapshotDefnWriter.Close();
                }

                if (snapshotArgs.Server != null)
                {
                    // A progress value of 0 updates the status text without advancing the bar.
                    worker.ReportProgress(0, new ProgressInfo("Disconnecting from " + snapshotArgs.Server.Name));
                    snapshotArgs.Server.Disconnect();
                }
            }
        }

        /// <summary>
        /// Adds the compare definition for one tree item to CompareDefns, or records why it could
        /// not. Parent groups, items outside the export selection, dimension-related items already
        /// captured, and items not mapped to the snapshot server are skipped with no error. Errors
        /// are gathered per item and moved to ErrorList in the finally block.
        /// </summary>
        private void SaveItem(ref SnapshotArgs snapshotArgs, TreeItem treeItem, BackgroundWorker worker, DoWorkEventArgs workerArgs)
        {
            if (Utils.IsTrialExpired())
                return;

            // Don't do saving to root, dimension, cube administrator group
            if (treeItem.IsGroup() && treeItem.Group == GroupType.Parent)
                return;

            // Only process the selected tree item.
            if (!treeItem.IsIncludedInExport(SnapshotSelection, this))
                return;

            // Check to see if dimension or cube is present when a member, subset, view or process is selected.
            if (treeItem.Object == ObjectType.Dimension
                || treeItem.Object == ObjectType.Hierarchy
                || treeItem.Object == ObjectType.Members
                || treeItem.Object == ObjectType.Subset
                || treeItem.Object == ObjectType.PrivateSubset
                || treeItem.Object == ObjectType.Attribute
            )
            {
                // Definitions already collected for an item with the same name and object type.
                List<TreeItem> treeItems = CompareDefns.FindAll(x => x.TreeItem != null && x.TreeItem.Name == treeItem.Name && x.TreeItem.Object == treeItem.Object).Select(x => x.TreeItem).ToList();
                if (treeItems.Count > 0)
                {
                    // If "Dimensions" folder is included.
                    if (treeItem.Object == ObjectType.Dimension || treeItem.Object == ObjectType.Hierarchy)
                        return;

                    if (treeItem.Object == ObjectType.Members
                        || treeItem.Object == ObjectType.Subset
                        || treeItem.Object == ObjectType.PrivateSubset
                        || treeItem.Object == ObjectType.Attribute)
                    {
                        TreeItem dimParentNode = treeItem.FirstParentOfType(ObjectType.Dimension);
                        TreeItem hierarchyParentNode = treeItem.FirstParentOfType(ObjectType.Hierarchy);
                        // A member, subset or attribute item is skipped only when a matching entry
                        // also sits under a dimension and hierarchy with the same names. For
                        // example, subset "Top" under Region/Region is skipped if it was saved
                        // there before, but not if the earlier "Top" belongs to Product.
                        if (dimParentNode != null && hierarchyParentNode != null)
                            if (treeItems.Exists(x => x.FirstParentOfType(ObjectType.Dimension).Name == dimParentNode.Name && x.FirstParentOfType(ObjectType.Hierarchy).Name == hierarchyParentNode.Name))
                                return;
                    }

                }
            }

            // An item counts only if it has a non-None status on the side (source or destination)
            // whose server name matches the snapshot server; the source side is checked first.
            var isIncludedInMapping = false;
            if (treeItem.SourceServer != null && treeItem.SourceServer.Name == snapshotArgs.Server.Name)
                isIncludedInMapping = treeItem.SourceStatus != TreeItemStatus.None;
            else if (treeItem.DestinationServer != null && treeItem.DestinationServer.Name == snapshotArgs.Server.Name)
                isIncludedInMapping = treeItem.DestinationStatus != TreeItemStatus.None;
            if (!isIncludedInMapping)
                return;

            var errorList = new List<KeyValuePair<string, string>>();

            CompareDefn compareDefn = null;

            try
            {
                #region Snapshot Server

                // When the snapshot is taken from a snapshot server, the definition the tree item
                // already holds is reused and no server is queried.
                if (snapshotArgs.Server != null && snapshotArgs.Server is SnapshotServer)
                {
                    worker.ReportProgress(1, new ProgressInfo("Adding " + treeItem.GetDescriptiveName() + " from " + snapshotArgs.Server.Name + " to snapshot"));

                    // Get the source comparedefn for snapshot server
                    if (treeItem.SourceServer != null && treeItem.SourceServer.Name == snapshotArgs.Server.Name)
                        compareDefn = treeItem.SourceCompareDefn;
                    else if (treeItem.DestinationServer != null && treeItem.DestinationServer.Name == snapshotArgs.Server.Name)
                        compareDefn = treeItem.DestinationCompareDefn;
                }

                #endregion Snapshot Server

                #region Get Compare Defn

                else if (snapshotArgs.Server != null && !(snapshotArgs.Server is SnapshotServer))
                {
                    // On a live server, view data is rebuilt: the current view definition is
                    // fetched when possible, the view is materialized, and the results are stored
                    // on the item's source definition.
                    if (treeItem.Object == ObjectType.ViewData)
                    {
                        worker.ReportProgress(1, new ProgressInfo("Adding " + treeItem.GetDescriptiveName() + " to snapshot"));

                        // Get the source comparedefn for view data tree item.
                        var tempCompareDefn = treeItem.SourceCompareDefn as CompareViewDataDefn;

                        TM1Server source = null;
                        if (treeItem.SourceServer is TM1Server)
                            source = treeItem.SourceServer as TM1Server;

                        // Try to get the current view definition from the server.
                        CompareTM1ViewDefn viewDef = null;
                        if (source != null)
                        {
                            // The lookup goes from the parent cube to its first Views folder, then
                            // to the child named ViewName, and fetches only if that view exists on
                            // the server. Errors here are logged, and the stored definition is
                            // used instead.
                            try
                            {
                                var cubeTreeItem = treeItem.FirstParentOfType(ObjectType.Cube);
                                if (cubeTreeItem != null)
                                {
                                    var viewsTreeItems = cubeTreeItem.FindChildTreeItemsByObjectType(ObjectType.Views, false);
                                    if (viewsTreeItems != null && viewsTreeItems.Count > 0)
                                    {
                                        var viewTreeItem = viewsTreeItems.First().FindChildTreeItemByName(tempCompareDefn.ViewName, false);
                                        if (viewTreeItem != null && source.ObjectExistsOnServer(viewTreeItem))
                                            viewDef = source.GetViewDefn(tempCompareDefn, snapshotArgs, true);
                                    }
                                }
                            }
                            catch (Exception viewEx)
                            {
                                Log.WriteToErrorLog(viewEx);
                            }
                        }

                        // Falls back to the definition stored on the item when the server gave
                        // none.
                        viewDef = viewDef ?? tempCompareDefn.ViewDefn;
                        var viewToClearDefn = tempCompareDefn.ViewToClearDefn;

                        if (source != null)
                        {
                            ESView esView = null;
                            ESView clonedESView = null;
                            if (viewDef != null)
                            {
                                // Without drill-to-detail, a separate visual view is built from
                                // JavaScriptSerializerExtensions.Clone(viewDef), prepared with the
                                // last flag false, before viewDef itself is prepared with true.
                                if (!tempCompareDefn.DrillToDetailOnCompare)
                                {
                                    var visualViewDefn = JavaScriptSerializerExtensions.Clone(viewDef);
                                    Utils.PrepareViewDefn(visualViewDefn, treeItem.Name, source, false, ref _suppressLargeViewMessages, ref _processLargeView);
                                    clonedESView = source.TM1APINetManager.TM1ViewByDefn(TM1Server.ConvertToESViewDefn(visualViewDefn), tempCompareDefn.ViewIsPrivate);
                                }

                                Utils.PrepareViewDefn(viewDef, treeItem.Name, source, true, ref _suppressLargeViewMessages, ref _processLargeView);

                                //Disable Cancel Button, when processing Cube View.
                                _ownerWindow.Dispatcher.Invoke(new Action(() => { _progressWindow.SetCancelEnabled(false); }));

                                esView = source.TM1APINetManager.TM1ViewByDefn(TM1Server.ConvertToESViewDefn(viewDef), tempCompareDefn.ViewIsPrivate);

                                _ownerWindow.Dispatcher.Invoke(new Action(() => { _progressWindow.SetCancelEnabled(true); }));
                            }

                            if (esView != null)
                            {
                                var apiResponse = new ESResponse { Results = esView };

                                // compareDefn is still null on this path, so the results go to the
                                // item's SourceCompareDefn, the same object that was read into
                                // tempCompareDefn.
                                if (compareDefn == null)
                                    compareDefn = treeItem.SourceCompareDefn;

                                var viewDataDefn = compareDefn as CompareViewDataDefn;
                                viewDataDefn.Results = apiResponse;
                                viewDataDefn.ViewDefn = viewDef;
                                viewDataDefn.ViewToClearDefn = viewToClearDefn;
                                // CubeDimensions is cleared on both definitions before they are
                                // serialized with the snapshot.
                                viewDataDefn.ViewDefn.CubeDimensions = null;
                                viewDataDefn.ViewToClearDefn.CubeDimensions = null;

                                if (!tempCompareDefn.DrillToDetailOnCompare)
                                {
                                    // Break reference with View Defn
                                    if (clonedESView == null)
                                        clonedESView = JavaScriptSerializerExtensions.Clone(esView);
                                    Utils.CleanESView(clonedESView);
                                    viewDataDefn.ObjectDefnVisual = clonedESView;
                                }
                            }
                        }
                    }
                    else
                    {
                        worker.ReportProgress(1, new ProgressInfo("Adding " + treeItem.GetDescriptiveName() + " from " + snapshotArgs.Server.Name + " to snapshot"));
                        compareDefn = snapshotArgs.Server.GetCompareDefn(treeItem, snapshotArgs);
                    }
                }

                #endregion Get Compare Defn

                // View data definitions are kept even without ObjectDefn; every other kind needs
                // ObjectDefn. A dependency definition on the item's Reference is added alongside
                // it.
                if (compareDefn is CompareViewDataDefn
                    || (compareDefn != null && compareDefn.ObjectDefn != null))
                {
                    CompareDefns.Add(compareDefn);
                    if (treeItem.Reference.DependencyCompareDefn != null)
                        CompareDefns.Add(treeItem.Reference.DependencyCompareDefn);
                }
                else if (errorList.Count == 0)
                {
                    // Nothing is recorded when the definition's TreeItem is a Folder application
                    // type; any other missing object gets "Unable to get object from source".
                    if (compareDefn?.TreeItem == null || compareDefn.TreeItem.ApplicationType != ESApplicationType.Folder)
                        errorList.Add(new KeyValuePair<string, string>(treeItem.GetDescriptiveName(), "Unable to get object from source"));
                }
            }
            catch (Exception ex)
            {
                Log.WriteToErrorLog(ex);
                errorList.Add(new KeyValuePair<string, string>(treeItem.GetDescriptiveName(), Utils.GetExceptionMessage(ex)));
            }
            finally
            {
                // All errors for one item become a single ErrorList entry keyed by its descriptive
                // name.
                if (errorList.Count > 0)
                {
                    var itemError = new KeyValuePair<string, List<KeyValuePair<string, string>>>(treeItem.GetDescriptiveName(), errorList);
                    ErrorList.Add(itemError);
                }
            }
        }

        /// <summary>
        /// Depth-first walk that offers each node to SaveItem and then recurses into its children.
        /// After cancellation, children are still visited but nothing more is saved. With
        /// checkedOnly true, a node is saved only if it is checked or included in the custom
        /// export.
        /// </summary>
        private void SaveItemRecursive(ref SnapshotArgs snapshotArgs, TreeItem treeItem, BackgroundWorker worker, DoWorkEventArgs workerArgs, bool checkedOnly)
        {
            if (Utils.IsTrialExpired())
                return;

            if (!worker.CancellationPending)
            {
                if (checkedOnly)
                {
                    if (checkedOnly && treeItem.Checked == true
                        || treeItem.IsIncludedInCustomExport(this))
                        SaveItem(ref snapshotArgs, treeItem, worker, workerArgs);
                }
                else
                    SaveItem(ref snapshotArgs, treeItem, worker, workerArgs);
            }
            if (treeItem.TreeItems != null && treeItem.TreeItems.Count > 0)
                foreach (var item in treeItem.TreeItems)
                    SaveItemRecursive(ref snapshotArgs, item, worker, workerArgs, checkedOnly);
        }

        /// <summary>
        /// Maps worker reports to the dialog: a NumStepsReceived report resizes the bar, a positive
        /// percentage advances one step with the status text, and zero only replaces the text.
        /// Nothing happens before the window has loaded, and any exception here is ignored.
        /// </summary>
        private void SaveProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (Utils.IsTrialExpired())
                return;

            try
            {
                if (_progressWindow != null && _progressWindow.IsLoaded)
                {
                    var progressInfo = e.UserState as ProgressInfo;
                    if (progressInfo.ProgressEvent == (ProgressInfo.ProgressEventType.NumStepsReceived))
                        _progressWindow.SetProgressBarSize(progressInfo.NumSteps);
                    else if (e.ProgressPercentage > 0)
                        _progressWindow.NextStep(progressInfo.Status);
                    else
                        _progressWindow.UpdateStatus(progressInfo.Status);
                }
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
            }
        }

        /// <summary>
        /// Closing the dialog ends ShowDialog in Save. The outcome is then reported: a run-level
        /// Error shows its message, an empty ErrorList shows a completion message, and otherwise
        /// the per-item errors open in a report window. A cancelled run shows nothing.
        /// </summary>
        private void SaveCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Utils.IsTrialExpired())
                return;

            if (_progressWindow != null)
                _progressWindow.Close();
            _progressWindow = null;

            if (!e.Cancelled)
            {
                if (e.Result is Error)
                {
                    System.Windows.MessageBox.Show((e.Result as Error).Message);
                    return;
                }
                if (ErrorList == null || ErrorList.Count == 0)
                {
                    System.Windows.MessageBox.Show("Snapshot creation completed");
                    return;
                }
                var reportWindow = new ReportWindow("Snapshot Error Report");
                reportWindow.ShowReport(ErrorList);
            }
        }
    }
}
