/*
 * Defines the serializable record that pairs a TM1 object definition with the migrate action
 * planned for it, and builds readable names and error text for those objects. CompareDefn lists
 * KnownType entries so that an ObjectDefn declared as ESBase can be read back as any listed
 * concrete definition. GetDescriptiveErrorMessage builds its text from GetDescriptiveName, which
 * picks a label format by the object's runtime type name. The remaining classes hold attribute,
 * hierarchy and view-data details as data-contract members, and CompareViewDataDefn also extends
 * CompareDefn and can copy itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Telerik.Windows.Controls;
using ESObjects;

namespace RendaTro {
    /// <summary>
    /// Marked both Serializable and DataContract so that binary and data-contract serializers can
    /// handle it. The KnownType list must include any ESBase subtype stored in ObjectDefn or
    /// ObjectDefnVisual, or reading that object back fails.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    [KnownType(typeof(CompareTM1ApplicationDefn))]
    [KnownType(typeof(CompareTM1CubeDefn))]
    [KnownType(typeof(CompareTM1ViewDefn))]
    [KnownType(typeof(CompareTM1RuleDefn))]
    [KnownType(typeof(CompareTM1DimensionDefn))]
    [KnownType(typeof(CompareTM1AttributeDefn))]
    [KnownType(typeof(CompareTM1AttributeDefns))]
    [KnownType(typeof(CompareTM1MemberDefn))]
    [KnownType(typeof(CompareTM1MemberDefns))]
    [KnownType(typeof(CompareTM1SubsetDefn))]
    [KnownType(typeof(CompareTM1ChoreDefn))]
    [KnownType(typeof(CompareTM1ProcessDefn))]
    [KnownType(typeof(CompareViewDataDefn))]
    [KnownType(typeof(CompareTM1HierarchyDefn))]
    public class CompareDefn {
        /// <summary>
        /// The UI tree node is excluded from all three serializers, so a deserialized CompareDefn
        /// has it null until it is reassigned.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        [IgnoreDataMember]
        public TreeItem TreeItem;
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESBase ObjectDefn { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESBase ObjectDefnVisual { get; set; }
        /// <summary>
        /// Omitted from output when it equals the enum's default value, and an absent value on
        /// reading leaves that default.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public MigrateActionType MigrateAction { get; set; }

        public CompareDefn()
            : this(null, MigrateActionType.None) {
        }
        /// <summary>
        /// The treeItem link is optional; the parameterless constructor passes a null object and
        /// MigrateActionType.None.
        /// </summary>
        public CompareDefn(ESBase compareObject, MigrateActionType migrateAction = MigrateActionType.None, TreeItem treeItem = null) {
            ObjectDefn = compareObject;
            MigrateAction = migrateAction;
            TreeItem = treeItem;
        }
        /// <summary>
        /// Matches the exact runtime type name, so a subclass, or a type with no case such as
        /// CompareTM1HierarchyDefn, yields an empty string. compareObject must not be null, since
        /// GetType is called on it. Example: a CompareTM1CubeDefn named Sales gives "Cube [Sales]".
        /// </summary>
        public static string GetDescriptiveName(ESBase compareObject) {
            string descriptiveName = string.Empty;
            switch (compareObject.GetType().Name) {
                case "CompareTM1ApplicationDefn":
                    descriptiveName = "Application [" + (compareObject as CompareTM1ApplicationDefn).Name + "] Path [" + (compareObject as CompareTM1ApplicationDefn).TM1Path + "]";
                    break;
                case "CompareTM1AttributeDefn":
                    descriptiveName = "Attribute [" + (compareObject as CompareTM1AttributeDefn).Name + "] in Dimension [" + (compareObject as CompareTM1AttributeDefn).DimName + "]";
                    break;
                case "CompareTM1AttributeDefns":
                    descriptiveName = "Attributes in Dimension [" + (compareObject as CompareTM1AttributeDefns).DimName + "]";
                    break;
                case "CompareTM1AttributeValueDefn":
                    // Takes MemberID from the value definition's own property, whereas the plural
                    // case below gets it from the parent member.
                    descriptiveName = "Attribute [" + (compareObject as CompareTM1AttributeValueDefn).Name + "] Value for Member ID [" + (compareObject as CompareTM1AttributeValueDefn).MemberID + "] in Dimension [" + (compareObject as CompareTM1AttributeValueDefn).DimName + "]";
                    break;
                case "CompareTM1AttributeValueDefns":
                    descriptiveName = "Attribute Values for Member ID [" + (compareObject as CompareTM1AttributeValueDefns).MemberID + "] in Dimension [" + (compareObject as CompareTM1AttributeValueDefns).DimName + "]";
                    break;
                case "CompareTM1ChoreDefn":
                    descriptiveName = "Chore [" + (compareObject as CompareTM1ChoreDefn).Name + "]";
                    break;
                case "CompareTM1CubeDefn":
                    descriptiveName = "Cube [" + (compareObject as CompareTM1CubeDefn).Name + "]";
                    break;
                case "CompareTM1DimensionDefn":
                    descriptiveName = "Dimension [" + (compareObject as CompareTM1DimensionDefn).Name + "]";
                    break;
                case "CompareTM1MemberDefn":
                    descriptiveName = "Member [" + (compareObject as CompareTM1MemberDefn).Name + "] in Dimension [" + (compareObject as CompareTM1MemberDefn).DimName + "]";
                    break;
                case "CompareTM1MemberDefns":
                    descriptiveName = "Members in Dimension [" + (compareObject as CompareTM1MemberDefns).DimName + "]";
                    break;
                case "CompareTM1ProcessDefn":
                    descriptiveName = "Process [" + (compareObject as CompareTM1ProcessDefn).Name + "]";
                    break;
                case "CompareTM1RuleDefn":
                    descriptiveName = "Rule in Cube [" + (compareObject as CompareTM1RuleDefn).CubeName + "]";
                    break;
                case "CompareTM1SubsetDefn":
                    descriptiveName = "Subset [" + (compareObject as CompareTM1SubsetDefn).Name + "] in Dimension [" + (compareObject as CompareTM1SubsetDefn).DimName + "]";
                    break;
                case "CompareTM1ViewDefn":
                    descriptiveName = "View [" + (compareObject as CompareTM1ViewDefn).Name + "] in Cube [" + (compareObject as CompareTM1ViewDefn).CubeName + "]";
                    break;
                default:
                    break;
            }
            return descriptiveName;
        }
        /// <summary>
        /// Example: exporting set to true, the Sales cube and the message "timeout" give "Exception
        /// occurred while exporting Cube [Sales]. Error received: timeout". For a type without a
        /// label, the name part is empty.
        /// </summary>
        public static string GetDescriptiveErrorMessage(ESBase compareObject, string errorMessage, bool exporting = false) {
            string migrateOrExport = exporting ? "exporting" : "migrating";
            return "Exception occurred while " + migrateOrExport + " " + CompareDefn.GetDescriptiveName(compareObject) + "." + " Error received: " + errorMessage;
        }
    }

    /// <summary>
    /// A flat list of attribute entries, each with its own member ID, name, type and value.
    /// </summary>
    [DataContract(Namespace = "")]
    public class CompareTM1Attributes : ESBase {
        public CompareTM1Attributes() {
            Attributes = new List<CompareTM1Attribute>();
        }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<CompareTM1Attribute> Attributes { get; set; }
    }
    [DataContract(Namespace = "")]
    public class CompareTM1Attribute {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string MemberID { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string AttributeName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string AttributeType { get; set; }
        /// <summary>
        /// Typed as object, so the serializer writes the runtime type alongside the value.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public object AttributeValue { get; set; }
    }
    [DataContract(Namespace = "")]
    public class CompareTM1HierarchyDefn : ESBase {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string DimName { get; set; }
        /// <summary>
        /// The only constructor takes both names; data-contract reading creates instances without
        /// calling a constructor, so it does not need a parameterless one.
        /// </summary>
        public CompareTM1HierarchyDefn(string dimensionName, string hierarchyName) {
            Name = hierarchyName;
            DimName = dimensionName;
        }
    }
    [Serializable]
    [DataContract(Namespace = "")]
    [KnownType(typeof(ESView))]
    [KnownType(typeof(ESViewDefn))]
    public partial class CompareViewDataDefn : CompareDefn, ICloneable {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string CubeName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string ViewName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public CompareTM1ViewDefn ViewDefn { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string ViewToClear { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public CompareTM1ViewDefn ViewToClearDefn { get; set; }
        /// <summary>
        /// Holds the response recorded for the view; Clone shares this instance with the copy
        /// rather than duplicating it.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESResponse Results { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public RenneNia.XMLViewOptions ViewExtractOptions { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool ViewIsPrivate { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool ViewToClearIsPrivate { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool DrillToDetailOnCompare { get; set; }
        /// <summary>
        /// Makes a shallow copy: value fields and strings are copied, but ViewDefn,
        /// ViewToClearDefn, Results, ViewExtractOptions and the inherited ObjectDefn,
        /// ObjectDefnVisual and TreeItem refer to the same objects as the original. Changing any of
        /// those through the copy therefore changes the original too.
        /// </summary>
        public object Clone() {
            return MemberwiseClone();
        }
    }
}
