using ESObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace RendaTro
{
    [DataContract(IsReference = true, Namespace = "")]
    public partial class TreeItem : IComparable<TreeItem>, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds an item under parentTreeItem with an empty child collection. The caller is
        /// responsible for adding the new item to the parent's TreeItems; the constructor only
        /// stores the back-reference.
        /// </summary>
        public TreeItem(TreeItem parentTreeItem, String name, GroupType groupType, ObjectType objectType, Server server = null, bool? isSourceConnection = null, ObjectData objectData = null)
        {
            // A supplied ObjectData is used as is rather than copied, which is how Clone makes two
            // items share one state object.
            Reference = objectData;

            if (Reference == null)
            {
                Reference = new ObjectData();
            }

            // Created empty here because many methods below loop over TreeItems without a null
            // check.
            TreeItems = new SortedObservableCollection<TreeItem>();
            Checked = false;

            ParentTreeItem = parentTreeItem;
            Name = name;
            Group = groupType;

            // The nullable flag picks the side: true stores server as SourceServer, false stores
            // it as DestinationServer, and null leaves both servers unset whatever server holds.
            if (isSourceConnection == true)
            {
                SourceServer = server;
            }
            else if (isSourceConnection == false)
            {
                DestinationServer = server;
            }

            Object = objectType;
            // Re-raises ObjectData's own change events, which it sends for Checked, IsVisible and
            // IsExpanded, as this item's PropertyChanged under the same property name. An
            // ObjectData shared by several items fires into every item that subscribed to it.
            Reference.OnPropertyChanged += (sender, args) =>
            {
                NotifyPropertyChanged(args.PropertyName);
            };
        }

        /// <summary>
        /// Reading a selections file runs no constructor, so each item gets its own ObjectData here
        /// before its members are set.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // Items read back this way get no constructor subscription to
            // Reference.OnPropertyChanged, so later Checked, IsVisible and IsExpanded changes on
            // them are not re-raised as PropertyChanged.
            Reference = new ObjectData();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObjectData Reference { get; set; }
        private bool _runAsync;

        public bool RunAsync
        {
            get { return _runAsync; }
            set { _runAsync = value; }
        }

        /// <summary>
        /// Reports true for every item, whatever its type or statuses; SetMigrateActionPermissions
        /// and SetMigrateActionRecursive both consult it.
        /// </summary>
        public bool CanMigrate
        {
            get
            {
                return true;
            }
        }

        public bool CanCopyViewDataToDestinationConnection
        {
            get
            {
                return Object == ObjectType.ViewData || Object == ObjectType.ViewDatas;
            }
        }

        /// <summary>
        /// Also true for the Attributes group, not only a single Attribute; the next three
        /// properties use the same two-type test.
        /// </summary>
        public bool CanCopyAttributeDataToDestinationConnection
        {
            get
            {
                return Object == ObjectType.Attribute || Object == ObjectType.Attributes;
            }
        }

        public bool CanCopyAttributeDataToSourceConnection
        {
            get
            {
                return Object == ObjectType.Attribute || Object == ObjectType.Attributes;
            }
        }

        /// <summary>
        /// This item's version accepts both Attribute and Attributes, while the property of the
        /// same name on ObjectData accepts only Attribute.
        /// </summary>
        public bool CanMergeValueIntoDestinationConnection
        {
            get
            {
                return Object == ObjectType.Attribute || Object == ObjectType.Attributes;
            }
        }

        public bool CanMergeValueIntoSourceConnection
        {
            get
            {
                return Object == ObjectType.Attribute || Object == ObjectType.Attributes;
            }
        }

        /// <summary>
        /// Stored in Reference and written by SetMigrateActionPermissions. These setters raise no
        /// change event; SetMigrateActionPermissions announces all the flags together once it has
        /// finished.
        /// </summary>
        public bool CanCreateOnSourceConnection
        {
            get
            {
                return Reference.CanCreateOnSourceConnection;
            }
            
            set
            {
                Reference.CanCreateOnSourceConnection = value;
            }
        }

        /// <summary>
        /// IsMigrateActionValid reads this flag together with CanReplaceOnDestinationConnection to
        /// decide whether Copy or Overwrite toward the destination is allowed.
        /// </summary>
        public bool CanCreateOnDestinationConnection
        {
            get 
            {
                return Reference.CanCreateOnDestinationConnection;
            }
            set
            {
                Reference.CanCreateOnDestinationConnection = value;
            }
        }

        public bool CanMergeIntoSourceConnection
        {
            get
            {
                return Reference.CanMergeIntoSourceConnection;
            }
            set
            {
                Reference.CanMergeIntoSourceConnection = value;
            }
        }

        public bool CanMergeIntoDestinationConnection
        {
            get
            {
                return Reference.CanMergeIntoDestinationConnection;
            }
            set
            {
                Reference.CanMergeIntoDestinationConnection = value;
            }
        }

        public bool CanReplaceOnSourceConnection
        {
            get
            {
                return Reference.CanReplaceOnSourceConnection;
            }
            set
            {
                Reference.CanReplaceOnSourceConnection = value;
            }
        }

        public bool CanReplaceOnDestinationConnection
        {
            get
            {
                return Reference.CanReplaceOnDestinationConnection;
            }
            set
            {
                Reference.CanReplaceOnDestinationConnection = value;
            }
        }

        /// <summary>
        /// When a Delete request is validated, IsMigrateActionValid picks this flag or its
        /// destination twin according to the toSource direction.
        /// </summary>
        public bool CanDeleteFromSourceConnection
        {
            get
            {
                return Reference.CanDeleteFromSourceConnection;
            }
            set
            {
                Reference.CanDeleteFromSourceConnection = value;
            }
        }

        public bool CanDeleteFromDestinationConnection
        {
            get
            {
                return Reference.CanDeleteFromDestinationConnection;
            }
            set
            {
                Reference.CanDeleteFromDestinationConnection = value;
            }
        }

        /// <summary>
        /// Only a Members item reports true; the item's statuses play no part.
        /// </summary>
        public bool CanAddNewIntoSourceConnection
        {
            get
            {
                return Object == ObjectType.Members;
            }
        }

        /// <summary>
        /// Unlike the Reference-backed flags above, the two overwrite flags live on the item
        /// itself, so they are not shared through ObjectData; Clone copies them through its
        /// property loop instead.
        /// </summary>
        bool _canOverwriteOnDestinationConnection;

        public bool CanOverwriteOnDestinationConnection
        {
            get
            {
                return _canOverwriteOnDestinationConnection;
            }
            set
            {
                _canOverwriteOnDestinationConnection = value;
            }
        }

        bool _canOverwriteOnSourceConnection;

        public bool CanOverwriteOnSourceConnection
        {
            get
            {
                return _canOverwriteOnSourceConnection;
            }
            set
            {
                _canOverwriteOnSourceConnection = value;
            }
        }

        /// <summary>
        /// A type-only test that also covers Members, which the value-replace flags below do not
        /// include.
        /// </summary>
        public bool CanOverwriteValuesOnDestinationConnection
        {
            get
            {
                return Object == ObjectType.Members || Object == ObjectType.Attributes || Object == ObjectType.Attribute;
            }
        }

        public bool CanOverwriteValuesOnSourceConnection
        {
            get
            {
                return Object == ObjectType.Members || Object == ObjectType.Attributes || Object == ObjectType.Attribute;
            }
        }
        public bool CanReplaceValuesOnDestinationConnection
        {
            get
            {
                return Object == ObjectType.Attribute || Object == ObjectType.Attributes;
            }
        }
        public bool CanReplaceValuesOnSourceConnection
        {
            get
            {
                return Object == ObjectType.Attribute || Object == ObjectType.Attributes;
            }
        }

        /// <summary>
        /// True whenever the item has at least one child, whatever the children's statuses are.
        /// </summary>
        public bool CanSyncSourceConnection
        {
            get
            {
                return (TreeItems != null && TreeItems.Count > 0);
            }
        }

        /// <summary>
        /// Same as the source-side test except that an Attributes group never reports true.
        /// </summary>
        public bool CanSyncDestinationConnection
        {
            get
            {
                return TreeItems != null && TreeItems.Count > 0 && Object != ObjectType.Attributes;
            }
        }

        /// <summary>
        /// Serialized, but because EmitDefaultValue is false the enum's default value is left out
        /// of the file and restored as the default on reading.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ObjectType Object
        {
            get
            {
                return Reference.Object;
            }
            set
            {
                Reference.Object = value;
            }
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESApplicationType ApplicationType
        {
            get
            {
                return Reference.ApplicationType;
            }
            set
            {
                Reference.ApplicationType = value;
            }
        }

        /// <summary>
        /// Not a DataMember, so servers are not saved with a selections file and come back null
        /// after loading.
        /// </summary>
        public Server SourceServer
        {
            get 
            {
                return Reference.SourceServer;
            }
            set
            {
                Reference.SourceServer = value;
            }
        }

        public Server DestinationServer
        {
            get
            {
                return Reference.DestinationServer;
            }
            set 
            { 
                Reference.DestinationServer = value;
            }
        }

        /// <summary>
        /// The destination connection the items under this one were loaded against; the load sets
        /// it on "All Objects".
        /// </summary>
        public Connection ChildConnection { get; set; }

        public CompareResultsFilterType CompareResultsFilter
        {
            get
            {
                return Reference.CompareResultsFilter;
            }
            set
            {
                Reference.CompareResultsFilter = value;
            }
        }

        public StatusFilterType StatusFilter
        {
            get
            {
                return Reference.StatusFilter;
            }
            set
            {
                Reference.StatusFilter = value;
            }
        }

        /// <summary>
        /// The contract is declared with IsReference = true, so the serializer keeps object
        /// identity; that lets the parent and child links, which point at each other, round-trip
        /// without endless recursion.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public TreeItem ParentTreeItem { get; set; }

        /// <summary>
        /// Nullable, so an item can be neither checked nor unchecked; IsIncluded and
        /// IsIncludedInExport only treat the value true as checked.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool? Checked
        {
            get
            {
                return Reference.Checked;
            }
            set
            {
                Reference.Checked = value;
            }
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IsVisible
        {
            get
            {
                return Reference.IsVisible;
            }
            set
            {
                Reference.IsVisible = value;
            }
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool? IsExpanded
        {
            get
            {
                return Reference.IsExpanded;
            }
            set
            {
                Reference.IsExpanded = value;
            }
        }

        /// <summary>
        /// Kept on the item itself rather than in Reference. Equals, CompareTo, ToString and every
        /// name lookup below compare this value.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public String Name
        {
            get;
            set;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public GroupType Group
        {
            get
            {
                return Reference.Group;
            }
            set
            {
                Reference.Group = value;
            }
        }

        /// <summary>
        /// Holds the direct children; FindChildTreeItemsByObjectType, FindChildTreeItemsByName and
        /// the status and compare passes walk it recursively in its stored order.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SortedObservableCollection<TreeItem> TreeItems { get; set; }

        /// <summary>
        /// Built lazily: when Reference holds no definition, or one whose ObjectDefn is null, a new
        /// one is made from Object, Name and ancestor names. For example, a Subset named S under
        /// hierarchy H of dimension D gets CompareTM1SubsetDefn(S, D, H). A type that no case
        /// handles keeps a null ObjectDefn, so every later read builds it again.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public CompareDefn BaseCompareDefn
        {
            get
            {
                if (Reference.BaseCompareDefn != null && Reference.BaseCompareDefn.ObjectDefn != null)
                {
                    return Reference.BaseCompareDefn;
                }
                else
                {
                    // Replaces whatever incomplete definition was stored, so a definition with a
                    // null ObjectDefn is discarded rather than filled in.
                    Reference.BaseCompareDefn = new CompareDefn();

                    switch (Object)
                    {
                        case ObjectType.Application:
                        case ObjectType.Folder:
                            Reference.BaseCompareDefn.ObjectDefn = new CompareTM1ApplicationDefn(Name);
                            break;
                        case ObjectType.Attributes:
                            // Needs both a Dimension and a Hierarchy ancestor, because
                            // FirstParentOfType returns null when none is found and .Name is read
                            // straight away; the same holds for every case below that looks up
                            // ancestors.
                            Reference.BaseCompareDefn.ObjectDefn = new CompareTM1AttributeDefns(FirstParentOfType(ObjectType.Dimension).Name, FirstParentOfType(ObjectType.Hierarchy).Name);
                            break;
                        case ObjectType.Attribute:
                            // The attribute type is fixed to String here, whatever the real
                            // attribute holds.
                            Reference.BaseCompareDefn.ObjectDefn = new CompareTM1AttributeDefn(Name, FirstParentOfType(ObjectType.Dimension).Name, FirstParentOfType(ObjectType.Hierarchy).Name, ESAttributeType.String);
                            break;
                        case ObjectType.Chore:
                            Reference.BaseCompareDefn.ObjectDefn = new CompareTM1ChoreDefn(Name);
                            break;
                        case ObjectType.Cube:
                            Reference.BaseCompareDefn.ObjectDefn = new CompareTM1CubeDefn(Name);
                            break;
                        case ObjectType.Dimension:
                            Reference.BaseCompareDefn.ObjectDefn = new CompareTM1DimensionDefn(Name);
                            break;
                        case ObjectType.Hierarchy:
                            Reference.BaseCompareDefn.ObjectDefn = new CompareTM1HierarchyDefn(FirstParentOfType(ObjectType.Dimension).Name, Name);
                            break;
                        case ObjectType.Members:
                            // The third argument is passed as true for every Members item built
                            // here.
                            Reference.BaseCompareDefn.ObjectDefn = new CompareTM1MemberDefns(FirstParentOfType(ObjectType.Dimension).Name, FirstParentOfType(ObjectType.Hierarchy).Name, true);
                            break;
                        case ObjectType.Process:
                            Reference.BaseCompareDefn.ObjectDefn = new CompareTM1ProcessDefn(Name);
                            break;
                        case ObjectType.Rule:
                            // A rule is identified by the name of its cube ancestor rather than by
                            // its own Name.
                            Reference.BaseCompareDefn.ObjectDefn = new CompareTM1RuleDefn(FirstParentOfType(ObjectType.Cube).Name);
                            break;
                        case ObjectType.Subset:
                        case ObjectType.PrivateSubset:
                            Reference.BaseCompareDefn.ObjectDefn = new CompareTM1SubsetDefn(Name, FirstParentOfType(ObjectType.Dimension).Name, FirstParentOfType(ObjectType.Hierarchy).Name);
                            // The shared case builds a public subset definition, then marks it
                            // private afterwards when the item is a PrivateSubset.
                            if (Object == ObjectType.PrivateSubset)
                            {
                                (Reference.BaseCompareDefn.ObjectDefn as CompareTM1SubsetDefn).Private = true;
                            }
                            break;
                        case ObjectType.View:
                        case ObjectType.PrivateView:
                            Reference.BaseCompareDefn.ObjectDefn = new CompareTM1ViewDefn(Name, FirstParentOfType(ObjectType.Cube).Name);
                            if (Object == ObjectType.PrivateView)
                            {
                                (Reference.BaseCompareDefn.ObjectDefn as CompareTM1ViewDefn).Private = true;
                            }
                            break;
                        default:
                            break;
                    }

                    if(Reference.BaseCompareDefn != null)
                    {
                        // Copies the action in force at build time; a later change of
                        // MigrateAction does not update a definition that has already been built.
                        Reference.BaseCompareDefn.MigrateAction = MigrateAction;
                    }

                    return Reference.BaseCompareDefn;
                }
            }
            set
            {
                Reference.BaseCompareDefn = value;
            }
        }

        /// <summary>
        /// Held on the item itself, not in Reference. GetDimensionalityMigrateWarnings reads cube
        /// dimensions from the opposite side's definition, and SetMigrationPackageActionsRecursive
        /// takes the package action from the source definition.
        /// </summary>
        public CompareDefn SourceCompareDefn { get; set; }

        public CompareDefn DestinationCompareDefn { get; set; }

        /// <summary>
        /// Read-only here; ObjectData recomputes it whenever SourceContent is assigned.
        /// </summary>
        public string SourceCheckSum
        { 
            get
            {
                return Reference.SourceCheckSum;
            }
        }

        public string DestinationCheckSum
        {
            get
            {
                return Reference.DestinationCheckSum;
            }
        }

        /// <summary>
        /// Assigning content also recomputes the matching checksum in ObjectData, but raises no
        /// PropertyChanged.
        /// </summary>
        public string SourceContent
        {
            get
            {
                return Reference.SourceContent;
            }
            set
            {
                Reference.SourceContent = value;
            }
        }

        public string DestinationContent
        {
            get
            {
                return Reference.DestinationContent;
            }
            set
            {
                Reference.DestinationContent = value;
            }
        }

        /// <summary>
        /// The setter validates the request, pushes it to the children, then lets this group or its
        /// parent recompute a summary. Overwrite skips validation. For a Parent group with any
        /// other valid value, such as Copy, SetMigrateActionRecursive first gives each child Copy,
        /// then SetGroupMigrateActionRecursive rebuilds this item's action from the children,
        /// possibly to Varies, and also climbs to the ancestors, which is why skip stops the second
        /// climb at the end.
        /// </summary>
        public MigrateActionType MigrateAction
        {
            get
            {
                return Reference.MigrateAction;
            }
            set
            {
                var skip = false;
                if (value == MigrateActionType.Overwrite || IsMigrateActionValid(value))
                {
                    SetMigrateActionRecursive(value);

                    if (Group == GroupType.Parent && value != MigrateActionType.Overwrite)
                    {
                        SetGroupMigrateActionRecursive();
                        skip = true;
                    }
                }
                else
                {
                    // An invalid request leaves the children untouched and sets only this item to
                    // Ignore, which IsMigrateActionValid always accepts.
                    SetMigrateAction(MigrateActionType.Ignore);
                }

                NotifyPropertyChanged(nameof(MigrateAction));
                NotifyPropertyChanged(nameof(MigrateActionDescription));

                // Ancestors recompute their summary from their children after any change that has
                // not already climbed the tree.
                if (ParentTreeItem != null && !skip)
                {
                    ParentTreeItem.SetGroupMigrateActionRecursive();
                }
            }
        }
        
        public string MigrateActionWarning
        {
            get
            {
                return Reference.MigrateActionWarning;
            }
            set
            {
                // Raises events only when the text actually changes, so setting the same warning
                // twice notifies once.
                if (value != Reference.MigrateActionWarning)
                {
                    Reference.MigrateActionWarning = value;
                    NotifyPropertyChanged(nameof(MigrateActionWarning));
                    NotifyPropertyChanged(nameof(HasMigrateActionWarning));
                }
            }
        }
        
        public bool HasMigrateActionWarning
        {
            get
            {
                return !string.IsNullOrEmpty(Reference.MigrateActionWarning);
            }
        }

        /// <summary>
        /// Built from the stored action and the server names. With Copy, Name Sales and a source
        /// server named Prod the result is "Copy Sales from Prod"; with Overwrite and a destination
        /// named Dev it is "Overwrite Sales from Prod on Dev". Actions no case handles, such as
        /// CopyValues, keep the prefix "CopyValues Sales from ".
        /// </summary>
        public string MigrateActionDescription
        {
            get
            {
                var s = Reference.MigrateAction + " " + Name + " from ";

                switch (Reference.MigrateAction)
                {
                    case MigrateActionType.None:
                        // None yields null rather than an empty string, so bound text shows
                        // nothing.
                        s = null;
                        break;
                    case MigrateActionType.Ignore:
                        s = "Ignore " + Name;
                        break;
                    case MigrateActionType.Varies:
                        s = "Individual actions vary";
                        break;
                    case MigrateActionType.Delete:
                        if (DestinationServer != null)
                        {
                            s = s + DestinationServer.Name;
                        }
                        else
                        {
                            s = s + "destination connection";
                        }
                        break;
                    case MigrateActionType.Overwrite:
                        if (SourceServer != null && DestinationServer != null)
                        {
                            s = s + SourceServer.Name + " on " + DestinationServer.Name;
                        }
                        else
                        {
                            s = s + "source connection into destination connection";
                        }
                        break;
                    case MigrateActionType.Copy:
                        if (SourceServer != null)
                        {
                            s = s + SourceServer.Name;
                        }
                        else
                        {
                            s = s + "source connection";
                        }
                        break;
                    default:
                        break;
                }

                return s;
            }
        }

        /// <summary>
        /// Each status setter stores into Reference and then raises its own change event.
        /// </summary>
        public StatusType SourceStatus
        {
            get 
            {
                return Reference.SourceStatus;
            }
            set
            {
                Reference.SourceStatus = value;
                NotifyPropertyChanged(nameof(SourceStatus));
            }
        }

        public string SourceStatusWarning
        {
            get
            {
                return Reference.SourceStatusWarning;
            }
            set
            {
                Reference.SourceStatusWarning = value;
                NotifyPropertyChanged(nameof(SourceStatusWarning));
            }
        }

        public StatusType DestinationStatus
        {
            get
            {
                return Reference.DestinationStatus;
            }
            set
            {
                Reference.DestinationStatus = value;
                NotifyPropertyChanged(nameof(DestinationStatus));
            }
        }

        public string DestinationStatusWarning
        {
            get
            {
                return Reference.DestinationStatusWarning;
            }
            set
            {
                Reference.DestinationStatusWarning = value;
                NotifyPropertyChanged(nameof(DestinationStatusWarning));
            }
        }

        public CompareResultType CompareResult
        {
            get
            {
                return Reference.CompareResult;
            }
            set
            {
                Reference.CompareResult = value;
                NotifyPropertyChanged(nameof(CompareResult));
            }
        }

        public MigrateResultType MigrateResult
        {
            get
            {
                return Reference.MigrateResult;
            }
            set
            {
                Reference.MigrateResult = value;
                NotifyPropertyChanged(nameof(MigrateResult));
            }
        }

        /// <summary>
        /// The setter raises no event; assigning CompareError both derives this flag in ObjectData
        /// and raises the event for it.
        /// </summary>
        public bool HasCompareError
        {
            get
            {
                return Reference.HasCompareError;
            }
            set
            {
                Reference.HasCompareError = value;
            }
        }

        public string CompareError
        {
            get
            {
                return Reference.CompareError;
            }
            set 
            { 
                Reference.CompareError = value;
                NotifyPropertyChanged(nameof(CompareError));
                NotifyPropertyChanged(nameof(HasCompareError));
            }
        }

        public string MigrateError
        {
            get
            {
                return Reference.MigrateError;
            }
            set
            {
                Reference.MigrateError = value;
                NotifyPropertyChanged(nameof(MigrateError));
            }
        }

        public string CompareWarning
        {
            get
            {
                return Reference.CompareWarning;
            }
            set 
            { 
                Reference.CompareWarning = value;
                NotifyPropertyChanged(nameof(CompareWarning));
            }
        }

        public string MigrateWarning
        {
            get
            {
                return Reference.MigrateWarning;
            }
            set
            {
                Reference.MigrateWarning = value;
                NotifyPropertyChanged(nameof(MigrateWarning));
            }
        }

        public string MigrateSuccess
        {
            get
            {
                return Reference.MigrateSuccess;
            }
            set
            {
                Reference.MigrateSuccess = value;
                NotifyPropertyChanged(nameof(MigrateSuccess));
            }
        }

        /// <summary>
        /// Counts this item and every descendant whose Checked is true, leaving out Parent groups.
        /// So a group holding one checked leaf reports true, while a checked Parent group with no
        /// checked leaf reports false.
        /// </summary>
        public bool HasCheckedItems
        {
            get
            {
                return GetTreeItemCountBothConnections(SelectionType.Checked) > 0;
            }
        }

        public KeyValuePair<string, List<KeyValuePair<string, string>>> MigrateErrorList 
        { 
            get
            {
                return Reference.MigrateErrorList;
            }
            set
            {
                Reference.MigrateErrorList = value;
            }
        } 

        /// <summary>
        /// Filled elsewhere; when the selection is Selected, UpdateCompareResultsRecursive walks
        /// this list instead of TreeItems.
        /// </summary>
        public List<TreeItem> SelectedTreeItems { get; set; }

        /// <summary>
        /// Chooses the search by the runtime class name of compareDefn.ObjectDefn, collects every
        /// descendant of the matching object type, and returns the first one, in depth-first order,
        /// that passes the type's own test. A class name no case handles, or a search that finds
        /// nothing, ends in KeyNotFoundException. Every exception is written to the error log and
        /// rethrown with its original stack.
        /// </summary>
        public TreeItem FindChildTreeItemByCompareDefn(CompareDefn compareDefn)
        {
            TreeItem foundTreeItem = null;

            try
            {
                switch (compareDefn.ObjectDefn.GetType().Name)
                {
                    case "CompareTM1ApplicationDefn":
                        var compareTM1ApplicationDefn = (compareDefn.ObjectDefn as CompareTM1ApplicationDefn);
                        // Besides the name, the candidate's TM1Path must match, and reading the
                        // candidate's BaseCompareDefn can build that definition on the spot.
                        foundTreeItem = FindChildTreeItemsByObjectType(ObjectType.Application).Find(delegate (TreeItem treeItem) { return treeItem.Name == compareTM1ApplicationDefn.Name && (treeItem.BaseCompareDefn.ObjectDefn as CompareTM1ApplicationDefn).TM1Path == compareTM1ApplicationDefn.TM1Path; });
                        break;
                    case "CompareTM1AttributeDefns":
                        var compareTM1AttributeDefns = (compareDefn.ObjectDefn as CompareTM1AttributeDefns);
                        // Attributes groups are matched only by their parent's name against
                        // DimName; the first match in tree order wins even if several hierarchies
                        // hold such a group.
                        foundTreeItem = FindChildTreeItemsByObjectType(ObjectType.Attributes).Find(delegate (TreeItem treeItem) { return treeItem.ParentTreeItem.Name == compareTM1AttributeDefns.DimName; });
                        break;
                    case "CompareTM1ChoreDefn":
                        var compareTM1ChoreDefn = (compareDefn.ObjectDefn as CompareTM1ChoreDefn);
                        foundTreeItem = FindChildTreeItemsByObjectType(ObjectType.Chore).Find(delegate (TreeItem treeItem) { return treeItem.Name == compareTM1ChoreDefn.Name; });
                        break;
                    case "CompareTM1CubeDefn":
                        var compareTM1CubeDefn = (compareDefn.ObjectDefn as CompareTM1CubeDefn);
                        foundTreeItem = FindChildTreeItemsByObjectType(ObjectType.Cube).Find(delegate (TreeItem treeItem) { return treeItem.Name == compareTM1CubeDefn.Name; });
                        break;
                    case "CompareTM1DimensionDefn":
                        var compareTM1DimensionDefn = (compareDefn.ObjectDefn as CompareTM1DimensionDefn);
                        foundTreeItem = FindChildTreeItemsByObjectType(ObjectType.Dimension).Find(delegate (TreeItem treeItem) { return treeItem.Name == compareTM1DimensionDefn.Name; });
                        break;
                    case "CompareTM1HierarchyDefn":
                        var compareTM1HierarchyDefn = (compareDefn.ObjectDefn as CompareTM1HierarchyDefn);
                        foundTreeItem = FindChildTreeItemsByObjectType(ObjectType.Hierarchy).Find(delegate (TreeItem treeItem) { return treeItem.Name == compareTM1HierarchyDefn.Name; });
                        break;
                    case "CompareTM1MemberDefns":
                        var compareTM1MemberDefns = (compareDefn.ObjectDefn as CompareTM1MemberDefns);
                        // Members items use the same parent-name test, so here too the hierarchy
                        // is not checked.
                        foundTreeItem = FindChildTreeItemsByObjectType(ObjectType.Members).Find(delegate (TreeItem treeItem) { return treeItem.ParentTreeItem.Name == compareTM1MemberDefns.DimName; });
                        break;
                    case "CompareTM1ProcessDefn":
                        var compareTM1ProcessDefn = (compareDefn.ObjectDefn as CompareTM1ProcessDefn);
                        foundTreeItem = FindChildTreeItemsByObjectType(ObjectType.Process).Find(delegate (TreeItem treeItem) { return treeItem.Name == compareTM1ProcessDefn.Name; });
                        break;
                    case "CompareTM1RuleDefn":
                        var compareTM1RuleDefn = (compareDefn.ObjectDefn as CompareTM1RuleDefn);
                        // A rule carries no name of its own, so it is found through its parent's
                        // name matching CubeName.
                        foundTreeItem = FindChildTreeItemsByObjectType(ObjectType.Rule).Find(delegate (TreeItem treeItem) { return treeItem.ParentTreeItem.Name == compareTM1RuleDefn.CubeName; });
                        break;
                    case "CompareTM1SubsetDefn":
                        var compareTM1SubsetDefn = (compareDefn.ObjectDefn as CompareTM1SubsetDefn);
                        // The Private flag picks which object type is searched, and the item two
                        // levels up must carry DimName.
                        foundTreeItem = FindChildTreeItemsByObjectType(compareTM1SubsetDefn.Private == true ? ObjectType.PrivateSubset : ObjectType.Subset).Find(delegate (TreeItem treeItem) { return treeItem.Name == compareTM1SubsetDefn.Subset && treeItem.ParentTreeItem.ParentTreeItem.Name == compareTM1SubsetDefn.DimName; });
                        break;
                    case "CompareTM1ViewDefn":
                        var compareTM1ViewDefn = (compareDefn.ObjectDefn as CompareTM1ViewDefn);
                        if (compareTM1ViewDefn.Private == true)
                        {
                            // Public and private views are matched the same way and differ only in
                            // the object type searched.
                            foundTreeItem = FindChildTreeItemsByObjectType(ObjectType.PrivateView).Find(delegate (TreeItem treeItem) { return treeItem.Name == compareTM1ViewDefn.Name && treeItem.ParentTreeItem.ParentTreeItem.Name == compareTM1ViewDefn.CubeName; });
                        }
                        else
                        {
                            foundTreeItem = FindChildTreeItemsByObjectType(ObjectType.View).Find(delegate (TreeItem treeItem) { return treeItem.Name == compareTM1ViewDefn.Name && treeItem.ParentTreeItem.ParentTreeItem.Name == compareTM1ViewDefn.CubeName; });
                        }
                        break;
                }

                if (foundTreeItem == null)
                {
                    throw new KeyNotFoundException(CompareDefn.GetDescriptiveName(compareDefn.ObjectDefn) + " not found");
                }
            }
            catch (Exception ex)
            {
                Log.WriteToErrorLog(ex);
                throw;
            }

            return foundTreeItem;
        }

        /// <summary>
        /// Takes the first element of a by-name search that uses the name cleaning and not an exact
        /// match; null means nothing matched.
        /// </summary>
        public TreeItem FindChildTreeItemByName(String name, bool drillToLeaf = false)
        {
            TreeItem foundTreeItem = null;

            List<TreeItem> foundTreeItems = FindChildTreeItemsByName(name, true, drillToLeaf);

            if (foundTreeItems != null && foundTreeItems.Count > 0)
            {
                foundTreeItem = foundTreeItems[0];
            }

            return foundTreeItem;
        }

        /// <summary>
        /// Collects matching descendants in pre-order: a child is added before its own descendants,
        /// and this item itself is never included. A matching item's subtree is still searched, so
        /// a Folder inside a Folder shows up twice in a search for Folder, once for each level.
        /// </summary>
        public List<TreeItem> FindChildTreeItemsByObjectType(ObjectType Object, bool drillToLeaf = true)
        {
            List<TreeItem> foundTreeItems = new List<TreeItem>();

            foreach (var treeItem in TreeItems)
            {
                // Add itself
                if (treeItem.Object == Object)
                {
                    foundTreeItems.Add(treeItem);
                }

                // Drill down these objects
                if (drillToLeaf)
                {
                    // The recursive call uses the default drillToLeaf of true, so once a search
                    // drills, it drills all the way down.
                    foundTreeItems.AddRange(treeItem.FindChildTreeItemsByObjectType(Object));
                }
            }

            return foundTreeItems;
        }

        /// <summary>
        /// Collects children, and with drillToLeaf their descendants, whose Name matches. By
        /// default both names are first passed through Extensions.CleanTM1Name, and exactMatch
        /// switches to a plain string comparison.
        /// </summary>
        public List<TreeItem> FindChildTreeItemsByName(string name, bool returnFirstResultOnly = false, bool drillToLeaf = false, bool exactMatch = false)
        {
            List<TreeItem> foundTreeItems = new List<TreeItem>();

            foreach (var treeItem in TreeItems)
            {
                // Add itself
                bool compare = false;
                if (!exactMatch)
                {
                    compare = (Extensions.CleanTM1Name(treeItem.Name) == Extensions.CleanTM1Name(name));
                }
                else
                {
                    compare = (treeItem.Name == name);
                }
                if (compare)
                {
                    foundTreeItems.Add(treeItem);

                    // returnFirstResultOnly only ends the loop at the level where a match was
                    // found and skips drilling into the matched item. Matches already collected
                    // from earlier siblings' subtrees stay in the list, so callers take element 0.
                    if (returnFirstResultOnly)
                    {
                        break;
                    }
                }

                // Drill down these objects
                if (drillToLeaf)
                {
                    foundTreeItems.AddRange(treeItem.FindChildTreeItemsByName(name, returnFirstResultOnly, true, exactMatch));
                }
            }

            return foundTreeItems;
        }

        /// <summary>
        /// Returns the count as a double for the whole subtree, this item included.
        /// </summary>
        public double GetTreeItemCountBothConnections(SelectionType treeItemSelection = SelectionType.None, ExportJob exportJob = null)
        {
            return GetTreeItemCountRecursive(treeItemSelection, exportJob);
        }

        /// <summary>
        /// Decides for this item, then always recurses into every child. An unchecked group's
        /// checked children still count, because inclusion is tested per item.
        /// </summary>
        private double GetTreeItemCountRecursive(SelectionType selection, ExportJob exportJob, bool sourceConnectionOnly = false, bool destinationConnectionOnly = false)
        {
            double count = 0;

            if (IsIncludedInExport(selection, exportJob))
            {
                // GetTreeItemCountBothConnections leaves both side flags false, so only the first
                // clause applies there: every included item counts unless it is a Parent group.
                // The side-specific clauses would instead count items whose status on that side is
                // OnBoth or Unmatched.
                if ((!sourceConnectionOnly && !destinationConnectionOnly && Group != GroupType.Parent) || (sourceConnectionOnly && (SourceStatus == StatusType.OnBoth || SourceStatus == StatusType.Unmatched) || (destinationConnectionOnly && (DestinationStatus == StatusType.OnBoth || DestinationStatus == StatusType.Unmatched))))
                {
                    count++;
                }
            }

            if (TreeItems != null)
            {
                foreach (var item in TreeItems)
                {
                    count = count + item.GetTreeItemCountRecursive(selection, exportJob, sourceConnectionOnly, destinationConnectionOnly);
                }
            }

            return count;
        }

        /// <summary>
        /// True for any action other than None, Ignore and Varies, so the summary values that
        /// groups hold do not count as an action.
        /// </summary>
        public bool HasMigrateAction()
        {
            var migrateActionFound = false;
            var migrateAction = MigrateAction;

            if (migrateAction != MigrateActionType.None && migrateAction != MigrateActionType.Ignore && migrateAction != MigrateActionType.Varies)
            {
                migrateActionFound = true;
            }

            return migrateActionFound;
        }

        /// <summary>
        /// Maps the object type to one include flag of the export job. Types no case names, such as
        /// Hierarchy, a single Attribute, Folder and the plural grouping types, return false. The
        /// exportJob argument is read without a null check.
        /// </summary>
        public bool IsIncludedInCustomExport(ExportJob exportJob)
        {
            bool isIncluded = false;

            switch (Object)
            {
                case ObjectType.Application:
                    isIncluded = exportJob.IncludeApplications;
                    break;
                case ObjectType.Chore:
                    isIncluded = exportJob.IncludeChores;
                    break;
                case ObjectType.Cube:
                    isIncluded = exportJob.IncludeCubes;
                    break;
                case ObjectType.Dimension:
                    isIncluded = exportJob.IncludeDimensions;
                    break;
                case ObjectType.Attributes:
                    isIncluded = exportJob.IncludeAttributes;
                    break;
                case ObjectType.Members:
                    isIncluded = exportJob.IncludeMembers;
                    break;
                case ObjectType.Process:
                    isIncluded = exportJob.IncludeProcesses;
                    break;
                case ObjectType.Rule:
                    isIncluded = exportJob.IncludeRules;
                    break;
                case ObjectType.Subset:
                case ObjectType.PrivateSubset:
                    isIncluded = exportJob.IncludeSubsets;
                    break;
                case ObjectType.View:
                case ObjectType.PrivateView:
                    isIncluded = exportJob.IncludeViews;
                    break;
                case ObjectType.ViewData:
                    isIncluded = exportJob.IncludeViewData;
                    break;
            }

            return isIncluded;
        }

        /// <summary>
        /// An item counts as a group if it has any Group other than NotApplicable, or if it is a
        /// Folder; IsIncluded uses this to decide whether a root stands for its whole subtree.
        /// </summary>
        public bool IsGroup()
        {
            return Group != GroupType.NotApplicable || Object == ObjectType.Folder;
        }

        /// <summary>
        /// Any selection other than Checked and Custom includes everything. Checked includes the
        /// item only when Checked is true. Custom includes it only when an export job is given and
        /// IsIncludedInCustomExport accepts its type. For example, Checked with an unchecked item
        /// returns false whether or not exportJob is null.
        /// </summary>
        public bool IsIncludedInExport(SelectionType selection, ExportJob exportJob)
        {
            if ((selection == SelectionType.Checked || selection == SelectionType.Custom))
            {
                if (!(selection == SelectionType.Checked && Checked == true))
                {
                    if (exportJob != null)
                    {
                        if (selection == SelectionType.Custom && IsIncludedInCustomExport(exportJob))
                        {
                            // included
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            
            return true;
        }

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Recomputes the ten stored permission flags from the item's two statuses. It clears them
        /// all first, then grants rights according to the first status case that matches, then
        /// applies type restrictions, and finally announces the results. A connection that is null
        /// or a SnapshotConnection gets no create, replace or merge rights in any case.
        /// </summary>
        public void SetMigrateActionPermissions(Connection sourceConnection, Connection destinationConnection, bool recursive = false)
        {
            try
            {
                //all
                CanCreateOnSourceConnection = false;
                CanCreateOnDestinationConnection = false;
                CanMergeIntoSourceConnection = false;
                CanMergeIntoDestinationConnection = false;
                CanReplaceOnSourceConnection = false;
                CanReplaceOnDestinationConnection = false;
                CanDeleteFromSourceConnection = false;
                CanDeleteFromDestinationConnection = false;
                CanOverwriteOnDestinationConnection = false;
                CanOverwriteOnSourceConnection = false;

                // When both sides are Inconsistent, each writable side gets delete, create and
                // replace. Merge is added for the dimension-related types listed here.
                if (SourceStatus == StatusType.Inconsistent && DestinationStatus == StatusType.Inconsistent)
                {
                    //sourceConnection
                    if(sourceConnection != null && !(sourceConnection is SnapshotConnection))
                    {
                        CanDeleteFromSourceConnection = true;
                        CanCreateOnSourceConnection = true;
                        CanReplaceOnSourceConnection = true;
                        if (Object == ObjectType.Dimensions || Object == ObjectType.Dimension || Object == ObjectType.Hierarchy || Object == ObjectType.Hierarchies || Object == ObjectType.Members || Object == ObjectType.Attributes)
                        {
                            CanMergeIntoSourceConnection = true;
                        }
                    }

                    //destinationConnection
                    if (destinationConnection != null && !(destinationConnection is SnapshotConnection))
                    {
                        CanDeleteFromDestinationConnection = true;
                        CanReplaceOnDestinationConnection = true;
                        CanCreateOnDestinationConnection = true;
                        if (Object == ObjectType.Dimensions || Object == ObjectType.Dimension || Object == ObjectType.Hierarchy || Object == ObjectType.Hierarchies || Object == ObjectType.Members || Object == ObjectType.Attributes)
                        {
                            CanMergeIntoDestinationConnection = true;
                        }
                    }
                }
                else if (SourceStatus == StatusType.Inconsistent && DestinationStatus == StatusType.Unmatched)
                {
                    //sourceConnection
                    if (sourceConnection != null && !(sourceConnection is SnapshotConnection))
                    {
                        CanDeleteFromSourceConnection = true;
                        CanReplaceOnSourceConnection = true;
                        CanCreateOnSourceConnection = true;
                        if (Object == ObjectType.Dimensions || Object == ObjectType.Dimension || Object == ObjectType.Members || Object == ObjectType.Attributes || Object == ObjectType.Hierarchy || Object == ObjectType.Hierarchies)
                        {
                            CanMergeIntoSourceConnection = true;
                        }
                    }

                    //destinationConnection
                    if (destinationConnection != null && !(destinationConnection is SnapshotConnection))
                    {
                        CanDeleteFromDestinationConnection = true;
                        CanReplaceOnDestinationConnection = true;
                        if (Object == ObjectType.Dimensions || Object == ObjectType.Dimension || Object == ObjectType.Members || Object == ObjectType.Attributes || Object == ObjectType.Hierarchy || Object == ObjectType.Hierarchies)
                        {
                            CanMergeIntoDestinationConnection = true;
                        }
                    }
                }
                else if (SourceStatus == StatusType.Unmatched && DestinationStatus == StatusType.Inconsistent)
                {
                    //sourceConnection
                    if (sourceConnection != null && !(sourceConnection is SnapshotConnection))
                    {
                        CanDeleteFromSourceConnection = true;
                        CanReplaceOnSourceConnection = true;
                        if (Object == ObjectType.Dimensions || Object == ObjectType.Dimension || Object == ObjectType.Members || Object == ObjectType.Attributes || Object == ObjectType.Hierarchy || Object == ObjectType.Hierarchies)
                        {
                            CanMergeIntoSourceConnection = true;
                        }
                    }

                    //destinationConnection
                    if (destinationConnection != null && !(destinationConnection is SnapshotConnection))
                    {

                        CanDeleteFromDestinationConnection = true;
                        CanReplaceOnDestinationConnection = true;
                        CanCreateOnDestinationConnection = true;
                        if (Object == ObjectType.Dimensions || Object == ObjectType.Dimension || Object == ObjectType.Members || Object == ObjectType.Attributes || Object == ObjectType.Hierarchy || Object == ObjectType.Hierarchies)
                        {
                            CanMergeIntoDestinationConnection = true;
                        }
                    }
                }
                else if (SourceStatus == StatusType.Unmatched || SourceStatus == StatusType.Ignore)
                {
                    CanDeleteFromSourceConnection = true;

                    if (destinationConnection != null && !(destinationConnection is SnapshotConnection))
                    {
                        CanCreateOnDestinationConnection = true;
                    }
                }
                else if (DestinationStatus == StatusType.Unmatched || DestinationStatus == StatusType.Ignore)
                {
                    CanDeleteFromDestinationConnection = true;
                    
                    if (sourceConnection != null && !(sourceConnection is SnapshotConnection))
                    {
                        CanCreateOnSourceConnection = true;
                    }
                }
                else if (SourceStatus == StatusType.OnBoth)
                {
                    //sourceConnection
                    if (sourceConnection != null && !(sourceConnection is SnapshotConnection))
                    {
                        CanDeleteFromSourceConnection = true;
                        CanReplaceOnSourceConnection = true;
                    }

                    //destinationConnection
                    if (destinationConnection != null && !(destinationConnection is SnapshotConnection))
                    {
                        CanDeleteFromDestinationConnection = true;
                        CanReplaceOnDestinationConnection = true;
                        CanOverwriteOnSourceConnection = true;
                        CanOverwriteOnDestinationConnection = true;
                    }

                    // Dimension-type items may be merged, but only when they are Parent groups.
                    // Every other type loses overwrite and create rights here, keeping only delete
                    // and replace.
                    if (Object == ObjectType.Dimensions || Object == ObjectType.Dimension || Object == ObjectType.Members)
                    {
                        if (Group == GroupType.Parent && (sourceConnection != null && !(sourceConnection is SnapshotConnection)))
                        {
                            CanMergeIntoSourceConnection = true;
                        }

                        if (Group == GroupType.Parent && (sourceConnection != null && !(destinationConnection is SnapshotConnection)))
                        {
                            CanMergeIntoDestinationConnection = true;
                        }

                        CanOverwriteOnDestinationConnection = true;
                    }
                    else
                    {
                        CanOverwriteOnDestinationConnection = false;
                        CanOverwriteOnSourceConnection = false;
                        CanCreateOnDestinationConnection = false;
                        CanCreateOnSourceConnection = false;
                    }
                }

                //Migration Restrictions
                if (CanMigrate == false)
                {
                    CanReplaceOnDestinationConnection = false;
                    CanReplaceOnSourceConnection = false;
                }

                // Applied after every status case, so an Attributes item never keeps
                // merge-into-destination, whatever the status case granted.
                if (Object == ObjectType.Attributes)
                {
                    CanMergeIntoDestinationConnection = false;
                }

                if(Object == ObjectType.ViewData)
                {
                    // The chained assignment clears five flags at once, so view data can at most
                    // still be created on the destination or merged or overwritten.
                    CanCreateOnSourceConnection = CanReplaceOnSourceConnection = CanDeleteFromSourceConnection = CanDeleteFromDestinationConnection = CanReplaceOnDestinationConnection = false;
                }

                //notify
                NotifyPropertyChanged(nameof(CanDeleteFromSourceConnection));
                NotifyPropertyChanged(nameof(CanDeleteFromDestinationConnection));

                NotifyPropertyChanged(nameof(CanCreateOnSourceConnection));
                NotifyPropertyChanged(nameof(CanCreateOnDestinationConnection));

                NotifyPropertyChanged(nameof(CanMergeIntoSourceConnection));
                NotifyPropertyChanged(nameof(CanMergeIntoDestinationConnection));
                NotifyPropertyChanged(nameof(CanMergeValueIntoDestinationConnection));

                NotifyPropertyChanged(nameof(CanReplaceOnSourceConnection));
                NotifyPropertyChanged(nameof(CanReplaceOnDestinationConnection));

                NotifyPropertyChanged(nameof(CanSyncSourceConnection));
                NotifyPropertyChanged(nameof(CanSyncDestinationConnection));

                NotifyPropertyChanged(nameof(CanOverwriteOnSourceConnection));
                NotifyPropertyChanged(nameof(CanOverwriteOnDestinationConnection));
                NotifyPropertyChanged(nameof(CanOverwriteValuesOnDestinationConnection));

                //do recursively
                if (recursive)
                {
                    foreach (TreeItem ti in TreeItems)
                    {
                        ti.SetMigrateActionPermissions(sourceConnection, destinationConnection, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteToErrorLog(ex);
            }
        }

        public override string ToString()
        {
            // Returns Name, which may be null.
            return Name;
        }

        /// <summary>
        /// An overload that compares Name only, so two different items with the same name count as
        /// equal; item must not be null.
        /// </summary>
        public bool Equals(TreeItem item)
        {
            if (Name == item.Name)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public int CompareTo(TreeItem item)
        {
            // Orders items by name using String.CompareTo, which is culture-sensitive; a null Name
            // on this item throws.
            return Name.CompareTo(item.Name);
        }

        /// <summary>
        /// Convenience overload that throws away the action actually stored.
        /// </summary>
        public List<string> SetMigrateAction(MigrateActionType newMigrateAction, bool toSource = false, MigrateActionSetterType migrateActionSetter = MigrateActionSetterType.None)
        {
            return SetMigrateAction(newMigrateAction, out MigrateActionType updatedAction, toSource, migrateActionSetter);
        }

        /// <summary>
        /// Validates the request against the permission flags, stores it, and records a warning
        /// text chosen by migrateActionSetter. It returns the warnings gathered, either about cube
        /// dimensionality or about the action that could not be applied. updatedAction reports what
        /// was stored when that differs from the request: OverwriteValues for attributes, or Ignore
        /// after a failed validation.
        /// </summary>
        public List<string> SetMigrateAction(MigrateActionType newMigrateAction, out MigrateActionType updatedAction, bool toSource = false, MigrateActionSetterType migrateActionSetter = MigrateActionSetterType.None)
        {
            var dimensionalityWarnings = new List<string>();
            updatedAction = newMigrateAction;

            if (IsMigrateActionValid(newMigrateAction, toSource))
            {
                // Dimensionality is checked only for a Cube receiving Copy or Overwrite when the
                // target side's status is not None and the target server is a TM1Server; toSource
                // picks which side is the target.
                if (Object == ObjectType.Cube && (newMigrateAction == MigrateActionType.Copy || newMigrateAction == MigrateActionType.Overwrite) && (toSource ? SourceStatus != StatusType.None : DestinationStatus != StatusType.None) && ((toSource && SourceServer != null && SourceServer is TM1Server) || (!toSource && DestinationServer != null && DestinationServer is TM1Server)))
                {
                    dimensionalityWarnings = GetDimensionalityMigrateWarnings(toSource);
                }

                Reference.MigrateAction = newMigrateAction;

                // An Overwrite requested for Attribute or Attributes is stored as OverwriteValues.
                // For example, setting Overwrite on an Attributes item leaves MigrateAction at
                // OverwriteValues and sets updatedAction to the same value.
                if (Object == ObjectType.Attribute || Object == ObjectType.Attributes)
                {
                    if (newMigrateAction == MigrateActionType.Overwrite)
                    {
                        Reference.MigrateAction = MigrateActionType.OverwriteValues;

                        updatedAction = MigrateActionType.OverwriteValues;
                    }
                    else
                    {
                        Reference.MigrateAction = newMigrateAction;
                    }
                }
                else
                {
                    Reference.MigrateAction = newMigrateAction;
                }

                // Both directions write the same stored action, but only destination-direction
                // changes raise change events, so a change made toward the source is not announced
                // here.
                if (toSource == false)
                {
                    NotifyPropertyChanged(nameof(MigrateAction));
                    NotifyPropertyChanged(nameof(MigrateActionDescription));
                }

                // Each setter type writes its own message on this item and a shared summary
                // message on every ancestor, replacing whatever warning they held before.
                if (migrateActionSetter == MigrateActionSetterType.MigrationPackage)
                {
                    MigrateActionWarning = "Set action to '" + newMigrateAction + "' as a result of a migration package";

                    if (ParentTreeItem != null)
                    {
                        SetParentMigrateActionWarningRecursive(ParentTreeItem, "Some objects have migration package warnings");
                    }
                }
                else if (migrateActionSetter == MigrateActionSetterType.InitialSettings)
                {
                    // An initial setting of Ignore leaves any existing warning unchanged.
                    if (newMigrateAction != MigrateActionType.Ignore)
                    {
                        MigrateActionWarning = "Set initial action to '" + newMigrateAction + "' per default setting in Options";

                        if (ParentTreeItem != null)
                        {
                            SetParentMigrateActionWarningRecursive(ParentTreeItem, "Some objects have initial migrate action option warnings");
                        }
                    }
                }
                else if (migrateActionSetter == MigrateActionSetterType.ContextMenuMigrate)
                {
                    MigrateActionWarning = "Migrate action set to " + newMigrateAction + " as a result of 'right-click' menu selection";

                    if (ParentTreeItem != null)
                    {
                        SetParentMigrateActionWarningRecursive(ParentTreeItem, "Some actions have been set as a result of 'right-click' menu selection");
                    }
                }
                else if (migrateActionSetter == MigrateActionSetterType.Migrate)
                {
                    MigrateActionWarning = "Migrate action set to " + newMigrateAction + " as a result of a migration";

                    if (ParentTreeItem != null)
                    {
                        SetParentMigrateActionWarningRecursive(ParentTreeItem, "Some actions have been set as a result of a migration");
                    }
                }
            }
            else
            {
                // On failure the item is forced to Ignore, and only when it was not already
                // Ignore; an item that is already Ignore is left alone with no event and no
                // warning.
                if (Reference.MigrateAction != MigrateActionType.Ignore)
                {
                    Reference.MigrateAction = MigrateActionType.Ignore;

                    updatedAction = MigrateActionType.Ignore;

                    if (toSource == false)
                    {
                        NotifyPropertyChanged(nameof(MigrateAction));
                        NotifyPropertyChanged(nameof(MigrateActionDescription));
                    }

                    // Only the MigrationPackage and InitialSettings setters explain a failure, and
                    // they also add the text to the returned list; other setters fail silently.
                    if (migrateActionSetter == MigrateActionSetterType.MigrationPackage)
                    {
                        MigrateActionWarning = "Could not set migration package action to '" + newMigrateAction + "'";

                        dimensionalityWarnings.Add(MigrateActionWarning);

                        if (ParentTreeItem != null)
                        {
                            SetParentMigrateActionWarningRecursive(ParentTreeItem, "Some objects have migration package warnings");
                        }
                    }
                    else if (migrateActionSetter == MigrateActionSetterType.InitialSettings)
                    {
                        MigrateActionWarning = "Could not set initial migrate action to '" + newMigrateAction + "'";

                        dimensionalityWarnings.Add(MigrateActionWarning);

                        if (ParentTreeItem != null)
                        {
                            SetParentMigrateActionWarningRecursive(ParentTreeItem, "Some objects have initial migrate action option warnings");
                        }
                    }
                }
            }

            return dimensionalityWarnings;
        }

        /// <summary>
        /// Compares the dimensions of the cube being copied from with those of the same-named cube
        /// on the target server and returns at most one warning. A dimension name missing on the
        /// target counts as a change. For example, source dimensions Year, Region and Product
        /// against target dimensions Year and Region give the warning because Product is missing;
        /// the reverse gives none, since only the copied-from names are checked.
        /// </summary>
        public List<string> GetDimensionalityMigrateWarnings(bool toSource)
        {
            List<string> dimensionalityWarnings = new List<string>();
            var dimensionsChanged = false;

            CompareTM1CubeDefn sourceCompareTM1CubeDefn = null;

            // Copying toward the source uses the destination's definition as the copied-from cube,
            // and copying toward the destination uses the source's definition.
            if (toSource == true && DestinationCompareDefn != null && DestinationCompareDefn.ObjectDefn != null)
            {
                sourceCompareTM1CubeDefn = DestinationCompareDefn.ObjectDefn as CompareTM1CubeDefn;
            }
            else if (toSource == false && SourceCompareDefn != null && SourceCompareDefn.ObjectDefn != null)
            {
                sourceCompareTM1CubeDefn = SourceCompareDefn.ObjectDefn as CompareTM1CubeDefn;
            }
            else if ((toSource == true && DestinationServer != null && DestinationServer is TM1Server) || (toSource == false && SourceServer != null && SourceServer is TM1Server))
            {
                sourceCompareTM1CubeDefn = new CompareTM1CubeDefn(Name);

                var fetchedTM1CubeItem = (toSource ? DestinationServer as TM1Server : SourceServer as TM1Server).Cubes.Items.Find(delegate (ESCubeItem cube) { return cube.Name == sourceCompareTM1CubeDefn.Name; });

                if(fetchedTM1CubeItem != null)
                {
                    foreach (var fetchedDimensionDefn in fetchedTM1CubeItem.Dimensions.Items)
                    {
                        TM1DimensionDefn tm1DimensionDefn = new TM1DimensionDefn();
                        tm1DimensionDefn.Name = fetchedDimensionDefn.Name;
                        sourceCompareTM1CubeDefn.CubeDimensions.Add(tm1DimensionDefn);
                    }
                }
            }

            // Expects the target side's server to be a TM1Server, which SetMigrateAction checks
            // before calling; with any other server this is null.
            var targetTM1Server = toSource ? SourceServer as TM1Server : DestinationServer as TM1Server;

            if(sourceCompareTM1CubeDefn != null)
            {
                var fetchedTM1CubeItem = targetTM1Server.Cubes.Items.Find(delegate (ESCubeItem cube) { return cube.Name == sourceCompareTM1CubeDefn.Name; });

                // If the target has no cube of that name, nothing is compared and no warning is
                // returned.
                if(fetchedTM1CubeItem != null)
                {
                    foreach (var designDimensionDefn in sourceCompareTM1CubeDefn.CubeDimensions)
                    {
                        if (!fetchedTM1CubeItem.Dimensions.Items.Exists(delegate (ESDimensionItem dimension) { return dimension.Name == designDimensionDefn.Name; }))
                        {
                            dimensionsChanged = true;
                            break;
                        }
                    }

                    if (dimensionsChanged)
                    {
                        dimensionalityWarnings.Add("Cube [" + Name + "] structure is different and cube data will be cleared.");
                    }
                }
            }
            
            return dimensionalityWarnings;
        }

        /// <summary>
        /// Ignore, CopyValues and OverwriteValues are always valid. Varies is valid only for an
        /// item with children. Copy and Overwrite need create or replace rights on the target side,
        /// except that view-data types allow them only toward the destination. Delete needs the
        /// delete flag for the chosen side. Anything else, such as None, is invalid.
        /// </summary>
        private bool IsMigrateActionValid(MigrateActionType migrateAction, bool toSource = false)
        {
            bool valid = false;

            switch(migrateAction)
            {
                case MigrateActionType.Ignore:
                    return true;
                case MigrateActionType.CopyValues:
                    return true;
                case MigrateActionType.OverwriteValues:
                    return true;
                case MigrateActionType.Varies:
                    if (TreeItems != null && TreeItems.Count > 0)
                    {
                        return true;
                    }
                    break;
                case MigrateActionType.Copy:
                case MigrateActionType.Overwrite:
                    if(Object == ObjectType.ViewData || Object == ObjectType.ViewDatas)
                    {
                        if(toSource == false && CanCopyViewDataToDestinationConnection == true)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return toSource ? (CanCreateOnSourceConnection || CanReplaceOnSourceConnection) : (CanCreateOnDestinationConnection || CanReplaceOnDestinationConnection);
                    }
                case MigrateActionType.Delete:
                    return toSource ? CanDeleteFromSourceConnection : CanDeleteFromDestinationConnection;
                default:
                    break;
            }

            return valid;
        }

        /// <summary>
        /// Pushes an action to each child through the child's MigrateAction setter, which validates
        /// the value and recurses further, then settles this item's own action. An item without
        /// children just stores the value directly, without validation or notification. toSource
        /// and migrateActionSetter are not passed to the children.
        /// </summary>
        public void SetMigrateActionRecursive(MigrateActionType newMigrateAction, bool toSource = false, MigrateActionSetterType migrateActionSetter = MigrateActionSetterType.None)
        {
            if (TreeItems != null && TreeItems.Count > 0)
            {
                foreach (TreeItem treeItem in TreeItems)
                {
                    // With CanMigrate reporting true, this branch does not redirect children to
                    // Ignore.
                    if (treeItem.CanMigrate == false)
                    {
                        treeItem.MigrateAction = MigrateActionType.Ignore;
                        continue;
                    }

                    // Overwrite becomes OverwriteValues for child Parent groups that have
                    // children. Leaves get a per-side choice: toward the destination, a child
                    // missing on the source but present on the destination gets Delete, and a
                    // child present on the source gets Overwrite. A child whose statuses are both
                    // None keeps its old action.
                    if (newMigrateAction == MigrateActionType.Overwrite)
                    {
                        if (treeItem.Group == GroupType.Parent && treeItem.TreeItems != null && treeItem.TreeItems.Count > 0)
                        {
                            treeItem.MigrateAction = MigrateActionType.OverwriteValues;
                        }
                        else
                        {
                            if(toSource == false)
                            {
                                if (treeItem.SourceStatus == StatusType.None && treeItem.DestinationStatus != StatusType.None)
                                {
                                    treeItem.MigrateAction = MigrateActionType.Delete;
                                }
                                else if (treeItem.SourceStatus != StatusType.None)
                                {
                                    treeItem.MigrateAction = MigrateActionType.Overwrite;
                                }
                            }
                            else
                            {
                                if (treeItem.DestinationStatus == StatusType.None && treeItem.SourceStatus != StatusType.None)
                                {
                                    treeItem.MigrateAction = MigrateActionType.Delete;
                                }
                                else if (treeItem.DestinationStatus != StatusType.None)
                                {
                                    treeItem.MigrateAction = MigrateActionType.Overwrite;
                                }
                            }
                        }
                    }
                    else if (newMigrateAction == MigrateActionType.OverwriteValues && treeItem.Object == ObjectType.Subset)
                    {
                        treeItem.MigrateAction = MigrateActionType.Copy;
                    }
                    else if (newMigrateAction == MigrateActionType.Copy && treeItem.Object == ObjectType.Attribute && Object == ObjectType.Attributes)
                    {
                        treeItem.MigrateAction = MigrateActionType.CopyValues;
                    }
                    else
                    {
                        treeItem.MigrateAction = newMigrateAction;
                    }
                }

                // Delete is stored on this item through validation, while other actions on a
                // Parent group are recomputed from the children as they now stand.
                if (newMigrateAction == MigrateActionType.Delete)
                {
                    SetMigrateAction(newMigrateAction);
                }
                else if(newMigrateAction != MigrateActionType.Delete && TreeItems != null && TreeItems.Count > 0)
                {
                    if (Group == GroupType.Parent)
                    {
                        SetGroupMigrateActionRecursive(toSource, migrateActionSetter);
                    }
                    else
                    {
                        SetMigrateAction(newMigrateAction);
                    }
                }
            }
            else
            {
                Reference.MigrateAction = newMigrateAction;
            }
        }

        /// <summary>
        /// Derives this group's action from its children and then climbs to the root so that each
        /// ancestor does the same. Cube groups keep their own action but still pass the call
        /// upward.
        /// </summary>
        private void SetGroupMigrateActionRecursive(bool toSource = false, MigrateActionSetterType migrateActionSetter = MigrateActionSetterType.None)
        {
            if (Group != GroupType.Cube)
            {
                // Determine tree item migrate action of children
                int ignoreCount = 0;
                int copyCount = 0;
                int deleteCount = 0;
                int overwriteValuesCount = 0;
                int copyValuesCount = 0;
                int overwriteCount = 0;
                int childCount = 0;
                bool varies = false;

                // Each count is compared with the number of counted children so far, so varies
                // turns on as soon as any child's action differs from an earlier one. For example,
                // Copy, Copy, Delete gives varies when Delete arrives with deleteCount 1 and
                // childCount 3. Children whose action no case names, such as None, are not counted
                // at all, so None and Copy together summarize to Copy.
                foreach (TreeItem childTreeItem in TreeItems)
                {
                    switch (childTreeItem.MigrateAction)
                    {
                        case MigrateActionType.Copy:
                            copyCount++;
                            childCount++;

                            if (copyCount < childCount)
                            {
                                varies = true;
                            }
                            break;
                        case MigrateActionType.CopyValues:
                            copyValuesCount++;
                            childCount++;

                            if (copyValuesCount < childCount)
                            {
                                varies = true;
                            }
                            break;
                        case MigrateActionType.OverwriteValues:
                            overwriteValuesCount++;
                            childCount++;
                            if (overwriteValuesCount < childCount)
                            {
                                varies = true;
                            }
                            break;
                        case MigrateActionType.Overwrite:
                            overwriteCount++;
                            childCount++;

                            if (overwriteCount < childCount)
                            {
                                varies = true;
                            }
                            break;
                        case MigrateActionType.Delete:
                            deleteCount = deleteCount + 1;
                            childCount = childCount + 1;

                            if (deleteCount < childCount)
                            {
                                varies = true;
                            }
                            break;
                        case MigrateActionType.Ignore:
                            ignoreCount = ignoreCount + 1;
                            childCount = childCount + 1;

                            if (ignoreCount < childCount)
                            {
                                varies = true;
                            }
                            break;
                        case MigrateActionType.Varies:
                            childCount = childCount + 1;
                            varies = true;
                            break;
                    }
                }

                // Set group migrate action
                MigrateActionType tempTreeItemMigrateAction = Reference.MigrateAction;
                MigrateActionType newTreeItemMigrateAction = MigrateActionType.None;

                // When the children agree, the common action is chosen only if it differs from the
                // current one. If all children are Ignore and this group already holds Ignore, the
                // result stays None and nothing is written.
                if (varies)
                {
                    newTreeItemMigrateAction = MigrateActionType.Varies;
                }
                else if (childCount != 0)
                {
                    try
                    {
                        if (ignoreCount == childCount && tempTreeItemMigrateAction != MigrateActionType.Ignore)
                        {
                            newTreeItemMigrateAction = MigrateActionType.Ignore;
                        }
                        else if (copyCount == childCount && tempTreeItemMigrateAction != MigrateActionType.Copy)
                        {
                            newTreeItemMigrateAction = MigrateActionType.Copy;
                        }
                        else if (copyValuesCount == childCount && tempTreeItemMigrateAction != MigrateActionType.CopyValues)
                        {
                            newTreeItemMigrateAction = MigrateActionType.CopyValues;
                        }
                        else if (deleteCount == childCount && tempTreeItemMigrateAction != MigrateActionType.Delete)
                        {
                            newTreeItemMigrateAction = MigrateActionType.Delete;
                        }
                        else if (overwriteValuesCount == childCount && tempTreeItemMigrateAction != MigrateActionType.OverwriteValues)
                        {
                            newTreeItemMigrateAction = MigrateActionType.OverwriteValues;
                        }
                        else if (overwriteCount == childCount && tempTreeItemMigrateAction != MigrateActionType.Overwrite)
                        {
                            newTreeItemMigrateAction = MigrateActionType.Overwrite;
                        }
                    }
                    catch(Exception ex)
                    {
                        Log.WriteToErrorLog(ex);
                    }
                }

                if (newTreeItemMigrateAction != MigrateActionType.None)
                {
                    // CopyValues is not adopted by a non-attribute group; the group keeps its
                    // current action instead, which SetMigrateAction then stores again.
                    if (Group != GroupType.NotApplicable && newTreeItemMigrateAction == MigrateActionType.CopyValues && Object != ObjectType.Attribute && Object != ObjectType.Attributes)
                    {
                        newTreeItemMigrateAction = tempTreeItemMigrateAction;
                    }

                    // Overwrite tree item migrate action
                    SetMigrateAction(newTreeItemMigrateAction);
                    NotifyPropertyChanged(nameof(MigrateAction));
                    NotifyPropertyChanged(nameof(MigrateActionDescription));
                }
            }

            // Bubble up migrate action recursively
            if (ParentTreeItem != null)
            {
                ParentTreeItem.SetGroupMigrateActionRecursive(toSource, migrateActionSetter);
            }
        }

        /// <summary>
        /// Writes the same text on every ancestor up to the root, replacing any earlier warning
        /// each one held.
        /// </summary>
        private static void SetParentMigrateActionWarningRecursive(TreeItem parentTreeItem, string migrateActionWarning)
        {
            parentTreeItem.MigrateActionWarning = migrateActionWarning;

            if(parentTreeItem.ParentTreeItem != null)
            {
                SetParentMigrateActionWarningRecursive(parentTreeItem.ParentTreeItem, migrateActionWarning);
            }
        }

        /// <summary>
        /// Records one item's outcome, raising an event for each field except the error list, then
        /// recomputes the summaries of its ancestors. Left unset, the optional texts are empty
        /// strings and the error list is the default pair, with a null key and a null value.
        /// </summary>
        public void SetMigrateResult(MigrateResultType migrateResult, string migrateError = "", string migrateWarning = "", KeyValuePair<string, List<KeyValuePair<string, string>>> migrateErrorList = new KeyValuePair<string, List<KeyValuePair<string, string>>>(), string successMessage = "")
        {
            MigrateResult = migrateResult;
            MigrateError = migrateError;
            MigrateWarning = migrateWarning;
            MigrateErrorList = migrateErrorList;
            MigrateSuccess = successMessage;

            if (ParentTreeItem != null)
            {
                SetParentMigrateResultRecursive(ParentTreeItem);
            }
        }

        /// <summary>
        /// Only Parent groups are recomputed; other ancestors just pass the call to their own
        /// parent. The checks run in sequence and later ones win: with current None and children
        /// Success, Warning and Error, the result is Error, and both the warning and error texts
        /// are set.
        /// </summary>
        private static void SetParentMigrateResultRecursive(TreeItem parentTreeItem)
        {
            if (parentTreeItem.Group == GroupType.Parent)
            {
                int successCount = 0;
                int warningCount = 0;
                int errorCount = 0;
                int childCount = 0;

                foreach (TreeItem childTreeItem in parentTreeItem.TreeItems)
                {
                    switch (childTreeItem.MigrateResult)
                    {
                        case MigrateResultType.Success:
                            successCount = successCount + 1;
                            break;
                        case MigrateResultType.Warning:
                            warningCount = warningCount + 1;
                            break;
                        case MigrateResultType.Error:
                            errorCount = errorCount + 1;
                            break;
                        default:
                            break;
                    }

                    childCount = childCount + 1;
                }

                var currentParentMigrateResult = parentTreeItem.MigrateResult;
                var newParentMigrateResult = MigrateResultType.None;

                // Children with a None result count toward childCount without counting as
                // successes, so Success and None together give no success summary, and the group
                // keeps its current result.
                if (childCount != 0)
                {
                    try
                    {
                        if (successCount == childCount && currentParentMigrateResult != MigrateResultType.Success)
                        {
                            newParentMigrateResult = MigrateResultType.Success;

                            // An all-success summary clears any earlier error and warning texts on
                            // the group.
                            parentTreeItem.MigrateError = string.Empty;
                            parentTreeItem.MigrateWarning = string.Empty;
                            parentTreeItem.NotifyPropertyChanged(nameof(MigrateWarning));
                            parentTreeItem.NotifyPropertyChanged(nameof(MigrateError));
                        }

                        if (warningCount > 0 && currentParentMigrateResult != MigrateResultType.Warning)
                        {
                            newParentMigrateResult = MigrateResultType.Warning;

                            parentTreeItem.MigrateWarning = "Child objects have warnings";
                            parentTreeItem.NotifyPropertyChanged(nameof(MigrateWarning));
                            
                        }

                        if (errorCount > 0 && currentParentMigrateResult != MigrateResultType.Error)
                        {
                            newParentMigrateResult = MigrateResultType.Error;
                            parentTreeItem.MigrateError = "Child objects have errors";
                            parentTreeItem.NotifyPropertyChanged(nameof(MigrateError));
                        }
                    }
                    catch(Exception ex)
                    {
                        Log.WriteToErrorLog(ex);
                    }
                }


                if (currentParentMigrateResult != newParentMigrateResult)
                {
                    if (newParentMigrateResult != MigrateResultType.None)
                    {
                        parentTreeItem.MigrateResult = newParentMigrateResult;
                    }
                }

            }

            if (parentTreeItem.ParentTreeItem != null)
            {
                SetParentMigrateResultRecursive(parentTreeItem.ParentTreeItem);
            }
        }

        /// <summary>
        /// Builds a display label from the item's type and its ancestors' names, for example "Cube
        /// [Sales]", "Dimension [D] Hierarchy [H] Subset [S]" or "Rule on Cube [Sales]". Types no
        /// case names return an empty string. The enum names are printed as they stand.
        /// </summary>
        public string GetDescriptiveName()
        {
            string descriptiveName = string.Empty;
            string parentName = GetParentName();

            switch (Object)
            {
                case ObjectType.Application:
                case ObjectType.Folder:
                case ObjectType.Chore:
                case ObjectType.Process:
                case ObjectType.Cube:
                case ObjectType.Dimension:
                    descriptiveName = Object + " [" + Name + "]";
                    break;
                case ObjectType.Hierarchy:
                    descriptiveName = FirstParentOfType(ObjectType.Dimension).Object + " [" + parentName + "] " + Object + " [" + Name + "]";
                    break;
                case ObjectType.View:
                case ObjectType.PrivateView:
                    descriptiveName = FirstParentOfType(ObjectType.Cube).Object + " [" + parentName + "] " + Object + " [" + Name + "]";
                    break;
                case ObjectType.Subset:
                case ObjectType.PrivateSubset:
                    var parentDimension = FirstParentOfType(ObjectType.Dimension);
                    descriptiveName = parentDimension.Object + " [" + parentDimension.Name + "] " + FirstParentOfType(ObjectType.Hierarchy).Object + " [" + parentName + "] " + Object + " [" + Name + "]";
                    break;
                case ObjectType.Rule:
                    descriptiveName = "Rule on Cube [" + parentName + "]";
                    break;
                case ObjectType.Attributes:
                case ObjectType.Attribute:
                case ObjectType.Members:
                    var parentparentDimension = FirstParentOfType(ObjectType.Dimension);
                    // For Attributes, Attribute and Members the label names the dimension and
                    // hierarchy but not the item's own Name, giving "Attributes in Dimension [D]
                    // Hierarchy [H]".
                    descriptiveName = Object + " in " + parentparentDimension.Object + " [" + parentparentDimension.Name + "] " + FirstParentOfType(ObjectType.Hierarchy).Object + " [" + parentName + "]";
                    break;
                case ObjectType.ViewData:
                    descriptiveName = Name + " in " + parentName;
                    break;
                default:
                    break;
            }

            return descriptiveName;
        }

        /// <summary>
        /// Returns the name of the nearest Cube, Hierarchy or Dimension ancestor, depending on the
        /// item's type, or an empty string for other types. The required ancestor must exist,
        /// because .Name is read directly.
        /// </summary>
        public string GetParentName()
        {
            string parentName = string.Empty;

            switch (Object)
            {
                case ObjectType.Rule:
                case ObjectType.View:
                case ObjectType.PrivateView:
                case ObjectType.ViewData:
                    parentName = FirstParentOfType(ObjectType.Cube).Name;
                    break;
                case ObjectType.Attributes:
                case ObjectType.Attribute:
                case ObjectType.Members:
                case ObjectType.Subset:
                case ObjectType.PrivateSubset:
                    parentName = FirstParentOfType(ObjectType.Hierarchy).Name;
                    break;
                case ObjectType.Hierarchy:
                    parentName = FirstParentOfType(ObjectType.Dimension).Name;
                    break;
                default:
                    break;
            }

            return parentName;
        }

        /// <summary>
        /// Detaches one side from the whole subtree by clearing its server and setting that side's
        /// status to None. Each status change raises an event, and the servers on the other side
        /// are untouched.
        /// </summary>
        public void ClearServerRecursive(bool fromSource)
        {
            if(fromSource == true)
            {
                SourceServer = null;
                SourceStatus = StatusType.None;
            }
            else
            {
                DestinationServer = null;
                DestinationStatus = StatusType.None;
            }

            foreach (var treeItem in TreeItems)
            {
                treeItem.ClearServerRecursive(fromSource);
            }
        }

        /// <summary>
        /// Applies a migration package: an item with no source definition is set to Ignore without
        /// a warning, and any other item takes the package's action with a MigrationPackage
        /// warning. A failure is logged inside the failing item's own call, which skips only that
        /// item's descendants, while its siblings continue.
        /// </summary>
        public void SetMigrationPackageActionsRecursive(bool toSource)
        {
            try
            {
                if (SourceCompareDefn == null)
                {
                    SetMigrateAction(MigrateActionType.Ignore, toSource);
                }
                else
                {
                    if (SourceCompareDefn != null)
                    {
                        SetMigrateAction(SourceCompareDefn.MigrateAction, toSource, MigrateActionSetterType.MigrationPackage);
                    }
                }

                foreach (var treeItem in TreeItems)
                {
                    treeItem.SetMigrationPackageActionsRecursive(toSource);
                }
            }
            catch(Exception ex)
            {
                Log.WriteToErrorLog(ex);
            }
        }

        /// <summary>
        /// Sets each item's first action from the per-type defaults in the application settings and
        /// returns a summary for the caller. The summary is the action actually applied, replaced
        /// by Varies when any child's returned summary differs from it or from the previous
        /// child's. A settings value that Enum.Parse cannot read throws, is logged, and Ignore is
        /// returned.
        /// </summary>
        public MigrateActionType SetInitialMigrateActionsRecursive()
        {
            MigrateActionType newMigrateActionType = MigrateActionType.Ignore;
            MigrateActionType setMigrateAction = MigrateActionType.Ignore;
            bool setMigrateActionSet = false;

            try
            {
                switch (Object)
                {
                    case ObjectType.Applications:
                    case ObjectType.Application:
                    case ObjectType.Folder:
                        setMigrateAction = (MigrateActionType)Enum.Parse(typeof(MigrateActionType), RendaTro.Properties.Settings.Default.ApplicationAction);
                        setMigrateActionSet = true;
                        break;
                    case ObjectType.Attributes:
                    case ObjectType.Attribute:
                        setMigrateAction = (MigrateActionType)Enum.Parse(typeof(MigrateActionType), RendaTro.Properties.Settings.Default.AttributesAction);
                        setMigrateActionSet = true;
                        break;
                    case ObjectType.Chores:
                    case ObjectType.Chore:
                        setMigrateAction = (MigrateActionType)Enum.Parse(typeof(MigrateActionType), RendaTro.Properties.Settings.Default.ChoreAction);
                        setMigrateActionSet = true;
                        break;
                    case ObjectType.Cubes:
                    case ObjectType.Cube:
                        setMigrateAction = (MigrateActionType)Enum.Parse(typeof(MigrateActionType), RendaTro.Properties.Settings.Default.CubeAction);
                        setMigrateActionSet = true;
                        break;
                    case ObjectType.Dimensions:
                    case ObjectType.Dimension:
                    case ObjectType.Members:
                    case ObjectType.Hierarchies:
                    case ObjectType.Hierarchy:
                        setMigrateAction = (MigrateActionType)Enum.Parse(typeof(MigrateActionType), RendaTro.Properties.Settings.Default.MembersAction);
                        setMigrateActionSet = true;
                        break;
                    case ObjectType.Processes:
                    case ObjectType.Process:
                        setMigrateAction = (MigrateActionType)Enum.Parse(typeof(MigrateActionType), RendaTro.Properties.Settings.Default.ProcessAction);
                        setMigrateActionSet = true;
                        break;
                    case ObjectType.Rule:
                        setMigrateAction = (MigrateActionType)Enum.Parse(typeof(MigrateActionType), RendaTro.Properties.Settings.Default.RuleAction);
                        setMigrateActionSet = true;
                        break;
                    case ObjectType.Subsets:
                    case ObjectType.Subset:
                    case ObjectType.PrivateSubset:
                        setMigrateAction = (MigrateActionType)Enum.Parse(typeof(MigrateActionType), RendaTro.Properties.Settings.Default.SubsetAction);
                        setMigrateActionSet = true;
                        break;
                    case ObjectType.Views:
                    case ObjectType.View:
                    case ObjectType.PrivateView:
                        setMigrateAction = (MigrateActionType)Enum.Parse(typeof(MigrateActionType), RendaTro.Properties.Settings.Default.ViewAction);
                        setMigrateActionSet = true;
                        break;
                    case ObjectType.ViewData:
                    case ObjectType.ViewDatas:
                        setMigrateAction = (MigrateActionType)Enum.Parse(typeof(MigrateActionType), RendaTro.Properties.Settings.Default.ViewDataAction);
                        setMigrateActionSet = true;
                        break;
                    // Types without a default setting are set to Ignore, and their returned
                    // summary is taken from the first child instead, so a group with children
                    // returning Copy and Copy reports Copy while it itself stores Ignore.
                    default:
                        break;
                }

                SetMigrateAction(setMigrateAction, out newMigrateActionType, false, MigrateActionSetterType.InitialSettings);

                MigrateActionType lastTreeItemMigrateAction = MigrateActionType.Ignore;
                int treeItemCount = 0;

                // Children are processed depth-first before this call returns, so each child's
                // summary already includes its own subtree.
                foreach (TreeItem treeItem in TreeItems)
                {
                    MigrateActionType childMigrateAction = treeItem.SetInitialMigrateActionsRecursive();

                    if (setMigrateActionSet == false)
                    {
                        newMigrateActionType = childMigrateAction;
                        setMigrateActionSet = true;
                    }

                    // Once Varies is reached it stays, because no child returns Varies as its own
                    // action value here; Copy followed by Delete yields Varies on the second
                    // child.
                    if (childMigrateAction != newMigrateActionType || (lastTreeItemMigrateAction != childMigrateAction && treeItemCount > 0))
                    {
                        newMigrateActionType = MigrateActionType.Varies;
                    }

                    lastTreeItemMigrateAction = childMigrateAction;

                    treeItemCount++;
                }
            }
            catch (Exception ex)
            {
                Log.WriteToErrorLog(ex);
            }

            return newMigrateActionType;
        }

        /// <summary>
        /// Settles view-data items first, because the structure pass below skips them, then runs
        /// UpdateStructureStatusesRecursive and returns the items that are found on neither side.
        /// Both passes write status only through the setters, so every change raises an event.
        /// </summary>
        public List<TreeItem> UpdateConnectionObjectStatuses(bool refresh)
        {
            foreach (var viewDataTreeItem in FindChildTreeItemsByObjectType(ObjectType.ViewData))
            {
                List<TreeItem> viewTreeItems = null;

                // A view-data item with a source view-data definition is checked against the views
                // of its cube ancestor, private or public according to the definition.
                if(viewDataTreeItem.SourceCompareDefn != null && viewDataTreeItem.SourceCompareDefn is CompareViewDataDefn)
                {
                    var compareViewDataDefn = viewDataTreeItem.SourceCompareDefn as CompareViewDataDefn;

                    if(compareViewDataDefn.ViewIsPrivate == true)
                    {
                        viewTreeItems = viewDataTreeItem.FirstParentOfType(ObjectType.Cube).FindChildTreeItemsByObjectType(ObjectType.PrivateView);
                    }
                    else
                    {
                        viewTreeItems = viewDataTreeItem.FirstParentOfType(ObjectType.Cube).FindChildTreeItemsByObjectType(ObjectType.View);
                    }

                    if (!string.IsNullOrEmpty(compareViewDataDefn.ViewName))
                    {
                        // A named view that no source-side view item carries is reported as a
                        // Warning on the item and Inconsistent on its parent, except when the
                        // source server is a SnapshotServer.
                        if (!viewTreeItems.Exists(delegate (TreeItem viewTreeItem) { return viewTreeItem.Name == compareViewDataDefn.ViewName && viewTreeItem.SourceServer != null; }) && !(viewDataTreeItem.SourceServer is SnapshotServer))
                        {
                            viewDataTreeItem.ParentTreeItem.SourceStatus = StatusType.Inconsistent;
                            viewDataTreeItem.SourceStatus = StatusType.Warning;
                            viewDataTreeItem.SourceStatusWarning = "View [" + compareViewDataDefn.ViewDefn.ViewName + "] does not exist on the Source connection. View data object will use the view definition from time of creation.";
                        }
                        else
                        {
                            // A later success does not clear Inconsistent on the parent, so one
                            // missing view keeps the parent Inconsistent.
                            if (viewDataTreeItem.ParentTreeItem.SourceStatus != StatusType.Inconsistent)
                            {
                                viewDataTreeItem.ParentTreeItem.SourceStatus = StatusType.OnBoth;
                            }

                            viewDataTreeItem.SourceStatus = StatusType.OnBoth;
                            viewDataTreeItem.SourceStatusWarning = string.Empty;
                        }
                    }

                    if(!string.IsNullOrEmpty(compareViewDataDefn.ViewToClear))
                    {
                        TreeItem foundViewTreeItem = null;

                        // With no destination definition and a destination server that is not a
                        // TM1Server, view to clear is not checked. The first child resets the
                        // parent to Ignore, and later children turn a parent that is OnBoth into
                        // Inconsistent.
                        if (viewDataTreeItem.DestinationCompareDefn == null && viewDataTreeItem.DestinationServer != null && !(viewDataTreeItem.DestinationServer is TM1Server))
                        {
                            viewDataTreeItem.DestinationStatus = StatusType.Ignore;

                            if (viewDataTreeItem.ParentTreeItem.TreeItems.IndexOf(viewDataTreeItem) == 0)
                            {
                                viewDataTreeItem.ParentTreeItem.DestinationStatus = StatusType.Ignore;
                            }
                            else
                            {
                                if (viewDataTreeItem.ParentTreeItem.DestinationStatus != StatusType.Inconsistent)
                                {
                                    if (viewDataTreeItem.ParentTreeItem.DestinationStatus == StatusType.OnBoth)
                                    {
                                        viewDataTreeItem.ParentTreeItem.DestinationStatus = StatusType.Inconsistent;
                                    }
                                    else
                                    {
                                        viewDataTreeItem.ParentTreeItem.DestinationStatus = StatusType.Ignore;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Otherwise the view to clear must exist among the cube's views with a
                            // destination server set.
                            foundViewTreeItem = viewTreeItems.Find(delegate (TreeItem viewTreeItem) { return viewTreeItem.Name == compareViewDataDefn.ViewToClear && viewTreeItem.DestinationServer != null; });

                            if (foundViewTreeItem == null)
                            {
                                viewDataTreeItem.ParentTreeItem.DestinationStatus = StatusType.Inconsistent;
                                viewDataTreeItem.DestinationStatus = StatusType.Warning;
                                viewDataTreeItem.DestinationStatusWarning = "View [" + compareViewDataDefn.ViewDefn.ViewName + "] does not exist on the Destination connection. View data object will use the view definition from time of creation.";
                            }
                            else
                            {
                                if (viewDataTreeItem.ParentTreeItem.DestinationStatus != StatusType.Inconsistent)
                                {
                                    viewDataTreeItem.ParentTreeItem.DestinationStatus = StatusType.OnBoth;
                                }

                                viewDataTreeItem.DestinationStatus = StatusType.OnBoth;
                                viewDataTreeItem.DestinationStatusWarning = string.Empty;
                            }
                        }

                    }
                }
                else if (viewDataTreeItem != null)
                {
                    // Without a source definition, the source side is Ignore; the destination side
                    // is OnBoth only when a destination view-data definition exists.
                    viewDataTreeItem.SourceStatus = StatusType.Ignore;

                    if (viewDataTreeItem.DestinationCompareDefn != null && viewDataTreeItem.DestinationCompareDefn is CompareViewDataDefn)
                    {
                        viewDataTreeItem.DestinationStatus = StatusType.OnBoth;

                        if (viewDataTreeItem.ParentTreeItem.DestinationStatus != StatusType.Inconsistent)
                        {
                            // The parent's destination status becomes OnBoth if it was Ignore or
                            // None. Any other value except OnBoth becomes Inconsistent, so
                            // Unmatched or Warning on the parent turns into Inconsistent.
                            if (viewDataTreeItem.ParentTreeItem.DestinationStatus == StatusType.Ignore || viewDataTreeItem.ParentTreeItem.DestinationStatus == StatusType.None)
                            {
                                viewDataTreeItem.ParentTreeItem.DestinationStatus = StatusType.OnBoth;
                            }
                            else if (viewDataTreeItem.ParentTreeItem.DestinationStatus != StatusType.OnBoth)
                            {
                                viewDataTreeItem.ParentTreeItem.DestinationStatus = StatusType.Inconsistent;
                            }
                        }
                    }
                    else
                    {
                        viewDataTreeItem.DestinationStatus = StatusType.Ignore;
                    }

                    if (viewDataTreeItem.ParentTreeItem.SourceStatus != StatusType.Inconsistent)
                    {
                        viewDataTreeItem.ParentTreeItem.SourceStatus = StatusType.Ignore;
                    }

                }

            }

            return UpdateStructureStatusesRecursive(refresh);
        }

        /// <summary>
        /// Derives statuses bottom-up and returns the items found on neither side. The items named
        /// "View Data" and "All Objects", and the direct children of "All Objects", are never
        /// reported. View-data items are skipped entirely.
        /// </summary>
        private List<TreeItem> UpdateStructureStatusesRecursive(Boolean refresh)
        {
            var missingStructureTreeItems = new List<TreeItem>();

            if (Object != ObjectType.ViewData)
            {
                // On a refresh, an item with both statuses None is reported and its children are
                // not visited.
                if (refresh == true && SourceStatus == StatusType.None && DestinationStatus == StatusType.None && Name != "View Data" && Name != "All Objects" && ParentTreeItem != null && ParentTreeItem.Name != "All Objects")
                {
                    missingStructureTreeItems.Add(this);
                }
                else if (refresh != true || SourceStatus != StatusType.None || DestinationStatus != StatusType.None)
                {
                    if (TreeItems != null && TreeItems.Count > 0)
                    {
                        bool onBoth = false;
                        bool sourceUnmatched = false;
                        bool destinationUnmatched = false;
                        bool sourceMissing = false;
                        bool destinationMissing = false;
                        bool groupSourceInconsistent = false;
                        bool groupDestinationInconsistent = false;

                        // Children whose SourceStatus is Ignore are neither recursed into nor
                        // counted. A Cube's Dimensions child is recursed into but left out of the
                        // flags.
                        foreach (TreeItem node in TreeItems)
                        {
                            if (node.SourceStatus != StatusType.Ignore)
                            {
                                foreach (TreeItem missingStructureTreeItem in node.UpdateStructureStatusesRecursive(refresh))
                                {
                                    missingStructureTreeItems.Add(missingStructureTreeItem);
                                }

                                if(!(Object == ObjectType.Cube && node.Object == ObjectType.Dimensions))
                                {
                                    if(node.SourceStatus == StatusType.Inconsistent)
                                    {
                                        groupSourceInconsistent = true;
                                    }

                                    if (node.DestinationStatus == StatusType.Inconsistent)
                                    {
                                        groupDestinationInconsistent = true;
                                    }

                                    // Despite their names, sourceUnmatched and
                                    // destinationUnmatched mean some child is present on that
                                    // side, and the two missing flags mean some child is absent on
                                    // that side; a child found on both sides sets both present
                                    // flags and onBoth.
                                    if (node.SourceStatus == StatusType.OnBoth && node.DestinationStatus == StatusType.OnBoth)
                                    {
                                        sourceUnmatched = true;
                                        destinationUnmatched = true;
                                        onBoth = true;
                                    }

                                    if (node.SourceStatus == StatusType.Unmatched)
                                    {
                                        sourceUnmatched = true;
                                        destinationMissing = true;
                                    }

                                    if (node.DestinationStatus == StatusType.Unmatched)
                                    {
                                        destinationUnmatched = true;
                                        sourceMissing = true;
                                    }

                                    if (node.SourceStatus == StatusType.None)
                                    {
                                        sourceMissing = true;
                                    }

                                    if (node.DestinationStatus == StatusType.None)
                                    {
                                        destinationMissing = true;
                                    }
                                }
                            }
                        }
                        // The cases are tried in order. Two source-only children give SourceStatus
                        // Unmatched, with DestinationStatus Inconsistent when a destination server
                        // is set and the item is not a Parent group, otherwise None. One child on
                        // both sides plus one source-only child reaches the third case: source
                        // Unmatched, destination Inconsistent. Children all on both sides fall
                        // through to the last branch, OnBoth on both sides.
                        if (sourceUnmatched == true && sourceMissing == false && destinationMissing == true && destinationUnmatched == false && onBoth == false)
                        {
                            SourceStatus = StatusType.Unmatched;

                            if (DestinationServer != null && Group != GroupType.Parent)
                            {
                                DestinationStatus = StatusType.Inconsistent;
                            }
                            else
                            {
                                DestinationStatus = StatusType.None;
                            }
                        }
                        else if (destinationUnmatched == true && destinationMissing == false && sourceMissing == true && sourceUnmatched == false && onBoth == false)
                        {
                            if (SourceServer != null && Group != GroupType.Parent)
                            {
                                SourceStatus = StatusType.Inconsistent;
                            }
                            else
                            {
                                SourceStatus = StatusType.None;
                            }

                            DestinationStatus = StatusType.Unmatched;
                        }
                        else if (sourceUnmatched == true && sourceMissing == false && destinationUnmatched == true && destinationMissing == true)
                        {
                            SourceStatus = StatusType.Unmatched;
                            DestinationStatus = StatusType.Inconsistent;
                        }
                        else if (destinationUnmatched == true && destinationMissing == false && sourceUnmatched == true && sourceMissing == true)
                        {
                            SourceStatus = StatusType.Inconsistent;
                            DestinationStatus = StatusType.Unmatched;
                        }
                        else if (sourceUnmatched == true && sourceMissing == true && destinationUnmatched == true && destinationMissing == true)
                        {
                            SourceStatus = StatusType.Inconsistent;
                            DestinationStatus = StatusType.Inconsistent;
                        }
                        else if (sourceUnmatched == true && destinationUnmatched == false)
                        {
                            SourceStatus = StatusType.Unmatched;
                            DestinationStatus = StatusType.None;
                        }
                        else if (destinationUnmatched == true && sourceUnmatched == false)
                        {
                            SourceStatus = StatusType.None;
                            DestinationStatus = StatusType.Unmatched;
                        }
                        else if (sourceUnmatched == false && destinationUnmatched == false && Name != "All Objects" && ParentTreeItem != null && ParentTreeItem.Name != "All Objects")
                        {
                            missingStructureTreeItems.Add(this);
                        }
                        else if (sourceUnmatched == true && onBoth == false)
                        {
                            SourceStatus = StatusType.Unmatched;
                            CompareResultsFilter = CompareResultsFilterType.NotCompared;
                        }
                        else if (destinationUnmatched == true && onBoth == false)
                        {
                            DestinationStatus = StatusType.Unmatched;
                            CompareResultsFilter = CompareResultsFilterType.NotCompared;
                        }
                        else if (sourceMissing == true && destinationMissing == true)
                        {
                            SourceStatus = StatusType.None;
                            DestinationStatus = StatusType.None;
                        }
                        else
                        {
                            SourceStatus = StatusType.OnBoth;
                            DestinationStatus = StatusType.OnBoth;
                        }

                        // An Inconsistent child overrides whatever status the cases chose for that
                        // side.
                        if (groupSourceInconsistent == true)
                        {
                            SourceStatus = StatusType.Inconsistent;
                        }

                        if (groupDestinationInconsistent == true)
                        {
                            DestinationStatus = StatusType.Inconsistent;
                        }

                        // The status filter follows the final statuses. Other combinations leave
                        // the previous filter in place.
                        if (SourceStatus == StatusType.OnBoth && DestinationStatus == StatusType.OnBoth)
                        {
                            StatusFilter = StatusFilterType.OnBothConnections;
                        }
                        else if (SourceStatus == StatusType.Unmatched)
                        {
                            StatusFilter = StatusFilterType.OnSourceConnection;
                        }
                        else if (DestinationStatus == StatusType.Unmatched)
                        {
                            StatusFilter = StatusFilterType.OnDestinationConnection;
                        }
                    }
                    else if (TreeItems == null || TreeItems.Count == 0)
                    {
                        // Items without children take their status from UpdateStructureStatuses.
                        UpdateStructureStatuses();
                    }
                }
            }

            return missingStructureTreeItems;
        }

        /// <summary>
        /// A Parent group with no children is Inconsistent on both sides. Otherwise the statuses
        /// follow which servers are set, and an item with neither server is left unchanged.
        /// </summary>
        private void UpdateStructureStatuses()
        {
            if (Group == GroupType.Parent)
            {
                DestinationStatus = SourceStatus = StatusType.Inconsistent;
                StatusFilter = StatusFilterType.None;
            }
            else if (SourceServer != null && DestinationServer != null)
            {
                DestinationStatus = SourceStatus = StatusType.OnBoth;
                StatusFilter = StatusFilterType.OnBothConnections;
            }
            else if (SourceServer != null && DestinationServer == null)
            {
                SourceStatus = StatusType.Unmatched;
                DestinationStatus = StatusType.None;
                CompareResultsFilter = CompareResultsFilterType.NotCompared;
                StatusFilter = StatusFilterType.OnSourceConnection;
            }
            else if (SourceServer == null && DestinationServer != null)
            {
                SourceStatus = StatusType.None;
                DestinationStatus = StatusType.Unmatched;
                CompareResultsFilter = CompareResultsFilterType.NotCompared;
                StatusFilter = StatusFilterType.OnDestinationConnection;
            }
        }

        /// <summary>
        /// Recomputes compare summaries for groups below this item; it does nothing for a root
        /// item. Items are processed in list order, from descendant attribute, subset and view
        /// groups upward through hierarchies, dimensions and cubes, then this item, then its direct
        /// children. Each one reads its children's current results, and the same item can appear
        /// more than once.
        /// </summary>
        public void UpdateGroupCompareResults()
        {
            if (ParentTreeItem != null)
            {
                List<TreeItem> updateCompareTreeItems = new List<TreeItem>();

                updateCompareTreeItems.AddRange(FindChildTreeItemsByObjectType(ObjectType.Attributes));
                updateCompareTreeItems.AddRange(FindChildTreeItemsByObjectType(ObjectType.Subsets));
                updateCompareTreeItems.AddRange(FindChildTreeItemsByObjectType(ObjectType.Views));
                updateCompareTreeItems.AddRange(FindChildTreeItemsByObjectType(ObjectType.Hierarchy));
                updateCompareTreeItems.AddRange(FindChildTreeItemsByObjectType(ObjectType.Dimension));
                updateCompareTreeItems.AddRange(FindChildTreeItemsByObjectType(ObjectType.Dimensions));
                updateCompareTreeItems.AddRange(FindChildTreeItemsByObjectType(ObjectType.Cube));
                updateCompareTreeItems.AddRange(FindChildTreeItemsByObjectType(ObjectType.Cubes));

                if (TreeItems != null && TreeItems.Count > 0)
                {
                    updateCompareTreeItems.Add(this);
                }

                updateCompareTreeItems.AddRange(TreeItems);

                foreach (var updateTreeItem in updateCompareTreeItems)
                {
                    bool compareIdenticalFound = false;
                    bool compareDifferentFound = false;
                    bool compareInconsistentFound = false;
                    bool compareWarningFound = false;
                    bool compareErrorFound = false;
                    bool compareNoneFound = false;

                    // Clearing CompareError also resets HasCompareError through ObjectData. An
                    // item without children keeps its result but loses these texts.
                    updateTreeItem.CompareWarning = string.Empty;
                    updateTreeItem.CompareError = string.Empty;

                    foreach (var childTreeItem in updateTreeItem.TreeItems)
                    {
                        switch (childTreeItem.CompareResult)
                        {
                            case CompareResultType.Identical:
                                compareIdenticalFound = true;
                                break;
                            case CompareResultType.Different:
                                // A Cube's Dimensions child never makes the cube Different or
                                // Warning.
                                if(!(updateTreeItem.Object == ObjectType.Cube && childTreeItem.Object == ObjectType.Dimensions))
                                {
                                    compareDifferentFound = true;
                                }
                                break;
                            case CompareResultType.Inconsistent:
                                compareInconsistentFound = true;
                                break;
                            case CompareResultType.Warning:
                                if (!(updateTreeItem.Object == ObjectType.Cube && childTreeItem.Object == ObjectType.Dimensions))
                                {
                                    compareWarningFound = true;
                                }
                                break;
                            case CompareResultType.Error:
                                compareErrorFound = true;
                                break;
                            case CompareResultType.None:
                                // A ViewDatas child that was never compared counts as Identical.
                                if(childTreeItem.Object == ObjectType.ViewDatas)
                                {
                                    compareIdenticalFound = true;
                                }
                                else
                                {
                                    compareNoneFound = true;
                                }
                                break;
                        }
                    }

                    // Priority runs Error, Warning, Inconsistent, Different, None, Identical;
                    // children Identical, Different and None give Different.
                    if (compareErrorFound)
                    {
                        updateTreeItem.CompareResult = CompareResultType.Error;
                        updateTreeItem.CompareError = "Child objects have errors";
                    }
                    else if (compareWarningFound)
                    {
                        updateTreeItem.CompareResult = CompareResultType.Warning;
                        updateTreeItem.CompareWarning = "Child objects have warnings";
                    }
                    else if (compareInconsistentFound)
                    {
                        updateTreeItem.CompareResult = CompareResultType.Inconsistent;
                    }
                    else if (compareDifferentFound)
                    {
                        updateTreeItem.CompareResult = CompareResultType.Different;
                    }
                    else if (compareNoneFound)
                    {
                        updateTreeItem.CompareResult = CompareResultType.None;
                    }
                    else if (compareIdenticalFound)
                    {
                        updateTreeItem.CompareResult = CompareResultType.Identical;
                    }
                }
            }
        }

        /// <summary>
        /// Computes this item's own result first, then its children's, so a child that is
        /// Different, Warning or Error overwrites the Identical a group has just given itself. A
        /// Different result is then passed up to the parent.
        /// </summary>
        public void UpdateCompareResultsRecursive(SelectionType treeItemSelection)
        {
            UpdateTreeItemCompareResult(treeItemSelection);

            // With the Selected selection and a non-null list, only SelectedTreeItems are visited,
            // and they recurse with Selected themselves.
            if (treeItemSelection == SelectionType.Selected && SelectedTreeItems != null)
            {
                foreach (TreeItem selectedTreeItem in SelectedTreeItems)
                {
                    selectedTreeItem.UpdateCompareResultsRecursive(SelectionType.Selected);
                }
            }
            else
            {
                foreach (TreeItem childTreeItem in TreeItems)
                {
                    childTreeItem.UpdateCompareResultsRecursive(treeItemSelection);
                }
            }

            if (CompareResult == CompareResultType.Different)
            {
                if(ParentTreeItem != null)
                {
                    if (!(ParentTreeItem.Object == ObjectType.Cube && Object == ObjectType.Dimensions))
                    {
                        ParentTreeItem.CompareResult = CompareResultType.Different;
                    }

                    // Under a Cubes parent, the parent's result is reset from this item's
                    // non-Dimensions children: Different if any of them is Different, otherwise
                    // Identical.
                    if (ParentTreeItem.Object == ObjectType.Cubes)
                    {
                        if (TreeItems.ToList().Exists(x => x.CompareResult == CompareResultType.Different && !(x.Object == ObjectType.Dimensions)))
                        {
                            ParentTreeItem.CompareResult = CompareResultType.Different;
                        }
                        else
                        {
                            ParentTreeItem.CompareResult = CompareResultType.Identical;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A non-Parent item needs a parent, since results are written to it directly. Content is
        /// compared through checksums, which ignore line breaks: SourceContent "abc\r\n" and
        /// DestinationContent "abc" both hash "abc" and come out Identical.
        /// </summary>
        private void UpdateTreeItemCompareResult(SelectionType treeItemSelection)
        {
            if (Group != GroupType.Parent)
            {
                if (!string.IsNullOrEmpty(CompareError))
                {
                    CompareResult = CompareResultType.Error;
                    ParentTreeItem.CompareResult = CompareResultType.Error;
                }
                else if(!(treeItemSelection == SelectionType.Checked && Checked != true))
                {
                    if (Object == ObjectType.ViewData || (SourceServer != null && DestinationServer != null))
                    {
                        if (Object == ObjectType.Folder)
                        {
                            CompareResult = CompareResultType.Identical;
                            CompareResultsFilter = CompareResultsFilterType.Identical;
                        }
                        else if (string.IsNullOrEmpty(SourceCheckSum) || string.IsNullOrEmpty(DestinationCheckSum))
                        {
                            CompareResult = CompareResultType.Warning;
                            CompareWarning = "Comparison could not be performed. Unable to get content from one or both objects.";
                            ParentTreeItem.CompareResult = CompareResultType.Different;
                        }
                        else if (SourceCheckSum == DestinationCheckSum)
                        {
                            // Equal checksums from two empty strings give None rather than
                            // Identical.
                            if (!string.IsNullOrEmpty(SourceContent) && !string.IsNullOrEmpty(DestinationContent))
                            {
                                CompareResult = CompareResultType.Identical;
                                CompareResultsFilter = CompareResultsFilterType.Identical;
                            }
                            else
                            {
                                CompareResult = CompareResultType.None;
                                CompareResultsFilter = CompareResultsFilterType.None;
                            }
                        }
                        else
                        {
                            CompareResult = CompareResultType.Different;
                            CompareResultsFilter = CompareResultsFilterType.Different;
                            ParentTreeItem.CompareResult = CompareResultType.Different;
                        }
                    }
                    else
                    {
                        // An item with only one server, other than view data, cannot be compared,
                        // gets a Warning, and marks its parent Different.
                        CompareResult = CompareResultType.Warning;
                        CompareWarning = "Unable to compare. The object only exists on one connection.";
                        ParentTreeItem.CompareResult = CompareResultType.Different;
                    }
                }
            }
            else
            {
                // A Parent group with children starts as Identical and is then corrected by its
                // children; an empty group is Identical unless the Checked selection excludes it.
                if(TreeItems.Count > 0)
                {
                    CompareResult = CompareResultType.Identical;
                    CompareResultsFilter = CompareResultsFilterType.Identical;
                }
                else if(treeItemSelection != SelectionType.Checked || Checked == true)
                {
                    CompareResult = CompareResultType.Identical;
                    CompareResultsFilter = CompareResultsFilterType.Identical;
                }
                else
                {
                    CompareResult = CompareResultType.None;
                    CompareResultsFilter = CompareResultsFilterType.None;
                }
            }
        }

        /// <summary>
        /// Makes a deep copy whose items share their ObjectData with the originals, because
        /// Reference is passed in rather than copied. Each copy also subscribes to the shared
        /// object's change events, so both items receive them. Children are cloned recursively
        /// under the new parent.
        /// </summary>
        public TreeItem Clone(TreeItem parentItem)
        {
            var tempTreeItem = new TreeItem(parentItem, Name, Group, Object, objectData: Reference);

            // Copies, by reflection, every property with a setter except the four excluded ones.
            // Properties backed by Reference write the shared value back, while values held on the
            // item itself, such as Name and the compare definitions, really are copied. Setters
            // run with their side effects, including MigrateAction's validation, while TreeItems
            // is still empty; reading BaseCompareDefn can build a definition.
            foreach (var prop in GetType().GetProperties())
            {
                if (prop.Name != "Reference" && prop.SetMethod != null && prop.CanWrite && prop.Name != "ParentTreeItem" && prop.Name != "TreeItems" && prop.Name != "SelectedTreeItems")
                {
                    var propValue = prop.GetValue(this);
                    prop.SetValue(tempTreeItem, propValue);
                }
            }

            if (TreeItems != null)
            {
                foreach (var childTreeItem in this.TreeItems)
                {
                    var clonedChildTreeItem = childTreeItem.Clone(tempTreeItem);

                    tempTreeItem.TreeItems.Add(clonedChildTreeItem);
                }
            }

            return tempTreeItem;
        }

        /// <summary>
        /// Walks the parent chain, so it is true for an ancestor at any depth and false for the
        /// item itself.
        /// </summary>
        bool IsChildOf(TreeItem treeItem)
        {
            var parentTreeItem = ParentTreeItem;

            while (parentTreeItem != null)
            {
                if(parentTreeItem == treeItem)
                {
                    return true;
                }
                else
                {
                    parentTreeItem = parentTreeItem.ParentTreeItem;
                }
            }

            return false;
        }

        /// <summary>
        /// Decides whether an operation covers this item. All covers everything. Checked covers
        /// checked items, and for arguments whose exact type is MigrationArgs also needs an action
        /// other than Ignore. Selected and Highlighted cover the strict descendants of a group
        /// root, or only the root itself when the root is not a group. Any other selection covers
        /// nothing.
        /// </summary>
        public bool IsIncluded(Args args)
        {

            if (args.TreeItemSelection == SelectionType.All)
            {
                return true;
            }
            else if (args.TreeItemSelection == SelectionType.Checked)
            {
                if (args.GetType() == typeof(MigrationArgs))
                {
                    if (Checked != null && Checked == true && MigrateAction != MigrateActionType.Ignore)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (Checked != null && Checked == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (args.TreeItemSelection == SelectionType.Selected || args.TreeItemSelection == SelectionType.Highlighted)
            {
                if (args.RootTreeItem != null)
                {
                    if (args.RootTreeItem.IsGroup())
                    {
                        return IsChildOf(args.RootTreeItem);
                    }
                    else
                    {
                        return args.RootTreeItem == this;
                    }
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the next sibling in the parent's collection, or null for the last child or for
        /// an item without a parent.
        /// </summary>
        public TreeItem NextItem()
        {
            if(ParentTreeItem != null && ParentTreeItem.TreeItems != null)
            {
                var myIndex = ParentTreeItem.TreeItems.IndexOf(this);

                if (myIndex < ParentTreeItem.TreeItems.Count - 1)
                {
                    return ParentTreeItem.TreeItems[myIndex + 1];
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the later siblings and reports true when none of them is covered by args, so an
        /// item can be the last included child without being the last child.
        /// </summary>
        public bool IsLastIncludedChild(Args args)
        {
            var nextItem = NextItem();

            while (nextItem != null)
            {
                if (nextItem.IsIncluded(args))
                {
                    return false;
                }
                else
                {
                    nextItem = nextItem.NextItem();
                }
            }

            return true;
        }

        public bool IsLastChild()
        {
            return NextItem() == null;
        }

        /// <summary>
        /// Searches strict ancestors, nearest first, and returns null when none has the type; many
        /// callers read .Name from the result directly.
        /// </summary>
        public TreeItem FirstParentOfType(ObjectType objectType)
        {
            TreeItem foundParentTreeItem = ParentTreeItem;

            while (foundParentTreeItem != null)
            {
                if (foundParentTreeItem.Object == objectType)
                {
                    return foundParentTreeItem;
                }
                else
                {
                    foundParentTreeItem = foundParentTreeItem.ParentTreeItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the nearest ancestor whose IsVisible equals the argument, or null if none does.
        /// </summary>
        public TreeItem FindParentByVisibility(bool visible)
        {
            TreeItem foundTreeItem = ParentTreeItem;

            while (foundTreeItem != null)
            {
                if (foundTreeItem.IsVisible == visible)
                {
                    return foundTreeItem;
                }
                else
                {
                    foundTreeItem = foundTreeItem.ParentTreeItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Holds the state behind a TreeItem so that it can be shared by clones. Only Checked,
        /// IsVisible and IsExpanded raise its own change event; every other change is announced by
        /// the owning TreeItem.
        /// </summary>
        public class ObjectData
        {
            /// <summary>
            /// New items start visible and collapsed.
            /// </summary>
            private bool _isVisible = true;
            private bool? _isExpanded = false;

            private string _sourceCheckSum;
            private string _destinationCheckSum;
            private string _sourceContent;
            private string _destinationContent;

            private bool? _checked;

            private CompareDefn _baseCompareDefn;
            private MigrateActionType _migrateAction;
            private string _migrateActionWarning;
            private StatusType _sourceStatus;
            private StatusType _destinationStatus;
            private CompareResultType _compareResult;
            private MigrateResultType _migrateResult;
            /// <summary>
            /// The two error texts start empty rather than null; the other texts start null.
            /// </summary>
            private string _compareError = string.Empty;
            private string _migrateError = string.Empty;
            private string _compareWarning;
            private string _migrateWarning;
            private string _migrateSuccess;
            private string _sourceStatusWarning;
            private string _destinationStatusWarning;

            public event ObjectData.OnPropertyChangedHandler OnPropertyChanged;

            /// <summary>
            /// Separate from TreeItem.Name; the description below reads this one.
            /// </summary>
            public String Name
            {
                get;
                set;
            }

            public bool CanCopyViewDataToDestinationConnection
            {
                get
                {
                    return Object == ObjectType.ViewData || Object == ObjectType.ViewDatas;
                }
            }

            public bool CanCopyAttributeDataToDestinationConnection
            {
                get
                {
                    return Object == ObjectType.Attribute || Object == ObjectType.Attributes;
                }
            }

            /// <summary>
            /// Narrower than the TreeItem property of the same name, which also accepts Attributes.
            /// </summary>
            public bool CanMergeValueIntoDestinationConnection
            {
                get
                {
                    return Object == ObjectType.Attribute;
                }
            }

            public bool CanCreateOnSourceConnection { get; set; }

            public bool CanCreateOnDestinationConnection { get; set; }

            public bool CanMergeIntoSourceConnection { get; set; }

            public bool CanMergeIntoDestinationConnection { get; set; }

            public bool CanReplaceOnSourceConnection { get; set; }

            public bool CanReplaceOnDestinationConnection { get; set; }

            public bool CanDeleteFromSourceConnection { get; set; }

            public bool CanDeleteFromDestinationConnection { get; set; }

            public ObjectType Object
            {
                get;
                set;
            }

            public ESApplicationType ApplicationType
            {
                get;
                set;
            }

            public Server SourceServer
            {
                get;
                set;
            }

            public Server DestinationServer
            {
                get;
                set;
            }

            public CompareResultsFilterType CompareResultsFilter
            {
                get;
                set;
            }

            public StatusFilterType StatusFilter
            {
                get;
                set;
            }

            public bool?  Checked
            {
                get
                {
                    return _checked;
                }
                set 
                { 
                    _checked = value;
                    NotifyPropertyChanged(nameof(Checked));
                }
            }

            public bool IsVisible
            {
                get
                {
                    return _isVisible;
                }
                set
                {
                    _isVisible = value;
                    NotifyPropertyChanged(nameof(IsVisible));
                }
            }

            public bool? IsExpanded
            {
                get
                {
                    return _isExpanded;
                }
                set
                {
                    _isExpanded = value;
                    NotifyPropertyChanged(nameof(IsExpanded));
                }
            }

            public GroupType Group
            {
                get;
                set;
            }


            public CompareDefn BaseCompareDefn
            {
                get
                {
                    return _baseCompareDefn;
                }
                set
                {
                    _baseCompareDefn = value;
                }
            }

            /// <summary>
            /// TreeItem's own SourceCompareDefn and DestinationCompareDefn properties are separate
            /// auto-properties and do not forward to these.
            /// </summary>
            public CompareDefn SourceCompareDefn { get; set; }

            public CompareDefn DestinationCompareDefn { get; set; }

            public CompareDefn DependencyCompareDefn { get; set; }

            public string SourceCheckSum
            {
                get
                {
                    return _sourceCheckSum;
                }
            }

            public string DestinationCheckSum
            {
                get
                {
                    return _destinationCheckSum;
                }
            }

            /// <summary>
            /// Each assignment refreshes the checksum. Null content gives a null checksum, and so
            /// does a hashing failure.
            /// </summary>
            public string SourceContent
            {
                get
                {
                    return _sourceContent;
                }
                set
                {
                    _sourceContent = value;
                    if (_sourceContent != null)
                    {
                        _sourceCheckSum = GetCheckSum(value);
                    }
                    else
                    {
                        _sourceCheckSum = null;
                    }
                }
            }

            public string DestinationContent
            {
                get
                {
                    return _destinationContent;
                }
                set
                {
                    _destinationContent = value;
                    if (_destinationContent != null)
                    {
                        _destinationCheckSum = GetCheckSum(value);
                    }
                    else
                    {
                        _destinationCheckSum = null;
                    }
                }
            }

            /// <summary>
            /// No event here; the TreeItem wrapper announces MigrateAction changes.
            /// </summary>
            public MigrateActionType MigrateAction
            {
                get
                {
                    return _migrateAction;
                }
                set
                {
                    _migrateAction = value;
                }
            }

            public string MigrateActionWarning
            {
                get
                {
                    return _migrateActionWarning;
                }
                set
                {
                    // The unchanged-value check here only skips the store; the wrapper makes the
                    // same check before raising its events.
                    if(value != _migrateActionWarning)
                    {
                        _migrateActionWarning = value;
                    }
                }
            }

            public bool HasMigrateActionWarning
            {
                get
                {
                    return !string.IsNullOrEmpty(_migrateActionWarning);
                }
            }

            /// <summary>
            /// Follows the same pattern as TreeItem.MigrateActionDescription, but without an
            /// Overwrite case and using this object's Name.
            /// </summary>
            public string MigrateActionDescription
            {
                get
                {
                    var s = _migrateAction + " " + Name + " from ";

                    switch (_migrateAction)
                    {
                        case MigrateActionType.None:
                            s = null;
                            break;
                        case MigrateActionType.Ignore:
                            s = "Ignore " + Name;
                            break;
                        case MigrateActionType.Varies:
                            s = "Individual actions vary";
                            break;
                        case MigrateActionType.Delete:
                            if (DestinationServer != null)
                            {
                                s = s + DestinationServer.Name;
                            }
                            else
                            {
                                s = s + "destination connection";
                            }
                            break;
                        case MigrateActionType.Copy:
                            if (SourceServer != null)
                            {
                                s = s + SourceServer.Name;
                            }
                            else
                            {
                                s = s + "source connection";
                            }
                            break;
                        default:
                            break;
                    }

                    return s;
                }
            }

            public StatusType SourceStatus
            {
                get
                {
                    return _sourceStatus;
                }
                set
                {
                    _sourceStatus = value;
                }
            }

            public string SourceStatusWarning
            {
                get
                {
                    return _sourceStatusWarning;
                }
                set
                {
                    _sourceStatusWarning = value;
                }
            }

            public StatusType DestinationStatus
            {
                get
                {
                    return _destinationStatus;
                }
                set
                {
                    _destinationStatus = value;
                }
            }

            public string DestinationStatusWarning
            {
                get
                {
                    return _destinationStatusWarning;
                }
                set
                {
                    _destinationStatusWarning = value;
                }
            }

            public CompareResultType CompareResult
            {
                get
                {
                    return _compareResult;
                }
                set
                {
                    _compareResult = value;
                }
            }

            public MigrateResultType MigrateResult
            {
                get
                {
                    return _migrateResult;
                }
                set
                {
                    _migrateResult = value;
                }
            }

            public bool HasCompareError
            {
                get;
                set;
            }

            /// <summary>
            /// HasCompareError follows the text: true for a non-empty error and false for null or
            /// empty, though it can also be set directly.
            /// </summary>
            public string CompareError
            {
                get 
                {
                    return _compareError;
                }
                set 
                { 
                    _compareError = value;

                    if (!string.IsNullOrEmpty(_compareError))
                    {
                        HasCompareError = true;
                    }
                    else
                    {
                        HasCompareError = false;
                    }
                }
            }

            public string MigrateError
            {
                get
                {
                    return _migrateError;
                }
                set
                {
                    _migrateError = value;
                }
            }

            public string CompareWarning
            {
                get
                {
                    return _compareWarning;
                }
                set
                {
                    _compareWarning = value;
                }
            }

            public string MigrateWarning
            {
                get
                {
                    return _migrateWarning;
                }
                set
                {
                    _migrateWarning = value;
                }
            }

            public string MigrateSuccess
            {
                get
                {
                    return _migrateSuccess;
                }
                set
                {
                    _migrateSuccess = value;
                }
            }

            public KeyValuePair<string, List<KeyValuePair<string, string>>> MigrateErrorList { get; set; }

            /// <summary>
            /// Sends the bare property name through this class's own event type; TreeItem's
            /// constructor re-raises it as a standard PropertyChanged.
            /// </summary>
            private void NotifyPropertyChanged(string name)
            {
                if (OnPropertyChanged != null)
                {
                    OnPropertyChanged(this, new PropertyChangeEventArgs { PropertyName = name });
                }
            }

            /// <summary>
            /// Hashes the text with MD5 after removing every carriage return and line feed, so
            /// "a\nb" and "ab" produce the same checksum. The 16 hash bytes become 32 lowercase hex
            /// characters. Any exception is logged and null is returned.
            /// </summary>
            private string GetCheckSum(string value)
            {
                string check_sum_md5 = string.Empty;

                // Encoding.Default depends on the platform and runtime, so the same text hashed on
                // different setups can give different checksums.
                byte[] compare_bytes = System.Text.Encoding.Default.GetBytes(Regex.Replace(value, @"[\r\n]", ""));

                try
                {
                    MD5CryptoServiceProvider check_sum = new MD5CryptoServiceProvider();

                    foreach (byte singleByte in check_sum.ComputeHash(compare_bytes))
                    {
                        // ToString("x") gives a single digit below 16, so a zero is added in
                        // front; byte 10 becomes "0a" and byte 171 becomes "ab", keeping every
                        // byte two characters wide.
                        if (singleByte < 16)
                        {
                            check_sum_md5 += "0" + singleByte.ToString("x");
                        }
                        else
                        {
                            check_sum_md5 += singleByte.ToString("x");
                        }
                    }

                    return check_sum_md5;
                }
                catch(Exception ex)
                {
                    Log.WriteToErrorLog(ex);
                    return null;
                }
            }

            /// <summary>
            /// Carries only the property name; TreeItem copies it into a standard
            /// PropertyChangedEventArgs.
            /// </summary>
            public class PropertyChangeEventArgs : EventArgs
            {
                public string PropertyName { get; set; }
            }

            public delegate void OnPropertyChangedHandler(object sender, ObjectData.PropertyChangeEventArgs e);
        }
    }
}
