/*
 * Builds and runs migrations between a source and a destination connection from the main window,
 * and flattens tree items into the lists those migrations act on. DisplayMigrateDialog checks that
 * both connections are set and picks a default scope: Highlighted, Checked or All. It then opens
 * MigrateWindow modally. MigrateTreeItem asks for confirmation, using the prompt text from
 * BuildConfirmationMessage. It then runs a fresh Migration and refreshes object statuses on
 * _allObjectsTreeItem. GetChildTreeItemsAll walks a TreeItem by its Group and Object type and
 * returns a flat list of descendants. The stored _treeItemSelection and _migrationProfile are
 * shared across calls to the dialog method.
 */
using CbtHook;
using RenneNia;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Telerik.Windows.Documents.FormatProviders.Html;
using Telerik.Windows.Documents.Model;
using Connection = RendaTro.Connection;

using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO.Packaging;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Controls;


using Telerik.Windows.Controls.RibbonView;
using System.Xml.Schema;
using System.Windows.Markup;
using System.Windows.Media.Converters;
using Window = System.Windows.Window;

using System.Security;
using System.Security.AccessControl;
using System.Timers;


namespace RendaTro
{
    public partial class MainWindow : Window
    {
        #region Public Variables
        private UserSettings _userSettings = null;
        /// <summary>
        /// Last remembered migration scope. DisplayMigrateDialog replaces it only when a non-None
        /// value is passed in. It resets it to None when the remembered scope has nothing to act
        /// on.
        /// </summary>
        private SelectionType _treeItemSelection = SelectionType.None;
        private bool? _suppressLargeViewMessages = null;
        private bool? _processLargeView = null;
        #endregion Public Variables

        #region PrivateVariables
        /// <summary>
        /// Target connection for migrations. DisplayMigrateDialog shows a message and returns
        /// without opening the dialog while this is null.
        /// </summary>
        private Connection _destinationConnection = null;
        /// <summary>
        /// Replaced with a new Migration on every DisplayMigrateDialog call. Its MigrateSelection
        /// records the scope preselected in the dialog.
        /// </summary>
        private Migration _migrationProfile;
        public Snapshot _snapshotProfile;
        #endregion PrivateVariables

