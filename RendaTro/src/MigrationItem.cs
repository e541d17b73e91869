using System;
using System.Collections.Generic;
using ESObjects;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace RendaTro
{
    [DataContract(Namespace = "")]
    public class MigrationItem
    {
        // this is just a holding class for Migration Item data.

        #region Private fields

        private MigrationDiscoveryType _discovery;
        private CompareDefn _compareDefn;
        private Type _compareObjectType;
        private TreeItem _treeItem;
        private RelationshipType _relationship;

        #endregion // Private fields

        // used to caputre any issues along the way (typically encountered during the Discovery phase or
        // during the tabular output phase in the TRA
        [XmlIgnore, IgnoreDataMember]
        public List<MigrationIssue> MigrationIssues { get; set; }

        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public MigrationDiscoveryType Discovery { get { return (_discovery); } }

        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public CompareDefn CompareDefn { get { return (_compareDefn); } }

        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public Type CompareObjectType { get { return (_compareObjectType); } }


        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public TreeItem TreeItem
        {
            get { return (_treeItem); }
        }

        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public List<TreeItem> TreeItems { get; set; } // Can be multiple tree items if this represents a duplicate MigrationItem

        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public MigrateActionType MigrateAction { get; set; }

        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public RelationshipType Relationship { get { return (_relationship); } }

        /// <summary>
        /// compareDefn must not be null because its MigrateAction is read at once. A null treeItem
        /// keeps the tree item already held.
        /// </summary>
        public void SetCompareDefn(CompareDefn compareDefn, RelationshipType relationship, MigrationItem dependentMigrationItem = null, TreeItem treeItem = null)
        {

            if (treeItem != null)
            {
                _treeItem = treeItem;
            }

            _compareDefn = compareDefn;
            // The definition's action is taken first; a dependent item's action can only override
            // it while it is still None.
            MigrateAction = _compareDefn.MigrateAction;

            // View data definitions are typed by the definition class itself, since they may carry
            // no ObjectDefn.
            if (compareDefn is CompareViewDataDefn)
            {
                _compareObjectType = typeof(CompareViewDataDefn);
            }
            else if (compareDefn.ObjectDefn != null)
            {
                _compareObjectType = compareDefn.ObjectDefn.GetType();
            }

            _relationship = relationship;

            // Actions are inherited only when this item has none of its own and there is a
            // dependent item to take it from.
            if (MigrateAction == MigrateActionType.None
                && dependentMigrationItem != null)
            {
                switch (dependentMigrationItem.MigrateAction)
                {
                    case MigrateActionType.None:
                    case MigrateActionType.Ignore:
                        // When the dependent does nothing, non-precedent items become Ignore. A
                        // precedent copies the dependent's None or Ignore as it is.
                        if (_relationship != RelationshipType.Precedent)
                        {
                            MigrateAction = MigrateActionType.Ignore;
                        }
                        else
                        {
                            MigrateAction = dependentMigrationItem.MigrateAction;
                        }
                        break;

                    // For an active dependent, only a precedent takes over its action. Any other
                    // relationship leaves this item at None.
                    case MigrateActionType.Copy:
                    case MigrateActionType.CopyValues:
                    case MigrateActionType.Delete:
                    case MigrateActionType.Overwrite:
                    case MigrateActionType.OverwriteValues:


                        // need to copy this as well, unless this
                        // item has a precedent relationship.   
                        // that would cause the precedent item
                        // to perform an action it does not need to do
                        if (_relationship == RelationshipType.Precedent)
                        {
                            MigrateAction = dependentMigrationItem.MigrateAction;
                        }

                        break;
                }
            }

        }

        private List<MigrationItem> _affectedItems = new List<MigrationItem>();



        /// <summary>
        /// Every setting goes through SetCompareDefn, so the constructor and later re-assignment
        /// share the same inheritance rules.
        /// </summary>
        public MigrationItem(CompareDefn compareDefn, RelationshipType relationship, MigrationItem dependentMigrationItem = null, TreeItem treeItem = null)
        {
            SetCompareDefn(compareDefn, relationship, dependentMigrationItem, treeItem);
        }

        public void AddAffectedItem(MigrationItem affectedItem)
        {
            _affectedItems.Add(affectedItem);
        }

        /// <summary>
        /// The hash mixes the action name, the object type name and the object's own hash. The same
        /// object under two actions therefore hashes differently.
        /// </summary>
        public override int GetHashCode()
        {
            // The name of the action is hashed, not its number. An undefined action value gives a
            // null name and throws here.
            int retVal = System.Enum.GetName(typeof(MigrateActionType), this.MigrateAction).GetHashCode();

            if (this.CompareDefn != null && this.CompareDefn.ObjectDefn != null)
            {
                retVal = retVal ^ this.CompareDefn.ObjectDefn.GetType().Name.GetHashCode();
                retVal = retVal ^ this.CompareDefn.ObjectDefn.GetHashCode();

                if (this.CompareDefn.ObjectDefn is CompareTM1AttributeDefn)
                {
                    // this is a special attribute case where the attribute value may get overwritten
                    if (this.MigrateAction == MigrateActionType.CopyValues || this.MigrateAction == MigrateActionType.OverwriteValues)
                    {
                        // tack on the hierarchy name so the migration will consider an attribute copy of the parent
                        // element on the dimension to be different than just the attribute of the element on the dimension in general
                        CompareTM1AttributeDefn catDefn = this.CompareDefn.ObjectDefn as CompareTM1AttributeDefn;
                        // The hierarchy name is mixed in only for value copies of attributes, and
                        // only when it is non-empty.
                        if (!String.IsNullOrEmpty(catDefn.HierarchyName))
                        {
                            // The "hier" suffix keeps this term from matching the hash of a bare
                            // string equal to the hierarchy name.
                            retVal = retVal ^ (catDefn.HierarchyName + "hier").GetHashCode();
                        }
                    }
                }
            }

            return (retVal);
        }

    }
}
