/*
 * Compares TM1 objects between a source and a destination connection, maintains the lists of saved
 * connections, filters the object tree by compare result and presence, and starts background
 * loading of that tree. A compare walks the tree depth-first in CompareRecursive and hands each
 * comparable item to CompareTreeItem. CompareTreeItem builds one delegate per side; each delegate
 * opens a TM1Server, loads that side's content into the item and reports progress, and the pair
 * runs either as tasks or inline. The connection handlers keep _tm1Connections (server connections
 * only, the set that is saved) and _allConnections (what the source and destination lists show) in
 * step. The filter checkboxes feed IsTreeItemFiltered, which SetFilterRecurse applies from the
 * root to set each item's IsVisible.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using RenneNia;
using Microsoft.Win32;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using ViewDefn = RendaTro.CompareTM1ViewDefn;
using PAObject = ESObjects.ESView;

namespace RendaTro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Tree Methods

        /// <summary>
        /// Fetches one tree item's content from both connections. Failures are never thrown to the
        /// caller; they are logged and stored in CompareError. With runAsync the two sides run as
        /// separate tasks and the method returns before they finish. Otherwise both sides run in
        /// turn on the calling thread.
        /// </summary>
        void CompareTreeItem(TreeItem treeItem, BackgroundWorker worker, DoWorkEventArgs workerArgs, bool runAsync, bool runServersParallel)
        {
            #region Locking

            // Guards against the same object being compared twice at once. The key is the hash
            // code of the item's Reference, and the value is only a marker. A second call for a
            // key already present returns before anything is cleared or fetched.
            lock (_objectsInProgressLock)
            {
                if (_objectsInProgress.ContainsKey(treeItem.Reference.GetHashCode()))
                {
                    return;
                }
                else
                {
                    _objectsInProgress[treeItem.Reference.GetHashCode()] = null;
                }
            }
            #endregion

            var compareArgs = workerArgs.Argument as CompareArgs;
            var parentTreeItem = treeItem.ParentTreeItem; //changes as user navigates around tree
            Action sourceConnectionAction = null;
            Action destinationConnectionAction = null;

            try
            {
                //set up progess message
                string progressMessage = "Comparing " + treeItem.GetDescriptiveName();

                // Results are cleared before fetching. A side that fails therefore leaves empty
                // content next to the new error, not the content from an earlier compare.
                ClearComparisonResults(treeItem);

                //required to final cube from child or grandchild (view) to expand cube dims to allow JSON to load to match either cube dims created
                bool expandView = treeItem.Object == ObjectType.ViewData && treeItem.SourceCompareDefn is CompareViewDataDefn;

                // View-data items with a CompareViewDataDefn are read as an extracted cube view
                // built from explicit options. Every other item goes through GetTM1Object further
                // down.
                if (expandView)
                {
                    var compareViewDataDefn = treeItem.SourceCompareDefn as CompareViewDataDefn;
                    // Both sides use this single options object, so their extracts come out in the
                    // same shape. Rule-calculated values and zeros are skipped, zero rows and
                    // columns are suppressed, and consolidated values are kept. Drill to detail
                    // follows the definition's DrillToDetailOnCompare flag.
                    compareViewDataDefn.ViewExtractOptions = new RenneNia.XMLViewOptions()
                    {
                        bNumericOnly = false,
                        bSkipConsolidatedValues = false,
                        bSkipRuleValues = true,
                        bSkipZeros = true,
                        bSuppressColZeros = true,
                        bSuppressRowZeros = true,
                        bSpreadConsolidations = false,
                        bSandboxesEnabled = false,
                        bDrillToDetail = compareViewDataDefn.DrillToDetailOnCompare,
                        bUseLabels = false,
                        bUseRowNames = false,
                        bWriteUpdatesOnly = false
                    };

                    ViewDefn viewDefn = null;
                    PAObject esView = null;

                    // Dispatcher.Invoke blocks until the UI thread has filled viewDefn and esView.
                    // Both delegates below capture these two variables, so the source and
                    // destination read the same view definition, the one built for the source
                    // table.
                    this.Dispatcher.Invoke(() => { (treeItem.SourceCompareDefn as CompareViewDataDefn).GetViewDefn(CompareTableType.SourceTable, out viewDefn, out esView); });


                    // Source side. A TM1Connection gets a TM1Server for a live server. Any other
                    // connection is passed as a SnapshotConnection.
                    sourceConnectionAction = new Action(
                        delegate ()
                        {
                            TM1Server sourceTM1Server = null;
                            try
                            {
                                if (SourceConnection is TM1Connection)
                                {
                                    sourceTM1Server = new TM1Server(SourceConnection as TM1Connection);
                                }
                                else
                                {
                                    sourceTM1Server = new TM1Server(SourceConnection as SnapshotConnection);
                                }
                                // The cube view result is wrapped in a DataProvider tied to this
                                // tree item before it becomes the source table content.
                                treeItem.UpdateSourceTableContent(new DataProvider(sourceTM1Server.TM1CubeView(viewDefn, esView), treeItem), false);
                            }
                            catch (Exception ax)
                            {
                                // Both sides write to the same CompareError. When both fail, the
                                // message left is the one from whichever side ran last.
                                Log.WriteToErrorLog(ax);
                                treeItem.CompareError = "Error occurred while comparing " + treeItem.Object + " [" + treeItem.Name + "]: " + Utils.GetExceptionMessage(ax);
                            }
                            finally
                            {
                                // The server is disconnected even when loading failed. Progress is
                                // reported once per side, so each compared item moves the progress
                                // window two steps. worker is null when the compare runs without a
                                // background worker.
                                sourceTM1Server?.Disconnect();
                                if (worker != null)
                                {
                                    worker.ReportProgress(0, "Completed comparing " + progressMessage);
                                }
                            }
                        });

                    // Destination side. It mirrors the source delegate but uses
                    // DestinationConnection and UpdateDestinationTableContent.
                    destinationConnectionAction = new Action(
                            delegate ()
                            {
                                TM1Server destinationTM1Server = null;
                                try
                                {
                                    if (DestinationConnection is TM1Connection)
                                    {
                                        destinationTM1Server = new TM1Server(DestinationConnection as TM1Connection);
                                    }
                                    else
                                    {
                                        destinationTM1Server = new TM1Server(DestinationConnection as SnapshotConnection);
                                    }
                                    treeItem.UpdateDestinationTableContent(new DataProvider(destinationTM1Server.TM1CubeView(viewDefn, esView), treeItem), false);
                                }
                                catch (Exception ax)
                                {
                                    Log.WriteToErrorLog(ax);
                                    treeItem.CompareError = "Error occurred while comparing " + treeItem.Object + " [" + treeItem.Name + "]: " + Utils.GetExceptionMessage(ax);
                                }
                                finally
                                {
                                    destinationTM1Server?.Disconnect();

                                    if (worker != null)
                                    {
                                        worker.ReportProgress(0, "Completed comparing " + progressMessage);
                                    }
                                }
                            });
                }
                else
                {
                    // Non-view path. GetTM1Object reads whatever object the tree item describes
                    // and returns it as source content.
                    sourceConnectionAction = new Action(
                        delegate ()
                        {
                            TM1Server sourceTM1Server = null;
                            try
                            {
                                if (SourceConnection is TM1Connection)
                                {
                                    sourceTM1Server = new TM1Server(SourceConnection as TM1Connection);
                                }
                                else
                                {
                                    sourceTM1Server = new TM1Server(SourceConnection as SnapshotConnection);
                                }
                                treeItem.UpdateSourceTableContent(sourceTM1Server.GetTM1Object(treeItem));
                            }
                            catch (Exception ax)
                            {
                                Log.WriteToErrorLog(ax);
                                treeItem.CompareError = "Error occurred while comparing " + treeItem.Object + " [" + treeItem.Name + "]: " + Utils.GetExceptionMessage(ax);
                            }
                            finally
                            {
                                sourceTM1Server?.Disconnect();
                                if (worker != null)
                                {
                                    worker.ReportProgress(0, "Completed comparing " + progressMessage);
                                }
                            }
                        });

                    // Destination counterpart of the generic fetch, with the same error,
                    // disconnect and progress handling.
                    destinationConnectionAction = new Action(
                        delegate ()
                        {
                            TM1Server destinationTM1Server = null;
                            try
                            {
                                if (DestinationConnection is TM1Connection)
                                {
                                    destinationTM1Server = new TM1Server(DestinationConnection as TM1Connection);
                                }
                                else
                                {
                                    destinationTM1Server = new TM1Server(DestinationConnection as SnapshotConnection);
                                }
                                treeItem.UpdateDestinationTableContent(destinationTM1Server.GetTM1Object(treeItem));
                            }
                            catch (Exception ax)
                            {
                                Log.WriteToErrorLog(ax);
                                treeItem.CompareError = "Error occurred while comparing " + treeItem.Object + " [" + treeItem.Name + "]: " + Utils.GetExceptionMessage(ax);
                            }
                            finally
                            {
                                destinationTM1Server?.Disconnect();

                                if (worker != null)
                                {
                                    worker.ReportProgress(0, "Completed comparing " + progressMessage);
                                }
                            }
                        });

                }

                // Each task is added to _tasks under _lock before it is started, so it is in the
                // list before it can finish. The Monitor.Enter and Exit pair keeps other threads
                // from touching the list at the same moment.
                if (runAsync)
                {
                    var sourceTask = new Task(sourceConnectionAction);
                    Monitor.Enter(_lock);
                    _tasks.Add(sourceTask);
                    Monitor.Exit(_lock);

                    var destinationTask = new Task(destinationConnectionAction);
                    Monitor.Enter(_lock);
                    _tasks.Add(destinationTask);
                    Monitor.Exit(_lock);

                    sourceTask.Start();
                    destinationTask.Start();
                }
                else
                {
                    // Inline mode: the source side finishes before the destination side starts,
                    // all on the calling thread.
                    sourceConnectionAction.Invoke();
                    destinationConnectionAction.Invoke();
                }
            }
            catch (Exception ex)
            {
                // This outer catch covers failures while building or starting the actions, such as
                // GetViewDefn throwing. Errors inside the delegates are caught there instead.
                Log.WriteToErrorLog(ex);
                treeItem.CompareError = "Error occurred while comparing " + treeItem.Object + " [" + treeItem.Name + "]: " + Utils.GetExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Passes the message string from ReportProgress to the progress window as its next step.
        /// Any exception here is swallowed, so a missing or closed window does not stop the
        /// compare.
        /// </summary>
        void CompareProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try { _progressWindow.NextStep(e.UserState as string); }
            catch { } //probably because user has escaped out of window while it's running
        }

        /// <summary>
        /// Depth-first walk over the tree. A pending cancellation or a hidden item ends the walk
        /// for that whole branch, children included. Parent groups and folders are not compared
        /// themselves, but their children are visited. For example, in Checked mode an unchecked
        /// cube with checked views under it is skipped, and its views are compared.
        /// </summary>
        void CompareRecursive(TreeItem treeItem, BackgroundWorker worker, DoWorkEventArgs workerArgs, SelectionType treeItemSelection)
        {
            //break out of comparison if cancelled
            if (worker.CancellationPending || !treeItem.IsVisible) return;

            //user wants to compare only checked items so if tree item isn't checked then don't compare it
            bool skipTreeItem = treeItemSelection == SelectionType.Checked && treeItem.Checked != true;

            //compare the treeItem
            if (!skipTreeItem && treeItem.Group != GroupType.Parent && treeItem.Object != ObjectType.Folder)
            {
                // The CompareObjectsAsync setting is passed as runServersParallel, and the item's
                // own RunAsync decides task or inline execution.
                CompareTreeItem(treeItem, worker, workerArgs, treeItem.RunAsync, Properties.Settings.Default.CompareObjectsAsync);
            }

            //repeat on all children
            if (treeItem.TreeItems != null)
            {
                foreach (TreeItem child in treeItem.TreeItems)
                {
                    // RunAsync is copied down before recursing, so every item in a subtree uses
                    // the RunAsync value of the item the walk started from.
                    child.RunAsync = treeItem.RunAsync;
                    CompareRecursive(child, worker, workerArgs, treeItemSelection);
                }
            }
        }

        /// <summary>
        /// Resets the item to an uncompared state: empty content on both sides, result None, and no
        /// error or warning text.
        /// </summary>
        public static void ClearComparisonResults(TreeItem treeItem)
        {

            treeItem.SourceContent = string.Empty;
            treeItem.DestinationContent = string.Empty;
            treeItem.CompareResult = CompareResultType.None;
            treeItem.CompareError = string.Empty;
            treeItem.CompareWarning = string.Empty;
        }
        #endregion
        #region MainWindow Event Handlers

        /// <summary>
        /// Compares checked items only when at least one checked item is counted across both
        /// connections. Otherwise the click does nothing.
        /// </summary>
        private void btnCompare_Click(object sender, RoutedEventArgs e)
        {
            #region Validation
            double checkedCnt = _allObjectsTreeItem.GetTreeItemCountBothConnections(SelectionType.Checked, null);
            if (checkedCnt <= 0)
            {
                return;
            }
            
            #endregion
            Compare(_allObjectsTreeItem, SelectionType.Checked);
        }

        private void btnCompare_DropDownOpening(object sender, RoutedEventArgs e)
        {
            double checkedCnt = _allObjectsTreeItem.GetTreeItemCountBothConnections(SelectionType.Checked, null);
            
        }

        /// <summary>
        /// Compares every item in the whole tree, checked or not.
        /// </summary>
        private void mnuCompareAll_Click(object sender, RadRoutedEventArgs e)
        {
            Compare(_allObjectsTreeItem, SelectionType.All);
        }

        /// <summary>
        /// Same as the compare button, but without the check for a non-zero count first.
        /// </summary>
        private void mnuCompareChecked_Click(object sender, RadRoutedEventArgs e)
        {
            Compare(_allObjectsTreeItem, SelectionType.Checked);
        }

        /// <summary>
        /// Compares only the highlighted item and its subtree. Nothing happens if no row is
        /// selected.
        /// </summary>
        private void mnuCompareHighlighted_Click(object sender, RadRoutedEventArgs e)
        {
            if (TreeListView.SelectedItem == null) return;
            Compare(TreeListView.SelectedItem as TreeItem, SelectionType.Highlighted);
        }

        #endregion

        #region Connections

        /// <summary>
        /// Reloads the connection lists and hides the selection, compare, migrate and filter
        /// controls. The server list shows only server connections. The source and destination
        /// lists share the same _allConnections.Items, which is built from the server connections
        /// plus snapshots and migration packages. The two optional counts go to GetAllConnections
        /// as they are, null included.
        /// </summary>
        void LoadConnectionLists(int? numSnapshotsToLoad = null, int? numMigrationPackagesToLoad = null)
        {
            //hide ui elements until a connection is shown in the connection list
            grpSelection.Visibility = Visibility.Collapsed;
            btnCompare.Visibility = Visibility.Collapsed;
            mnuMigrateChecked.Visibility = Visibility.Collapsed;
            grpFilterCompareResults.Visibility = Visibility.Collapsed;
            grpFilterObjects.Visibility = Visibility.Collapsed;

            _tm1Connections = Connections.GetServerConnections();
            ServerConnectionList.ItemsSource = _tm1Connections.Items;

            _allConnections = Connections.GetAllConnections(_tm1Connections, numSnapshotsToLoad, numMigrationPackagesToLoad);

            SourceConnectionList.ItemsSource = _allConnections.Items;
            DestinationConnectionList.ItemsSource = _allConnections.Items;
        }
        /// <summary>
        /// Adds a new connection when tm1Connection is null and edits the given one otherwise. The
        /// dialog edits a clone, so cancelling leaves the original untouched. On OK the clone
        /// replaces the stored item when Exists finds it, or is appended when it does not. The
        /// new-connection menu stays hidden while the dialog is open and is shown again in finally,
        /// even after an error.
        /// </summary>
        void SaveTM1Connection(TM1Connection tm1Connection)
        {
            try
            {
                mnuNewConnection.Visibility = Visibility.Collapsed;
                if (tm1Connection == null)
                {
                    tm1Connection = new TM1Connection();
                }
                // Gives an unnamed connection blank fields and default settings before it is
                // cloned into the dialog.
                SetTM1ConnectionConfig(ref tm1Connection);
                //set up new TM1 connection and add to collection then set controls and data bound objects
                TM1Connection _newTM1Connection = tm1Connection.Clone();
                TM1ConnectionConfigDialog tm1Dialog = new TM1ConnectionConfigDialog(this, ref _newTM1Connection);
                ESConnection.Visibility = Visibility.Collapsed;
                if (tm1Dialog.ShowDialog() == true)
                {
                    tm1Connection = _newTM1Connection;
                    // Both collections are updated together so that the server list and the source
                    // and destination lists stay in step. Only _tm1Connections is saved.
                    if (_tm1Connections.Exists(tm1Connection))
                    {
                        _tm1Connections.Replace(tm1Connection);
                        _allConnections.Replace(tm1Connection);
                    }
                    else
                    {
                        _tm1Connections.Items.Add(tm1Connection);
                        _allConnections.Items.Add(tm1Connection);
                    }
                    Connections.SaveConnections(_tm1Connections);
                    // Selecting the saved connection raises ServerConnectionList_SelectionChanged,
                    // which enables the edit, delete and test buttons.
                    this.ServerConnectionList.SelectedItem = tm1Connection;
                }
            }
            catch (Exception ex)
            {
                Log.WriteToErrorLog(ex);
                MessageBox.Show("Error saving TM1 connection: " + ex.Message, "TM1 Connection");
            }
            finally
            {
                mnuNewConnection.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Acts only when Name is null or empty. It then blanks the host, server, namespace and
        /// credentials, sets the method to TM1Predefined, and takes the gateway URI from
        /// application settings. A connection with a name is left as it is.
        /// </summary>
        private void SetTM1ConnectionConfig(ref TM1Connection tm1Connection)
        {
            if (String.IsNullOrEmpty(tm1Connection.Name))
            {
                tm1Connection.Name = string.Empty;
                tm1Connection.AdminHost = string.Empty;
                tm1Connection.ServerName = string.Empty;
                tm1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1Predefined;
                tm1Connection.CAMNamespace = string.Empty;
                tm1Connection.Username = string.Empty;
                tm1Connection.Password = string.Empty;
                tm1Connection.CognosGatewayURI = Properties.Settings.Default.CognosGatewayURI;
            }
        }

        /// <summary>
        /// Only a TM1Connection is tested. Any other type, and null, returns without a message. The
        /// outcome of Connect is shown, an exception shows its message, and the server is
        /// disconnected in finally either way.
        /// </summary>
        public void TestServerConnection(Connection connection)
        {
            TM1Server server = null;
            if (connection is TM1Connection)
            {
                try
                {
                    server = new TM1Server(connection as TM1Connection);
                    if (server.Connect())
                    {
                        MessageBox.Show("Test connection succeeded.", "Test Connection");
                    }
                    else
                    {
                        MessageBox.Show("Test connection failed.", "Test Connection");
                    }

                }
                catch (Exception ex)
                {
                    Log.WriteToErrorLog(ex);
                    MessageBox.Show("Test connection failed." + Environment.NewLine + Environment.NewLine + "Error: " + Utils.GetExceptionMessage(ex), "Test Connection");
                }
                finally
                {
                    server?.Disconnect();
                }
            }

            return;
        }

        /// <summary>
        /// Asks for confirmation before anything is removed. If the connection is currently chosen
        /// as source or destination, the tree is cleared so it no longer shows that connection's
        /// objects. The connection is then removed from both collections and the server list is
        /// saved.
        /// </summary>
        void DeleteTM1Connection(TM1Connection tm1Connection)
        {
            if (MessageBox.Show("Are you sure you want to delete the connection " + tm1Connection.Name + "?", "Delete Connection", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;

            if (tm1Connection != null && _allConnections.Items.Contains(tm1Connection))
            {
                if (SourceConnectionList.SelectedItem is Connection && tm1Connection.Equals(SourceConnectionList.SelectedItem as Connection)
                  || DestinationConnectionList.SelectedItem is Connection && tm1Connection.Equals(DestinationConnectionList.SelectedItem as Connection))
                {
                    TreeListView.ItemsSource = null;
                }
                _allConnections.Remove(tm1Connection);
                _tm1Connections.Remove(tm1Connection);
                Connections.SaveConnections(_tm1Connections);
            }
            else
            {
                // Reached when the connection is not in _allConnections, so nothing is removed or
                // saved.
                MessageBox.Show("Connection " + tm1Connection.Name + " is unavailable and could not be removed.", "Delete Connection");
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// A null argument makes SaveTM1Connection start a new, blank connection.
        /// </summary>
        private void btnNewConnection_Click(object sender, RoutedEventArgs e)
        {
            SaveTM1Connection(null);
        }

        /// <summary>
        /// The clicked menu item's header text picks the connection type. Only "TM1" does anything.
        /// </summary>
        private void mnuNewConnection_ItemClick(object sender, RadRoutedEventArgs e)
        {
            string connectionType = (e.OriginalSource as RadMenuItem).Header.ToString();
            if (connectionType == "TM1")
            {
                SaveTM1Connection(null);
            }
        }
        /// <summary>
        /// Edits only when the selected item is a TM1Connection.
        /// </summary>
        private void btnEditServerConnection_Click(object sender, RoutedEventArgs e)
        {
            if (this.ServerConnectionList.SelectedItem != null && this.ServerConnectionList.SelectedItem is TM1Connection)
            {
                SaveTM1Connection(ServerConnectionList.SelectedItem as TM1Connection);
            }
        }
        /// <summary>
        /// Deletes only when the selected item is a TM1Connection. The confirmation prompt comes
        /// from DeleteTM1Connection.
        /// </summary>
        private void btnDeleteServerConnection_Click(object sender, RoutedEventArgs e)
        {
            if (ServerConnectionList.SelectedItem != null && ServerConnectionList.SelectedItem is TM1Connection)
            {
                DeleteTM1Connection(ServerConnectionList.SelectedItem as TM1Connection);
            }
        }
        /// <summary>
        /// The selection is passed even when it is null or not a TM1Connection;
        /// TestServerConnection then returns without a message.
        /// </summary>
        private void btnTestServerConnection_Click(object sender, RoutedEventArgs e)
        {
            TestServerConnection(ServerConnectionList.SelectedItem as Connection);
        }

        /// <summary>
        /// The edit, delete and test buttons are enabled only while a connection is selected.
        /// Selecting an unnamed TM1Connection also fills in its default settings.
        /// </summary>
        private void ServerConnectionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RadComboBox comboBox = e.OriginalSource as RadComboBox;
            if (comboBox.SelectedItem == null)
            {
                this.btnEditServerConnection.IsEnabled = false;
                this.btnDeleteServerConnection.IsEnabled = false;
                this.btnTestTM1Connection.IsEnabled = false;
            }
            else
            {
                this.btnEditServerConnection.IsEnabled = true;
                this.btnDeleteServerConnection.IsEnabled = true;
                this.btnTestTM1Connection.IsEnabled = true;

                //set default config
                if (comboBox.SelectedItem is TM1Connection)
                {
                    var tm1Connection = comboBox.SelectedItem as TM1Connection;
                    if (tm1Connection != null)
                    {
                        SetTM1ConnectionConfig(ref tm1Connection);
                    }
                }
            }
        }
        #endregion

        #region Filter TreeItems methods

        /// <summary>
        /// Recomputes every item's visibility from the root, using the current state of all six
        /// filter checkboxes.
        /// </summary>
        void SetFilter(CheckBox checkBox)
        {
            //filtering is a little more complicated because we want to show the entire path so that we can see what's in folders
            //so root node is never filtered out, and remains visible, base filtering is set here
            //then recursive function (SetFilterRecurse) hides all child tree items those that don't match filter (unless highlighed)
            SetFilterRecurse(_allObjectsTreeItem);
        }

        /// <summary>
        /// Grid-level filtering through Telerik column filter descriptors. Within one column the
        /// checked values are combined as alternatives, and the two columns must both match. For
        /// example, Matched plus Different shows items whose result is Identical or Different.
        /// Unmatched covers both NotCompared and None. Afterwards it unchecks every item that
        /// IsTreeItemFiltered rejects.
        /// </summary>
        [Obsolete]
        void SetFilter2(CheckBox checkBox)
        {
            TreeListView.FilterDescriptors.Clear();

            TreeListView.Columns["CompareResultsFilter"].ColumnFilterDescriptor.Clear();
            TreeListView.Columns["StatusFilter"].ColumnFilterDescriptor.Clear();
            //no further filtering required because no items displayed in tree yet
            if (_allObjectsTreeItem.TreeItems == null || _allObjectsTreeItem.TreeItems.Count == 0) return;

            //do nothing because there are no filters selected
            if (cbDifferent.IsChecked != true && cbMatched.IsChecked != true && cbUnmatched.IsChecked != true
                && cbOnBothConnections.IsChecked != true && cbOnlyOnSourceConnection.IsChecked != true && cbOnlyOnDestinationConnection.IsChecked != true)
            {
                return;
            }

            IColumnFilterDescriptor columnFilterDescriptor = null;

            //because filter descriptor works with boolean operators on REQUIRED filters, this is the workaround to support multiple OPTIONAL boolean filters per column
            if (cbDifferent.IsChecked == true || cbMatched.IsChecked == true || cbUnmatched.IsChecked == true)
            {
                columnFilterDescriptor = TreeListView.Columns["CompareResultsFilter"].ColumnFilterDescriptor;

                if (cbMatched.IsChecked == true) columnFilterDescriptor.DistinctFilter.AddDistinctValue(CompareResultsFilterType.Identical);
                if (cbUnmatched.IsChecked == true)
                {
                    columnFilterDescriptor.DistinctFilter.AddDistinctValue(CompareResultsFilterType.NotCompared);
                    columnFilterDescriptor.DistinctFilter.AddDistinctValue(CompareResultsFilterType.None);
                }
                if (cbDifferent.IsChecked == true) columnFilterDescriptor.DistinctFilter.AddDistinctValue(CompareResultsFilterType.Different);

                TreeListView.FilterDescriptors.Add(columnFilterDescriptor);
            }

            //because filter descriptor works with boolean operators on REQUIRED filters, this is the workaround to support multiple OPTIONAL boolean filters per column
            if (cbOnBothConnections.IsChecked == true || cbOnlyOnSourceConnection.IsChecked == true || cbOnlyOnDestinationConnection.IsChecked == true)
            {
                columnFilterDescriptor = TreeListView.Columns["StatusFilter"].ColumnFilterDescriptor;

                if (cbOnBothConnections.IsChecked == true) columnFilterDescriptor.DistinctFilter.AddDistinctValue(StatusFilterType.OnBothConnections);
                if (cbOnlyOnSourceConnection.IsChecked == true) columnFilterDescriptor.DistinctFilter.AddDistinctValue(StatusFilterType.OnSourceConnection);
                if (cbOnlyOnDestinationConnection.IsChecked == true) columnFilterDescriptor.DistinctFilter.AddDistinctValue(StatusFilterType.OnDestinationConnection);

                TreeListView.FilterDescriptors.Add(columnFilterDescriptor);
            }

            //hide any items that match "no longer needs to be checked for migration because they are identical" requirement
            UncheckFilteredTreeItemsRecursive(_allObjectsTreeItem);
        }

        /// <summary>
        /// The three status boxes exclude each other: checking one clears the other two. The result
        /// boxes can be combined. The filter is reapplied after every click, including unchecking.
        /// </summary>
        void ResultFilter_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;

            //status filters should be exclusive so uncheck the opposite filters
            if (checkBox.IsChecked == true)
            {
                if (checkBox == cbOnBothConnections)
                {
                    cbOnlyOnDestinationConnection.IsChecked = cbOnlyOnSourceConnection.IsChecked = false;
                }
                else if (checkBox == cbOnlyOnSourceConnection)
                {
                    cbOnlyOnDestinationConnection.IsChecked = cbOnBothConnections.IsChecked = false;
                }
                else if (checkBox == cbOnlyOnDestinationConnection)
                {
                    cbOnlyOnSourceConnection.IsChecked = cbOnBothConnections.IsChecked = false;
                }
            }

            SetFilter(checkBox);
        }

        /// <summary>
        /// Returns true when the item should be hidden. NotApplicable and Cube items are judged on
        /// their own StatusFilter and CompareResultsFilter: each checked box must match, and no
        /// checked box means the item is kept. Other groups are containers. A container is hidden
        /// only when it has no children or when every child is hidden, so one visible view keeps
        /// its folder visible.
        /// </summary>
        public bool IsTreeItemFiltered(TreeItem treeItem)
        {
            //parents and structural objects are kept visible to provide context to filtered objects, so they are filtered only if all their children are
            if (treeItem.Group == GroupType.NotApplicable || treeItem.Group == GroupType.Cube)
            {
                //status filtering
                if (cbOnBothConnections.IsChecked == true && treeItem.StatusFilter != StatusFilterType.OnBothConnections) return true;
                if (cbOnlyOnSourceConnection.IsChecked == true && treeItem.StatusFilter != StatusFilterType.OnSourceConnection) return true;
                if (cbOnlyOnDestinationConnection.IsChecked == true && treeItem.StatusFilter != StatusFilterType.OnDestinationConnection) return true;

                //compare result filtering
                if (cbMatched.IsChecked == true && treeItem.CompareResultsFilter != CompareResultsFilterType.Identical) return true;
                if (cbDifferent.IsChecked == true && treeItem.CompareResultsFilter != CompareResultsFilterType.Different) return true;
                if (cbUnmatched.IsChecked == true && treeItem.CompareResultsFilter != CompareResultsFilterType.NotCompared
                    && treeItem.CompareResultsFilter != CompareResultsFilterType.None) return true;
            }
            else
            {
                // An empty container has nothing to give context for, so it is hidden.
                if (treeItem.TreeItems.Count == 0) return true;
                foreach (var child in treeItem.TreeItems)
                {
                    if (!IsTreeItemFiltered(child)) return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets Checked to false on every filtered item at every depth, so hidden items drop out of
        /// any compare or migration that works from checked items.
        /// </summary>
        void UncheckFilteredTreeItemsRecursive(TreeItem treeItem)
        {
            if (treeItem == null) return;

            if (IsTreeItemFiltered(treeItem))
            {
                treeItem.Checked = false;
            }

            foreach (TreeItem child in treeItem.TreeItems)
            {
                UncheckFilteredTreeItemsRecursive(child);
            }
        }

        /// <summary>
        /// Gives a whole subtree the same visibility, without looking at any filter.
        /// </summary>
        void SetVisibilityRecurse(TreeItem treeItem, bool visible)
        {
            if (treeItem == null) return;

            treeItem.IsVisible = visible;

            if (treeItem.TreeItems != null)
            {
                foreach (TreeItem child in treeItem.TreeItems)
                {
                    SetVisibilityRecurse(child, visible);
                }
            }
        }

        /// <summary>
        /// Applies IsTreeItemFiltered from the given item downward. Expansion is saved, collapsed
        /// and then restored only for items that stay visible, so a visible item keeps the expanded
        /// state it had. Children of a hidden item are not visited and keep their earlier IsVisible
        /// values. CompareRecursive does not descend below a hidden item anyway.
        /// </summary>
        void SetFilterRecurse(TreeItem treeItem)
        {
            if (treeItem == null) return;

            //save current expanded state as the treeview will collapse all items by default
            //we have to undo that to keep the experience clean because expanded state is controlled by treeview control (which is driven by filter)
            var isExpanded = treeItem.IsExpanded;
            treeItem.IsExpanded = false;

            treeItem.IsVisible = !IsTreeItemFiltered(treeItem);

            //if parent is visible show the child items otherwise hide
            if (treeItem.IsVisible)
            {
                treeItem.IsExpanded = isExpanded;
                if (treeItem.TreeItems != null)
                {
                    foreach (TreeItem child in treeItem.TreeItems)
                    {
                        SetFilterRecurse(child);
                    }
                }
            }
        }
        #endregion

        #region Tree Snapshot Methods
        /// <summary>
        /// Loads the tree for a single source connection in the background. It uses the same work
        /// and completion handlers as GetTreeItems, but with no progress window, no progress
        /// reporting and no destination.
        /// </summary>
        public void GetSnapshotTreeItems(TM1Connection sourceConnection)
        {
            _treeItemArgs = new TreeItemArgs();

            BackgroundWorker worker = new BackgroundWorker();
            _treeItemArgs.BackgroundWorker = worker;
            _treeItemArgs.SourceConnection = sourceConnection;

            worker.DoWork += new DoWorkEventHandler(GetTreeItemsBackground);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GetTreeItemsCompleted);

            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerAsync(_treeItemArgs);
        }

        /// <summary>
        /// Starts loading the object tree in the background for the selected connections. Unless
        /// forSnapshot is set, both a source and a destination must be selected or the method
        /// returns after a message. The filters are reset, because the new tree has no compare
        /// results yet. _treeItemArgs is replaced on each call.
        /// </summary>
        public void GetTreeItems(bool forSnapshot = false)
        {
            _treeItemArgs = new TreeItemArgs();

            BackgroundWorker worker = new BackgroundWorker();
            _treeItemArgs.BackgroundWorker = worker;

            if (SourceConnectionList.SelectedItem == null && !forSnapshot)
            {
                MessageBox.Show("Please select Source Connection");
                return;
            }
            else if (SourceConnectionList.SelectedItem != null)
            {
                _treeItemArgs.SourceConnection = SourceConnectionList.SelectedItem as Connection;
                // The flag is set on the connection object itself, and the same objects back both
                // lists, so the flag reflects the latest assignment.
                _treeItemArgs.SourceConnection.IsSourceConnection = true;
            }

            if (DestinationConnectionList.SelectedItem == null && !forSnapshot)
            {
                MessageBox.Show("Please select Destination Connection");
                return;
            }
            else if (DestinationConnectionList.SelectedItem != null)
            {
                _treeItemArgs.DestinationConnection = DestinationConnectionList.SelectedItem as Connection;
                _treeItemArgs.DestinationConnection.IsSourceConnection = false;
            }

            cbDifferent.IsChecked = false;
            cbMatched.IsChecked = false;
            cbUnmatched.IsChecked = false;
            cbOnBothConnections.IsChecked = false;
            cbOnlyOnSourceConnection.IsChecked = false;
            cbOnlyOnDestinationConnection.IsChecked = false;

            // Clearing the grid filters is allowed to fail; the error is logged and loading goes
            // on.
            try { TreeListView.FilterDescriptors.Clear(); }
            catch (Exception ex) { Log.WriteToErrorLog(ex); } //fails only if treeview has no data

            // The progress window is created before the worker starts, so the progress handler has
            // a window to update.
            _progressWindow = new ProgressWindow(null, false);
            _progressWindow.SetProgressBarSize(16);
            _progressWindow.Owner = this;

            worker.DoWork += new DoWorkEventHandler(GetTreeItemsBackground);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GetTreeItemsCompleted);
            worker.ProgressChanged += new ProgressChangedEventHandler(GetTreeItemsProgressChanged);

            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerAsync(_treeItemArgs);

            // ShowDialog blocks until the window closes. A false result, which includes the user
            // closing it, requests cancellation of the worker.
            if (_progressWindow.ShowDialog() == false)
            {
                worker.CancelAsync();
            }
        }
        #endregion
    }
}
