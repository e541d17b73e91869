/*
 * Lets the main window mark tree items for migration, save and reload checkbox selections, and run
 * a background comparison of two connections. Each context-menu handler tags the clicked item and
 * a filtered set of its descendants through SetSelectedTreeItemMigrateActions, then hands the
 * item, a connection pair ordered by direction, the count and the warnings to MigrateTreeItem.
 * Selections are the whole _allObjectsTreeItem tree written with DataContractSerializer to a .sel
 * file; loading matches each stored node to a live node by name, object type and ancestry and
 * copies only Checked. Compare runs CompareBackground on a BackgroundWorker behind a modal
 * progress window, sharing _treeItemSelection, _tasks and _progressWindow with it and with
 * CompareCompleted.
 */
using RenneNia;
using ESObjects;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Telerik.Windows.Controls;
using RendaTro.Properties;

namespace RendaTro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Tags the clicked item and the qualifying items from selectedTreeItems with one migrate
        /// action, and returns how many items were tagged. toSource true means the source side is
        /// the side being changed, and the menu handlers then pass the destination connection
        /// first. SelectedTreeItems is rebuilt from scratch on every call, so entries from an
        /// earlier call never remain. Example: a non-parent item with three qualifying descendants,
        /// two of them checked, and checkedOnly true gives 1 + 2 = 3.
        /// </summary>
        private static int SetSelectedTreeItemMigrateActions(ref TreeItem treeItem,
            MigrateActionType migrateAction,
            bool toSource,
            List<TreeItem> selectedTreeItems,
            bool checkedOnly,
            out List<string> migrateWarnings)
        {
            // Starts empty so that, when the item fails its side test, the loops below run zero
            // times and the method returns 0.
            treeItem.SelectedTreeItems = new List<TreeItem>();
            int count = 0;
            // Warnings from the clicked item replace this list; warnings from descendants are
            // appended. A Parent group item adds none of its own.
            migrateWarnings = new List<string>();

            // Only Delete and the four copy and overwrite actions are handled. Any other action
            // tags nothing and returns 0 with an empty warning list.
            switch (migrateAction)
            {
                case MigrateActionType.Delete:
                    // Deleting needs the item to exist on the side being changed: the destination
                    // status when toSource is false, and the source status when it is true.
                    if ((toSource == false && treeItem.DestinationStatus != ComparisonConnectionStatus.None)
                        || (toSource == true && treeItem.SourceStatus != ComparisonConnectionStatus.None))
                    {
                        // Parent group items are not tagged themselves, but their qualifying
                        // descendants still are.
                        if (treeItem.Group != GroupType.Parent)
                        {
                            count++;
                            migrateWarnings = treeItem.SetMigrateAction(migrateAction, toSource,
                                MigrateActionSetterType.ContextMenuMigrate);
                        }

                        // Descendants are filtered by the same side test as the clicked item, so
                        // only those present where the delete happens are collected.
                        if (toSource == true)
                        {
                            // List.FindAll returns a new list that can be empty, so an item with
                            // no matching descendants simply adds nothing.
                            List<TreeItem> sourceTreeItems = selectedTreeItems.FindAll(selectedTreeItem => selectedTreeItem.SourceStatus != ComparisonConnectionStatus.None);
                            if (sourceTreeItems != null)
                            {
                                if (checkedOnly == true)
                                {
                                    // With checkedOnly, descendants must also be checked. The
                                    // clicked item itself is tagged whether it is checked or not.
                                    treeItem.SelectedTreeItems.AddRange(sourceTreeItems.FindAll(sourceTreeItem => sourceTreeItem.Checked == true));
                                }
                                else
                                {
                                    treeItem.SelectedTreeItems.AddRange(sourceTreeItems);
                                }
                            }
                        }
                        else if (toSource == false)
                        {
                            List<TreeItem> destinationTreeItems = selectedTreeItems.FindAll(selectedTreeItem => selectedTreeItem.DestinationStatus != ComparisonConnectionStatus.None);
                            if (destinationTreeItems != null)
                            {
                                if (checkedOnly == true)
                                {
                                    treeItem.SelectedTreeItems.AddRange(destinationTreeItems.FindAll(destinationTreeItem => destinationTreeItem.Checked == true));
                                }
                                else
                                {
                                    treeItem.SelectedTreeItems.AddRange(destinationTreeItems);
                                }
                            }
                        }
                    }

                    // Every collected descendant counts once and gets the same action and setter
                    // type as the clicked item.
                    foreach (TreeItem childTreeItem in treeItem.SelectedTreeItems)
                    {
                        count++;
                        migrateWarnings.AddRange(childTreeItem.SetMigrateAction(migrateAction, toSource,
                            MigrateActionSetterType.ContextMenuMigrate));
                    }
                    break;

                // The four copy and overwrite actions share one path. They differ from Delete in
                // testing the side the data comes from, not the side being changed.
                case MigrateActionType.Copy:
                case MigrateActionType.CopyValues:
                case MigrateActionType.Overwrite:
                case MigrateActionType.OverwriteValues:
                    // If object is view data, the user can do right click
                    // overwrite/copy if the data is exists either in source
                    // or destination.
                    if (treeItem.Object == ObjectType.ViewData
                        || (toSource == false && treeItem.SourceStatus != ComparisonConnectionStatus.None)
                        || (toSource == true && treeItem.DestinationStatus != ComparisonConnectionStatus.None))
                    {
                        // For a non-parent item, MigrateAction is assigned directly and
                        // SetMigrateAction is also called with the same action.
                        if (treeItem.Group != GroupType.Parent)
                        {
                            treeItem.MigrateAction = migrateAction;
                            count++;
                            migrateWarnings = treeItem.SetMigrateAction(migrateAction, toSource,
                                MigrateActionSetterType.ContextMenuMigrate);
                        }

                        // When the source is being changed, the data comes from the destination.
                        // Descendants therefore need a destination status, which is the reverse of
                        // the Delete branch.
                        if (toSource == true)
                        {
                            List<TreeItem> destinationTreeItems = selectedTreeItems.FindAll(selectedTreeItem => selectedTreeItem.DestinationStatus != ComparisonConnectionStatus.None);
                            if (checkedOnly == true)
                            {
                                treeItem.SelectedTreeItems.AddRange(destinationTreeItems.FindAll(destinationTreeItem => destinationTreeItem.Checked == true));
                            }
                            else
                            {
                                treeItem.SelectedTreeItems.AddRange(destinationTreeItems);
                            }
                        }
                        else if (toSource == false)
                        {
                            // When the destination is being changed, descendants must exist in the
                            // source to have anything to copy.
                            List<TreeItem> sourceTreeItems = selectedTreeItems.FindAll(selectedTreeItem => selectedTreeItem.SourceStatus != ComparisonConnectionStatus.None);
                            if (checkedOnly == true)
                            {
                                treeItem.SelectedTreeItems.AddRange(sourceTreeItems.FindAll(sourceTreeItem => sourceTreeItem.Checked == true));
                            }
                            else
                            {
                                treeItem.SelectedTreeItems.AddRange(sourceTreeItems);
                            }
                        }
                    }

                    // Counting and tagging follow the Delete branch: each collected descendant
                    // adds one to the count and contributes its warnings.
                    foreach (TreeItem childTreeItem in treeItem.SelectedTreeItems)
                    {
                        count++;
                        MigrateActionType childTreeItemAction = migrateAction;
                        migrateWarnings.AddRange(childTreeItem.SetMigrateAction(childTreeItemAction, toSource,
                            MigrateActionSetterType.ContextMenuMigrate));
                    }
                    break;
            }

            // Includes the clicked item only when it passed the side test and is not a Parent
            // group.
            return count;
        }

        /// <summary>
        /// Forces CopyValues on attribute items within the item's SelectedTreeItems. It assigns
        /// MigrateAction directly, without SetMigrateAction, so it produces no warnings.
        /// </summary>
        private void UpdateAttributeItems (TreeItem treeItem)
        {
            if (treeItem.SelectedTreeItems != null)
            {
                foreach(TreeItem selectedTreeItem in treeItem.SelectedTreeItems)
                {
                    // An Attributes container is not changed itself; only its direct child items
                    // are set, not deeper levels.
                    if (selectedTreeItem.Object == ObjectType.Attributes)
                    {
                        if (selectedTreeItem.TreeItems != null)
                        {
                            foreach (TreeItem selectedTreeItemAttribute in selectedTreeItem.TreeItems)
                            {
                                selectedTreeItemAttribute.MigrateAction = MigrateActionType.CopyValues;
                            }
                        }
                    }

                    // A single Attribute entry in the selection is set directly.
                    if (selectedTreeItem.Object == ObjectType.Attribute)
                    {
                        selectedTreeItem.MigrateAction = MigrateActionType.CopyValues;
                    }
                }
            }
        }

        // Click Events

        private void btnMigrate_Click(Object sender, RoutedEventArgs e)
        {
            // Requires the tree to show items and the all-objects root to have at least one child,
            // which is true only after the connection objects have been loaded.
            if (this.TreeListView.HasItems
                && _allObjectsTreeItem != null
                && _allObjectsTreeItem.TreeItems != null
                && _allObjectsTreeItem.TreeItems.Count > 0)
            {

                // Checked items take priority over the highlighted row. With neither, the dialog
                // opens with no item and SelectionType.None.
                if (_allObjectsTreeItem.HasCheckedItems)
                {
                    DisplayMigrateDialog(null, SelectionType.Checked);
                }
                else if (this.TreeListView.SelectedItem != null)
                {
                    DisplayMigrateDialog(this.TreeListView.SelectedItem as TreeItem, SelectionType.None);
                }
                else
                {
                    DisplayMigrateDialog(null, SelectionType.None);
                }

            }
            else
            {
                // Nothing is migrated here; the message tells the user what has to be loaded
                // first.
                MessageBox.Show("To perform a migration, you must first select a Source and Destination connection and load the connection objects", "Migrate");
            }
        }

        private void btnMigrate_DropDownOpening(Object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Copies the clicked item into the destination. Of the destination copy and overwrite
        /// handlers, this is the only one that passes true as the third argument of
        /// GetChildTreeItemsAll.
        /// </summary>
        private void cxmnuDestinationCopy_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem treeItem = this.GetClickedTreeItem(sender);

            if (treeItem != null)
            {
                List<string> migrateWarnings;

                var migrateAction = MigrateActionType.Copy;

                // toSource false selects the destination as the side being changed, and the
                // descendants gathered are checked against the source status.
                int count = RendaTro.MainWindow.SetSelectedTreeItemMigrateActions(
                    ref treeItem,
                    migrateAction,
                    false,
                    GetChildTreeItemsAll(treeItem, MigrateActionType.Ignore, true),
                    false,
                    out migrateWarnings);

                // The source connection goes first and the destination second, matching the
                // direction chosen above.
                MigrateTreeItem(treeItem, _sourceConnection, _destinationConnection, migrateAction, SelectionType.Selected, count, migrateWarnings);
            }
        }

        private void cxmnuDestinationCopyValues_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem treeItem = this.GetClickedTreeItem(sender);

            if (treeItem != null)
            {
                List<string> migrateWarnings;

                var migrateAction = MigrateActionType.CopyValues;

                // Attribute items and Attributes containers are tagged OverwriteValues instead of
                // CopyValues. The adjusted action is also the one passed to MigrateTreeItem.
                if (treeItem.Object == ObjectType.Attribute || treeItem.Object == ObjectType.Attributes)
                {
                    migrateAction = MigrateActionType.OverwriteValues;
                }

                int count = RendaTro.MainWindow.SetSelectedTreeItemMigrateActions(
                    ref treeItem,
                    migrateAction,
                    false,
                    GetChildTreeItemsAll(treeItem, MigrateActionType.Ignore, false),
                    false,
                    out migrateWarnings);

                MigrateTreeItem(treeItem, _sourceConnection, _destinationConnection, migrateAction, SelectionType.Selected, count, migrateWarnings);
            }
        }

        private void cxmnuDestinationOverwrite_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem treeItem = this.GetClickedTreeItem(sender);

            if (treeItem != null)
            {
                List<string> migrateWarnings;

                int count = RendaTro.MainWindow.SetSelectedTreeItemMigrateActions(
                    ref treeItem,
                    MigrateActionType.Overwrite,
                    false,
                    GetChildTreeItemsAll(treeItem, MigrateActionType.Ignore, false),
                    false,
                    out migrateWarnings);

                MigrateTreeItem(treeItem, _sourceConnection, _destinationConnection, MigrateActionType.Overwrite, SelectionType.Selected, count, migrateWarnings);
            }
        }

        private void cxmnuDestinationOverwriteValues_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem treeItem = this.GetClickedTreeItem(sender);

            if (treeItem != null)
            {
                List<string> migrateWarnings;

                int count = RendaTro.MainWindow.SetSelectedTreeItemMigrateActions(
                    ref treeItem,
                    MigrateActionType.OverwriteValues,
                    false,
                    GetChildTreeItemsAll(treeItem, MigrateActionType.Ignore, false),
                    false,
                    out migrateWarnings);

                MigrateTreeItem(treeItem, _sourceConnection, _destinationConnection, MigrateActionType.OverwriteValues, SelectionType.Selected, count, migrateWarnings);
            }
        }

        private void cxmnuDestinationDelete_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem treeItem = this.GetClickedTreeItem(sender);

            if (treeItem != null)
            {
                List<string> migrateWarnings;

                int count = RendaTro.MainWindow.SetSelectedTreeItemMigrateActions(
                    ref treeItem,
                    MigrateActionType.Delete,
                    false,
                    GetChildTreeItemsAll(treeItem, MigrateActionType.Delete, true),
                    false,
                    out migrateWarnings);

                // Delete passes null in place of the other connection. Only the connection being
                // deleted from is supplied.
                MigrateTreeItem(treeItem, null, _destinationConnection, MigrateActionType.Delete, SelectionType.Selected, count, migrateWarnings);
            }
        }

        /// <summary>
        /// Same as the plain destination delete, except that checkedOnly is true: only checked
        /// descendants are tagged with the clicked item. GetChildTreeItemsAll gets false here
        /// instead of true.
        /// </summary>
        private void cxmnuDestinationDeleteChecked_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem treeItem = this.GetClickedTreeItem(sender);

            if (treeItem != null)
            {
                List<string> migrateWarnings;

                int count = RendaTro.MainWindow.SetSelectedTreeItemMigrateActions(
                    ref treeItem,
                    MigrateActionType.Delete,
                    false,
                    GetChildTreeItemsAll(treeItem, MigrateActionType.Delete, false),
                    true,
                    out migrateWarnings);

                MigrateTreeItem(treeItem, null, _destinationConnection, MigrateActionType.Delete, SelectionType.Selected, count, migrateWarnings);
            }
        }

        /// <summary>
        /// Source-side handlers pass toSource true and hand MigrateTreeItem the destination
        /// connection first and the source second, which is the reverse of the destination
        /// handlers.
        /// </summary>
        private void cxmnuSourceCopy_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem treeItem = this.GetClickedTreeItem(sender);

            if (treeItem != null)
            {
                List<string> migrateWarnings;

                var migrateAction = MigrateActionType.Copy;

                int count = RendaTro.MainWindow.SetSelectedTreeItemMigrateActions(
                    ref treeItem,
                    migrateAction,
                    true,
                    GetChildTreeItemsAll(treeItem, MigrateActionType.Ignore, false),
                    false,
                    out migrateWarnings);

                MigrateTreeItem(treeItem, _destinationConnection, _sourceConnection, migrateAction, SelectionType.Selected, count, migrateWarnings);
            }
        }

        /// <summary>
        /// Despite its name, this handler tags CopyValues, or OverwriteValues for attribute items.
        /// checkedOnly is true, so only checked descendants join the clicked item.
        /// </summary>
        private void cxmnuSourceCopyChecked_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem treeItem = this.GetClickedTreeItem(sender);
            if (treeItem != null)
            {
                List<string> migrateWarnings;

                var migrateAction = MigrateActionType.CopyValues;

                if (treeItem.Object == ObjectType.Attribute || treeItem.Object == ObjectType.Attributes)
                {
                    migrateAction = MigrateActionType.OverwriteValues;
                }

                int count = RendaTro.MainWindow.SetSelectedTreeItemMigrateActions(
                    ref treeItem,
                    migrateAction,
                    true,
                    GetChildTreeItemsAll(treeItem, MigrateActionType.Ignore, false),
                    true,
                    out migrateWarnings);

                MigrateTreeItem(treeItem, _destinationConnection, _sourceConnection, migrateAction, SelectionType.Selected, count, migrateWarnings);
            }
        }

        private void cxmnuSourceCopyValues_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem treeItem = this.GetClickedTreeItem(sender);
            if (treeItem != null)
            {
                List<string> migrateWarnings;

                var migrateAction = MigrateActionType.CopyValues;

                int count = RendaTro.MainWindow.SetSelectedTreeItemMigrateActions(
                    ref treeItem,
                    migrateAction,
                    true,
                    GetChildTreeItemsAll(treeItem, MigrateActionType.Ignore, false),
                    false,
                    out migrateWarnings);

                MigrateTreeItem(treeItem, _destinationConnection, _sourceConnection, migrateAction, SelectionType.Selected, count, migrateWarnings);
            }
        }

        private void cxmnuSourceOverwrite_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem treeItem = this.GetClickedTreeItem(sender);
            if (treeItem != null)
            {
                List<string> migrateWarnings;

                int count = RendaTro.MainWindow.SetSelectedTreeItemMigrateActions(
                    ref treeItem,
                    MigrateActionType.Overwrite,
                    true,
                    GetChildTreeItemsAll(treeItem, MigrateActionType.Ignore, false),
                    false,
                    out migrateWarnings);

                MigrateTreeItem(treeItem, _destinationConnection, _sourceConnection, MigrateActionType.Overwrite, SelectionType.Selected, count, migrateWarnings);
            }
        }

        private void cxmnuSourceOverwriteValues_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem treeItem = this.GetClickedTreeItem(sender);
            if (treeItem != null)
            {
                List<string> migrateWarnings;

                int count = RendaTro.MainWindow.SetSelectedTreeItemMigrateActions(
                    ref treeItem,
                    MigrateActionType.OverwriteValues,
                    true,
                    GetChildTreeItemsAll(treeItem, MigrateActionType.Ignore, false),
                    false,
                    out migrateWarnings);

                MigrateTreeItem(treeItem, _destinationConnection, _sourceConnection, MigrateActionType.OverwriteValues, SelectionType.Selected, count, migrateWarnings);
            }
        }

        /// <summary>
        /// Deleting from the source checks the source status, and MigrateTreeItem receives null
        /// plus the source connection.
        /// </summary>
        private void cxmnuSourceDelete_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem treeItem = this.GetClickedTreeItem(sender);
            if (treeItem != null)
            {
                List<string> migrateWarnings;

                int count = RendaTro.MainWindow.SetSelectedTreeItemMigrateActions(
                    ref treeItem,
                    MigrateActionType.Delete,
                    true,
                    GetChildTreeItemsAll(treeItem, MigrateActionType.Delete, false),
                    false,
                    out migrateWarnings);

                MigrateTreeItem(treeItem, null, _sourceConnection, MigrateActionType.Delete, SelectionType.Selected, count, migrateWarnings);
            }
        }

        /// <summary>
        /// Differs from the plain source delete only in checkedOnly being true.
        /// </summary>
        private void cxmnuSourceDeleteChecked_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem treeItem = this.GetClickedTreeItem(sender);
            if (treeItem != null)
            {
                List<string> migrateWarnings;

                int count = RendaTro.MainWindow.SetSelectedTreeItemMigrateActions(
                    ref treeItem,
                    MigrateActionType.Delete,
                    true,
                    GetChildTreeItemsAll(treeItem, MigrateActionType.Delete, false),
                    true,
                    out migrateWarnings);

                MigrateTreeItem(treeItem, null, _sourceConnection, MigrateActionType.Delete, SelectionType.Selected, count, migrateWarnings);
            }
        }

        /// <summary>
        /// Opens the migrate dialog for just the clicked item, marked Highlighted, and tags nothing
        /// itself.
        /// </summary>
        private void cxmnuSourceMigrate_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            TreeItem treeItem = this.GetClickedTreeItem(sender);
            if (treeItem != null)
            {
                DisplayMigrateDialog(treeItem, SelectionType.Highlighted);
            }
        }

        /// <summary>
        /// Reuses the toolbar logic, so checked items still take priority over the highlighted row.
        /// </summary>
        private void mnuMigrateChecked_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            btnMigrate_Click(sender, e);
        }

        private void btnSelection_Click(Object sender, RoutedEventArgs e)
        {
            // Empty arguments make SaveSelections always show its file dialog.
            SaveSelections("", "");
        }

        private void mnuLoadSelections_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            try
            {
                // The selection menu is hidden while loading and shown again in the finally block,
                // even if the dialog is cancelled or the load fails.
                mnuSelection.Visibility = Visibility.Collapsed;

                if (_allObjectsTreeItem != null &&
                    _allObjectsTreeItem.TreeItems != null)
                {
                    // A load is offered only once the live tree exists, since every stored node is
                    // mapped onto it.
                    Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                    openFileDialog.DefaultExt = ".sel";
                    openFileDialog.Filter = "RendaTro Selections (.sel)|*.sel";

                    if (openFileDialog.ShowDialog() == true)
                    {
                        var filename = openFileDialog.FileName;
                        try
                        {
                            if (String.IsNullOrEmpty(filename))
                            {
                                MessageBox.Show("You must specify a file to load.", "Error");
                            }
                            else
                            {
                                // FileMode.Open throws if the file is missing. The outer catch
                                // logs that error and shows it.
                                using (FileStream stream = new FileStream(filename, FileMode.Open))
                                {
                                    try
                                    {
                                        DataContractSerializer serializer =
                                            new DataContractSerializer(typeof(TreeItem));
                                        // The stored root is read as a TreeItem. A file with any
                                        // other root type throws here, and the wrapped error
                                        // reaches the outer catch.
                                        TreeItem treeItem = (TreeItem)serializer.ReadObject(stream);

                                        LoadSelections(treeItem);
                                    }
                                    catch (Exception exception)
                                    {
                                        Log.WriteToErrorLog(exception, null, EventLogEntryType.Error);
                                        // The error is logged here and logged again by the outer
                                        // catch, which shows the message built from this wrapper.
                                        throw new Exception("Error occurred while loading selections.", exception);
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            Log.WriteToErrorLog(exception, null, EventLogEntryType.Error);
                            MessageBox.Show(Utils.GetExceptionMessage(exception), "Error");
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including when no tree is loaded and nothing else
                // happens.
                mnuSelection.Visibility = Visibility.Visible;
            }
        }

        private void mnuSaveSelections_Click(Object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            SaveSelections("", "");
        }

        private void ChangeItemSelectionsRecursive(SortedObservableCollection<TreeItem> treeItems, bool selected)
        {
            // Sets Checked depth-first on every item and on all of its descendants. Only child
            // collections are tested for null, so the collection passed in must not be null.
            foreach (TreeItem childTreeItem in treeItems)
            {
                childTreeItem.Checked = selected;

                if (childTreeItem.TreeItems != null)
                {
                    ChangeItemSelectionsRecursive(childTreeItem.TreeItems, selected);
                }
            }
        }

        /// <summary>
        /// This method returns the TreeItem in the specified treeItems
        /// that matches TreeItem in tree in allTreeItems
        /// This is preferred over altering the 'Checked' state of the TreeItem in the TreeView
        /// because each check sets off a property change of a TreeItem or its children
        /// This method does not alter the checked state anywhere.
        /// </summary>
        /// <param name="treeItemToFind"></param>
        /// <param name="treeItems"></param>
        /// <returns></returns>
        private TreeItem FindTreeItemRecursive(TreeItem treeItemToFind, SortedObservableCollection<TreeItem> treeItems)
        {
            // Stays null when nothing matches, and the callers treat null as no match.
            TreeItem foundTreeItem = null;
            foreach (TreeItem treeItem in treeItems)
            {   
                // A name match is only a candidate. The object type and the parents decide whether
                // it is the same item.
                if (treeItemToFind.Name == treeItem.Name)
                {   
                    if (treeItemToFind.Object == treeItem.Object)
                    {
                        // The following checks are done due to the fact that there 
                        // can be two objects with the same 'Name' and 'Object' as the specified
                        // checked TreeItem. To ensure we match the correct item in the TreeView, we also check the parent 
                        // and parent object name to relate one to the other in addition to the Name and Object values.
                        // Items to note:
                        // Applications needs the parent object and parent object name to match (since the can be app folders)
                        // Views, ViewDatas and Subsets also need the grandparent object and name to match.

                        if (treeItemToFind.ParentTreeItem == null && treeItem.ParentTreeItem == null)
                        {
                            // Two items with no parent match on name and type alone, which covers
                            // nodes directly under the root of both trees.
                            foundTreeItem = treeItem;
                            break;
                        }
                        else if(treeItemToFind.ParentTreeItem != null && treeItem.ParentTreeItem != null &&
                            treeItemToFind.ParentTreeItem.Object == treeItem.ParentTreeItem.Object
                            && treeItemToFind.ParentTreeItem.Name == treeItem.ParentTreeItem.Name)
                        {
                            // For applications whose parents match, the application type must also
                            // agree before the candidate is accepted.
                            if (treeItemToFind.Object == ObjectType.Application)
                            {
                                if (treeItemToFind.ApplicationType == treeItem.ApplicationType)
                                {
                                    foundTreeItem = treeItem;
                                    break;
                                }
                                else
                                {
                                    // A same-named application of another type is skipped, and the
                                    // search goes on with the next sibling.
                                    continue;
                                }
                            }
                            else if (treeItemToFind.ParentTreeItem.Object == ObjectType.Views
                                || treeItemToFind.ParentTreeItem.Object == ObjectType.ViewDatas
                                || treeItemToFind.ParentTreeItem.Object == ObjectType.Subsets)
                            {
                                // Items under a Views, ViewDatas or Subsets node also need
                                // matching grandparents. Example: an item whose grandparent is
                                // named Sales does not match a same-named item, with a matching
                                // parent, whose grandparent is named Budget.
                                if(treeItemToFind.ParentTreeItem.ParentTreeItem != null && treeItem.ParentTreeItem.ParentTreeItem != null &&
                                    treeItemToFind.ParentTreeItem.ParentTreeItem.Object == treeItem.ParentTreeItem.ParentTreeItem.Object
                                    && treeItemToFind.ParentTreeItem.ParentTreeItem.Name == treeItem.ParentTreeItem.ParentTreeItem.Name)
                                {
                                    foundTreeItem = treeItem;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else 
                            {
                                // For any other type, matching name, type and parent is enough.
                                foundTreeItem = treeItem;
                                break;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // Same name but a different object type: the candidate may be an ancestor
                        // that shares the name, so the search can descend into it.
                        if (treeItemToFind.ParentTreeItem != null
                            && treeItem.TreeItems != null)
                        {
                            // The search descends only if the candidate matches one of the sought
                            // item's ancestors. It then stops at this level even when nothing is
                            // found inside.
                            if (MatchTreeItemLineageRecursive(treeItemToFind.ParentTreeItem, treeItem))
                            {
                                foundTreeItem = FindTreeItemRecursive(treeItemToFind, treeItem.TreeItems);
                                break;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                else
                {                    
                    // A candidate with a different name is searched only for a sought item that
                    // has a parent. Root-level items are matched only at the level where the
                    // search starts.
                    if (treeItemToFind.ParentTreeItem != null
                        && treeItem.TreeItems != null)
                    {
                        // Siblings are searched in turn until one subtree yields a match, so the
                        // first match in tree order wins.
                        foundTreeItem = FindTreeItemRecursive(treeItemToFind, treeItem.TreeItems);
                        if (foundTreeItem != null)
                        {
                            break;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

            }

            return foundTreeItem;
        }

        private void LoadSelections(TreeItem treeItem)
        {
            if (treeItem.Object == ObjectType.AllObjects)
            {
                // Always load the 'All' level
                treeItem.Checked = _allObjectsTreeItem.Checked;
            }

            // The stored root is not matched itself; its descendants are mapped onto the live
            // tree.
            LoadSelectionsRecursive(treeItem.TreeItems);
        }


        /// <summary>
        /// Walks the stored tree depth-first and copies each node's Checked onto its live match. A
        /// parent is handled before its children, so a child's stored state is applied after any
        /// change that the parent's assignment passes down.
        /// </summary>
        private void LoadSelectionsRecursive(SortedObservableCollection<TreeItem> treeItems)
        {
            if (treeItems != null)
            {
                foreach (TreeItem loadedTreeItem in treeItems)
                {
                   // Each lookup starts at the top of the live tree, so the cost grows with the
                   // number of stored nodes times the size of the live tree.
                   TreeItem checkedTreeItem = FindTreeItemRecursive(loadedTreeItem, _allObjectsTreeItem.TreeItems);

                    if (checkedTreeItem != null)
                    {
                        // Stored nodes with no live match are ignored, for example objects that no
                        // longer exist. Their children are still visited below.
                        checkedTreeItem.Checked = loadedTreeItem.Checked;
                    }

                    LoadSelectionsRecursive(loadedTreeItem.TreeItems);

                }
            }
        }

        /// <summary>
        /// Returns true if the given item or any of its ancestors has the same Object type and Name
        /// as treeItemToMatch. Example: with a sought item's parent chain Cube→Cubes, a candidate
        /// of type Cubes with the same name matches at the second step.
        /// </summary>
        private bool MatchTreeItemLineageRecursive(TreeItem parentTreeItemToSearch, TreeItem treeItemToMatch)
        {
            bool match = false;
            // Only type and name are compared; parents of the candidate are not checked at this
            // point.
            if (parentTreeItemToSearch.Object == treeItemToMatch.Object &&
                parentTreeItemToSearch.Name == treeItemToMatch.Name)
            {
                match = true;
            }
            else if (parentTreeItemToSearch.ParentTreeItem != null )
            {
                // Climbs one level at a time and returns false once the top of the chain is passed
                // without a match.
                match = MatchTreeItemLineageRecursive(parentTreeItemToSearch.ParentTreeItem, treeItemToMatch);
            }
           
            return match;
        }

        /// <summary>
        /// Saves the current selections to a file on disc
        /// </summary>
        private void SaveSelections(string directory = "", string filename = "")
        {
            // The selection menu is hidden for the duration and restored in finally, even when the
            // dialog is cancelled.
            try
            {
                mnuSelection.Visibility = Visibility.Collapsed;

                if (_allObjectsTreeItem != null && _allObjectsTreeItem.TreeItems != null)
                {
                    // The dialog is shown whenever either argument is empty, so both must be
                    // supplied to save without asking.
                    if (String.IsNullOrEmpty(directory) || String.IsNullOrEmpty(filename))
                    {
                        SaveFileDialog dlg = new SaveFileDialog();
                        dlg.Title = "Save Selections As";
                        dlg.DefaultExt = "sel";
                        dlg.Filter = "RendaTro Selections (*.sel)|*.sel|All Files (*.*)|(*.*)";
                        dlg.CheckFileExists = false;
                        dlg.CheckPathExists = true;

                        // An empty directory falls back to the user's Personal folder, which is
                        // also the directory checked and created below.
                        if (String.IsNullOrEmpty(directory))
                        {
                            directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        }

                        dlg.InitialDirectory = directory;

                        // Cancelling the dialog returns without writing, and finally still
                        // restores the menu.
                        if (dlg.ShowDialog() == true)
                        {
                            filename = dlg.FileName;
                        }
                        else
                        {
                            return;
                        }
                    }

                    try
                    {
                        try
                        {
                            // The existence check and creation apply to the directory variable,
                            // not to the folder of the chosen file name.
                            if (!System.IO.Directory.Exists(directory))
                            {
                                System.IO.Directory.CreateDirectory(directory);
                            }

                            // Any existing file at the chosen path is removed before it is written
                            // again.
                            if (File.Exists(filename))
                            {
                                File.Delete(filename);
                            }

                            using (FileStream stream = new FileStream(filename, FileMode.Create))
                            {
                                try
                                {
                                    DataContractSerializer serializer =
                                        new DataContractSerializer(typeof(TreeItem));
                                    // Writes the entire live tree from the all-objects root, not
                                    // just the checked items. Loading later copies only Checked
                                    // from it.
                                    serializer.WriteObject(stream, _allObjectsTreeItem);
                                    MessageBox.Show("Selections saved to \"" + filename + "\".", "Save Selections");
                                }
                                catch (Exception exception)
                                {
                                    Log.WriteToErrorLog(exception, null, EventLogEntryType.Error);
                                    // Each nested catch logs and wraps again, so one failure is
                                    // logged three times and the user sees the message of the
                                    // outermost wrapper.
                                    throw new Exception("Error occurred while saving selections.\n", exception);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            Log.WriteToErrorLog(exception, null, EventLogEntryType.Error);
                            throw new Exception("Unable to create selections.  Check filename or directory and try again", exception);
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.WriteToErrorLog(exception, null, EventLogEntryType.Error);
                        // Errors end here as a message box, so SaveSelections never throws to its
                        // callers.
                        MessageBox.Show(Utils.GetExceptionMessage(exception), "Error");
                    }
                }
            }
            finally
            {
                mnuSelection.Visibility = Visibility.Visible;
            }
        }


        private void Compare(TreeItem rootTreeItem, SelectionType treeItemSelection)
        {
            // Set before the connection checks, so an early return still leaves the new selection
            // mode in the field that CompareBackground reads.
            _treeItemSelection = treeItemSelection;

            CompareArgs compareArgs = new CompareArgs();

            // Ensure that both source and destination connections are valid
            if (_sourceConnection == null)
            {
                // Without both connections nothing starts, and no progress window or worker is
                // created.
                MessageBox.Show("Please select Source Connection");
                return;
            }
            if (_destinationConnection == null)
            {
                MessageBox.Show("Please select Destination Connection");
                return;
            }

            // The progress bar maximum counts the selected items on both connections.
            _progressWindow = new ProgressWindow(null, false);

            // Over-estimate the progress bar Maximum by a factor of 2 Source / Destination
            _progressWindow.SetProgressBarSize(rootTreeItem.GetTreeItemCountBothConnections(_treeItemSelection));

            compareArgs.SourceConnection = _sourceConnection;
            compareArgs.DestinationConnection = _destinationConnection;
            compareArgs.RootTreeItem = rootTreeItem;
            compareArgs.TreeItemSelection = _treeItemSelection;
            // Application content and private objects follow user settings, while attribute values
            // are always included.
            compareArgs.IncludeApplicationContent = Settings.Default.ApplicationContent;
            compareArgs.IncludeAttributeValues = true;
            compareArgs.IncludePrivateObjects = Settings.Default.DisplayPrivateObjects;

            // A new worker is made for each comparison. Only the completion handler and the
            // progress window refer to it after this method returns.
            BackgroundWorker _worker = new BackgroundWorker();

            _worker.DoWork += new DoWorkEventHandler(CompareBackground);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CompareCompleted);
            _worker.ProgressChanged += new ProgressChangedEventHandler(CompareProgressChanged);
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;
            // Work starts before the dialog opens. The completion event is raised on the UI
            // thread, so it cannot run until ShowDialog below starts processing messages.
            _worker.RunWorkerAsync(compareArgs);

            // Owner has to be set before the window is shown modally.
            _progressWindow.Owner = this;

            // ShowDialog blocks until the window closes. CompareCompleted closes it when the work
            // ends.
            if (_progressWindow.ShowDialog() == false)
            {
                // CancelAsync only sets CancellationPending; work stops only where the comparison
                // code checks that flag.
                _worker.CancelAsync();
            }
        }

        private void CompareBackground(object sender, DoWorkEventArgs eargs)
        {
            // Runs on the worker thread. It clears shared tracking state and then creates servers
            // for both sides based on their connection types.
            _objectsInProgress.Clear();
            Server sourceServer = null;
            Server destinationServer = null;

            // The local variable named _worker is the BackgroundWorker raising this event, and it
            // is used for progress and in the finally block.
            BackgroundWorker _worker = sender as BackgroundWorker;

            try
            {
                // Extract the arguments
                CompareArgs compareArgs = eargs.Argument as CompareArgs;

                // Every report uses percent 1 and carries the status text as user state for
                // CompareProgressChanged.
                _worker.ReportProgress(1, "Preparing for comparison");

                // Ensure the comparison is connected
                if (compareArgs.SourceConnection is TM1Connection)
                {
                    sourceServer = new TM1Server(compareArgs.SourceConnection as TM1Connection);
                    _worker.ReportProgress(1, "Connecting to " + sourceServer.Name);
                    try
                    {
                        // A live connection is opened only for TM1 connections. Snapshot and
                        // package servers are created without Connect.
                        sourceServer.Connect();
                    }
                    catch (Exception exception)
                    {
                        Log.WriteToErrorLog(exception, null, EventLogEntryType.Error);
                        // A connect failure is returned through Result as an Error, not thrown.
                        // CompareCompleted reads it only when no exception and no cancellation
                        // occurred.
                        eargs.Result = new RenneNia.Error(
                            "E-CMP-0001",
                            "Unable to connect to " + sourceServer.Name + ". " + Utils.GetExceptionMessage(exception),
                            exception);
                        // The error travels back in Result. The finally block
                        // still disconnects whatever was connected.
                        return;
                    }
                }
                // Ensure the comparison snapshot is loaded.
                else if (compareArgs.SourceConnection is SnapshotConnection)
                {
                    // Either side being a snapshot marks the whole comparison as a snapshot
                    // comparison.
                    compareArgs.IsSnapshotComparison = true;

                    // This test sits inside the SnapshotConnection branch, so a package connection
                    // gets the package server. Any other snapshot connection gets the plain
                    // snapshot server.
                    if (compareArgs.SourceConnection is MigrationPackageConnection)
                    {
                        sourceServer = new MigrationPackageServer(compareArgs.SourceConnection as MigrationPackageConnection);
                    }
                    else
                    {
                        sourceServer = new SnapshotServer(compareArgs.SourceConnection as SnapshotConnection);
                    }
                }

                // Ensure the comparison is connected
                if (compareArgs.DestinationConnection is TM1Connection)
                {
                    // The destination is handled only after the source has been set up. A source
                    // connect failure returns before any destination server is created.
                    destinationServer = new TM1Server(compareArgs.DestinationConnection as TM1Connection);
                    _worker.ReportProgress(1, "Connecting to " + destinationServer.Name);
                    try
                    {
                        destinationServer.Connect();
                    }
                    catch (Exception exception)
                    {
                        Log.WriteToErrorLog(exception, null, EventLogEntryType.Error);
                        eargs.Result = new RenneNia.Error(
                            "E-CMP-0001",
                            "Unable to connect to " + destinationServer.Name + ". " + Utils.GetExceptionMessage(exception),
                            exception);
                        // Returning here still runs finally, which disconnects a source that was
                        // already connected.
                        return;
                    }
                }
                // Ensure the comparison snapshot is loaded.
                else if (compareArgs.DestinationConnection is SnapshotConnection)
                {
                    compareArgs.IsSnapshotComparison = true;
                    if (compareArgs.DestinationConnection is MigrationPackageConnection)
                    {
                        destinationServer = new MigrationPackageServer(compareArgs.DestinationConnection as MigrationPackageConnection);
                    } 
                    else
                    {
                        destinationServer = new SnapshotServer(compareArgs.DestinationConnection as SnapshotConnection);
                    }
                }

                // A connection that is neither TM1 nor a snapshot leaves its server null here.
                compareArgs.SourceServer = sourceServer;
                compareArgs.DestinationServer = destinationServer;

                Stopwatch compareStopWatch = new Stopwatch();
                compareStopWatch.Start();

                //  Perform the comparison.
                if (_treeItemSelection == SelectionType.Highlighted) // Highlighted
                {
                    // In Highlighted mode only the clicked item is compared, and its result starts
                    // as Identical before its children are compared.
                    compareArgs.RootTreeItem.CompareResult = CompareResultType.Identical;
                    compareArgs.TreeItemSelection = _treeItemSelection;
                    compareArgs.RootTreeItem.RunAsync = Settings.Default.CompareObjectsAsync;
                    // CompareRecursive gets the worker and the event args, so it can report
                    // progress and see cancellation.
                    CompareRecursive(compareArgs.RootTreeItem, _worker, eargs, compareArgs.TreeItemSelection);
                }
                else
                {
                    // Loop each item under the All Object TreeItem.
                    // Passing the children is important here since we do not want to compare the All Objects TreeItem
                    foreach (TreeItem childTreeItem in _allObjectsTreeItem.TreeItems)
                    {
                        // Async comparison follows the user setting for each top-level child.
                        childTreeItem.RunAsync = Settings.Default.CompareObjectsAsync;
                        CompareRecursive(childTreeItem, _worker, eargs, compareArgs.TreeItemSelection);
                    }
                }

                // Blocks until every task gathered in _tasks has finished. If any task failed,
                // WaitAll throws an AggregateException, which ends DoWork and reaches
                // CompareCompleted as e.Error after finally runs.
                Task.WaitAll(_tasks.ToArray());

                compareStopWatch.Stop();

                _worker.ReportProgress(1, "Updating results");

                // Results are rolled up only after all tasks have finished, so every item's own
                // result is in place first.
                compareArgs.RootTreeItem.UpdateCompareResultsRecursive(compareArgs.TreeItemSelection);
                compareArgs.RootTreeItem.UpdateGroupCompareResults();
            }
            finally
            {
                // Clearing here means the next comparison starts with no leftover tasks, whether
                // this one succeeded, returned early or threw.
                _tasks.Clear();

                // Disconnect servers
                if (sourceServer != null && sourceServer is TM1Server)
                {
                    // Only TM1 servers are disconnected; snapshot and package servers were never
                    // connected.
                    _worker.ReportProgress(1, "Disconnecting from " + sourceServer.Name);
                    sourceServer.Disconnect();
                }

                // Disconnect servers
                if (destinationServer != null && destinationServer is TM1Server)
                {
                    _worker.ReportProgress(1, "Disconnecting from " + destinationServer.Name);
                    destinationServer.Disconnect();
                }
            }
        }

        private void CompareCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork ends in any way: normally, by early return, or by
            // exception.
            _objectsInProgress.Clear();
            _progressWindow.NextStep("Updating status");
            if (_progressWindow != null)
            {
                // Closing the window ends the ShowDialog call in Compare, which then finds it
                // already closed.
                _progressWindow.Close();
            }
            // Cleared so that a stale window is not reused by a later comparison.
            _progressWindow = null;

            // Display the CompareResult column after the compare report has completed
            itemCompareResult.IsVisible = true;

            // Display the Filter controls after the compare report has completed
            grpFilterCompareResults.Visibility = Visibility.Visible;

            // Stays empty when the comparison succeeded, so no message box appears.
            string errorString = "";
            // A thrown error is shown through its inner exception. A connect failure reported
            // through Result shows the message of the RenneNia.Error.
            if (e.Error != null && e.Error.InnerException != null)
            {
                // Only errors with an inner exception are shown. For an AggregateException from
                // Task.WaitAll this is its first inner exception.
                errorString = Utils.GetExceptionMessage(e.Error.InnerException);
            }
            else if (e.Error == null && !e.Cancelled && e.Result is RenneNia.Error)
            {
                // Result is read only when there is no error and no cancellation, because
                // RunWorkerCompletedEventArgs.Result throws in either of those cases.
                errorString = ((RenneNia.Error)e.Result).Message;
            }

            // Errors are shown after the result column and the filter controls are already
            // visible, so the tree stays usable.
            if (!string.IsNullOrEmpty(errorString))
            {
                MessageBox.Show(errorString, "Error");
            }
        }
    }
}
