/*
 * Drives the right-click menu and mouse actions of the object tree in MainWindow. mnuObject_Loaded
 * hides every shared menu item and then shows and labels only those that apply to the row under
 * the pointer, using ShowMenuItem and InitializeContextMenu. The click handlers then act on the
 * row that GetClickedTreeItem returns. CreateViewDataObject is used by both create and edit: it
 * runs ViewDataWindow, keeps _sourceConnection.ViewDataDefns and the tree in step, and saves the
 * connections. The check commands set Checked downward, then CheckTreeItemParentRecursive rebuilds
 * the tri-state of each ancestor up to the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Data;
using Telerik.Windows.Controls.TreeListView;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RendaTro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Expands the View Data folder after a successful create so the new entry is visible
        /// without another click.
        /// </summary>
        private void cxmnuCreateViewDataObject_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem clickedTreeItem = GetClickedTreeItem(sender);
            TreeItem viewDatasTreeItem = null;

            // Both tests are needed because the out folder can be set even when nothing was
            // created, such as after Cancel, a declined replace or a caught error, and the
            // returned item is null in those cases.
            if (CreateViewDataObject(clickedTreeItem, out viewDatasTreeItem, "") != null && viewDatasTreeItem != null)
            {
                this.TreeListView.ExpandHierarchyItem(viewDatasTreeItem);
            }
        }

        /// <summary>
        /// Deletes a view data definition and its tree item after a Yes/No confirmation; answering
        /// No changes nothing.
        /// </summary>
        private void cxmnuDeleteViewDataObject_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem clickedTreeItem = GetClickedTreeItem(sender);

            if (MessageBox.Show("Are you sure you want to delete " + clickedTreeItem.Name + "?", "Delete", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // The definition is found by the item's name. If none matches, Find yields null
                // and List.Remove just returns false, so the tree item is still removed below.
                this._sourceConnection.ViewDataDefns.Remove(_sourceConnection.ViewDataDefns.Find(existingViewDataDefn => existingViewDataDefn.Name == clickedTreeItem.Name));

                // Saving happens only when at least one connection item exists; otherwise the
                // change lives in memory only.
                if (this._tm1Connections != null && this._tm1Connections.Items != null && this._tm1Connections.Items.Count > 0)
                {
                    Connections.SaveConnections(this._tm1Connections);
                }

                // The tree item is removed after the save, so the row disappears only once the
                // definition list has been updated.
                clickedTreeItem.ParentTreeItem.TreeItems.Remove(clickedTreeItem);
            }
        }

        /// <summary>
        /// Passing the item's own name as existingViewDataName selects the edit branch in
        /// CreateViewDataObject; the out folder is not used here.
        /// </summary>
        private void cxmnuEditViewDataObject_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem clickedTreeItem = GetClickedTreeItem(sender);
            TreeItem viewDatasTreeItem;
            CreateViewDataObject(clickedTreeItem, out viewDatasTreeItem, clickedTreeItem.Name);
        }

        /// <summary>
        /// Finds the View Data folder and the Views folder for the clicked row and prefills a
        /// definition. It then lists the source and destination view names for ViewDataWindow. On
        /// OK it adds or replaces the tree item and its definition and saves. It returns the
        /// affected tree item, or null when nothing was saved.
        /// </summary>
        TreeItem CreateViewDataObject(TreeItem clickedTreeItem, out TreeItem viewDatasTreeItem, string existingViewDataName = "")
        {
            // New objects start from this empty definition; the edit branch replaces it with a
            // clone of the stored one.
            CompareViewDataDefn viewDataDefn = new CompareViewDataDefn();
            TreeItem createdTreeItem = null;
            TreeItem viewsTreeItem = null;
            // The out parameter must be set before returning, so a row type that matches no branch
            // below ends with a null folder, opens no dialog and returns null.
            viewDatasTreeItem = null;

            try
            {                
                if (clickedTreeItem.Object == ObjectType.ViewDatas)
                {
                    //We clicked on a ViewDatas tree item.
                    viewDatasTreeItem = clickedTreeItem;
                    // From a View Data folder, the Views folder is looked up as a sibling under
                    // the same cube.
                    viewsTreeItem = clickedTreeItem.ParentTreeItem.FindChildTreeItemByName("Views");
                }
                else if (clickedTreeItem.Object == ObjectType.Cube)
                {
                    //We clicked on a Cube tree item.
                    viewDatasTreeItem = clickedTreeItem.FindChildTreeItemByName("View Data") ?? NewViewDatasTreeItem(clickedTreeItem);
                    // When a cube is clicked, both folders are its direct children; a cube with no
                    // View Data folder yet gets a new one.
                    viewsTreeItem = clickedTreeItem.FindChildTreeItemByName("Views");
                }
                else if (clickedTreeItem.Object == ObjectType.View || clickedTreeItem.Object == ObjectType.PrivateView)
                {
                    //We clicked on a View.
                    viewDatasTreeItem = clickedTreeItem.ParentTreeItem.ParentTreeItem.FindChildTreeItemByName("View Data") ?? NewViewDatasTreeItem(clickedTreeItem.ParentTreeItem.ParentTreeItem);
                    // A view row sits under the Views folder, which sits under the cube, so the
                    // grandparent is the cube whose View Data folder is used or made. Like the
                    // cube branch, a missing folder is created off-tree by NewViewDatasTreeItem.
                    viewsTreeItem = clickedTreeItem.ParentTreeItem;
                    // Prefills the dialog with the clicked view, and marks it private when the row
                    // is a PrivateView.
                    viewDataDefn.ViewName = clickedTreeItem.Name;

                    if(clickedTreeItem.Object == ObjectType.PrivateView)
                    {
                        viewDataDefn.ViewIsPrivate = true;
                    }

                    // The clicked view is also offered as the view to clear only when it exists on
                    // the destination side.
                    if (clickedTreeItem.DestinationStatus != StatusType.None)
                    {
                        viewDataDefn.ViewToClear = clickedTreeItem.Name;

                        if (clickedTreeItem.Object == ObjectType.PrivateView)
                        {
                            viewDataDefn.ViewToClearIsPrivate = true;
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(existingViewDataName) && clickedTreeItem.Object == ObjectType.ViewData) //Clicking on a ViewData element means we want to edit.
                {
                    // Reached only for a ViewData row with a non-empty existingViewDataName. A
                    // ViewData row clicked without a name matches no branch, so no dialog opens.
                    // The dialog gets the result of Clone on the stored definition.
                    viewDataDefn = (clickedTreeItem.SourceCompareDefn as CompareViewDataDefn).Clone() as CompareViewDataDefn;
                    viewDatasTreeItem = clickedTreeItem.ParentTreeItem;
                    viewsTreeItem = clickedTreeItem.ParentTreeItem.ParentTreeItem.FindChildTreeItemByName("Views");
                }

                if (viewDatasTreeItem != null)
                {
                    // The cube name comes from the folder's parent, so the View Data folder must
                    // hang directly under its cube.
                    viewDataDefn.CubeName = viewDatasTreeItem.ParentTreeItem.Name;
                    List<string> sourceViewNames = new List<string>();
                    List<string> destinationViewNames = new List<string>();

                    // A Views folder that is missing or has no children leaves both lists empty,
                    // and the dialog still opens.
                    if (viewsTreeItem != null && viewsTreeItem.TreeItems != null)
                    {
                        foreach (TreeItem viewTreeItem in viewsTreeItem.TreeItems)
                        {
                            if (viewTreeItem.SourceStatus != StatusType.None)
                            {
                                // A view that is on both sides appears in both lists. A private
                                // view named Sales is listed as "Sales (Private)".
                                sourceViewNames.Add(viewTreeItem.Name + (viewTreeItem.Object == ObjectType.PrivateView ? " (Private)" : string.Empty));
                            }

                            if (viewTreeItem.DestinationStatus != StatusType.None)
                            {
                                destinationViewNames.Add(viewTreeItem.Name + (viewTreeItem.Object == ObjectType.PrivateView ? " (Private)" : string.Empty));
                            }
                        }
                    }

                    // The dialog gets this window, both name lists and the prefilled definition,
                    // and hands back the edited definition through ViewDataDefn.
                    ViewDataWindow viewDataWindow = new ViewDataWindow(this, sourceViewNames, destinationViewNames, viewDataDefn);
                    viewDataWindow.ShowDialog();

                    // Only a true dialog result goes on; any other result leaves the tree and the
                    // definitions untouched and returns null.
                    if (viewDataWindow.DialogResult.Value)
                    {
                        //We have valid input.
                        viewDataDefn = viewDataWindow.ViewDataDefn;
                        // The lookup uses the name entered in the dialog. When editing, this can
                        // differ from existingViewDataName, which still holds the old name.
                        createdTreeItem = viewDatasTreeItem.FindChildTreeItemByName(viewDataDefn.Name);

                        if (createdTreeItem != null && string.IsNullOrEmpty(existingViewDataName))
                        {
                            //We are trying to create a new view data and it already exists.
                            if (MessageBox.Show("View Data [" + viewDataDefn.Name + "] already exists. Would you like to replace it?", "Create View Data Object", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                // Yes turns the create into a replace. The old definition is
                                // removed below, and the existing item is kept because it is the
                                // same object as createdTreeItem.
                                existingViewDataName = createdTreeItem.Name;
                            }
                            else
                            {
                                // No drops the result, so no definition is added and nothing is
                                // saved.
                                createdTreeItem = null;
                            }
                        }
                        else 
                        { 
                            //Either it does not already exist or we are now editing mode.
                            // AddOrReturnTreeItem makes no ViewData item for the source connection, so
                            // the item is made without one and takes the cube's source server, as at load.
                            if (!viewDatasTreeItem.ParentTreeItem.TreeItems.Contains(viewDatasTreeItem))
                            {
                                // A folder made by NewViewDatasTreeItem joins the cube's children
                                // only here, once an object is actually saved into it.
                                viewDatasTreeItem.ParentTreeItem.TreeItems.Add(viewDatasTreeItem);
                            }
                            // In edit mode this runs even when the name already exists, so
                            // AddOrReturnTreeItem is given the existing name and the folder.
                            createdTreeItem = AddOrReturnTreeItem(viewDatasTreeItem, viewDataDefn.Name, ObjectType.ViewData);
                            createdTreeItem.SourceServer = viewDatasTreeItem.ParentTreeItem.SourceServer;
                            // The item is marked Updated on both sides.
                            createdTreeItem.SourceStatus = createdTreeItem.DestinationStatus = StatusType.Updated;
                        }

                        if (createdTreeItem != null)
                        {
                            // Sets the migrate action to Ignore before the definition is stored,
                            // for new and replaced items alike.
                            createdTreeItem.SetMigrateAction(MigrateActionType.Ignore, false, MigrateActionSetterType.None);

                            if (!string.IsNullOrEmpty(existingViewDataName))
                            {
                                // For a replace or edit, the definition under the old name is
                                // removed before the new one is added. Editing "A" into "B"
                                // removes definition A, removes item A from the folder because it
                                // differs from item B, and then adds B.
                                this._sourceConnection.ViewDataDefns.Remove(_sourceConnection.ViewDataDefns.Find(existingViewDataDefn => existingViewDataDefn.Name == existingViewDataName));
                                TreeItem oldTreeItem = viewDatasTreeItem.FindChildTreeItemByName(existingViewDataName);

                                // When the name did not change, the old item is the created item,
                                // so it stays in the folder.
                                if (oldTreeItem != null && oldTreeItem != createdTreeItem)
                                {
                                    viewDatasTreeItem.TreeItems.Remove(oldTreeItem);
                                }
                            }

                            // The definition from the dialog is stored in the source connection's
                            // list, whether new or replaced.
                            this._sourceConnection.ViewDataDefns.Add(viewDataDefn);

                            if (this._tm1Connections != null && this._tm1Connections.Items != null && this._tm1Connections.Items.Count > 0)
                            {
                                Connections.SaveConnections(this._tm1Connections);
                            }

                            // Linking the definition here is what lets a later edit clone it from
                            // SourceCompareDefn.
                            createdTreeItem.SourceCompareDefn = viewDataDefn;
                        }

                        // The message depends only on existingViewDataName, which a Yes to replace
                        // also sets.
                        if (!string.IsNullOrEmpty(existingViewDataName))
                        {
                            MessageBox.Show(viewDataDefn.Name + " saved.");
                        }
                        else
                        {
                            MessageBox.Show(viewDataDefn.Name + " created.");
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Every exception is logged and shown. createdTreeItem is still returned and may
                // be non-null if the failure came after it was set.
                Log.WriteToErrorLog(err);
                MessageBox.Show("Unable to create View Data object. Error received: " + err.Message, "View Data");
            }

            return createdTreeItem;
        }

        /// <summary>
        /// A cube's "View Data" item for its first view data object, on the source side as at
        /// load; it joins the tree only once an object is created in it.
        /// </summary>
        static TreeItem NewViewDatasTreeItem(TreeItem cubeTreeItem)
        {
            return new TreeItem(cubeTreeItem, "View Data", GroupType.Parent, ObjectType.ViewDatas, cubeTreeItem.SourceServer, true);
        }

        private void cxmnuDetails_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            // The clicked row is read from the context menu that owns the sender, not from the
            // selection; no row means nothing happens.
            Telerik.Windows.Controls.RadRowItem rowItem = ((Telerik.Windows.Controls.RadContextMenu)((Telerik.Windows.Controls.RadMenuItem)sender).Parent).GetClickedElement<Telerik.Windows.Controls.RadRowItem>();

            if (rowItem != null)
            {
                // An Item that is not a TreeItem is passed on as null.
                ViewCompareResultDetails(rowItem.Item as TreeItem, ESObjects.OutputFormat.Xml);
            }
        }

        private void cxmnuDetailsJSON_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            // Same lookup as the XML details handler, but the result is shown as JSON.
            Telerik.Windows.Controls.RadRowItem rowItem = ((Telerik.Windows.Controls.RadContextMenu)((Telerik.Windows.Controls.RadMenuItem)sender).Parent).GetClickedElement<Telerik.Windows.Controls.RadRowItem>();

            if (rowItem != null)
            {
                ViewCompareResultDetails(rowItem.Item as TreeItem, ESObjects.OutputFormat.Json);
            }
        }

        /// <summary>
        /// Checks the clicked item and its whole subtree, then rebuilds the checked state of every
        /// ancestor.
        /// </summary>
        private void cxmnuCheckAll_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            this._clickedTreeItem = GetClickedTreeItem(sender);
            CheckTreeItemAndAllChildren(this._clickedTreeItem, true);
            CheckTreeItemParentRecursive(this._clickedTreeItem);
        }

        /// <summary>
        /// "Check Rules" for cubes and "Check Attributes" for dimensions, matching the labels set
        /// in mnuObject_Loaded. Only the named child itself is checked, not its descendants. Each
        /// upward pass starts from the cube or dimension row, so it recomputes that row's parent.
        /// </summary>
        private void cxmnuCheckAlternate1_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            this._clickedTreeItem = GetClickedTreeItem(sender);

            if (this._clickedTreeItem.Object == ObjectType.Cubes)
            {
                foreach (TreeItem treeItem in _clickedTreeItem.TreeItems)
                {
                    CheckTreeItem(treeItem.FindChildTreeItemByName("Rule"), true);
                    CheckTreeItemParentRecursive(treeItem);
                }
            }
            else if (this._clickedTreeItem.Object == ObjectType.Dimensions)
            {
                foreach (TreeItem treeItem in _clickedTreeItem.TreeItems)
                {
                    CheckTreeItem(treeItem.FindChildTreeItemByName("Attributes"), true);
                    CheckTreeItemParentRecursive(treeItem);
                }
            }
            else if (this._clickedTreeItem.Object == ObjectType.Cube)
            {
                CheckTreeItem(this._clickedTreeItem.FindChildTreeItemByName("Rule"), true);
                CheckTreeItemParentRecursive(this._clickedTreeItem);
            }
            else if (this._clickedTreeItem.Object == ObjectType.Dimension)
            {
                CheckTreeItem(this._clickedTreeItem.FindChildTreeItemByName("Attributes"), true);
                CheckTreeItemParentRecursive(this._clickedTreeItem);
            }
        }

        /// <summary>
        /// "Check Views" or "Check Members". Views are checked with all their children in both
        /// cases. Under a Dimensions folder only each Members node itself is checked, while a
        /// single Dimension gets the Members node and its children.
        /// </summary>
        private void cxmnuCheckAlternate2_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            this._clickedTreeItem = GetClickedTreeItem(sender);

            if (this._clickedTreeItem.Object == ObjectType.Cubes)
            {
                foreach (TreeItem treeItem in _clickedTreeItem.TreeItems)
                {
                    // Cubes without a Views node give null, and CheckTreeItemAndAllChildren
                    // ignores null.
                    CheckTreeItemAndAllChildren(treeItem.FindChildTreeItemByName("Views"), true);
                    // This recomputes the Cubes folder from the states of its cubes.
                    CheckTreeItemParentRecursive(treeItem);
                }
            }
            else if (this._clickedTreeItem.Object == ObjectType.Dimensions)
            {
                foreach (TreeItem treeItem in _clickedTreeItem.TreeItems)
                {
                    CheckTreeItem(treeItem.FindChildTreeItemByName("Members"), true);
                    CheckTreeItemParentRecursive(treeItem);
                }
            }
            else if (this._clickedTreeItem.Object == ObjectType.Cube)
            {
                CheckTreeItemAndAllChildren(this._clickedTreeItem.FindChildTreeItemByName("Views"), true);
                CheckTreeItemParentRecursive(this._clickedTreeItem);
            }
            else if (this._clickedTreeItem.Object == ObjectType.Dimension)
            {
                CheckTreeItemAndAllChildren(this._clickedTreeItem.FindChildTreeItemByName("Members"), true);
                CheckTreeItemParentRecursive(this._clickedTreeItem);
            }
        }

        /// <summary>
        /// "Check Subsets", offered only on dimension rows. Under a Dimensions folder only each
        /// Subsets node is checked, while a single Dimension also gets every subset below it.
        /// </summary>
        private void cxmnuCheckAlternate3_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            this._clickedTreeItem = GetClickedTreeItem(sender);

            if (this._clickedTreeItem.Object == ObjectType.Dimensions)
            {
                foreach (TreeItem treeItem in _clickedTreeItem.TreeItems)
                {
                    CheckTreeItem(treeItem.FindChildTreeItemByName("Subsets"), true);
                    CheckTreeItemParentRecursive(treeItem);
                }
            }
            else if (this._clickedTreeItem.Object == ObjectType.Dimension)
            {
                CheckTreeItemAndAllChildren(this._clickedTreeItem.FindChildTreeItemByName("Subsets"), true);
                CheckTreeItemParentRecursive(this._clickedTreeItem);
            }
        }

        /// <summary>
        /// Resolves the clicked row from the sender and stores it in _clickedTreeItem.
        /// </summary>
        private void cxmnuUnCheckAll_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            // Unchecking ignores filtering in CheckTreeItem, so hidden descendants are cleared
            // too.
            this._clickedTreeItem = GetClickedTreeItem(sender);
            CheckTreeItemAndAllChildren(this._clickedTreeItem, false);
            CheckTreeItemParentRecursive(this._clickedTreeItem);
        }

        /// <summary>
        /// Clicking the migrate result icon of an Error or Warning row opens a report; other
        /// results do nothing.
        /// </summary>
        private void MigrateResultImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.TreeListView.SelectedItem != null)
            {
                TreeItem selectedTreeItem = this.TreeListView.SelectedItem as TreeItem;

                // The structured list is preferred when it has a key and at least one entry;
                // otherwise a single message is shown.
                if (selectedTreeItem.MigrateResult == MigrateResultType.Error || 
                    selectedTreeItem.MigrateResult == MigrateResultType.Warning)
                {
                    string caption = "Migrate Error Report";

                    KeyValuePair<string,List<KeyValuePair<string,string>>> error = selectedTreeItem.MigrateErrorList;

                    if(!string.IsNullOrEmpty(error.Key) && error.Value.Count > 0)
                    {
                        ReportWindow errorReportWindow = new ReportWindow(caption);
                        errorReportWindow.ShowReport(error);
                    }
                    else
                    {
                        List<string> errors = new List<string>();

                        // Error text wins. With no error text the warning text is shown and the
                        // caption becomes "Migrate Warning".
                        if (!string.IsNullOrEmpty(selectedTreeItem.MigrateError))
                        {
                            errors.Add(selectedTreeItem.MigrateError);
                        }
                        else
                        {
                            errors.Add(selectedTreeItem.MigrateWarning);
                            caption = "Migrate Warning";
                        }

                        ReportWindow errorReportWindow = new ReportWindow(caption);
                        errorReportWindow.ShowReport(errors);
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the context menu loads and rebuilds it for the row under the pointer. With no
        /// row there, the menu is collapsed.
        /// </summary>
        private void mnuObject_Loaded(object sender, RoutedEventArgs e)
        {
            Telerik.Windows.Controls.RadContextMenu uvMnu = (Telerik.Windows.Controls.RadContextMenu)sender;

            if (uvMnu != null)
            {
                Telerik.Windows.Controls.RadRowItem rowItem = uvMnu.GetClickedElement<Telerik.Windows.Controls.RadRowItem>();

                if (rowItem != null)
                {
                    uvMnu.Visibility = Visibility.Visible;
                    // Selecting the row keeps the selection in step with the row the menu acts on.
                    rowItem.IsSelected = true;
                    
                    TreeItem uvTreeItem = rowItem.Item as TreeItem;

                    if (uvTreeItem != null)
                    {
                        // The menu items are shared by every row and keep their last state, so
                        // everything is collapsed first and then shown per item.
                        this.cxmnuCompare.Visibility = Visibility.Collapsed;
                        this.cxmnuDetailsJSON.Visibility = Visibility.Collapsed;
                        this.cxmnuDetails.Visibility = Visibility.Collapsed;
                        this.cxmnuCheckAll.Visibility = Visibility.Collapsed;
                        this.cxmnuCheckAlternate1.Visibility = Visibility.Collapsed;
                        this.cxmnuCheckAlternate2.Visibility = Visibility.Collapsed;
                        this.cxmnuCheckAlternate3.Visibility = Visibility.Collapsed;
                        this.cxmnuUnCheckAll.Visibility = Visibility.Collapsed;

                        this.cxmnuSourceConnectionHeader.Visibility = Visibility.Collapsed;
                        this.cxmnuCreateViewDataObject.Visibility = Visibility.Collapsed;
                        this.cxmnuDeleteViewDataObject.Visibility = Visibility.Collapsed;
                        this.cxmnuEditViewDataObject.Visibility = Visibility.Collapsed;
                        this.cxmnuSourceCopy.Visibility = Visibility.Collapsed;
                        this.cxmnuDestinationDelete.Visibility = Visibility.Collapsed;
                        this.cxmnuDestinationDeleteChecked.Visibility = Visibility.Collapsed;

                        this.cxmnuDestinationConnectionHeader.Visibility = Visibility.Collapsed;
                        this.cxmnuDestinationCopy.Visibility = Visibility.Collapsed;
                        this.cxmnuDestinationOverwrite.Visibility = Visibility.Collapsed;
                        this.cxmnuDestinationOverwriteValues.Visibility = Visibility.Collapsed;
                        this.cxmnuDestinationCopyValues.Visibility = Visibility.Collapsed;
                        this.cxmnuSourceCopyValues.Visibility = Visibility.Collapsed;
                        this.cxmnuSourceOverwrite.Visibility = Visibility.Collapsed;
                        this.cxmnuSourceOverwriteValues.Visibility = Visibility.Collapsed;
                        this.cxmnuSourceDelete.Visibility = Visibility.Collapsed;
                        this.cxmnuSourceDeleteChecked.Visibility = Visibility.Collapsed;

                        // Edit and delete of a view data object are offered only for ViewData rows
                        // whose SourceServer is a TM1Server.
                        if (uvTreeItem.Object == ObjectType.ViewData && uvTreeItem.SourceServer != null && uvTreeItem.SourceServer is TM1Server)
                        {
                            this.ShowMenuItem(cxmnuDeleteViewDataObject, "Delete " + uvTreeItem.Name + "...");
                            this.ShowMenuItem(cxmnuEditViewDataObject, "Edit " + uvTreeItem.Name + "...");
                        }

                        this.ShowMenuItem(cxmnuCompare, "Compare " + uvTreeItem.Name);
                        // An empty text keeps the header already set on the item and just makes it
                        // visible.
                        this.ShowMenuItem(cxmnuDetails, "");
                        this.ShowMenuItem(cxmnuDetailsJSON, "");

                        // Details are enabled only for rows that have a compare result and a
                        // NotApplicable group; grouping rows keep the items visible but disabled.
                        if (uvTreeItem.CompareResult == CompareResultType.None ||
                            uvTreeItem.Group != GroupType.NotApplicable)
                        {
                            this.cxmnuDetails.IsEnabled = false;
                            this.cxmnuDetailsJSON.IsEnabled = false;
                        }
                        else
                        {
                            this.cxmnuDetails.IsEnabled = true;
                            this.cxmnuDetailsJSON.IsEnabled = true;
                        }

                        this.cxmnuCheckHdr.Visibility = Visibility.Visible;
                        this.ShowMenuItem(cxmnuCheckAll, "Check " + uvTreeItem.Name);

                        // Bulk-check options are shown only on grouped rows, and each one only if
                        // the matching child is found with the search flag set to true.
                        if (uvTreeItem.Group != GroupType.NotApplicable)
                        {
                            //They are allowed to check more than one item at once.
                            if (uvTreeItem.Object == ObjectType.Cubes || uvTreeItem.Object == ObjectType.Cube)
                            {
                                //The found Rule should always be under a Cubes or Cube node.
                                if (uvTreeItem.FindChildTreeItemByName("Rule", true) != null)
                                {
                                    this.ShowMenuItem(cxmnuCheckAlternate1, "Check Rules");
                                }

                                if (uvTreeItem.FindChildTreeItemByName("Views", true) != null)
                                {
                                    this.ShowMenuItem(cxmnuCheckAlternate2, "Check Views");
                                }
                            }
                            else if (uvTreeItem.Object == ObjectType.Dimensions || uvTreeItem.Object == ObjectType.Dimension)
                            {
                                if (uvTreeItem.FindChildTreeItemByName("Attributes", true) != null)
                                {
                                    this.ShowMenuItem(cxmnuCheckAlternate1, "Check Attributes");
                                }

                                if (uvTreeItem.FindChildTreeItemByName("Members", true) != null)
                                {
                                    this.ShowMenuItem(cxmnuCheckAlternate2, "Check Members");
                                }
                                
                                if (uvTreeItem.FindChildTreeItemByName("Subsets", true) != null)
                                {
                                    this.ShowMenuItem(cxmnuCheckAlternate3, "Check Subsets");
                                }
                            }
                        }

                        this.ShowMenuItem(cxmnuUnCheckAll, "Uncheck " + uvTreeItem.Name);

                        // These are the row types for which CreateViewDataObject resolves a folder
                        // when no existing name is passed.
                        if (uvTreeItem.Object == ObjectType.Cube || uvTreeItem.Object == ObjectType.ViewDatas || uvTreeItem.Object == ObjectType.View || uvTreeItem.Object == ObjectType.PrivateView)
                        {
                            this.ShowMenuItem(cxmnuCreateViewDataObject, "");
                        }

                        // The destination block appears if any destination action is possible. The
                        // value and overwrite items inside it are then each gated by their own
                        // flags.
                        if (uvTreeItem.CanCopyViewDataToDestinationConnection ||
                            uvTreeItem.CanCreateOnDestinationConnection ||
                            uvTreeItem.CanDeleteFromDestinationConnection ||
                            uvTreeItem.CanMergeIntoDestinationConnection ||
                            uvTreeItem.CanReplaceOnDestinationConnection)
                        {
                            // The header reads source to destination, for example "Dev -> Prod".
                            this.ShowMenuItem(cxmnuDestinationConnectionHeader, this._sourceConnection.Name + " -> " + this._destinationConnection.Name);

                            if (uvTreeItem.CanCopyViewDataToDestinationConnection ||
                                uvTreeItem.CanCreateOnDestinationConnection ||
                                uvTreeItem.CanReplaceOnDestinationConnection)
                            {
                                // toSource is false, so InitializeContextMenu names the
                                // destination connection as the target.
                                this.InitializeContextMenu(this.cxmnuDestinationCopy, ContextMenuType.None, uvTreeItem,
                                    MigrateActionType.Copy, false, this._sourceConnection.Name, this._destinationConnection.Name);
                            }

                            if (uvTreeItem.CanCopyAttributeDataToDestinationConnection)
                            {
                                this.InitializeContextMenu(this.cxmnuDestinationCopyValues, ContextMenuType.None, uvTreeItem,
                                    MigrateActionType.CopyValues, false, this._sourceConnection.Name, this._destinationConnection.Name);
                            }

                            if (uvTreeItem.CanOverwriteOnDestinationConnection)
                            {
                                this.InitializeContextMenu(this.cxmnuDestinationOverwrite, ContextMenuType.None, uvTreeItem,
                                    MigrateActionType.Overwrite, false, this._sourceConnection.Name, this._destinationConnection.Name);
                            }

                            if (uvTreeItem.CanOverwriteValuesOnDestinationConnection)
                            {
                                // Overwrite values is offered only for Members, Attribute and
                                // Attributes rows; InitializeContextMenu then decides whether any
                                // label results.
                                if (uvTreeItem.Object == ObjectType.Members || uvTreeItem.Object == ObjectType.Attribute || uvTreeItem.Object == ObjectType.Attributes)
                                {
                                    this.InitializeContextMenu(this.cxmnuDestinationOverwriteValues, ContextMenuType.None, uvTreeItem,
                                        MigrateActionType.OverwriteValues, false, this._sourceConnection.Name, this._destinationConnection.Name);
                                }
                            }

                            if (uvTreeItem.CanDeleteFromDestinationConnection)
                            {                                
                                this.InitializeContextMenu(this.cxmnuDestinationDelete, ContextMenuType.None, uvTreeItem,
                                    MigrateActionType.Delete, false, this._sourceConnection.Name, this._destinationConnection.Name);
                            }
                        }

                        // The source block mirrors the destination block, with the header reversed
                        // to read destination to source.
                        if (uvTreeItem.CanCreateOnSourceConnection ||
                            uvTreeItem.CanDeleteFromSourceConnection ||
                            uvTreeItem.CanMergeIntoSourceConnection ||
                            uvTreeItem.CanReplaceOnSourceConnection)
                        {
                            this.ShowMenuItem(cxmnuSourceConnectionHeader, this._destinationConnection.Name + " -> " + this._sourceConnection.Name);

                            if (uvTreeItem.CanCreateOnSourceConnection ||
                                uvTreeItem.CanReplaceOnSourceConnection)
                            {
                                // toSource is true, so the label names the source connection as
                                // the target.
                                this.InitializeContextMenu(this.cxmnuSourceCopy, ContextMenuType.None, uvTreeItem,
                                    MigrateActionType.Copy, true, this._sourceConnection.Name, this._destinationConnection.Name);
                            }

                            if (uvTreeItem.CanCopyAttributeDataToSourceConnection)
                            {
                                this.InitializeContextMenu(this.cxmnuSourceCopyValues, ContextMenuType.None, uvTreeItem,
                                    MigrateActionType.CopyValues, true, this._sourceConnection.Name, this._destinationConnection.Name);
                            }

                            if (uvTreeItem.CanOverwriteOnSourceConnection)
                            {
                                this.InitializeContextMenu(this.cxmnuSourceOverwrite, ContextMenuType.None, uvTreeItem,
                                    MigrateActionType.Overwrite, true, this._sourceConnection.Name, this._destinationConnection.Name);
                            }

                            if (uvTreeItem.CanOverwriteValuesOnSourceConnection)
                            {
                                if (uvTreeItem.Object == ObjectType.Members || uvTreeItem.Object == ObjectType.Attribute || uvTreeItem.Object == ObjectType.Attributes)
                                {
                                    this.InitializeContextMenu(this.cxmnuSourceOverwriteValues, ContextMenuType.None, uvTreeItem,
                                        MigrateActionType.OverwriteValues, true, this._sourceConnection.Name, this._destinationConnection.Name);
                                }
                            }

                            if (uvTreeItem.CanDeleteFromSourceConnection)
                            {
                                this.InitializeContextMenu(this.cxmnuSourceDelete, ContextMenuType.None, uvTreeItem,
                                    MigrateActionType.Delete, true, this._sourceConnection.Name, this._destinationConnection.Name);
                            }
                        }
                    }
                }
                else
                {
                    uvMnu.Visibility = Visibility.Collapsed;
                }
            }

            // Refreshing the items makes the new visibility and headers appear in the opened menu.
            this.mnuObject.Items.Refresh();
        }

        /// <summary>
        /// A double click on a leaf row shows its details, while on a container row it toggles
        /// expansion; single clicks pass through.
        /// </summary>
        private void connectionObjects_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                TreeItem treeItem = TreeListView.SelectedItem as TreeItem;

                if (treeItem != null)
                {
                    // A leaf has no children, is not a Parent group and is not a Folder.
                    if (treeItem.TreeItems.Count == 0 && treeItem.Group != GroupType.Parent && treeItem.Object != ObjectType.Folder)
                    {
                        //If we haven't already compared it yet let's do it first and then show results.
                        if (string.IsNullOrEmpty(treeItem.SourceContent) && string.IsNullOrEmpty(treeItem.DestinationContent))
                        {
                            // A compare runs first only when neither side has content yet, so the
                            // details have something to show.
                            this.Compare(treeItem, SelectionType.Highlighted); 
                        }

                        this.ViewCompareResultDetails(treeItem, ESObjects.OutputFormat.Json);
                    }
                    else
                    {
                        //We want to double-click an expandable tree item.
                        TreeListViewRow row = TreeListView.ItemContainerGenerator.ContainerFromItem(treeItem) as TreeListViewRow;

                        // ContainerFromItem gives null for a row that has not been generated, and
                        // then the double click does nothing.
                        if (row != null)
                        {
                            if (row.IsExpanded)
                            {
                                this.TreeListView.CollapseHierarchyItem(treeItem);
                            }
                            else
                            {
                                this.TreeListView.ExpandHierarchyItem(treeItem);
                            }
                        }
                    }
                }

                // Marked handled only for double clicks, so single clicks still reach the list's
                // own selection handling.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds a label for a migrate action and shows the menu item only when a label results.
        /// Returns whether the item was shown; the callers here ignore the result.
        /// </summary>
        private bool InitializeContextMenu(Telerik.Windows.Controls.RadMenuItem cxmnu, ContextMenuType contextMenuType, TreeItem treeItem, MigrateActionType migrateAction, bool toSource, string sourceName, string destinationName)
        {
            string menuText = string.Empty;
            // The action's enum description is used as a format string, so a "{0}" in it is
            // replaced by the item name.
            string menuHeader = string.Format(migrateAction.GetEnumDescription(), treeItem.Name);

            //These context menu items only apply to the tree item that was clicked on.
            //It is only applicable for the Checked menu if there are checked items.
            if (contextMenuType == ContextMenuType.None && migrateAction != MigrateActionType.OverwriteValues && migrateAction != MigrateActionType.CopyValues)
            {
                // With ContextMenuType.None and a non-value action, the item name is appended.
                // Value actions get a label only on Attributes or Attribute rows, using the header
                // alone; for any other row no branch matches, and the item stays hidden. All needs
                // more than one item across both connections, and Checked needs at least one
                // checked item.
                menuText = menuHeader + " " + treeItem.Name;
            }
            else if ((migrateAction == MigrateActionType.OverwriteValues || migrateAction == MigrateActionType.CopyValues) && (treeItem.Object == ObjectType.Attributes || treeItem.Object == ObjectType.Attribute))
            {
                //These menu options don't appear unless we have all attributes or on an individual attribute level.
                menuText = menuHeader;
            }
            else if (contextMenuType == ContextMenuType.All && treeItem.GetTreeItemCountBothConnections() > 1)
            {
                //Only if we have more than this parent in the tree will we make it a possibility to perform this action.
                menuText = menuHeader + " " + treeItem.Name;
            }
            else if(contextMenuType == ContextMenuType.Checked && treeItem.GetTreeItemCountBothConnections(SelectionType.Checked) > 0)
            {
                //Only if we have checked items will we make it a possibility to perform this action.
                menuText = menuHeader + " Checked Objects";
            }

            // The suffix names the target connection, which is the source when toSource is true
            // and the destination otherwise.
            if (!string.IsNullOrEmpty(menuText))
            {
                switch (migrateAction)
                {
                    case MigrateActionType.Copy:
                        // Copying item Sales to a destination named Prod gives the label followed
                        // by " to Prod".
                        menuText = string.Format("{0} to {1}", menuText, (toSource ? sourceName : destinationName));
                        break;
                    case MigrateActionType.Overwrite:
                        menuText = menuText + " on " + (toSource ? sourceName : destinationName);
                        break;
                    case MigrateActionType.CopyValues:
                    case MigrateActionType.OverwriteValues:
                        // The item literally named "Attributes" reads "for all attributes"; an
                        // attribute Color reads "for attribute Color", each followed by " to " and
                        // the target.
                        menuText = menuText + " for " + (treeItem.Name == "Attributes" ? "all attributes" : "attribute " + treeItem.Name) + " to " + (toSource ? sourceName : destinationName);
                        break;
                    case MigrateActionType.Delete:
                        // For Delete, the target connection follows "from".
                        menuText = menuText + " from " + (toSource ? sourceName : destinationName);
                        break;
                }
            }
            
            if (!string.IsNullOrEmpty(menuText))
            {
                this.ShowMenuItem(cxmnu, menuText);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Makes a menu item visible and, when text is given, sets its header first.
        /// </summary>
        void ShowMenuItem(Telerik.Windows.Controls.RadMenuItem cxmnu, string text = "")
        {
            if (!string.IsNullOrEmpty(text))
            {
                //For some reason, you can't set the header of these shared menu items on the fly.
                //It requires its template to be reloaded for it to show the updated header.
                if (cxmnu == this.cxmnuSourceConnectionHeader)
                {
                    // The two connection headers show their text through a TextBlock named "Hdr"
                    // in their template. If the template has no such element, the old text stays
                    // but the item is still shown.
                    TextBlock txt = (TextBlock)cxmnuSourceConnectionHeader.Template.FindName("Hdr", cxmnuSourceConnectionHeader);

                    if (txt != null)
                    {
                        txt.Text = text;
                    }
                }
                else if (cxmnu == this.cxmnuDestinationConnectionHeader)
                {
                    TextBlock txt = (TextBlock)cxmnuDestinationConnectionHeader.Template.FindName("Hdr", cxmnuDestinationConnectionHeader);

                    if (txt != null)
                    {
                        txt.Text = text;
                    }
                }
                else
                {
                    // Other items get a new TextBlock each time, which replaces the earlier
                    // header.
                    cxmnu.Header = new TextBlock(new Run(text));
                }
            }

            cxmnu.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A null item is ignored. Checking skips items that IsTreeItemFiltered reports, while
        /// unchecking always applies, so filtered items can be cleared but never set.
        /// </summary>
        void CheckTreeItem(TreeItem treeItem, bool value)
        {
            if (treeItem != null)
            {
                if (value)
                {
                    if (!this.IsTreeItemFiltered(treeItem))
                    {
                        treeItem.Checked = value;
                    }
                }
                else
                {
                    treeItem.Checked = false;
                }
            }
        }

        /// <summary>
        /// The item is set before its children. A filtered item is left unchanged while its
        /// children are still visited.
        /// </summary>
        void CheckTreeItemAndAllChildren(TreeItem treeItem, bool value)
        {
            CheckTreeItem(treeItem, value);

            // The null check comes after CheckTreeItem because that call already ignores null.
            if (treeItem == null)
            {
                return;
            }

            foreach (TreeItem childTreeItem in treeItem.TreeItems)
            {
                CheckTreeItemAndAllChildren(childTreeItem, value);
            }
        }

        /// <summary>
        /// Rebuilds the tri-state of the item's parent from all of its children and then repeats
        /// one level higher, up to the root, even when a parent was left unchanged. A null item or
        /// a root item stops the walk. A parent with no children sets no flag and keeps its state.
        /// </summary>
        void CheckTreeItemParentRecursive(TreeItem treeItem)
        {
            bool checkParent = false;
            bool foundTreeItemChecked = false;
            bool foundTreeItemUnChecked = false;

            TreeItem uvParentTreeItem = treeItem == null ? null : treeItem.ParentTreeItem;

            if (uvParentTreeItem != null)
            {
                foreach (TreeItem childTreeItem in uvParentTreeItem.TreeItems)
                {
                    // A child that is itself indeterminate makes the parent indeterminate.
                    if (childTreeItem.Checked == null)
                    {
                        #region Parent Null

                        checkParent = true;

                        #endregion Parent Null
                    }
                    else if (childTreeItem.Checked == true)
                    {
                        #region Parent Checked

                        // With children [true, false] both flags end up set and the parent becomes
                        // null, whichever child comes first.
                        foundTreeItemChecked = true;

                        if (foundTreeItemUnChecked)
                        {
                            //If we found an unchecked item and a checked item, our parent needs to be a null.
                            checkParent = true;
                        }

                        #endregion Parent Checked
                    }
                    else if (childTreeItem.Checked == false)
                    {
                        #region Parent UnChecked

                        foundTreeItemUnChecked = true;

                        if (foundTreeItemChecked)
                        {
                            //If we found an checked item and a unchecked item, our parent needs to be a null.
                            checkParent = true;
                        }

                        #endregion Parent UnChecked
                    }
                }

                // A Cube or Hierarchy parent that is already checked stays checked. A cube also
                // keeps its state when the pass comes up from its Dimensions child.
                bool changeParentStatus = ((uvParentTreeItem.Object == ObjectType.Cube || uvParentTreeItem.Object == ObjectType.Hierarchy) && uvParentTreeItem.Checked == true) ||
                    (uvParentTreeItem.Object == ObjectType.Cube && treeItem.Object == ObjectType.Dimensions);

                if (!changeParentStatus)
                {
                    if (checkParent)
                    {
                        // Hierarchy and Folder parents are the only ones that can turn a mixed
                        // state into true.
                        if (uvParentTreeItem.Object == ObjectType.Hierarchy || uvParentTreeItem.Object == ObjectType.Folder)
                        {
                            // A parent missing a server on either side becomes true instead of
                            // null.
                            if ((uvParentTreeItem.DestinationServer == null || uvParentTreeItem.SourceServer == null))
                            {
                                //This can no longer be a parent. It must be a single child.
                                uvParentTreeItem.Checked = true;
                            }
                            else
                            {
                                //This can still be a parent ex. source -> destination updates.
                                uvParentTreeItem.Checked = null;
                            }
                        }
                        else
                        {
                            // Every other parent with mixed or indeterminate children becomes
                            // null.
                            uvParentTreeItem.Checked = null;
                        }
                    }
                    else if (foundTreeItemUnChecked)
                    {
                        // Reached only with no checked or null child: children [false, false] make
                        // the parent false.
                        uvParentTreeItem.Checked = false;
                    }
                    else if (foundTreeItemChecked)
                    {
                        // All children true makes the parent true.
                        uvParentTreeItem.Checked = true;
                    }
                }

                //Keep checking up the tree.
                CheckTreeItemParentRecursive(uvParentTreeItem);
            }
        }        
    }
}
