using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ESObjects
{
    /// <summary>
    /// Names of dimension members, as a definition lists them.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Namespace = "", ItemName = "Member")]
    public class ESDimensionMemberList : List<string>
    {
        public ESDimensionMemberList()
        {
        }

        public ESDimensionMemberList(int capacity)
            : base(capacity)
        {
        }
    }

    /// <summary>
    /// Which members of a dimension hierarchy to take, and what to return with them. The members
    /// come from one source: MDX, a named Subset, a Library set, or the Members list. Name is the
    /// dimension; HierarchyName left empty means the hierarchy of the same name.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    [KnownType(typeof(ESSubsetDefn))]
    [KnownType(typeof(TM1DimensionDefn))]
    [KnownType(typeof(ESColumnDefn))]
    [KnownType(typeof(ESRowDefn))]
    [KnownType(typeof(ESTitleDefn))]
    [KnownType(typeof(TM1ColumnDefn))]
    [KnownType(typeof(TM1RowDefn))]
    [KnownType(typeof(TM1TitleDefn))]
    public class ESDimensionDefn : ESBase
    {
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string HierarchyName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string MDX { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Subset { get; set; }
        /// <summary>
        /// A predefined member set: "All" or "Leaves" (any case).
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Library { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public ESDimensionMemberList Members { get; set; } = new ESDimensionMemberList();
        [DataMember(EmitDefaultValue = false)]
        public List<ESAttributeDefn> Attributes { get; set; } = new List<ESAttributeDefn>();
        [DataMember(EmitDefaultValue = false)]
        public string Alias { get; set; }
        /// <summary>
        /// The attribute that names the members in the output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Caption { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool BreakHierarchy { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IncludeHierarchy { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IncludeAttributesInHierarchy { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IncludeMemberInHierarchy { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool FillGapsInHierarchy { get; set; }
        /// <summary>
        /// Gaps in a short lineage are filled on the left rather than on the right.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool FillGapsRToL { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool UseHierarchyRoot { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string HierarchyRoot { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool DisplayType { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool DisplayWeight { get; set; }

        /// <summary>
        /// The dimension the members belong to.
        /// </summary>
        protected virtual string DimensionName
        {
            get { return Name; }
        }

        /// <summary>
        /// Turns Library into MDX. For dimension "Region" with no hierarchy name, "All" gives
        /// {[Region].[Region].Members} and "Leaves" gives
        /// {TM1FilterByLevel({[Region].[Region].Members}, 0)}. With no Library the current MDX
        /// comes back unchanged; an unknown library name throws.
        /// </summary>
        public string LibraryToMDX()
        {
            if (string.IsNullOrEmpty(Library))
                return MDX;

            string hierarchy = string.IsNullOrEmpty(HierarchyName) ? DimensionName : HierarchyName;
            string all = "{[" + DimensionName + "].[" + hierarchy + "].Members}";
            switch (Library.Trim().ToLower())
            {
                case "all":
                    return all;
                case "leaves":
                    return "{TM1FilterByLevel(" + all + ", 0)}";
                default:
                    throw new ArgumentException("Unknown member library [" + Library + "] for dimension [" + DimensionName + "].");
            }
        }
    }

    /// <summary>
    /// A dimension definition as the TM1 calls take it.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class TM1DimensionDefn : ESDimensionDefn
    {
    }

    /// <summary>
    /// A subset: Name is the subset and DimName its dimension. A published subset is offered
    /// under its MethodName.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESSubsetDefn : ESDimensionDefn
    {
        [DataMember(EmitDefaultValue = false)]
        public string DimName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Private { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public ESSubsetSortDirection SortDirection { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string MethodName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsPublished { get; set; }
        /// <summary>
        /// Why a published subset cannot be used; empty when it can.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Error { get; set; }

        /// <summary>
        /// SortDirection as text. Setting it ignores case, and an empty or unknown value gives
        /// None.
        /// </summary>
        public string SortDirectionString
        {
            get { return SortDirection.ToString(); }
            set
            {
                ESSubsetSortDirection direction;
                SortDirection = Enum.TryParse(value, true, out direction) ? direction : ESSubsetSortDirection.None;
            }
        }

        /// <summary>
        /// DimName, or Name when a caller put the dimension there.
        /// </summary>
        protected override string DimensionName
        {
            get { return string.IsNullOrEmpty(DimName) ? Name : DimName; }
        }

        /// <summary>
        /// MethodName, or Name when there is none.
        /// </summary>
        public string GetMethodName()
        {
            return string.IsNullOrEmpty(MethodName) ? Name : MethodName;
        }
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class ESColumnDefn : TM1DimensionDefn
    {
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class ESRowDefn : TM1DimensionDefn
    {
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class ESTitleDefn : TM1DimensionDefn
    {
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class TM1ColumnDefn : ESColumnDefn
    {
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class TM1RowDefn : ESRowDefn
    {
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class TM1TitleDefn : ESTitleDefn
    {
    }

    /// <summary>
    /// An attribute of a dimension.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESAttributeDefn : ESBase
    {
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public ESAttributeType? AttributeType { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class TM1AttributeDefn : ESAttributeDefn
    {
    }
}
