/*
 * Builds tree nodes and connections from saved snapshots and live server lists for the main
 * window. LoadSnapshot reads a snapshot index file with DataContractJsonSerializer, replaces its
 * definitions with those read by Json.NET from the snapshot directory, and adds the result to
 * _allConnections as a SnapshotConnection. PopulateSnapshot turns a snapshot connection's
 * definitions into nodes under the Applications, Cubes, Dimensions, Processes and Chores groups of
 * a root tree. It binds each definition to the source or destination side of its node.
 * PopulateTM1Processes and PopulateTM1Chores add nodes from a live server and stop when the
 * background worker in the DoWorkEventArgs argument is cancelled. The dialog and menu handlers
 * hide the snapshot or migrate menu while they run and show it again in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Windows;

using Telerik.Windows.Controls;

using ESObjects;

using Newtonsoft.Json;

namespace RendaTro
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml.
	/// Note: This file contains snapshot-specific code.
	/// </summary>
	public partial class MainWindow : Window
	{
		#region Private Methods

		/// <summary>
		/// Adds a node for each named process from tm1Server.Processes() under the "Processes"
		/// child of objectTree, which must already exist, and eargs.Argument must be a
		/// TreeItemArgs. If a node with that name already exists, only this server is recorded on
		/// it for the given side, so one process name found on both connections shares one node.
		/// </summary>
		void PopulateTM1Processes(TreeItem objectTree, TM1Server tm1Server, bool isSourceConnection, DoWorkEventArgs eargs)
		{
			ESList tm1List = tm1Server.Processes();
			if (tm1List != null)
			{
				TreeItem pTI = objectTree.FindChildTreeItemByName("Processes");
				foreach (ESListItem tm1 in tm1List.Items)
				{
					// Checked before every item, so a cancelled worker stops partway through the
					// list and the nodes added so far stay in the tree.
					if ((eargs.Argument as TreeItemArgs).BackgroundWorker.CancellationPending)
					{
						eargs.Cancel = true;
						return;
					}

					// Items with a null or empty name are skipped without logging.
					if (string.IsNullOrEmpty(tm1.Name) == false)
					{
						Log.DEBUG("Adding " + "process" + " [" + tm1.Name + "]...", EventLogEntryType.Information);
						TreeItem tm1TI = pTI.FindChildTreeItemByName(tm1.Name);
						if (tm1TI == null)
						{
							tm1TI = new TreeItem(pTI, tm1.Name, GroupType.NotApplicable,
								ObjectType.Process, tm1Server, isSourceConnection);
							// A null or TM1 type keeps the plain Process type, and any other type
							// marks the node as ESProcess.
							if (tm1.Type == null || tm1.Type == ESObjectType.TM1)
							{
								tm1TI.Object = ObjectType.Process;
							}
							else
							{
								tm1TI.Object = ObjectType.ESProcess;
							}
							pTI.TreeItems.Add(tm1TI);
						}
						else
						{
							// For an existing node only the server reference for this side
							// changes; its Object type and other fields are left as they are.
							if (isSourceConnection == false)
								tm1TI.DestinationServer = tm1Server;
							else
								tm1TI.SourceServer = tm1Server;
						}
					}
				}
			}
		}

		/// <summary>
		/// Works the same way as PopulateTM1Processes but uses the "Chores" group and always gives
		/// the node the Chore type.
		/// </summary>
		void PopulateTM1Chores(TreeItem objectTree, TM1Server tm1Server, bool isSourceConnection, DoWorkEventArgs eargs)
		{
			ESList tm1List = tm1Server.Chores();
			if (tm1List != null)
			{
				TreeItem pTI = objectTree.FindChildTreeItemByName("Chores");
				foreach (ESListItem tm1 in tm1List.Items)
				{
					if ((eargs.Argument as TreeItemArgs).BackgroundWorker.CancellationPending)
					{
						eargs.Cancel = true;
						return;
					}

					if (string.IsNullOrEmpty(tm1.Name) == false)
					{
						Log.DEBUG("Adding " + "chore" + " [" + tm1.Name + "]...", EventLogEntryType.Information);
						TreeItem tm1TI = pTI.FindChildTreeItemByName(tm1.Name);
						if (tm1TI == null)
						{
							tm1TI = new TreeItem(pTI, tm1.Name, GroupType.NotApplicable,
								ObjectType.Chore, tm1Server, isSourceConnection);
							pTI.TreeItems.Add(tm1TI);
						}
						else
						{
							if (isSourceConnection == false)
								tm1TI.DestinationServer = tm1Server;
							else
								tm1TI.SourceServer = tm1Server;
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs in two passes over connection.CompareDefns. The first pass places each definition
		/// in the tree, creating any missing parents through AddOrReturnTreeItem, sets
		/// compare.TreeItem and binds the definition to that node's source or destination side. The
		/// second pass uses those bindings to put clones of dimension nodes under each cube node.
		/// The root must already hold the Applications, Cubes, Dimensions, Processes and Chores
		/// groups.
		/// </summary>
		public void PopulateSnapshot(SnapshotConnection connection, bool isSourceConnection, DoWorkEventArgs eargs)
		{
			// update connection object with object definitions
			connection.EnsureLoaded();

			// eargs.Argument must be a TreeItemArgs, because its RootTreeItem supplies every
			// top-level group used below.
			TreeItemArgs treeItemArgs = eargs.Argument as TreeItemArgs;

			TreeItem nTI = null;
			TreeItem pTI = null;
			List<TreeItem> itemWithAttributesList = null;

			// Maps a lower-cased "dimension_hierarchy" key to the Attribute nodes seen so far for
			// that hierarchy, so "Region" with hierarchy "Region" becomes "region_region".
			// Attribute values are only filled in when the Attribute definitions come before the
			// Members definition of the same hierarchy in CompareDefns, and later ones are not
			// filled in afterwards.
			Hashtable dimHierWithAttrsHashtable = new Hashtable();

			foreach (CompareDefn compare in connection.CompareDefns)
			{
				string definitionType = "";
				// A view data definition is recognised by the type of the compare object itself,
				// and its cube and name are read from it. A definition whose ObjectDefn is null
				// keeps the empty type name and goes to the default case.
				if (compare is CompareViewDataDefn)// Special Case
					definitionType = "CompareViewDataDefn";
				else if (compare.ObjectDefn != null)
					definitionType = compare.ObjectDefn.GetType().Name;

				// The type name decides where the node goes in the tree; an unknown name clears
				// nTI, so this definition is bound to no node below.
				switch (definitionType)
				{
					case "CompareTM1ApplicationDefn":
						{
							CompareTM1ApplicationDefn appDefn = compare.ObjectDefn as CompareTM1ApplicationDefn;

							pTI = treeItemArgs.RootTreeItem.FindChildTreeItemByName("Applications");

							// Each non-empty segment of the '/'-separated path becomes or reuses a
							// Folder node, and pTI moves down one level per segment. For example,
							// "Sales/Reports/" places the application under Applications > Sales >
							// Reports, and empty segments from leading, trailing or doubled
							// slashes are ignored.
							string path = appDefn.TM1Path;
							if (string.IsNullOrEmpty(path) == false)
							{
								string[] foldersInPath = path.Split(new char[] { '/' });
								for (int i = 0; i < foldersInPath.Length; i++)
								{
									string folder = foldersInPath[i];
									if (string.IsNullOrEmpty(folder) == false)
									{
										TreeItem folderTI = AddOrReturnTreeItem(pTI, folder, ObjectType.Folder, connection);
										folderTI.ApplicationType = ESApplicationType.Folder;
										pTI = folderTI;
									}
								}
							}

							// Folder definitions get a Folder node, and every other kind of
							// application gets an Application node.
							if (appDefn.ApplicationTypeEnum == ESApplicationType.Folder)
								nTI = AddOrReturnTreeItem(pTI, appDefn.Name, ObjectType.Folder, connection);
							else
								nTI = AddOrReturnTreeItem(pTI, appDefn.Name, ObjectType.Application, connection);

							// External and reference kinds are shown as their plain kinds:
							// BlobExternal as Blob, FolderExternal and FolderReference as Folder,
							// URLExternal as URL. The definition itself keeps its original enum
							// value.
							if (appDefn.ApplicationTypeEnum == ESApplicationType.BlobExternal)
								nTI.ApplicationType = ESApplicationType.Blob;
							else if (appDefn.ApplicationTypeEnum == ESApplicationType.FolderExternal)
								nTI.ApplicationType = ESApplicationType.Folder;
							else if (appDefn.ApplicationTypeEnum == ESApplicationType.FolderReference)
								nTI.ApplicationType = ESApplicationType.Folder;
							else if (appDefn.ApplicationTypeEnum == ESApplicationType.URLExternal)
								nTI.ApplicationType = ESApplicationType.URL;
							else
								nTI.ApplicationType = appDefn.ApplicationTypeEnum;

							// The node's BaseCompareDefn is a new definition that copies only the
							// type, path, ID and name, so it does not share state with the source
							// or destination definition bound after the switch.
							CompareDefn cmpDefn2 = new CompareDefn();
							CompareTM1ApplicationDefn cmpAppDefn2 = new CompareTM1ApplicationDefn(appDefn.Name);
							cmpAppDefn2.ApplicationTypeEnum = appDefn.ApplicationTypeEnum;
							cmpAppDefn2.TM1Path = appDefn.TM1Path;
							cmpAppDefn2.ID = appDefn.ID;
							cmpAppDefn2.Name = appDefn.Name;

							cmpDefn2.ObjectDefn = cmpAppDefn2;
							nTI.BaseCompareDefn = cmpDefn2;

							break;
						}
					case "CompareTM1CubeDefn":
						{
							CompareTM1CubeDefn cubeDefn = compare.ObjectDefn as CompareTM1CubeDefn;
							pTI = treeItemArgs.RootTreeItem.FindChildTreeItemByName("Cubes");

							nTI = AddOrReturnTreeItem(pTI, cubeDefn.Name, ObjectType.Cube, connection);

							break;
						}
					case "CompareTM1ViewDefn":
						{
							CompareTM1ViewDefn viewDefn = compare.ObjectDefn as CompareTM1ViewDefn;
							// The cleaned copy from Utils becomes the visual form, and ObjectDefn
							// is left as it was loaded.
							compare.ObjectDefnVisual = Utils.GetCleanTM1ViewDefn(viewDefn, viewDefn.Private);

							// Creates the cube node if the view is seen before its cube
							// definition, so the lookup on the next line cannot miss.
							AddOrReturnTreeItem(treeItemArgs.RootTreeItem.FindChildTreeItemByName("Cubes"), viewDefn.CubeName, ObjectType.Cube, connection);

							// The "Views" container is created with a null connection, while the
							// view node under it gets the snapshot connection.
							pTI = AddOrReturnTreeItem(treeItemArgs.RootTreeItem.FindChildTreeItemByName("Cubes").FindChildTreeItemByName(viewDefn.CubeName), "Views", ObjectType.Views, null);
							if (viewDefn.Private == true)
							{
								nTI = AddOrReturnTreeItem(pTI, viewDefn.Name, ObjectType.PrivateView, connection);
							}
							else
							{
								nTI = AddOrReturnTreeItem(pTI, viewDefn.Name, ObjectType.View, connection);
							}

							break;
						}
					case "CompareTM1RuleDefn":
						{
							CompareTM1RuleDefn ruleDefn = compare.ObjectDefn as CompareTM1RuleDefn;
							// A cube's rule is a single child node named "Rule", and the cube node
							// is created first if it is still missing.
							pTI = AddOrReturnTreeItem(treeItemArgs.RootTreeItem.FindChildTreeItemByName("Cubes"), ruleDefn.CubeName, ObjectType.Cube, connection);
							nTI = AddOrReturnTreeItem(pTI, "Rule", ObjectType.Rule, connection);

							break;
						}
					case "CompareTM1DimensionDefn":
						{
							CompareTM1DimensionDefn dimDefn = compare.ObjectDefn as CompareTM1DimensionDefn;
							pTI = treeItemArgs.RootTreeItem.FindChildTreeItemByName("Dimensions");
							nTI = AddOrReturnTreeItem(pTI, dimDefn.Name, ObjectType.Dimension, connection);

							break;
						}
					case "CompareTM1HierarchyDefn":
						{
							CompareTM1HierarchyDefn hierDefn = compare.ObjectDefn as CompareTM1HierarchyDefn;
							pTI = treeItemArgs.RootTreeItem.FindChildTreeItemByName("Dimensions");

							// pTI moves from the Dimensions group to the dimension node, which is
							// created if needed, and the hierarchy goes under it.
							pTI = AddOrReturnTreeItem(pTI, hierDefn.DimName, ObjectType.Dimension, connection);
							nTI = AddOrReturnTreeItem(pTI, hierDefn.Name, ObjectType.Hierarchy, connection);
							break;
						}
					case "CompareTM1MemberDefns":
						{
							CompareTM1MemberDefns memberDefns = compare.ObjectDefn as CompareTM1MemberDefns;
							pTI = AddOrReturnTreeItem(treeItemArgs.RootTreeItem.FindChildTreeItemByName("Dimensions"), memberDefns.DimName, ObjectType.Dimension, connection);

							pTI = AddOrReturnTreeItem(pTI, memberDefns.HierarchyName, ObjectType.Hierarchy, connection);
							nTI = AddOrReturnTreeItem(pTI, "Members", ObjectType.Members, connection);
							
							// Uses the same key format as the attribute case. Only Attribute nodes
							// registered before this point get member values attached.
							string key = memberDefns.DimName.ToLower() + "_" + memberDefns.HierarchyName.ToLower();
							if (dimHierWithAttrsHashtable.ContainsKey(key))
							{
								itemWithAttributesList = (List<TreeItem>)dimHierWithAttrsHashtable[key];

								// now we have member list and attr treeitems in a list, work out which attrs relate to each member
								foreach (TreeItem attrTreeItem in itemWithAttributesList)
								{
									CompareTM1Attributes compareTM1Attributes = new CompareTM1Attributes();
									// Collects, from the nested member list, the values of the
									// attribute named after this node into a new list.
									Utils.GetMemberAttributeRecursive(memberDefns.Members, compareTM1Attributes.Attributes, attrTreeItem.Name);
									// The values are sorted by MemberID with string.Compare, which
									// is culture-sensitive, so both sides list members in the same
									// order.
									compareTM1Attributes.Attributes.Sort((x, y) => string.Compare(x.MemberID, y.MemberID));		// ensure alpha sorted

									// Only the side loaded by this call is updated. A node with no
									// definition bound on that side, or a search that found no
									// values, keeps its current visual form.
									if (isSourceConnection == true)
									{
										if (attrTreeItem.SourceCompareDefn != null && compareTM1Attributes.Attributes.Count > 0)
											attrTreeItem.SourceCompareDefn.ObjectDefnVisual = compareTM1Attributes;
									}
									else
									{
										if (attrTreeItem.DestinationCompareDefn != null && compareTM1Attributes.Attributes.Count > 0)
											attrTreeItem.DestinationCompareDefn.ObjectDefnVisual = compareTM1Attributes;
									}
								}
							}

							// The Members visual form is a subset of the hierarchy's members
							// without attributes, sorted ascending, so attribute values appear
							// only on the Attribute nodes.
							ESSubset subset = new ESSubset();
							subset.DimName = memberDefns.DimName;
							subset.HierarchyName = memberDefns.HierarchyName;
							subset.Members = new List<ESMember>();
							Utils.GetMembersWithoutAttributes(memberDefns.Members, subset.Members, ESSubsetSortDirection.ASC);
							compare.ObjectDefnVisual = subset;
							
							break;
						}
					case "CompareTM1AttributeDefn":
						{
							CompareTM1AttributeDefn attrDefn = compare.ObjectDefn as CompareTM1AttributeDefn;
							pTI = AddOrReturnTreeItem(treeItemArgs.RootTreeItem.FindChildTreeItemByName("Dimensions"), attrDefn.DimName, ObjectType.Dimension, connection);

							pTI = AddOrReturnTreeItem(pTI, attrDefn.HierarchyName, ObjectType.Hierarchy, connection);
							pTI = AddOrReturnTreeItem(pTI, "Attributes", ObjectType.Attributes, connection);
							nTI = AddOrReturnTreeItem(pTI, attrDefn.Name, ObjectType.Attribute, connection);

							// Registers this Attribute node under its dimension and hierarchy key
							// so that a later Members definition can fill in its values. The
							// Hashtable stores object, which is why the value is cast.
							string key = attrDefn.DimName.ToLower() + "_" + attrDefn.HierarchyName.ToLower();
							if (dimHierWithAttrsHashtable.ContainsKey(key) == false)
							{
								itemWithAttributesList = new List<TreeItem>();
								dimHierWithAttrsHashtable[key] = itemWithAttributesList;
							}
							else
							{
								itemWithAttributesList = (List<TreeItem>)dimHierWithAttrsHashtable[key];
							}
							itemWithAttributesList.Add(nTI);
							break;
						}
					case "CompareTM1AttributeDefns":
						{
							CompareTM1AttributeDefns attrsDefn = compare.ObjectDefn as CompareTM1AttributeDefns;
							pTI = AddOrReturnTreeItem(treeItemArgs.RootTreeItem.FindChildTreeItemByName("Dimensions"), attrsDefn.DimName, ObjectType.Dimension, connection);
							pTI = AddOrReturnTreeItem(pTI, attrsDefn.HierarchyName, ObjectType.Hierarchy, connection);
							// A whole-hierarchy attribute definition is bound to the "Attributes"
							// container, the same node under which single Attribute definitions
							// go.
							nTI = AddOrReturnTreeItem(pTI, "Attributes", ObjectType.Attributes, connection);
							
							break;
						}
					case "CompareTM1SubsetDefn":
						{
							CompareTM1SubsetDefn setDefn = compare.ObjectDefn as CompareTM1SubsetDefn;
							pTI = AddOrReturnTreeItem(treeItemArgs.RootTreeItem.FindChildTreeItemByName("Dimensions"), setDefn.DimName, ObjectType.Dimension, connection);
							pTI = AddOrReturnTreeItem(pTI, setDefn.HierarchyName, ObjectType.Hierarchy, connection);
							// The "Subsets" container gets a null connection, like the other
							// container nodes.
							pTI = AddOrReturnTreeItem(pTI, "Subsets", ObjectType.Subsets, null);
							// The Private flag chooses between the PrivateSubset and Subset types
							// for the node.
							nTI = AddOrReturnTreeItem(pTI, setDefn.Subset, setDefn.Private == true ? ObjectType.PrivateSubset : ObjectType.Subset, connection);
							break;
						}
					case "CompareTM1ProcessDefn":
						{
							CompareTM1ProcessDefn procDefn = compare.ObjectDefn as CompareTM1ProcessDefn;

							// Each non-empty code section is trimmed in place on the loaded
							// definition, so leading or trailing whitespace does not count as a
							// difference between sides. Null or empty sections are left as they
							// are.
							if (string.IsNullOrEmpty(procDefn.Prolog) == false)
								procDefn.Prolog = procDefn.Prolog.Trim().TrimEnd(new char[] { '\t', '\n', '\r', '\f', '\v' });

							if (string.IsNullOrEmpty(procDefn.MetaData) == false)
								procDefn.MetaData = procDefn.MetaData.Trim().TrimEnd(new char[] { '\t', '\n', '\r', '\f', '\v' });

							if (string.IsNullOrEmpty(procDefn.Data) == false)
								procDefn.Data = procDefn.Data.Trim().TrimEnd(new char[] { '\t', '\n', '\r', '\f', '\v' });

							if (string.IsNullOrEmpty(procDefn.Epilog) == false)
								procDefn.Epilog = procDefn.Epilog.Trim().TrimEnd(new char[] { '\t', '\n', '\r', '\f', '\v' });

							// The query is trimmed only when the process has a datasource and the
							// query is not empty.
							if (procDefn.Datasource != null && string.IsNullOrEmpty(procDefn.Datasource.Query) == false)
							{
								procDefn.Datasource.Query = procDefn.Datasource.Query.Trim();
								procDefn.Datasource.Query = procDefn.Datasource.Query.TrimEnd(new char[] { '\n', '\r' });
							}

							pTI = treeItemArgs.RootTreeItem.FindChildTreeItemByName("Processes");
							nTI = AddOrReturnTreeItem(pTI, procDefn.Name, ObjectType.Process, connection);
							break;
						}
					case "CompareTM1ChoreDefn":
						{
							CompareTM1ChoreDefn chorDefn = compare.ObjectDefn as CompareTM1ChoreDefn;
							pTI = treeItemArgs.RootTreeItem.FindChildTreeItemByName("Chores");
							nTI = AddOrReturnTreeItem(pTI, chorDefn.Name, ObjectType.Chore, connection);
							break;
						}
					case "CompareViewDataDefn":
						{
							// Creates the cube node if needed, then a "View Data" container with a
							// null connection, and places the view data node under that container.
							CompareViewDataDefn viewDataDefn = compare as CompareViewDataDefn;
							AddOrReturnTreeItem(treeItemArgs.RootTreeItem.FindChildTreeItemByName("Cubes"), viewDataDefn.CubeName, ObjectType.Cube, connection);							
							pTI = AddOrReturnTreeItem(treeItemArgs.RootTreeItem.FindChildTreeItemByName("Cubes").FindChildTreeItemByName(viewDataDefn.CubeName), "View Data", ObjectType.ViewDatas, null);
							nTI = AddOrReturnTreeItem(pTI, viewDataDefn.Name, ObjectType.ViewData, connection);
							break;
						}
					default:
						// An unknown type leaves compare.TreeItem null, so the definition is bound
						// to no node and the cube pass skips it.
						nTI = null;
						break;
				}

				// This back-reference is what the cube pass below uses to find cube nodes.
				compare.TreeItem = nTI;
				// If a later definition lands on the same node and the same side, it replaces the
				// one bound earlier.
				if (nTI != null && isSourceConnection == true)
                {
					nTI.SourceCompareDefn = compare;
					// For a TM1ApplicationDefn object, the visual form is made by
					// TM1Server.ConvertToCompareTM1ApplicationDefn with a new CompareArgs.
					if (nTI.SourceCompareDefn.ObjectDefn is TM1ApplicationDefn)
					{
						nTI.SourceCompareDefn.ObjectDefnVisual = TM1Server.ConvertToCompareTM1ApplicationDefn(nTI.SourceCompareDefn.ObjectDefn as
							ESApplicationDefn, new CompareArgs());
					}
				}
                else if (nTI != null && isSourceConnection == false)
				{
					nTI.DestinationCompareDefn = compare;
					if (nTI.DestinationCompareDefn.ObjectDefn is TM1ApplicationDefn)
					{
						nTI.DestinationCompareDefn.ObjectDefnVisual = TM1Server.ConvertToCompareTM1ApplicationDefn(nTI.DestinationCompareDefn.ObjectDefn as
							ESApplicationDefn, new CompareArgs());
					}
				}
			}

			// clone the related dimension treeitems
			List<TreeItem> dimensionList = new List<TreeItem>(treeItemArgs.RootTreeItem.FindChildTreeItemByName("Dimensions").TreeItems);

			// for cubes
			foreach (CompareDefn compare in connection.CompareDefns)
			{
				// Runs after the first pass has finished, so every dimension node exists by now.
				// Only cube definitions are bound to Cube nodes, which is why the cast below gives
				// a CompareTM1CubeDefn.
				if (compare.TreeItem != null && compare.TreeItem.Object == ObjectType.Cube)
				{
					CompareTM1CubeDefn cubeDefn = compare.ObjectDefn as CompareTM1CubeDefn;
					if (cubeDefn.CubeDimensions != null)
					{
						foreach (TM1DimensionDefn dimDefn in cubeDefn.CubeDimensions)
						{
							if (string.IsNullOrEmpty(dimDefn.Name) == false)
							{
								// Looks up the dimension by exact, case-sensitive name in the copy
								// of the Dimensions group's children. A cube dimension with no
								// node of its own gets no clone.
								TreeItem tI = dimensionList.Find(x => x.Name == dimDefn.Name);
								if (tI != null)
								{
									// The cube's own "Dimensions" child is created with
									// GroupType.Parent the first time it is needed.
									TreeItem dimContainTI = compare.TreeItem.FindChildTreeItemByName("Dimensions");

									if (dimContainTI == null)
									{
										dimContainTI = new TreeItem(compare.TreeItem, "Dimensions", GroupType.Parent,
											ObjectType.Dimensions);
										compare.TreeItem.TreeItems.Add(dimContainTI);
									}

									if (tI != null)
									{
										// Any clone with the same name is removed first, so
										// running population again leaves a single clone per
										// dimension, built from the current dimension node.
										var ch = dimContainTI.FindChildTreeItemByName(dimDefn.Name);
										if (ch != null)
											dimContainTI.TreeItems.Remove(ch);
										TreeItem treeItemClone = tI.Clone(dimContainTI);
										dimContainTI.TreeItems.Add(treeItemClone);
									}
								}
							}
						}
					}
				}
			}
		}

		#endregion

		#region Display Dialog

		/// <summary>
		/// Collects the connections a snapshot can be taken from and picks a default one. It then
		/// builds a new _snapshotProfile, chooses which selection radio button to enable and check,
		/// and shows SnapshotWindow. If the dialog returns true, the file named by the profile is
		/// loaded.
		/// </summary>
		void DisplaySnapshotDialog(TreeItem rootTreeItem = null, Connection selectedConnection = null)
		{
			try
			{
				mnuSnapshot.Visibility = Visibility.Collapsed;
				// Existing snapshot connections are not offered as sources for a new snapshot.
				Connections connections = new Connections();
				foreach (Connection connection in _allConnections.Items)
				{
					if (!(connection is SnapshotConnection))
						connections.Items.Add(connection);
				}
				// The default connection is taken from the source list's selection, then the
				// destination list's, and finally the last connection in the list.
				if (selectedConnection == null)
				{
					if (SourceConnectionList.SelectedItem != null)
						selectedConnection = SourceConnectionList.SelectedItem as Connection;
					else if (DestinationConnectionList.SelectedItem != null)
						selectedConnection = DestinationConnectionList.SelectedItem as Connection;
					else if (connections.Items.Count > 0)
						selectedConnection = connections.Items[connections.Items.Count - 1];
				}
				_snapshotProfile = new Snapshot(this);
				_snapshotProfile.SnapshotSelection = _treeItemSelection;
				_snapshotProfile.Directory = RendaTro.Properties.Settings.Default.DefaultSnapshotDirectory;

				if (selectedConnection != null && string.IsNullOrEmpty(selectedConnection.Name) == false)
				{
					_snapshotProfile.SnapshotName = selectedConnection.Name + " snapshot";
				}

				// containsRoot means the caller passed a node. containsHighlighted means no node
				// was passed but the tree has checked items, in which case the whole tree becomes
				// the root.
				bool containsRoot = false, containsHighlighted = false;
				
				if (rootTreeItem != null)
					containsRoot = true;		// clicked on node on tree
				else if (rootTreeItem == null)
				{
					if (_allObjectsTreeItem != null)
						if (_allObjectsTreeItem.GetTreeItemCountBothConnections(SelectionType.Checked) > 0)
							containsHighlighted = true;

					rootTreeItem = _allObjectsTreeItem;
				}

				double checkCount = 0;
				if (_allObjectsTreeItem != null)
				{
					checkCount = _allObjectsTreeItem.GetTreeItemCountBothConnections(SelectionType.Checked);

                    // The stored selection is reset to None when there is no highlighted item or
                    // no checked items to back it.
                    if (_treeItemSelection == SelectionType.Highlighted && TreeListView.SelectedItem == null)
						_treeItemSelection = SelectionType.None;
					else if (_treeItemSelection == SelectionType.Checked && checkCount == 0)
						_treeItemSelection = SelectionType.None;

					_snapshotProfile.SnapshotSelection = _treeItemSelection;
				}

				SnapshotWindow snapshotWindow = new SnapshotWindow(this, connections, rootTreeItem, selectedConnection);
				// The Highlighted and Checked choices are disabled when there is nothing for them
				// to act on.
				if (TreeListView.ItemsSource == null || TreeListView.SelectedItem == null)
				    snapshotWindow.HighlightedRB.IsEnabled = false;
                if (checkCount == 0)
					snapshotWindow.CheckedRB.IsEnabled = false;

                // Highlighted wins when a node was passed and the option is enabled, then Checked,
                // then All. For example, opened from the menu with no selected node and three
                // checked items, containsHighlighted is true and checkCount is 3, so Checked is
                // chosen.
                if (containsRoot == true && snapshotWindow.HighlightedRB.IsEnabled == true)
				{
					_snapshotProfile.SnapshotSelection = SelectionType.Highlighted;
                    snapshotWindow.HighlightedRB.IsChecked = true;
				}
                else if (containsHighlighted == true && snapshotWindow.CheckedRB.IsEnabled == true)
                {
					_snapshotProfile.SnapshotSelection = SelectionType.Checked;
					snapshotWindow.CheckedRB.IsChecked = true;
				}
				else
				{
					_snapshotProfile.SnapshotSelection = SelectionType.All;
					snapshotWindow.AllRB.IsChecked = true;
				}
                
                snapshotWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				snapshotWindow.ShowDialog();
				// Any load error is logged and shown without closing the window, and the outer
				// finally still shows the menu again.
				if (snapshotWindow.DialogResult.Value == true)
				{
					try
					{
						LoadSnapshot(_snapshotProfile.Filename);
					}
					catch (Exception ex)
					{
						Log.WriteToErrorLog(ex);
						MessageBox.Show(ex.Message);
					}
				}
			}
			finally
			{
				mnuSnapshot.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// If the deleted package is the one selected in either connection list, both lists are
		/// reloaded. Otherwise the first MigrationPackageConnection with the chosen name is removed
		/// from _allConnections. The match compares the chosen name with the list's displayed text.
		/// </summary>
		void DeleteMigrationPackage()
		{
			try
			{
				mnuSnapshot.Visibility = Visibility.Collapsed;
				DeleteSnapshotWindow deleteSnapshotWindow = new DeleteSnapshotWindow(this, true);
				deleteSnapshotWindow.ShowDialog();
				if (deleteSnapshotWindow.DialogResult == true)
				{
					if ((deleteSnapshotWindow.SelectedConnection == SourceConnectionList.Text && SourceConnectionList.SelectedItem is MigrationPackageConnection) ||
						(deleteSnapshotWindow.SelectedConnection == DestinationConnectionList.Text && DestinationConnectionList.SelectedItem is MigrationPackageConnection))
					{
						LoadConnectionLists();
						return;
					}

					// Breaking right after Remove stops the foreach before it uses the changed
					// collection again.
					foreach (Connection connection in _allConnections.Items)
						if (connection.Name == deleteSnapshotWindow.SelectedConnection && connection is MigrationPackageConnection)
						{
							_allConnections.Remove(connection);
							break;
						}
				}
			}
			finally
			{
				mnuSnapshot.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Does the same as DeleteMigrationPackage, but for SnapshotConnection entries.
		/// </summary>
		void DeleteSnapshot()
		{
			try
			{
				mnuSnapshot.Visibility = Visibility.Collapsed;
				DeleteSnapshotWindow deleteSnapshotWindow = new DeleteSnapshotWindow(this, false);
				deleteSnapshotWindow.ShowDialog();
				if (deleteSnapshotWindow.DialogResult == true)
				{
					if ((deleteSnapshotWindow.SelectedConnection == SourceConnectionList.Text && SourceConnectionList.SelectedItem is SnapshotConnection) ||
						(deleteSnapshotWindow.SelectedConnection == DestinationConnectionList.Text && DestinationConnectionList.SelectedItem is SnapshotConnection))
					{
						LoadConnectionLists();
						return;
					}

					foreach (Connection connection in _allConnections.Items)
						if (connection.Name == deleteSnapshotWindow.SelectedConnection && connection is SnapshotConnection)
						{
							_allConnections.Remove(connection);
							break;
						}
				}
			}
			finally
			{
				mnuSnapshot.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Returns false and does nothing when the trial has expired. It throws when the file is
		/// missing, when no definitions could be loaded, or when an equal connection already
		/// exists. On success it records the snapshot, adds a SnapshotConnection to
		/// _allConnections, tells the user and returns true.
		/// </summary>
		private bool LoadSnapshot(string fullPath)
		{
			bool result = false;
			if (Utils.IsTrialExpired() == true)
				return result;

			if (File.Exists(fullPath) == false)
			{
				throw new Exception("File \"" + fullPath + "\" not found");
			}

			Snapshot snapshot = null;

			using (var fileStream = File.Open(fullPath, FileMode.Open, FileAccess.Read))
			{
				// The index file is read with DataContractJsonSerializer, while each definition
				// file is read with Json.NET in LoadSnapshotDefinitions.
				var serializer = new DataContractJsonSerializer(typeof(Snapshot));
				snapshot = (Snapshot)serializer.ReadObject(fileStream);
			}

			// Definitions are replaced from disk only when SnapshotDirectory is set and exists.
			// Otherwise the list read from the index file is kept.
			if (string.IsNullOrEmpty(snapshot.SnapshotDirectory) == false && Directory.Exists(snapshot.SnapshotDirectory) == true)
				snapshot.CompareDefns = LoadSnapshotDefinitions(snapshot.SnapshotDirectory);

			if (snapshot == null || snapshot.CompareDefns == null)
			{
				throw new Exception("Unable to load snapshot from \"" + fullPath + "\"");
			}
			else
			{
				// The record is written before the duplicate check below, so it stays even when
				// that check throws.
				Snapshot.AddSnapshotRecord(snapshot.SnapshotName, fullPath);

				#region Add snapshot to connections

				SnapshotConnection snapshotConnection = new SnapshotConnection();
				snapshotConnection.SnapshotPath = fullPath;
				snapshotConnection.Name = snapshot.SnapshotName;

                snapshotConnection.CompareDefns.AddRange(snapshot.CompareDefns);

				// Equality is decided by _allConnections.Exists, and a match throws instead of
				// being added.
				if (_allConnections.Exists(snapshotConnection) == true)
					throw new Exception("Snapshot connection already exists in the connection list");

				_allConnections.Add(snapshotConnection);
				MessageBox.Show("Snapshot [" + snapshotConnection.Name + "] has been added to the connection list");
				result = true;

				#endregion
			}

			return result; // return success
		}

		/// <summary>
		/// Searches only the subdirectories of snapshotDirectory, recursively, and ignores .tcs
		/// files that sit directly in it. Each file becomes one CompareDefn, and a file that fails
		/// to deserialize throws and stops the whole load. The results follow directory enumeration
		/// order, which PopulateSnapshot relies on when it pairs attributes with members.
		/// </summary>
		private List<CompareDefn> LoadSnapshotDefinitions(string snapshotDirectory)
		{
			List<CompareDefn> compareDefs = new List<CompareDefn>();
			var dirs = Directory.GetDirectories(snapshotDirectory);

			foreach (string dir in dirs)
			{
				string[] files = Directory.GetFiles(dir, "*.tcs", SearchOption.AllDirectories);
				foreach (string file in files)
				{
					using (StreamReader reader = File.OpenText(file))
					{
						JsonSerializer serializer = new JsonSerializer();
						compareDefs.Add((CompareDefn)serializer.Deserialize(reader, typeof(CompareDefn)));
					}
				}
			}

			return compareDefs;
		}

		#endregion

		#region GUI

		/// <summary>
		/// Passes the highlighted node, so the dialog prefers the Highlighted choice when one is
		/// selected.
		/// </summary>
		private void btnSnapshot_Click(object sender, RoutedEventArgs e)
		{
			DisplaySnapshotDialog(TreeListView.SelectedItem as TreeItem);
		}

		private void mnuLoadMigrationPackage_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
		{
			try
			{
				mnuMigrate.Visibility = Visibility.Collapsed;
				Microsoft.Win32.OpenFileDialog ofDialog = new Microsoft.Win32.OpenFileDialog();
				ofDialog.DefaultExt = ".cmp"; // Default file extension
				ofDialog.Filter = "RendaTro Migration Packages (.cmp)|*.cmp"; // Filter files by extension  
				bool? result = ofDialog.ShowDialog();
				if (result == true)
				{
					string filename = ofDialog.FileName;
					if (SourceConnectionList.SelectedItem == null)
					{
						// With no source selected, the package loads with the same arguments as a
						// Yes answer, without asking.
						LoadMigrationPackage(filename, true, true, null, true);
					}
					else
					{
						MessageBoxResult yesNoCancelResult = MessageBox.Show("Would you like the migration package to become the new Source Connection?", "Load Migration Package", MessageBoxButton.YesNoCancel);
						// No loads the package with the shorter call and confirms it, Yes loads it
						// as the new source, and Cancel does nothing.
						if (yesNoCancelResult == MessageBoxResult.No)
						{
							if (LoadMigrationPackage(filename, true, true) == true)
								MessageBox.Show("Migration Package has been loaded");
						}
						else if (yesNoCancelResult == MessageBoxResult.Yes)
						{
							LoadMigrationPackage(filename, true, true, null, true);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteToErrorLog(ex);
				MessageBox.Show(ex.Message);
			}
			finally
			{
				mnuMigrate.Visibility = Visibility.Visible;
			}
		}

		private void mnuLoadMigrateSettings_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
		{
			try
			{
				// Hides the migrate menu while the migrate dialog is open and shows it again even
				// if that dialog throws.
				mnuMigrate.Visibility = Visibility.Collapsed;
				// The settings files are loaded and saved from the migrate dialog's buttons.
				btnMigrate_Click(sender, e);
			}
			finally
			{
				mnuMigrate.Visibility = Visibility.Visible;
			}
		}

		private void mnuLoadSnapshotSettings_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
		{
			try
			{
				// DisplaySnapshotDialog also hides the menu and shows it again in its own finally,
				// so the menu is already visible when this finally runs.
				mnuSnapshot.Visibility = Visibility.Collapsed;
				// The settings files are loaded and saved from the snapshot dialog's buttons.
				DisplaySnapshotDialog(TreeListView.SelectedItem as TreeItem);
			}
			finally
			{
				mnuSnapshot.Visibility = Visibility.Visible;
			}
		}

		private void mnuSaveMigrateSettings_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
		{
			try
			{
				mnuMigrate.Visibility = Visibility.Collapsed;
				// The settings files are loaded and saved from the migrate dialog's buttons.
				btnMigrate_Click(sender, e);
			}
			finally
			{
				mnuMigrate.Visibility = Visibility.Visible;
			}
		}

		private void mnuSaveSnapshotSettings_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
		{
			try
			{
				// Does the same as loading snapshot settings: the same dialog opens with the
				// highlighted node.
				mnuSnapshot.Visibility = Visibility.Collapsed;
				// The settings files are loaded and saved from the snapshot dialog's buttons.
				DisplaySnapshotDialog(TreeListView.SelectedItem as TreeItem);
			}
			finally
			{
				mnuSnapshot.Visibility = Visibility.Visible;
			}
		}

		private void mnuLoadSnapshot_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
		{
			try
			{
				mnuSnapshot.Visibility = Visibility.Collapsed;

				// LoadSnapshot also checks the trial, but here the user is told why nothing
				// happens.
				if (Utils.IsTrialExpired() == true)
				{
					MessageBox.Show("Feature not available in lite version", "Information");
					return;
				}

				Microsoft.Win32.OpenFileDialog ofDialog = new Microsoft.Win32.OpenFileDialog();
				ofDialog.DefaultExt = ".tcs"; // Default file extension
				ofDialog.Filter = "RendaTro Snapshots (.tcs)|*.tcs"; // Filter files by extension  
				bool? result = ofDialog.ShowDialog();
				if (result == true)
				{
					string filename = ofDialog.FileName;
					// The return value is ignored, and any exception from loading is logged and
					// shown by the catch below.
					LoadSnapshot(filename);
				}
			}
			catch (Exception ex)
			{
				Log.WriteToErrorLog(ex);
				MessageBox.Show(ex.Message);
			}
			finally
			{
				mnuSnapshot.Visibility = Visibility.Visible;
			}
		}

		private void mnuSaveSnapshot_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
		{
			// Works the same as the toolbar button and opens the dialog with the highlighted node.
			DisplaySnapshotDialog(TreeListView.SelectedItem as TreeItem);
		}

		private void mnuDeleteMigrationPackage_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
		{
			// The trial check happens before any dialog opens, so the menu is never hidden in this
			// case.
			if (Utils.IsTrialExpired() == true)
			{
				MessageBox.Show("Feature not available in lite version", "Information");
				return;
			}
			DeleteMigrationPackage();
		}

		private void mnuDeleteSnapshot_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
		{
			// Guards deletion the same way as migration packages before opening the delete dialog.
			if (Utils.IsTrialExpired() == true)
			{
				MessageBox.Show("Feature not available in lite version", "Information");
				return;
			}
			DeleteSnapshot();
		}

		#endregion
	}
}
