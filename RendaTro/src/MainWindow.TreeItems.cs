/*
 * Loads the object trees of a source and a destination connection on a background worker, merges
 * them into one tree and shows that tree in the window's tree list view. GetTreeItemsBackground or
 * GetTreeItemsForSnapshotBackground runs on the worker and writes either the root item or an error
 * into the TreeItemArgs passed as its argument. GetTreeItemsProgressChanged forwards each progress
 * text to the progress window, and GetTreeItemsCompleted then reads the outcome from the
 * _treeItemArgs field, binds the tree and sets the initial migrate actions. Items are merged by
 * name: the Add helpers find an existing child or create one, then record the server of the side
 * being loaded, so an object present on both sides carries both a source and a destination server.
 * The remaining handlers keep member and attribute checkboxes consistent and open compare reports
 * for a row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using RendaTro.Properties;

namespace RendaTro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Private Data Members

        /// <summary>
        /// Worker argument and result of a tree load; GetTreeItemsCompleted reads the error, root
        /// item and connections from this field instead of from the completion event arguments.
        /// </summary>
        private TreeItemArgs _treeItemArgs = null;
        /// <summary>
        /// Item whose checkbox the user last toggled, set by the checked and unchecked handlers
        /// before the change is cascaded.
        /// </summary>
        private TreeItem _clickedTreeItem = null;
        /// <summary>
        /// Progress window shown during a load; each progress report and each completion step calls
        /// NextStep on it, and the completion handler closes it and clears the field.
        /// </summary>
        private ProgressWindow _progressWindow = null;
        /// <summary>
        /// Root All Objects item of the loaded tree; its parent holds the collection bound to the
        /// tree list view, and its ChildConnection backs DestinationConnection.
        /// </summary>
        private TreeItem _allObjectsTreeItem = null;
        /// <summary>
        /// Backing field of SourceConnection; GetTreeItemsCompleted tests it for a migration
        /// package to choose how the initial migrate actions are set.
        /// </summary>
        private Connection _sourceConnection = null;

        #endregion

        #region Public Properties

        public Connection SourceConnection
        {
            get { return _sourceConnection; }
        }

        public Connection DestinationConnection
        {
            // Null until a load has completed; GetTreeItemsBackground always stores the
            // destination connection on the root, while the snapshot load stores it only when the
            // destination is a snapshot.
            get { return _allObjectsTreeItem != null ? _allObjectsTreeItem.ChildConnection : null; }
        }

        #endregion

        #region Tree Item Methods

        /// <summary>
        /// Worker body for a comparison load: builds the root and its five group items, fills them
        /// from the source side and then from the destination side, loads one-sided control
        /// dimensions from the other server, and finally links cube dimensions to the top-level
        /// dimension items. Any failure stores an Error on the arguments, sets eargs.Cancel and
        /// returns, and the finally block disconnects whichever TM1 servers were created.
        /// </summary>
        private void GetTreeItemsBackground(object sender, DoWorkEventArgs eargs)
        {
            TM1Server sourceServer = null;
            TM1Server destinationServer = null;
            var worker = sender as BackgroundWorker;
            var treeItemArgs = (eargs.Argument as TreeItemArgs);

            // The percentage is always 1; only the text in UserState is used, because
            // GetTreeItemsProgressChanged passes it to the progress window as the next step.
            worker.ReportProgress(1, "Loading objects from connections");

            // Base is a hidden holder: the completion handler binds its children, so All Objects
            // appears as the single visible root.
            var baseTreeItem = new TreeItem(null, "Base", GroupType.Parent, ObjectType.None);
            treeItemArgs.RootTreeItem = AddOrReturnTreeItem(baseTreeItem, "All Objects", ObjectType.AllObjects);
            // The root records the destination connection, which DestinationConnection returns
            // once the load completes.
            treeItemArgs.RootTreeItem.ChildConnection = treeItemArgs.DestinationConnection;

            // Creating the groups before any objects are read fixes their order as Applications,
            // Chores, Cubes, Dimensions, Processes, whichever side actually holds objects.
            AddOrReturnTreeItem(treeItemArgs.RootTreeItem, "Applications", ObjectType.Applications);
            AddOrReturnTreeItem(treeItemArgs.RootTreeItem, "Chores", ObjectType.Chores);
            AddOrReturnTreeItem(treeItemArgs.RootTreeItem, "Cubes", ObjectType.Cubes);
            AddOrReturnTreeItem(treeItemArgs.RootTreeItem, "Dimensions", ObjectType.Dimensions);
            AddOrReturnTreeItem(treeItemArgs.RootTreeItem, "Processes", ObjectType.Processes);

            try
            {
                // A snapshot source is read by PopulateSnapshot and a TM1 source through a live
                // server connection; any other connection type leaves the source side empty.
                if (treeItemArgs.SourceConnection is SnapshotConnection)
                {
                    try
                    {
                        PopulateSnapshot(treeItemArgs.SourceConnection as SnapshotConnection, true, eargs);
                    }
                    catch (Exception sourceException)
                    {
                        Log.WriteToErrorLog(sourceException);
                        // E-CMP-0002 covers failures while reading objects, and its message names
                        // the connection; E-CMP-0001 below covers a failed Connect and carries
                        // only the exception text.
                        treeItemArgs.Error = new RenneNia.Error("E-CMP-0002", "Error occurred while getting object information from " + treeItemArgs.SourceConnection.Name + Environment.NewLine + Environment.NewLine + "Error: " + Utils.GetExceptionMessage(sourceException), sourceException);
                        eargs.Cancel = true;
                        return;
                    }
                }
                else if (treeItemArgs.SourceConnection is TM1Connection)
                {
                    // Once this variable is assigned, the finally block disconnects the server,
                    // including when Connect fails below.
                    sourceServer = new TM1Server(treeItemArgs.SourceConnection as TM1Connection);

                    try
                    {
                        worker.ReportProgress(1, "Connecting to " + sourceServer.Name);

                        try
                        {
                            sourceServer.Connect();
                        }
                        catch (Exception certifyExpireException)
                        {
                            Log.WriteToErrorLog(certifyExpireException);
                            treeItemArgs.Error = new RenneNia.Error("E-CMP-0001", "Error: " + Utils.GetExceptionMessage(certifyExpireException), certifyExpireException);
                            eargs.Cancel = true;
                            return;
                        }

                        // The display settings decide whether control and private objects are
                        // read; one-sided control dimensions may still be loaded further down with
                        // control objects switched on.
                        sourceServer.IncludeControlObjects = Settings.Default.DisplayControlObjects;
                        sourceServer.IncludePrivateObjects = Settings.Default.DisplayPrivateObjects;

                        // The true argument marks the source side; the matching destination call
                        // below passes false into the same root.
                        PopulateTM1ServerObjects(treeItemArgs.RootTreeItem, sourceServer, true, eargs);
                    }
                    catch (Exception sourceException)
                    {
                        Log.WriteToErrorLog(sourceException);
                        treeItemArgs.Error = new RenneNia.Error("E-CMP-0002", "Error occurred while getting object information from " + treeItemArgs.SourceConnection.Name + Environment.NewLine + Environment.NewLine + "Error: " + Utils.GetExceptionMessage(sourceException), sourceException);
                        eargs.Cancel = true;
                        return;
                    }
                }

                // The destination is read only after the source finished without error, into the
                // same root item as the source.
                if (treeItemArgs.DestinationConnection is SnapshotConnection)
                {
                    try
                    {
                        PopulateSnapshot(treeItemArgs.DestinationConnection as SnapshotConnection, false, eargs);
                    }
                    catch (Exception destinationException)
                    {
                        Log.WriteToErrorLog(destinationException);
                        treeItemArgs.Error = new RenneNia.Error("E-CMP-0002", "Error occurred while getting object information from " + treeItemArgs.DestinationConnection.Name + Environment.NewLine + Environment.NewLine + "Error: " + Utils.GetExceptionMessage(destinationException), destinationException);
                        eargs.Cancel = true;
                        return;
                    }
                }
                else if (treeItemArgs.DestinationConnection is TM1Connection)
                {
                    destinationServer = new TM1Server(treeItemArgs.DestinationConnection as TM1Connection);

                    try
                    {
                        worker.ReportProgress(1, "Connecting to " + destinationServer.Name);

                        try
                        {
                            destinationServer.Connect();
                        }
                        catch (Exception certifyExpireException)
                        {
                            Log.WriteToErrorLog(certifyExpireException);
                            treeItemArgs.Error = new RenneNia.Error("E-CMP-0001", "Error: " + Utils.GetExceptionMessage(certifyExpireException), certifyExpireException);
                            eargs.Cancel = true;
                            return;
                        }

                        destinationServer.IncludeControlObjects = Settings.Default.DisplayControlObjects;
                        destinationServer.IncludePrivateObjects = Settings.Default.DisplayPrivateObjects;

                        PopulateTM1ServerObjects(treeItemArgs.RootTreeItem, destinationServer, false, eargs);
                    }
                    catch (Exception destinationException)
                    {
                        Log.WriteToErrorLog(destinationException);
                        treeItemArgs.Error = new RenneNia.Error("E-CMP-0002", "Error occurred while getting object information from " + treeItemArgs.DestinationConnection.Name + Environment.NewLine + Environment.NewLine + "Error: " + Utils.GetExceptionMessage(destinationException), destinationException);
                        eargs.Cancel = true;
                        return;
                    }
                }

                // With control objects hidden, a dimension whose name starts with '}' and that is
                // known on only one side is read from the other server, filtered to just those
                // names.
                if (!Settings.Default.DisplayControlObjects)
                {
                    // FirstOrDefault yields null when the tree has no Dimensions group, which
                    // skips this step.
                    var dimensionsParentTreeItem = treeItemArgs.RootTreeItem.FindChildTreeItemsByObjectType(ObjectType.Dimensions).FirstOrDefault();

                    if (dimensionsParentTreeItem != null)
                    {
                        var dimensionTasks = new List<Task>();

                        // Dimensions held only by the source are read from the destination. For
                        // example, if '}Example' has a SourceServer but no DestinationServer, the
                        // destination is read with the filter list ['}Example'] and
                        // IncludeControlObjects switched on.
                        if (destinationServer != null)
                        {
                            var controlDimensionTreeItems = from x in dimensionsParentTreeItem.TreeItems
                                                            where x.Name.StartsWith("}") && x.SourceServer != null && x.DestinationServer == null
                                                            select x;

                            // The name list is built with ToList before the task runs. The query
                            // is lazy, and the task changes items in the same collection, so the
                            // filter has to be fixed at this point.
                            if (controlDimensionTreeItems.Count() > 0)
                            {
                                var dimensionNameFilters = controlDimensionTreeItems.Select(x => { return x.Name; }).ToList<string>();
                                var destinationTask = new Task(() =>
                                {
                                    worker.ReportProgress(1, "Loading dimension information from " + destinationServer.Name);

                                    // Control objects are switched on only inside this task, after
                                    // the main load, and the name filter limits which dimensions
                                    // are read.
                                    destinationServer.IncludeControlObjects = true;
                                    
                                    PopulateTM1Dimensions(treeItemArgs.RootTreeItem, destinationServer, false, eargs, dimensionNameFilters);
                                });

                                dimensionTasks.Add(destinationTask);
                                // RunSynchronously executes the task on this worker thread before
                                // the code continues to the source-side check.
                                destinationTask.RunSynchronously();
                            }
                        }

                        // Mirror case: dimensions held only by the destination are read from the
                        // source with the source-side flag.
                        if (sourceServer != null)
                        {
                            // This query is evaluated after the destination task has run, so
                            // dimensions that task just completed now have both servers and fall
                            // out of the filter.
                            var controlDimensionTreeItems = from x in dimensionsParentTreeItem.TreeItems
                                                            where x.Name.StartsWith("}") && x.SourceServer == null && x.DestinationServer != null
                                                            select x;

                            if (controlDimensionTreeItems.Count() > 0)
                            {
                                var dimensionNameFilters = controlDimensionTreeItems.Select(x => { return x.Name; }).ToList<string>();
                                var sourceTask = new Task(() =>
                                {
                                    worker.ReportProgress(1, "Loading dimension information from " + sourceServer.Name);

                                    sourceServer.IncludeControlObjects = true;

                                    PopulateTM1Dimensions(treeItemArgs.RootTreeItem, sourceServer, true, eargs, dimensionNameFilters);
                                });

                                dimensionTasks.Add(sourceTask);
                                sourceTask.RunSynchronously();
                            }
                        }

                        // Both filtered loads run one after the other, one task per server, as
                        // they change the same tree. The cube-dimension linking below needs the
                        // complete dimension list, so it must wait until both tasks have finished.
                        Task.WaitAll(dimensionTasks.ToArray());
                    }
                }

                // Cube children list dimensions by name; each one that matches a top-level
                // dimension is swapped for a clone of that item.
                var treeItemDimensions = treeItemArgs.RootTreeItem.FindChildTreeItemsByObjectType(ObjectType.Dimensions).FirstOrDefault();

                // Linking is skipped when there is no Dimensions group or it has no children list.
                if (treeItemDimensions != null && treeItemDimensions.TreeItems != null)
                {
                    var dimensionsByName = new Dictionary<string, TreeItem>();

                    foreach(var dimension in treeItemDimensions.TreeItems)
                    {
                        // Indexer assignment means a repeated name keeps the last item instead of
                        // throwing as Add would.
                        dimensionsByName[dimension.Name] = dimension;
                    }

                    var cubesParentTreeItem = treeItemArgs.RootTreeItem.FindChildTreeItemsByObjectType(ObjectType.Cubes).FirstOrDefault();

                    if (cubesParentTreeItem != null && cubesParentTreeItem.TreeItems != null)
                    {
                        foreach(var cube in cubesParentTreeItem.TreeItems)
                        {
                            var dimensionParentTreeItem = cube.FindChildTreeItemsByObjectType(ObjectType.Dimensions).FirstOrDefault();

                            if (dimensionParentTreeItem != null && dimensionParentTreeItem.TreeItems != null)
                            {
                                // Indexing lets each element be replaced in place while the list
                                // is walked. Example: cube Sales lists Region and Version; if only
                                // Region exists under Dimensions, its Region entry becomes a clone
                                // of Dimensions/Region with this item as parent, and Version stays
                                // as it was.
                                for (int i = 0; i < dimensionParentTreeItem.TreeItems.Count; i++)
                                {
                                    var cubeDimension = dimensionParentTreeItem.TreeItems[i];
                                    TreeItem dimension;
                                    dimensionsByName.TryGetValue(cubeDimension.Name, out dimension);

                                    if (dimension != null)
                                    {
                                        dimensionParentTreeItem.TreeItems[i] = dimension.Clone(dimensionParentTreeItem);
                                    }
                                }
                            }
                        }
                    }
                }

                worker.ReportProgress(1, "Load objects completed");
            }
            finally
            {
                // Runs on success, on every early return and on unhandled exceptions, so each
                // created server is disconnected, the source before the destination.
                if (sourceServer != null)
                {
                    worker.ReportProgress(1, "Disconnecting from " + sourceServer.Name);
                    sourceServer.Disconnect();
                }

                if (destinationServer != null)
                {
                    worker.ReportProgress(1, "Disconnecting from " + destinationServer.Name);
                    destinationServer.Disconnect();
                }
            }
        }

        /// <summary>
        /// Worker body for a load whose source is a live TM1 server and whose destination may be a
        /// snapshot. The source server is connected, read and disconnected before the destination
        /// is touched. A source failure stores the Error, cancels and returns, while a destination
        /// failure stores the Error and cancels but still reaches the completed progress report,
        /// since nothing else follows it.
        /// </summary>
        private void GetTreeItemsForSnapshotBackground(object sender, DoWorkEventArgs eargs)
        {
            var worker = sender as BackgroundWorker;
            var treeItemArgs = eargs.Argument as TreeItemArgs;

            worker.ReportProgress(1, "Loading objects from connections");

            TreeItem baseTreeItem = new TreeItem(null, "Base", GroupType.Parent, ObjectType.None);
            treeItemArgs.RootTreeItem = AddOrReturnTreeItem(baseTreeItem, "All Objects", ObjectType.AllObjects);

            AddOrReturnTreeItem(treeItemArgs.RootTreeItem, "Applications", ObjectType.Applications);
            AddOrReturnTreeItem(treeItemArgs.RootTreeItem, "Chores", ObjectType.Chores);
            AddOrReturnTreeItem(treeItemArgs.RootTreeItem, "Cubes", ObjectType.Cubes);
            AddOrReturnTreeItem(treeItemArgs.RootTreeItem, "Dimensions", ObjectType.Dimensions);
            AddOrReturnTreeItem(treeItemArgs.RootTreeItem, "Processes", ObjectType.Processes);

            // Only a TM1 source is read on this path; the connection is cast to TM1Connection for
            // the server.
            TM1Server server = new TM1Server(treeItemArgs.SourceConnection as TM1Connection);

            try
            {
                try
                {
                    server.Connect();
                }
                catch (Exception certifyExpireException)
                {
                    // A failed Connect returns from here, and the finally block below still
                    // disconnects the server.
                    Log.WriteToErrorLog(certifyExpireException);
                    treeItemArgs.Error = new RenneNia.Error("E-CMP-0001", "Error: " + Utils.GetExceptionMessage(certifyExpireException), certifyExpireException);
                    eargs.Cancel = true;
                    return;
                }

                server.IncludeControlObjects = Settings.Default.DisplayControlObjects;
                server.IncludePrivateObjects = Settings.Default.DisplayPrivateObjects;

                PopulateTM1ServerObjects(treeItemArgs.RootTreeItem, server, true, eargs);
            }
            catch (Exception sourceException)
            {
                Log.WriteToErrorLog(sourceException);
                treeItemArgs.Error = new RenneNia.Error("E-CMP-0002", "Error occurred while getting object information from " + treeItemArgs.SourceConnection.Name + Environment.NewLine + Environment.NewLine + "Error: " + Utils.GetExceptionMessage(sourceException), sourceException);
                eargs.Cancel = true;
                return;
            }
            finally
            {
                // Disconnect runs here, before the destination step, including after a failed
                // Connect or a failed read.
                if (server != null)
                {
                    server.Disconnect();
                }
            }

            // Only a snapshot destination is read; for any other type the tree holds source
            // objects only and the root's ChildConnection stays unset, so DestinationConnection
            // returns null.
            if (treeItemArgs.DestinationConnection is SnapshotConnection)
            {
                try
                {
                    treeItemArgs.RootTreeItem.ChildConnection = treeItemArgs.DestinationConnection;
                    PopulateSnapshot(treeItemArgs.DestinationConnection as SnapshotConnection, false, eargs);
                }
                catch (Exception destinationException)
                {
                    Log.WriteToErrorLog(destinationException);
                    treeItemArgs.Error = new RenneNia.Error("E-CMP-0002", "Error occurred while getting object information from " + treeItemArgs.DestinationConnection.Name + Environment.NewLine + Environment.NewLine + "Error: " + Utils.GetExceptionMessage(destinationException), destinationException);
                    eargs.Cancel = true;
                }
            }

            worker.ReportProgress(1, "Load objects completed");
        }

        /// <summary>
        /// Runs on the UI thread after either worker body. A stored Error takes precedence over
        /// cancellation: it is shown in a message box, then both paths close the progress window
        /// and hide the filter, compare, migrate and selection controls. On success the tree is
        /// bound and then post-processed in the order statuses, migrate permissions, migrate
        /// actions. Any exception inside is only written to the error log.
        /// </summary>
        private void GetTreeItemsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (_treeItemArgs.Error != null)
                {
                    MessageBox.Show(_treeItemArgs.Error.Message, "Error");
                    
                    if (_progressWindow != null)
                    {
                        _progressWindow.Close();
                    }

                    _progressWindow = null;

                    grpFilterObjects.Visibility = System.Windows.Visibility.Hidden;
                    btnCompare.Visibility = System.Windows.Visibility.Hidden;
                    mnuMigrateChecked.Visibility = System.Windows.Visibility.Hidden;
                    grpSelection.Visibility = System.Windows.Visibility.Hidden;
                    grpFilterCompareResults.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (e.Cancelled)
                {
                    if (_progressWindow != null)
                    {
                        _progressWindow.Close();
                    }

                    _progressWindow = null;

                    grpFilterObjects.Visibility = System.Windows.Visibility.Hidden;
                    btnCompare.Visibility = System.Windows.Visibility.Hidden;
                    mnuMigrateChecked.Visibility = System.Windows.Visibility.Hidden;
                    grpSelection.Visibility = System.Windows.Visibility.Hidden;
                    grpFilterCompareResults.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    // The worker's root becomes the window's root, which also switches
                    // DestinationConnection to this load's destination.
                    _allObjectsTreeItem = _treeItemArgs.RootTreeItem;

                    if (_allObjectsTreeItem != null)
                    {
                        // Binding the Base item's children shows All Objects as the single
                        // top-level row, expanded so its groups are visible.
                        TreeListView.ItemsSource = _allObjectsTreeItem.ParentTreeItem.TreeItems;
                        TreeListView.ExpandHierarchyItem(_allObjectsTreeItem);
                    }

                    _progressWindow.NextStep("Updating status");
                    _allObjectsTreeItem.UpdateConnectionObjectStatuses(false);

                    _progressWindow.NextStep("Setting migrate permissions");
                    _allObjectsTreeItem.SetMigrateActionPermissions(_treeItemArgs.SourceConnection, _treeItemArgs.DestinationConnection, true);

                    // A migration package source supplies its own actions through
                    // SetMigrationPackageActionsRecursive; any other source derives the initial
                    // actions recursively and applies the returned action to the root as
                    // InitialSettings.
                    if (!(_sourceConnection is MigrationPackageConnection))
                    {
                        _progressWindow.NextStep("Setting initial migrate actions");
                        MigrateActionType migrateActionType = _allObjectsTreeItem.SetInitialMigrateActionsRecursive();
                        _allObjectsTreeItem.SetMigrateAction(migrateActionType, false, MigrateActionSetterType.InitialSettings);
                    }
                    else if (_sourceConnection is MigrationPackageConnection)
                    {
                        _progressWindow.NextStep("Setting migrate actions from " + _sourceConnection.Name);
                        _allObjectsTreeItem.SetMigrationPackageActionsRecursive(false);
                    }

                    // The Only on labels name the connections; wrapping the name in a TextBlock
                    // with a Run shows it as plain text, so an underscore is not taken as an
                    // access key.
                    if (_treeItemArgs.SourceConnection != null)
                    {
                        cbOnlyOnSourceConnection.Content = new TextBlock(new Run("Only on " + _treeItemArgs.SourceConnection.Name));
                    }

                    if (_treeItemArgs.DestinationConnection != null)
                    {
                        cbOnlyOnDestinationConnection.Content = new TextBlock(new Run("Only on " + _treeItemArgs.DestinationConnection.Name));
                    }

                    grpFilterObjects.Visibility = System.Windows.Visibility.Visible;
                    btnCompare.Visibility = System.Windows.Visibility.Visible;
                    mnuMigrateChecked.Visibility = System.Windows.Visibility.Visible;
                    grpSelection.Visibility = System.Windows.Visibility.Visible;
                    grpFilterCompareResults.Visibility = System.Windows.Visibility.Hidden;

                    if (_progressWindow != null)
                    {
                        _progressWindow.Close();
                    }

                    _progressWindow = null;
                }
            }
            catch (Exception exception)
            {
                Log.WriteToErrorLog(exception);
            }
        }

        /// <summary>
        /// Called for each ReportProgress; the percentage is ignored and the text becomes the
        /// progress window's next step, so _progressWindow must be set while the worker runs.
        /// </summary>
        private void GetTreeItemsProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _progressWindow.NextStep(e.UserState as string);
        }

        /// <summary>
        /// Finds a child of parentTreeItem by name or appends a new one, then records a server
        /// built from connection on the side given by IsSourceConnection. Lookup is by name only,
        /// so sibling names must be unique across object types. Example: a first call with a source
        /// TM1 connection for Sales creates the item with a SourceServer; a second call with a
        /// destination connection finds that item and only sets its DestinationServer. A null
        /// parent yields a new detached item and ignores connection.
        /// </summary>
        private TreeItem AddOrReturnTreeItem(TreeItem parentTreeItem, string name, ObjectType objectType, Connection connection = null)
        {
            TreeItem retval = null;
            var group = GroupType.NotApplicable;

            // Types not listed here, such as ViewData or Members, keep GroupType.NotApplicable.
            switch (objectType)
            {
                case ObjectType.Cube:
                    group = GroupType.Cube;
                    break;

                case ObjectType.Dimension:
                    group = GroupType.Dimension;
                    break;

                case ObjectType.AllObjects:
                case ObjectType.Applications:
                case ObjectType.Chores:
                case ObjectType.Processes:
                case ObjectType.Cubes:
                case ObjectType.Views:
                case ObjectType.Dimensions:
                case ObjectType.Attributes:
                case ObjectType.Subsets:
                case ObjectType.Hierarchies:
                case ObjectType.PrivateViews:
                    group = GroupType.Parent;
                    break;

                case ObjectType.Hierarchy:
                    group = GroupType.Hierarchy;
                    break;
            }

            // A ViewData item is never created for the source side, and in that case the method
            // returns null. With no connection it is found or created like any other item.
            if (objectType == ObjectType.ViewData && connection != null && connection.IsSourceConnection == true)
            {
                // do nothing.
            }
            else
            {
                if (parentTreeItem != null)
                {
                    retval = parentTreeItem.FindChildTreeItemByName(name);

                    if (retval == null)
                    {
                        retval = new TreeItem(parentTreeItem, name, group, objectType);
                        parentTreeItem.TreeItems.Add(retval);
                    }

                    // Server assignment also runs for an item that already existed, replacing any
                    // server already recorded for that side with a new wrapper.
                    if (connection != null && connection.IsSourceConnection == true)
                    {
                        // Connection types other than these three leave the server for this side
                        // unset.
                        if (connection is TM1Connection)
                        {
                            retval.SourceServer = new TM1Server(connection as TM1Connection);
                        }
                        else if (connection is MigrationPackageConnection)
                        {
                            retval.SourceServer = new MigrationPackageServer(connection as MigrationPackageConnection);
                        }
                        else if (connection is SnapshotConnection)
                        {
                            retval.SourceServer = new SnapshotServer(connection as SnapshotConnection);
                        }
                    }

                    if (connection != null && connection.IsSourceConnection == false)
                    {
                        if (connection is TM1Connection)
                        {
                            retval.DestinationServer = new TM1Server(connection as TM1Connection);
                        }
                        else if (connection is MigrationPackageConnection)
                        {
                            retval.DestinationServer = new MigrationPackageServer(connection as MigrationPackageConnection);
                        }
                        else if (connection is SnapshotConnection)
                        {
                            retval.DestinationServer = new SnapshotServer(connection as SnapshotConnection);
                        }
                    }
                }
                else
                {
                    retval = new TreeItem(null, name, group, objectType);
                }
            }

            return retval;
        }

        /// <summary>
        /// Find-or-create for a dimension under parent, then for each of its hierarchies, with the
        /// same side-based server assignment. A new item takes tm1Server and isSourceConnection
        /// through its constructor; an existing one only has the server for this side set.
        /// Cancellation is checked once per hierarchy: it sets eargs.Cancel and stops adding
        /// hierarchies, but the dimension item is still returned.
        /// </summary>
        private TreeItem AddDimensionItem(TreeItem parent, ESObjects.ESDimensionItem dimension, bool isSourceConnection, TM1Server tm1Server, DoWorkEventArgs eargs)
        {
            TreeItem dimensionTreeItem = parent.FindChildTreeItemByName(dimension.Name);

            if (dimensionTreeItem == null)
            {
                dimensionTreeItem = new TreeItem(parent, dimension.Name, GroupType.Dimension, ObjectType.Dimension, tm1Server, isSourceConnection);
                parent.TreeItems.Add(dimensionTreeItem);
            }
            else
            {
                if (isSourceConnection == false)
                {
                    dimensionTreeItem.DestinationServer = tm1Server;
                }
                else
                {
                    dimensionTreeItem.SourceServer = tm1Server;
                }
            }

            if (dimension.HasHierarchies())
            {
                foreach (ESObjects.ESHierarchyItem hierarchy in dimension.Hierarchies.Items)
                {
                    // this avoids having an unnecessary leaves hierarchy.
                    if (hierarchy.Name == "Leaves")
                    {
                        continue;
                    }

                    // The cancellation request is read from the worker stored in the TreeItemArgs
                    // argument.
                    if ((eargs.Argument as TreeItemArgs).BackgroundWorker.CancellationPending)
                    {
                        eargs.Cancel = true;
                        break;
                    }

                    // Hierarchies with a null or empty name are skipped.
                    if (!string.IsNullOrEmpty(hierarchy.Name))
                    {
                        Log.DEBUG("Adding hierarchy [" + hierarchy.Name + "]...", EventLogEntryType.Information);

                        TreeItem hierarchyTreeItem = dimensionTreeItem.FindChildTreeItemByName(hierarchy.Name);

                        if (hierarchyTreeItem == null)
                        {
                            hierarchyTreeItem = new TreeItem(dimensionTreeItem, hierarchy.Name, GroupType.Hierarchy, ObjectType.Hierarchy, tm1Server, isSourceConnection);
                            dimensionTreeItem.TreeItems.Add(hierarchyTreeItem);
                        }
                        else
                        {
                            if (isSourceConnection == false)
                            {
                                hierarchyTreeItem.DestinationServer = tm1Server;
                            }
                            else
                            {
                                hierarchyTreeItem.SourceServer = tm1Server;
                            }
                        }

                        // The Members and Attributes holders are created under the hierarchy
                        // before its subsets and attributes are read.
                        AddMembersItem(hierarchyTreeItem, isSourceConnection, tm1Server);
                        AddAttributesItem(hierarchyTreeItem, isSourceConnection, tm1Server);

                        // Public and private subsets are merged into one list so a single
                        // PopulateTM1Subsets call handles both; Subsets is read without a null
                        // check, while PrivateSubsets may be null.
                        ESObjects.ESSubsetList allSubsets = new ESObjects.ESSubsetList();
                        allSubsets.Items.AddRange(hierarchy.Subsets.Items);

                        if (hierarchy.PrivateSubsets != null)
                        {
                            allSubsets.Items.AddRange(hierarchy.PrivateSubsets.Items);
                        }

                        PopulateTM1Subsets(allSubsets, hierarchyTreeItem, tm1Server, isSourceConnection, eargs);
                        PopulateTM1Attributes(hierarchy.Attributes, hierarchyTreeItem, tm1Server, isSourceConnection, eargs);
                    }
                }
            }

            return dimensionTreeItem;
        }

        /// <summary>
        /// Find-or-create for the Attributes holder, a Parent group, which UpdateDependentTreeItems
        /// locates by ObjectType.Attributes.
        /// </summary>
        private TreeItem AddAttributesItem(TreeItem parent, bool isSourceConnection, TM1Server tm1Server)
        {
            TreeItem retval = parent.FindChildTreeItemByName("Attributes");

            if (retval == null)
            {
                retval = new TreeItem(parent, "Attributes", GroupType.Parent, ObjectType.Attributes, tm1Server, isSourceConnection);
                parent.TreeItems.Add(retval);
            }
            else
            {
                if (isSourceConnection == false)
                {
                    retval.DestinationServer = tm1Server;
                }
                else
                {
                    retval.SourceServer = tm1Server;
                }
            }

            return retval;
        }

        /// <summary>
        /// Find-or-create for the Members holder of a hierarchy, with GroupType.NotApplicable;
        /// UpdateDependentTreeItems checks this item when an attribute is checked.
        /// </summary>
        private TreeItem AddMembersItem(TreeItem parent, bool isSourceConnection, TM1Server tm1Server)
        {
            TreeItem retval = parent.FindChildTreeItemByName("Members");

            if (retval == null)
            {
                retval = new TreeItem(parent, "Members", GroupType.NotApplicable, ObjectType.Members, tm1Server, isSourceConnection);
                parent.TreeItems.Add(retval);
            }
            else
            {
                if (isSourceConnection == false)
                {
                    retval.DestinationServer = tm1Server;
                }
                else
                {
                    retval.SourceServer = tm1Server;
                }
            }

            return retval;
        }

        /// <summary>
        /// Resolves the row behind a context menu click: nested submenu items are walked up to the
        /// top-level item, whose parent is the RadContextMenu, and GetClickedElement returns the
        /// row that was right-clicked. Returns null for a sender that is not a menu item, for a
        /// click outside a row, for a row bound to another type, or on any exception.
        /// </summary>
        private TreeItem GetClickedTreeItem(object sender)
        {
            try
            {
                TreeItem treeItem = null;

                if (sender is RadMenuItem)
                {
                    var menuItem = (RadMenuItem)sender;

                    if (menuItem != null)
                    {
                        while (menuItem.Parent is RadMenuItem)
                        {
                            menuItem = menuItem.Parent as RadMenuItem;
                        }

                        var contextMenu = menuItem.Parent as RadContextMenu;

                        if (contextMenu != null)
                        {
                            var rowItem = contextMenu.GetClickedElement<RadRowItem>();

                            if (rowItem != null)
                            {
                                treeItem = rowItem.Item as TreeItem;
                            }
                        }
                    }
                }

                return treeItem;
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Builds the two status column headers from the selected connection names; the fixed
        /// height and ellipsis trimming keep long names from widening the header, and the tooltip
        /// holds the full name.
        /// </summary>
        private void SetConnectionStatusColumnHeaders()
        {
            var txSourceBlock = new TextBlock();
            var txDestinationBlock = new TextBlock();

            txSourceBlock.TextWrapping = txDestinationBlock.TextWrapping = TextWrapping.Wrap;
            txSourceBlock.TextAlignment = txDestinationBlock.TextAlignment = TextAlignment.Center;
            txSourceBlock.Height = txDestinationBlock.Height = 35;
            txSourceBlock.TextTrimming = txDestinationBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            txSourceBlock.ToolTip = txSourceBlock.Text = SourceConnectionList.Text;
            txDestinationBlock.ToolTip = txDestinationBlock.Text = DestinationConnectionList.Text;

            itemSourceStatus.Header = txSourceBlock;
            itemDestinationStatus.Header = txDestinationBlock;
        }

        /// <summary>
        /// Uses the same text layout as the status headers, so the migrate menu item names the
        /// destination chosen in the list.
        /// </summary>
        private void SetMigrateCheckedMenuItemHeader()
        {
            var txBlock = new TextBlock();

            txBlock.TextWrapping = TextWrapping.Wrap;
            txBlock.TextAlignment = TextAlignment.Center;
            txBlock.Height = 35;
            txBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            txBlock.Text = "Migrate to " + DestinationConnectionList.Text + "...";

            mnuMigrateChecked.Header = txBlock;
        }
        #endregion

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            GetTreeItems(false);
        }

        /// <summary>
        /// Keeps members and attributes consistent: checking an attribute or the Attributes holder
        /// also checks the hierarchy's Members item, and unchecking Members unchecks every
        /// attribute under it. Example: checking Attributes/Caption under hierarchy Region goes up
        /// to its grandparent Region and checks Region/Members; checking the Attributes holder
        /// itself goes up to its parent. Only the first Members or Attributes item found is used,
        /// and any other change does nothing.
        /// </summary>
        private void UpdateDependentTreeItems(TreeItem treeItem, bool isChecked)
        {
            if (isChecked)
            {
                if ((treeItem.Object == ObjectType.Attribute || treeItem.Object == ObjectType.Attributes) &&
                    treeItem.ParentTreeItem != null && treeItem.ParentTreeItem.ParentTreeItem != null)
                {
                    var parentTreeItem = treeItem.Object == ObjectType.Attributes ? treeItem.ParentTreeItem : treeItem.ParentTreeItem.ParentTreeItem;
                    var membersTreeItemList = parentTreeItem.FindChildTreeItemsByObjectType(ObjectType.Members, true);

                    if (membersTreeItemList.Count > 0)
                    {
                        CheckTreeItem(membersTreeItemList[0], true);
                    }
                }

                return;
            }
            else if (treeItem.Object == ObjectType.Members && treeItem.ParentTreeItem != null)
            {
                var attributesTreeItemList = treeItem.ParentTreeItem.FindChildTreeItemsByObjectType(ObjectType.Attributes, true);

                if (attributesTreeItemList.Count > 0)
                {
                    var attributeTreeItemList = attributesTreeItemList[0].FindChildTreeItemsByObjectType(ObjectType.Attribute, true);

                    foreach (var attributeTreeItem in attributeTreeItemList)
                    {
                        CheckTreeItem(attributeTreeItem, false);
                    }
                }

                return;
            }

            return;
        }

        /// <summary>
        /// Only the checkbox holding keyboard focus starts a cascade; events from any other
        /// checkbox, such as rows whose state changes during a cascade, return here.
        /// </summary>
        private void chkTreeItem_Checked(object sender, RoutedEventArgs e)
        {
            var checkBox = e.OriginalSource as CheckBox;

            if (checkBox.IsKeyboardFocused == false)
            {
                return;
            }

            _clickedTreeItem = checkBox.DataContext as TreeItem;

            if (_clickedTreeItem != null)
            {
                // The item and all its children take the new state first, then the parent chain is
                // updated.
                CheckTreeItemAndAllChildren(_clickedTreeItem, true);
                CheckTreeItemParentRecursive(_clickedTreeItem);
            }
        }

        /// <summary>
        /// Same focus rule and order as chkTreeItem_Checked, with the unchecked state.
        /// </summary>
        private void chkTreeItem_Unchecked(object sender, RoutedEventArgs e)
        {
            var checkBox = e.OriginalSource as CheckBox;

            if (checkBox.IsKeyboardFocused == false)
            {
                return;
            }

            _clickedTreeItem = checkBox.DataContext as TreeItem;

            if (_clickedTreeItem != null)
            {
                CheckTreeItemAndAllChildren(_clickedTreeItem, false);
                CheckTreeItemParentRecursive(_clickedTreeItem);
            }
        }

        /// <summary>
        /// Reports on the selected row rather than on the clicked image. The error text is
        /// preferred; when it is empty, the warning text is shown under a warning title, even if
        /// the result is Error.
        /// </summary>
        private void CompareResultImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (TreeListView.SelectedItem != null)
            {
                var selectedTreeItem = TreeListView.SelectedItem as TreeItem;

                if (selectedTreeItem.CompareResult == CompareResultType.Error || selectedTreeItem.CompareResult == CompareResultType.Warning)
                {
                    string title = "Compare Error Report";
                    var errorList = new List<string>();

                    if (string.IsNullOrEmpty(selectedTreeItem.CompareError) == false)
                    {
                        errorList.Add(selectedTreeItem.CompareError);
                    }
                    else
                    {
                        errorList.Add(selectedTreeItem.CompareWarning);
                        title = "Compare Warning";
                    }

                    var reportWindow = new ReportWindow(title);
                    reportWindow.ShowReport(errorList);
                }
            }
        }
        /// <summary>
        /// Compares only the right-clicked row, with SelectionType.Highlighted; the sender must be
        /// a top-level item of the context menu, since its direct parent is taken as the
        /// RadContextMenu.
        /// </summary>
        private void cxmnuCompare_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            var menuItem = sender as RadMenuItem;
            var contextMenu = menuItem.Parent as RadContextMenu;
            var rowItem = contextMenu.GetClickedElement<RadRowItem>();

            if (rowItem != null)
            {
                Compare(rowItem.Item as TreeItem, SelectionType.Highlighted);
            }
        }
    }
}
