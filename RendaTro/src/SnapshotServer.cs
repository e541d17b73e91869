using System.Collections.Generic;
using System.Linq;

namespace RendaTro
{
    /// <summary>
    /// SnapshotServer represents a Snapshot that can be compared to and migrated to and from
    /// </summary>
    public class SnapshotServer : Server
    {
        private SnapshotConnection _connection = null;

        /// <summary>
        /// Returns the typed snapshot connection stored at construction, so callers get the same
        /// object that was passed to the base constructor.
        /// </summary>
        public override Connection Connection
        {
            get { return _connection; }
        }

        public SnapshotServer(SnapshotConnection connection)
            : base(connection)
        {
            // Kept in a typed field so the override can return it without a cast.
            _connection = connection;
        }

        /// <summary>
        /// NOOP
        /// </summary>
        public override bool Connect()
        {
            // A snapshot has no live server behind it, so connecting always succeeds and nothing
            // is opened.
            return true;
        }

        /// <summary>
        /// NOOP
        /// </summary>
        public override void Disconnect() { }

        /// <summary>
        /// Get a full blown CompareDefn for the snapshot object defined by TreeItem.
        /// The associated ObjectDefn for the snapshot is built if possible from the sources of the Reference.
        /// If there is no source then the destination is used.
        ///
        /// Note that a new CompareDefn will always be returned which is a deep clone of the
        /// Snapshot CompareDefn. If we attempt to directly update a Snapshot CompareDefn then all of the
        /// related snapshot server definitions will be updated.
        /// </summary>
        /// <param name="treeItem">TreeItem for the Snapshot object</param>
        /// <param name="args">Migration arguments; only migrations produce a definition</param>
        /// <returns>Defintion of the Snapshot</returns>
        public override CompareDefn GetCompareDefn(TreeItem treeItem, Args args)
        {
            // Stays null for anything other than a migration, and the method then returns null.
            CompareDefn compareDefn = null;

            if (args is MigrationArgs)
            {
                // Stays false when the snapshot matches the destination side or neither side, so
                // later member lookups then read DestinationCompareDefn.
                bool isSource = false;

                MigrationArgs mi = args as MigrationArgs;

                // determine source/destination relationship
                if (treeItem.SourceServer != null && treeItem.SourceServer.Name == mi.FromServer.Name)
                {
                    // The snapshot is the source of this migration, so the source definition is
                    // cloned and later member lookups read SourceCompareDefn.
                    isSource = true;
                    // worry - if there is no corresponding treeitem on the destination this will be null
                    CompareDefn sourceCompareDefn = treeItem.SourceCompareDefn;
                    if (sourceCompareDefn != null)
                    {
                        // A new CompareDefn is built rather than the shared snapshot one being
                        // edited, so setting MigrateAction here leaves other items that share the
                        // snapshot definition unchanged.
                        compareDefn = new CompareDefn(sourceCompareDefn.ObjectDefn, sourceCompareDefn.MigrateAction,
                            sourceCompareDefn.TreeItem);
                        compareDefn.ObjectDefnVisual = sourceCompareDefn.ObjectDefnVisual;
                        // The action chosen for this migration replaces the one copied from the
                        // snapshot definition.
                        compareDefn.MigrateAction = mi.MigrateAction;
                    }
                }
                else if (treeItem.DestinationServer != null && treeItem.DestinationServer.Name == mi.FromServer.Name)
                {
                    // worry - if there is no corresponding treeitem on the destination this will be null
                    CompareDefn destinationCompareDefn = treeItem.DestinationCompareDefn;
                    if (destinationCompareDefn != null)
                    {
                        compareDefn = new CompareDefn(destinationCompareDefn.ObjectDefn, destinationCompareDefn.MigrateAction,
                            destinationCompareDefn.TreeItem);
                        compareDefn.ObjectDefnVisual = destinationCompareDefn.ObjectDefnVisual;
                        // As on the source side, only the copy takes the migration's action.
                        compareDefn.MigrateAction = mi.MigrateAction;
                    }
                }

                // source or destination are null if there is no like treeItem on the other server.
                // in this case base is treeitem using above constructors.
                if (compareDefn == null)
                {
                    // Assumes BaseCompareDefn is never null; a null here throws before any copy is
                    // made.
                    CompareDefn baseCompareDefn = treeItem.BaseCompareDefn;
                    compareDefn = new CompareDefn(baseCompareDefn.ObjectDefn, baseCompareDefn.MigrateAction,
                        baseCompareDefn.TreeItem);
                    compareDefn.ObjectDefnVisual = baseCompareDefn.ObjectDefnVisual;
                    compareDefn.MigrateAction = mi.MigrateAction;
                }



                // update snapshot attributes to reference any selected attributes on dependant hierarchy
                // If this is an Attribute being migrated, then we should include a dependency to an underlying Members treeItems
                // with all of the associated attributes included for comparison purposes.
                if (treeItem.Object == ObjectType.Attribute && compareDefn != null)
                {
                    // Value dependencies are built only when attribute values are copied or
                    // overwritten, not for other actions on an attribute.
                    if ((mi.MigrateAction == MigrateActionType.CopyValues) ||
                      (mi.MigrateAction == MigrateActionType.OverwriteValues))
                    {
                        // Find parent Members treeItem and see if it is being included
                        var members = treeItem.FirstParentOfType(ObjectType.Hierarchy).
                          FindChildTreeItemsByObjectType(ObjectType.Members, true).FirstOrDefault();
                        if (members == null)
                        {
                            // With no Members item under the hierarchy there is nothing to attach
                            // attribute values to, so the plain clone is returned.
                            return compareDefn;
                        }
                        // Skips the dependency when Members is already migrated, or when this is
                        // not the last included attribute, so it is built only once per hierarchy.
                        bool include = members.IsIncluded(args) || !treeItem.IsLastIncludedChild(args);
                        if (include)
                        {
                            return compareDefn;
                        }

                        // Got attributes to snapshot! do it...
                        List<TreeItem> selAttributes = treeItem.ParentTreeItem.FindChildTreeItemsByObjectType(ObjectType.Attribute, true).
                          Where(attr => attr.IsIncluded(args) &&
                            ((attr.MigrateAction == MigrateActionType.CopyValues) ||
                              (attr.MigrateAction == MigrateActionType.OverwriteValues))).ToList();

                        // An empty selection gives no attributes to snapshot, so no dependency is
                        // attached.
                        if (selAttributes.Count <= 0)
                        {
                            return compareDefn;
                        }

                        CompareTM1MemberDefns refMemberDefn = null;
                        // Find source/destination member defn so we can construct a [hopefully] minimal definition
                        if (isSource)
                        {
                            if (members.SourceCompareDefn != null && members.SourceCompareDefn.ObjectDefn != null)
                            {
                                // The cast assumes a Members item always holds a
                                // CompareTM1MemberDefns; any other type throws
                                // InvalidCastException.
                                refMemberDefn = (CompareTM1MemberDefns)members.SourceCompareDefn.ObjectDefn;
                            }
                        }
                        else
                        {
                            if (members.DestinationCompareDefn != null && members.DestinationCompareDefn.ObjectDefn != null)
                            {
                                refMemberDefn = (CompareTM1MemberDefns)members.DestinationCompareDefn.ObjectDefn;
                            }
                        }

                        // If the chosen side has no member definition loaded, the attribute
                        // migrates without a dependency.
                        if (refMemberDefn == null)
                        {
                            return compareDefn;
                        }

                        // The new definition is filled only with members that carry the selected
                        // attributes, which keeps it smaller than the full reference set.
                        CompareTM1MemberDefns newMemberDefn =
                          new CompareTM1MemberDefns(refMemberDefn.DimName,
                            refMemberDefn.HierarchyName, true);
                        newMemberDefn.Members = new List<ESObjects.ESMember>();
                        Utils.GetMembersWithAttributes(refMemberDefn.Members, newMemberDefn.Members,
                          selAttributes.Select(x => x.Name).ToList());

                        // MigrateActionType.None with no TreeItem marks this as comparison data
                        // only, not an item that is migrated itself.
                        treeItem.Reference.DependencyCompareDefn = new CompareDefn(newMemberDefn,
                            MigrateActionType.None, null);
                    }
                }
                else if (treeItem.Object == ObjectType.Members && treeItem.ParentTreeItem != null)
                {
                    // This is a Members comparison where we need to check if we need to include attributes

                    // Find attributes attached to this hierarchy that are being included
                    List<TreeItem> selAttributes = treeItem.ParentTreeItem.FindChildTreeItemsByObjectType(ObjectType.Attribute, true).
                      Where(attr => attr.IsIncluded(args)).ToList();
                    // An attribute must be included and also set to copy or overwrite values
                    // before its values travel with the members.
                    selAttributes =
                      selAttributes.Where(attr => (attr.MigrateAction == MigrateActionType.CopyValues) ||
                        (attr.MigrateAction == MigrateActionType.OverwriteValues)).ToList();
                            // also only copy attributes that are being migrated

                    if (selAttributes.Count <= 0)
                    {
                        // compareDefn is never null at this point, so a Members item with no
                        // value-copying attributes gets its plain clone.
                        return compareDefn;
                    }

                    // Get a reference CompareDefn
                    CompareTM1MemberDefns refMemberDefn = null;
                    // The same source or destination choice made above picks which member set
                    // feeds the attribute values.
                    if (isSource)
                    {
                        if (treeItem.SourceCompareDefn != null && treeItem.SourceCompareDefn.ObjectDefn != null)
                        {
                            refMemberDefn = (CompareTM1MemberDefns)treeItem.SourceCompareDefn.ObjectDefn;
                        }
                    }
                    else
                    {
                        if (treeItem.DestinationCompareDefn != null && treeItem.DestinationCompareDefn.ObjectDefn != null)
                        {
                            refMemberDefn = (CompareTM1MemberDefns)treeItem.DestinationCompareDefn.ObjectDefn;
                        }
                    }

                    // With no reference definition, the dependency is skipped and the Members
                    // clone is still returned.
                    if (refMemberDefn != null)
                    {
                        // Construct a new definition with the members and associated attributes for our attr treeItems
                        CompareTM1MemberDefns newMemberDefn = new CompareTM1MemberDefns(refMemberDefn.DimName,
                          refMemberDefn.HierarchyName, true);
                        newMemberDefn.Members = new List<ESObjects.ESMember>();
                        Utils.GetMembersWithAttributes(refMemberDefn.Members, newMemberDefn.Members,
                          selAttributes.Select(x => x.Name).ToList());

                        // Set dependency compare defn and TreeItem
                        selAttributes.Last().Reference.DependencyCompareDefn =
                          new CompareDefn(newMemberDefn, MigrateActionType.CopyValues, treeItem);
                    }
                }
            }

            // Null only when args is not MigrationArgs.
            return compareDefn;
        }
        /// <summary>
        /// Note that a snapshot is hardcoded as a read-only server. For this reason,
        /// we should never call this function.
        /// </summary>
        /// <param name="CompareDefn"></param>
        /// <param name="errorInfo"></param>
        /// <param name="warningInfo"></param>
        public override void MigrateCompareDefn(CompareDefn CompareDefn, ref RenneNia.Error errorInfo, ref string warningInfo)
        {
            // A snapshot is read-only and is never a valid migration target, so any call fails at
            // once.
            throw new System.NotSupportedException();
        }
    }
}
