using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ESObjects
{
    /// <summary>
    /// A dimension member. Index is its position in the server's member pool, Hierarchy its
    /// ancestors root first, and Children the members under it when the hierarchy is kept.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESMember : ESBase
    {
        [DataMember(EmitDefaultValue = false)]
        public string ID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public ESMemberType Type { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double Weight { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int Index { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int Level { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int Depth { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsRoot { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ParentId { get; set; }
        /// <summary>
        /// The parent object, set only when parents or lineage are asked for. It is not written
        /// by any serializer; ParentId is.
        /// </summary>
        [XmlIgnore]
        [ScriptIgnore]
        [JsonIgnore]
        [IgnoreDataMember]
        public ESMember Parent { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<ESAttribute> Attributes { get; set; } = new List<ESAttribute>();
        [DataMember(EmitDefaultValue = false)]
        public List<ESMember> Hierarchy { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<ESMember> Children { get; set; }
        /// <summary>
        /// IDs of the member's children in the whole dimension, which Children, holding only
        /// members of the subset, may not all be.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<string> DimensionChildren { get; set; }
        /// <summary>
        /// IDs of the member's parents in the whole dimension.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<string> DimensionParents { get; set; }
    }

    /// <summary>
    /// An attribute value of a member. IsCustom marks a user-defined attribute, as against a
    /// member property such as MemberLevel.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESAttribute
    {
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public object Value { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public ESAttributeType DataType { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsCustom { get; set; }
    }

    /// <summary>
    /// Members of a subset, in order. MemberLookup, filled by LoadLookupTable, finds a member by
    /// ID.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESSubset : ESBase
    {
        [DataMember(EmitDefaultValue = false)]
        public string DimName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string HierarchyName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<ESMember> Members { get; set; }

        [XmlIgnore]
        [ScriptIgnore]
        [JsonIgnore]
        [IgnoreDataMember]
        public Hashtable MemberLookup { get; set; }

        /// <summary>
        /// Fills MemberLookup from Members and their children at every depth. When an ID occurs
        /// twice, the first member is kept.
        /// </summary>
        public void LoadLookupTable()
        {
            MemberLookup = new Hashtable();
            AddToLookup(Members);
        }

        private void AddToLookup(List<ESMember> members)
        {
            if (members == null)
                return;
            foreach (ESMember member in members)
            {
                if (member.ID != null && !MemberLookup.ContainsKey(member.ID))
                    MemberLookup.Add(member.ID, member);
                AddToLookup(member.Children);
            }
        }
    }

    /// <summary>
    /// A dimension of a cube.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESDimension : ESBase
    {
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
    }

    /// <summary>
    /// Data read through a view: RowTemplate is an empty row with the layout of the others.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESView : ESBase
    {
        [DataMember(EmitDefaultValue = false)]
        public string CubeName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ViewName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string SandboxName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool SpreadConsolidations { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public ESRowSet RowSet { get; set; } = new ESRowSet();
        [DataMember(EmitDefaultValue = false)]
        public ESRow RowTemplate { get; set; }
    }

    /// <summary>
    /// The rows of a view; ColDims names the column dimensions, joined by "|".
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESRowSet
    {
        [DataMember(EmitDefaultValue = false)]
        public string ColDims { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<ESRow> Rows { get; set; } = new List<ESRow>();
    }

    /// <summary>
    /// One row: the member of each row dimension, then one cell per column.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESRow : ESBase
    {
        [DataMember(EmitDefaultValue = false)]
        public List<ESRowDimension> RowDimensions { get; set; } = new List<ESRowDimension>();
        [DataMember(EmitDefaultValue = false)]
        public List<ESColumn> Columns { get; set; } = new List<ESColumn>();
    }

    /// <summary>
    /// The member a row holds for one row dimension.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESRowDimension
    {
        [DataMember(EmitDefaultValue = false)]
        public string DimName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ParentID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<ESMember> Hierarchy { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<ESAttribute> Attributes { get; set; }
    }

    /// <summary>
    /// One cell. Value is a string for string cells and a number otherwise; FormattedValue is
    /// the text the server shows.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESColumn
    {
        [DataMember(EmitDefaultValue = false)]
        public string ID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public object Value { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string FormattedValue { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public FormattedType DataType { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public ESDataType SourceDataType { get; set; }
    }

    /// <summary>
    /// An attribute of the column members of a view. Value holds the values of the members in
    /// Dimensions, joined in the same order.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESColumnAttribute
    {
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Value { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string FlattenedColumnName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<ESColumnAttributeDimension> Dimensions { get; set; } = new List<ESColumnAttributeDimension>();

        /// <summary>
        /// Names the column after the member IDs and the attribute: attribute "Name" on members
        /// Q1 and Actual gives "Q1_Actual_Name".
        /// </summary>
        public void GenerateFlattenedColumnName()
        {
            FlattenedColumnName = string.Join("_", Dimensions.Select(x => x.ID).Concat(new[] { Name }));
        }
    }

    /// <summary>
    /// A member whose attribute value a column attribute holds.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESColumnAttributeDimension
    {
        [DataMember(EmitDefaultValue = false)]
        public string DimName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ID { get; set; }
    }

    /// <summary>
    /// A view offered to clients, with its definition and the data last read through it.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESPublishedView : ESBase
    {
        [DataMember(EmitDefaultValue = false)]
        public ESViewDefn ViewDefn { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public ESResponse Results { get; set; }
    }

    /// <summary>
    /// A sandbox; IsSandboxUpdated tells whether it holds changes not yet committed.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESSandbox : ESBase
    {
        [DataMember(EmitDefaultValue = false)]
        public string ID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsSandboxUpdated { get; set; }
    }

    /// <summary>
    /// A column of a published view's data, as a query over views reads it.
    /// </summary>
    [Serializable]
    public class ESDataColumnInfo
    {
    }

    /// <summary>
    /// A dimension's members held in the engine's cache.
    /// </summary>
    [Serializable]
    public class CachedDimension
    {
    }
}