        #region ribbon
        /// <summary>
        /// Opens the migrate dialog with a default scope. The priority is: Highlighted if a root
        /// item was passed in and the tree has a selection, then Checked if any item is checked,
        /// otherwise All. rootTreeItem falls back to the tree's selected item and then to the whole
        /// tree.
        /// </summary>
        private void DisplayMigrateDialog(TreeItem rootTreeItem = null, SelectionType treeItemSelection = SelectionType.None)
        {
            try
            {
                // Hides the migrate menu entry while this method runs. The finally block shows it
                // again on every exit path, including the early returns for missing connections
                // and any exception.
                mnuMigrate.Visibility = Visibility.Hidden;

                // Passing None keeps whatever scope was stored by an earlier call instead of
                // clearing it.
                if (treeItemSelection != SelectionType.None)
                {
                    this._treeItemSelection = treeItemSelection;
                }

                // Created before the connection checks, so the previous profile is discarded even
                // when the method returns early.
                _migrationProfile = new Migration(this, SelectionType.None);

                // Source connection required
                if (_sourceConnection == null)
                {
                    MessageBox.Show("Please select Source Connection");
                    return;
                }

                // Destination connection required
                if (_destinationConnection == null)
                {
                    MessageBox.Show("Please select Destination Connection");
                    return;
                }

                bool isHighlighted = false;
                bool isChecked = false;

                // Counts checked items across both connections. This count drives both whether
                // Checked is preselected and whether its radio button is enabled.
                double? itemCountChecked = _allObjectsTreeItem.GetTreeItemCountBothConnections(SelectionType.Checked, null);  //number of items checked
                if (itemCountChecked > 0)
                {
                    isChecked = true;
                }


                // Only an explicitly passed root item counts as highlighted. Falling back to the
                // tree's selected item or to the whole tree leaves isHighlighted false, so that
                // fallback never preselects Highlighted.
                if (rootTreeItem != null)
                {
                    isHighlighted = true;
                }
                else if (rootTreeItem == null && TreeListView.SelectedItem != null)
                {
                    rootTreeItem = TreeListView.SelectedItem as TreeItem;
                }
                else if (rootTreeItem == null)
                {
                    rootTreeItem = _allObjectsTreeItem;
                }

                // Drops a remembered scope that no longer applies. For example, Checked was
                // remembered but the user has since unchecked everything, so itemCountChecked is 0
                // and the scope becomes None.
                if (_treeItemSelection == SelectionType.Highlighted && TreeListView.SelectedItem == null)
                {
                    _treeItemSelection = SelectionType.None;
                }
                else if (_treeItemSelection == SelectionType.Checked && itemCountChecked == 0)
                {
                    _treeItemSelection = SelectionType.None;
                }

                _migrationProfile.MigrateSelection = _treeItemSelection;

                // Destination is passed before source in this constructor, the reverse of the
                // order the fields are checked above.
                var migrateWindow = new MigrateWindow(this, rootTreeItem, _destinationConnection, _sourceConnection);

                // apply defaults of what's selected, if enabled
                if (TreeListView.SelectedItem == null)
                {
                    migrateWindow.HighlightedRB.IsEnabled = false;
                }

                if (itemCountChecked == 0) // no items are checked, disable 'Checked' option
                {
                    migrateWindow.CheckedRB.IsEnabled = false;
                }

                // Worked case: no root item is passed, the tree has a selected row, and 3 items
                // are checked. isHighlighted is false and isChecked is true, so Checked is
                // preselected. With 0 checked, the same case falls through to All even though a
                // row is selected.
                if (isHighlighted && migrateWindow.HighlightedRB.IsEnabled)
                {
                    _migrationProfile.MigrateSelection = SelectionType.Highlighted;

                    migrateWindow.HighlightedRB.IsChecked = true;
                }
                else if (isChecked && migrateWindow.CheckedRB.IsEnabled)
                {
                    _migrationProfile.MigrateSelection = SelectionType.Checked;
                    migrateWindow.CheckedRB.IsChecked = true;
                }
                else
                {
                    _migrationProfile.MigrateSelection = SelectionType.All;
                    migrateWindow.AllRB.IsChecked = true;
                }

                // ShowDialog blocks until the window closes. Only after that does the finally
                // block restore the menu entry.
                migrateWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                migrateWindow.ShowDialog();
            }
            finally
            {
                mnuMigrate.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs one migration after guards and a confirmation prompt. The order is: reject snapshot
        /// targets, reject an empty Selected scope, ask the user, check the trial state, migrate,
        /// then refresh row statuses. Failures are logged and reported, not rethrown.
        /// </summary>
        private void MigrateTreeItem(TreeItem treeItem, Connection fromConnection, Connection toConnection, MigrateActionType migrateAction, SelectionType treeItemSelection, int selectedTreeItemCount, List<String> migrateWarnings = null)
        {
            // A target of type SnapshotConnection is refused before any prompt is shown.
            if (toConnection is SnapshotConnection)
            {
                MessageBox.Show("Cannot migrate to a snapshot or migration package connection", "Information");
                return;
            }

            // Only the Selected scope is stopped by a zero count. Other scopes go on to the
            // confirmation even when selectedTreeItemCount is 0.
            if (treeItemSelection == SelectionType.Selected && selectedTreeItemCount == 0)
            {
                MessageBox.Show("There are no qualifying objects to migrate", "Information");
                return;
            }

            // The default result is No, so dismissing or pressing Enter on the prompt does
            // nothing.
            if (MessageBox.Show(BuildConfirmationMessage(treeItem, toConnection, migrateAction, selectedTreeItemCount, migrateWarnings), migrateAction.ToString(), MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.Yes)

            {
                // Check the lite version expiration date.
                if (Utils.IsTrialExpired())
                {
                    // The trial check runs only after the user confirms, so the prompt is shown
                    // before the user learns the feature is unavailable.
                    System.Windows.MessageBox.Show("Feature not available in lite version", "Information");
                    return;
                }

                try
                {
                    // Uses its own Migration built with the caller's scope, separate from the
                    // _migrationProfile prepared by DisplayMigrateDialog.
                    Migration migrationProfile = new Migration(this, treeItemSelection);
                    // True when the target is the connection held in _sourceConnection. Migrate
                    // receives the target before the origin connection.
                    bool sourceConnection = (toConnection == _sourceConnection);
                    migrationProfile.Migrate(treeItem, sourceConnection, toConnection, fromConnection, false);

                    // Check object status to refresh row color
                    _allObjectsTreeItem.UpdateConnectionObjectStatuses(true);
                }
                catch (System.Exception ex)
                {
                    // The exception is written to the error log before the message box is shown,
                    // then swallowed. The status refresh is skipped on failure.
                    Log.WriteToErrorLog(ex);
                    MessageBox.Show("Migration failed." + Environment.NewLine + Utils.GetExceptionMessage(ex), "Migration");
                }
            }
        }

        /// <summary>
        /// Composes the yes/no prompt in this order: an optional warning block, then the action
        /// phrase, then a preposition chosen per action, then the target connection name with a
        /// question mark.
        /// </summary>
        private string BuildConfirmationMessage(TreeItem treeItem, Connection toConnection, MigrateActionType migrateAction, int selectedTreeItemCount, List<String> migrateWarnings = null)
        {
            var strBldr = new StringBuilder();

            // Each warning goes on its own line under a "Warning:" header, followed by a blank
            // line before the question.
            if (migrateWarnings != null && migrateWarnings.Count > 0)
            {
                strBldr.AppendFormat("Warning:{0}", Environment.NewLine);

                foreach (string item in migrateWarnings)
                {
                    strBldr.AppendFormat("{0}{1}", item, Environment.NewLine);
                }

                strBldr.Append(Environment.NewLine);
            }

            strBldr.Append("Are you sure you want to ");

            // account for selection
            if (selectedTreeItemCount > 1 && migrateAction != MigrateActionType.CopyValues && migrateAction != MigrateActionType.OverwriteValues)
            {
                strBldr.AppendFormat("{0} the {1} selected {2}", migrateAction.GetEnumDescription(), selectedTreeItemCount, selectedTreeItemCount > 1 ? "objects" : "object");
            }
            else if (migrateAction != MigrateActionType.CopyValues && migrateAction != MigrateActionType.OverwriteValues)
            {
                // Used for a count of 0 or 1. The lowercased action description is followed by the
                // tree item's name.
                strBldr.AppendFormat("{0} {1}", migrateAction.GetEnumDescription().ToLower(), treeItem.Name);
            }

            // The value actions write their whole phrase here, since neither branch above added
            // text for them. For example, CopyValues with a count of 3 and a target named Prod
            // yields "Are you sure you want to copy attribute values for the 3 selected objects to
            // Prod?".
            switch (migrateAction)
            {
                case MigrateActionType.Copy:
                    strBldr.Append(" to ");
                    break;
                case MigrateActionType.CopyValues:
                    strBldr.AppendFormat("copy attribute values for {0}", selectedTreeItemCount > 1 ? string.Format("the {0} selected objects to ", selectedTreeItemCount.ToString()) : string.Format(" attribute {0} to ", treeItem.Name));
                    break;
                case MigrateActionType.OverwriteValues:
                    strBldr.AppendFormat("overwrite attribute values for {0}", selectedTreeItemCount > 1 ? string.Format("the {0} selected objects to ", selectedTreeItemCount.ToString()) : string.Format(" attribute {0} to ", treeItem.Name));
                    break;
                case MigrateActionType.Delete:
                    strBldr.Append(" from ");
                    break;
                case MigrateActionType.Overwrite:
                    strBldr.Append(" on ");
                    break;
                // Overwrite and any other action share " on ". Delete reads " from " and Copy
                // reads " to ".
                default:
                    strBldr.Append(" on ");
                    break;
            }

            // toConnection is dereferenced here, so it must not be null.
            strBldr.AppendFormat("{0}?", toConnection.Name);

            return strBldr.ToString();
        }

        #endregion ribbon

        #region TreeView

        /// <summary>
        /// Flattens a tree item into the items a migration acts on. Parent-group items collect
        /// their descendants by object type. Other items collect themselves where the code adds
        /// them, plus their descendants. migrateAction matters only in the Parent branch, where
        /// Delete leaves out Members. isSelectedItem only decides whether a Folder adds itself, and
        /// recursive calls drop it back to false.
        /// </summary>
        private static List<TreeItem> GetChildTreeItemsAll(TreeItem treeItem, MigrateActionType migrateAction = MigrateActionType.Ignore, bool isSelectedItem = false)
        {
            var childTreeItemsAll = new List<TreeItem>();

            if (treeItem.Group == GroupType.Parent)
            {
                // Include all children
                switch (treeItem.Object)
                {
                    // A Parent-group item of a single-object type contributes nothing, so the
                    // result for it is empty.
                    case ObjectType.Application:
                    case ObjectType.Chore:
                    case ObjectType.Process:
                    case ObjectType.Cube:
                    case ObjectType.Rule:
                    case ObjectType.View:
                    case ObjectType.PrivateView:
                    case ObjectType.Dimension:
                        break;
                    // Recurses into each direct child, passing the action along. Nested folders
                    // reached this way are not added themselves, only their contents.
                    case ObjectType.AllObjects:
                        if (treeItem.TreeItems != null &&
                            treeItem.TreeItems.Count > 0)
                        {
                            foreach (var childTreeItem in treeItem.TreeItems)
                            {
                                childTreeItemsAll.AddRange(GetChildTreeItemsAll(childTreeItem, migrateAction));
                            }
                        }
                        break;
                    case ObjectType.Applications:
                        {
                            // Application lookups pass false as the second argument, unlike every
                            // other lookup in this method.
                            var applicationTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Application, false);
                            if (applicationTreeItems != null && applicationTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(applicationTreeItems);
                            }

                            var folderTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Folder, true);
                            if (folderTreeItems != null && folderTreeItems.Count > 0)
                            {
                                // Each folder is added itself here, unlike the Folder case, and
                                // then each of its children is flattened recursively.
                                foreach (var childTreeItem in folderTreeItems)
                                {
                                    childTreeItemsAll.Add(childTreeItem);

                                    if (childTreeItem.TreeItems != null &&
                                        childTreeItem.TreeItems.Count > 0)
                                    {
                                        foreach (var grandChildTreeItem in childTreeItem.TreeItems)
                                        {
                                            childTreeItemsAll.AddRange(GetChildTreeItemsAll(grandChildTreeItem, migrateAction));
                                        }
                                    }
                                }

                            }
                        }

                        break;
                    case ObjectType.Cubes:
                        {
                            // Gathers every object kind under the cubes group. Items are appended
                            // in a fixed order: cubes, rules, views, private views, dimensions,
                            // members, attributes, subsets, private subsets, view data, then
                            // hierarchies.
                            var cubeTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Cube, true);
                            var ruleTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Rule, true);
                            var viewTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.View, true);
                            var viewData = treeItem.FindChildTreeItemsByObjectType(ObjectType.ViewData, true);
                            var privateViewTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.PrivateView, true);
                            var dimensionTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Dimension, true);
                            var hierarchyTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Hierarchy, true);
                            List<TreeItem> memberTreeItems = null;
                            // With Delete, members are left out of the returned list. Every other
                            // kind is still collected.
                            if (migrateAction != MigrateActionType.Delete)
                            {
                                memberTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Members, true);
                            }
                            var attributeTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Attribute, true);
                            var subsetTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Subset, true);
                            var privateSubsetTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.PrivateSubset, true);

                            if (cubeTreeItems != null && cubeTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(cubeTreeItems);
                            }

                            if (ruleTreeItems != null && ruleTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(ruleTreeItems);
                            }

                            if (viewTreeItems != null && viewTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(viewTreeItems);
                            }

                            if (privateViewTreeItems != null && privateViewTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(privateViewTreeItems);
                            }

                            if (dimensionTreeItems != null && dimensionTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(dimensionTreeItems);
                            }

                            if (memberTreeItems != null && memberTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(memberTreeItems);
                            }

                            if (attributeTreeItems != null && attributeTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(attributeTreeItems);
                            }

                            if (subsetTreeItems != null && subsetTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(subsetTreeItems);
                            }

                            if (privateSubsetTreeItems != null && privateSubsetTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(privateSubsetTreeItems);
                            }

                            if (viewData != null && viewData.Count > 0)
                                childTreeItemsAll.AddRange(viewData);

                            if (hierarchyTreeItems != null && hierarchyTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(hierarchyTreeItems);
                            }
                        }

                        break;
                    case ObjectType.Dimensions:
                        {
                            // Same pattern as Cubes, limited to dimension-level kinds. Hierarchies
                            // are appended last, after private subsets.
                            var dimensionTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Dimension, true);
                            var hierarchyTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Hierarchy, true);
                            List<TreeItem> memberTreeItems = null;
                            if (migrateAction != MigrateActionType.Delete)
                            {
                                memberTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Members, true);
                            }
                            var attributeTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Attribute, true);
                            var subsetTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Subset, true);
                            var privateSubsetTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.PrivateSubset, true);

                            if (dimensionTreeItems != null && dimensionTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(dimensionTreeItems);
                            }

                            if (memberTreeItems != null && memberTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(memberTreeItems);
                            }

                            if (attributeTreeItems != null && attributeTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(attributeTreeItems);
                            }

                            if (subsetTreeItems != null && subsetTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(subsetTreeItems);
                            }

                            if (privateSubsetTreeItems != null && privateSubsetTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(privateSubsetTreeItems);
                            }

                            if (hierarchyTreeItems != null && hierarchyTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(hierarchyTreeItems);
                            }
                        }
                        break;
                    case ObjectType.Hierarchies:
                        {
                            // No dimension lookup here. Members, attributes, subsets and private
                            // subsets come first and hierarchies last.
                            var hierarchyTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Hierarchy, true);
                            List<TreeItem> memberTreeItems = null;
                            if (migrateAction != MigrateActionType.Delete)
                            {
                                memberTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Members, true);
                            }

                            var attributeTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Attribute, true);
                            var subsetTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Subset, true);
                            var privateSubsetTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.PrivateSubset, true);

                            if (memberTreeItems != null && memberTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(memberTreeItems);
                            }

                            if (attributeTreeItems != null && attributeTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(attributeTreeItems);
                            }

                            if (subsetTreeItems != null && subsetTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(subsetTreeItems);
                            }

                            if (privateSubsetTreeItems != null && privateSubsetTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(privateSubsetTreeItems);
                            }

                            if (hierarchyTreeItems != null && hierarchyTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(hierarchyTreeItems);
                            }
                        }
                        break;
                    case ObjectType.Folder:
                        // A folder adds itself only when it is the item the caller passed with
                        // isSelectedItem true. Folders reached through recursion are skipped and
                        // only their contents are returned.
                        if (isSelectedItem)
                        {
                            childTreeItemsAll.Add(treeItem);
                        }

                        if (treeItem.TreeItems != null &&
                            treeItem.TreeItems.Count > 0)
                        {
                            foreach (var childTreeItem in treeItem.TreeItems)
                            {
                                childTreeItemsAll.AddRange(GetChildTreeItemsAll(childTreeItem, migrateAction));
                            }
                        }
                        break;
                    case ObjectType.Attributes:
                        {
                            // Only attribute items are collected. Nothing else under an attributes
                            // group is returned.
                            var attributeTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Attribute, true);

                            if (attributeTreeItems != null && attributeTreeItems.Count > 0)
                            {
                                childTreeItemsAll.AddRange(attributeTreeItems);
                            }
                        }
                        break;
                    // These groups return their direct children as-is, with no type filter and no
                    // recursion into deeper levels.
                    case ObjectType.Chores:
                    case ObjectType.Processes:
                    case ObjectType.Views:
                    case ObjectType.Subsets:
                        if (treeItem.TreeItems != null &&
                            treeItem.TreeItems.Count > 0)
                        {
                            childTreeItemsAll.AddRange(treeItem.TreeItems);
                        }
                        break;
                    // Any other Parent-group type yields an empty list.
                    default:
                        break;
                }
            }
            else
            {
                // Get just folders and this object

                if (treeItem.Object == ObjectType.Folder)
                {
                    // Same handling as a Parent-group folder. The folder itself is added only for
                    // the top-level call with isSelectedItem true, and then its children are
                    // flattened.
                    if (isSelectedItem)
                    {
                        childTreeItemsAll.Add(treeItem);
                    }

                    if (treeItem.TreeItems != null &&
                        treeItem.TreeItems.Count > 0)
                    {
                        foreach (var childTreeItem in treeItem.TreeItems)
                        {
                            childTreeItemsAll.AddRange(GetChildTreeItemsAll(childTreeItem, migrateAction));
                        }
                    }
                }
                else if (treeItem.Object == ObjectType.Application)
                {
                    // The application is added first. Then only the children of its folders are
                    // flattened; the folders themselves are not added, and children outside
                    // folders are not visited.
                    childTreeItemsAll.Add(treeItem);

                    var childTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Folder, true);

                    if (childTreeItems != null &&
                        childTreeItems.Count > 0)
                    {
                        foreach (var childTreeItem in childTreeItems)
                        {
                            if (childTreeItem.TreeItems != null &&
                                childTreeItem.TreeItems.Count > 0)
                            {
                                foreach (var grandChildTreeItem in childTreeItem.TreeItems)
                                {
                                    childTreeItemsAll.AddRange(GetChildTreeItemsAll(grandChildTreeItem, migrateAction));
                                }
                            }
                        }
                    }
                }
                else if (treeItem.Object == ObjectType.Cubes || treeItem.Object == ObjectType.Cube)
                {
                    // Members are collected here regardless of migrateAction, unlike the Parent
                    // branch, which leaves them out for Delete.
                    var cubeTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Cube, true);
                    var ruleTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Rule, true);
                    var viewTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.View, true);
                    var viewData = treeItem.FindChildTreeItemsByObjectType(ObjectType.ViewData, true);
                    var privateViewTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.PrivateView, true);
                    var dimensionTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Dimension, true);
                    var memberTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Members, true);
                    var attributeTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Attribute, true);
                    var subsetTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Subset, true);
                    var privateSubsetTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.PrivateSubset, true);
                    var hierarchyTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Hierarchy, true);

                    // A single Cube adds itself ahead of its descendants. A Cubes group item is
                    // not added, only what lies beneath it.
                    if (treeItem.Object == ObjectType.Cube)
                    {
                        childTreeItemsAll.Add(treeItem);
                    }

                    if (cubeTreeItems != null && cubeTreeItems.Count > 0)
                    {
                        childTreeItemsAll.AddRange(cubeTreeItems);
                    }

                    if (ruleTreeItems != null && ruleTreeItems.Count > 0)
                    {
                        childTreeItemsAll.AddRange(ruleTreeItems);
                    }

                    if (viewTreeItems != null && viewTreeItems.Count > 0)
                    {
                        childTreeItemsAll.AddRange(viewTreeItems);
                    }

                    if (privateViewTreeItems != null && privateViewTreeItems.Count > 0)
                    {
                        childTreeItemsAll.AddRange(privateViewTreeItems);
                    }

                    if (dimensionTreeItems != null && dimensionTreeItems.Count > 0)
                    {
                        childTreeItemsAll.AddRange(dimensionTreeItems);
                    }

                    if (memberTreeItems != null && memberTreeItems.Count > 0)
                    {
                        childTreeItemsAll.AddRange(memberTreeItems);
                    }

                    if (attributeTreeItems != null && attributeTreeItems.Count > 0)
                    {
                        childTreeItemsAll.AddRange(attributeTreeItems);
                    }

                    if (subsetTreeItems != null && subsetTreeItems.Count > 0)
                    {
                        childTreeItemsAll.AddRange(subsetTreeItems);
                    }

                    if (privateSubsetTreeItems != null && privateSubsetTreeItems.Count > 0)
                    {
                        childTreeItemsAll.AddRange(privateSubsetTreeItems);
                    }

                    if (viewData != null && viewData.Count > 0)
                        childTreeItemsAll.AddRange(viewData);

                    if (hierarchyTreeItems != null && hierarchyTreeItems.Count > 0)
                    {
                        childTreeItemsAll.AddRange(hierarchyTreeItems);
                    }
                }
                else if (treeItem.Object == ObjectType.Dimensions ||
                         treeItem.Object == ObjectType.Dimension ||
                         treeItem.Object == ObjectType.Hierarchies ||
                         treeItem.Object == ObjectType.Hierarchy)
                {
                    // For these types the item itself is never added, only its members,
                    // attributes, subsets, private subsets and hierarchies. Members are included
                    // even for Delete.
                    var memberTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Members, true);
                    var attributeTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Attribute, true);
                    var subsetTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Subset, true);
                    var privateSubsetTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.PrivateSubset, true);
                    var hierarchyTreeItems = treeItem.FindChildTreeItemsByObjectType(ObjectType.Hierarchy, true);

                    if (memberTreeItems != null && memberTreeItems.Count > 0)
                    {
                        childTreeItemsAll.AddRange(memberTreeItems);
                    }

                    if (attributeTreeItems != null && attributeTreeItems.Count > 0)
                    {
                        childTreeItemsAll.AddRange(attributeTreeItems);
                    }

                    if (subsetTreeItems != null && subsetTreeItems.Count > 0)
                    {
                        childTreeItemsAll.AddRange(subsetTreeItems);
                    }

                    if (privateSubsetTreeItems != null && privateSubsetTreeItems.Count > 0)
                    {
                        childTreeItemsAll.AddRange(privateSubsetTreeItems);
                    }

                    if (hierarchyTreeItems != null && hierarchyTreeItems.Count > 0)
                    {
                        childTreeItemsAll.AddRange(hierarchyTreeItems);
                    }
                }
            }

            // Never null. It is empty when no case adds anything, for example a Parent-group Cube.
            return childTreeItemsAll;
        }
        #endregion TreeView
    }
}
