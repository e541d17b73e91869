/*
 * Data contract types that wrap the TM1 definition classes so these definitions can be written and
 * read with DataContractSerializer under an empty XML namespace. Each parameterless constructor
 * chains to a named one with empty strings, and the Name properties on the cube and view types are
 * aliases for CubeName and ViewName. The attribute and subset types override GetHashCode to mix
 * their identifying names, and a separate comparer matches attribute definitions by name and
 * dimension.
 */
namespace RendaTro
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    using System.Windows;
    using System.Windows.Controls;
    using RenneNia;
    using ESObjects;


    [DataContract(Namespace = "")]
    public class CompareTM1ApplicationDefn : ESApplicationDefn
    {
        public CompareTM1ApplicationDefn() : this("") { }
        public CompareTM1ApplicationDefn(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Treats two attribute definitions as equal when both name and dimension match; hierarchy and
    /// attribute type are ignored.
    /// </summary>
    public class CompareTM1AttributeDefnComparer : IEqualityComparer<CompareTM1AttributeDefn>
    {
        #region IEqualityComparer<TM1AttributeDefn> Members

        /// <summary>
        /// Whether the objects are the same by comparing the Name
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(CompareTM1AttributeDefn x, CompareTM1AttributeDefn y)
        {
            // A null on either side is never equal, even when both are null.
            if (x == null || y == null)
            {
                return false;
            }
            return x.Name == y.Name && x.DimName == y.DimName;
        }

        /// <summary>
        /// Returns the hashcode
        /// </summary>
        /// <param name="defn"></param>
        /// <returns></returns>
        public int GetHashCode(CompareTM1AttributeDefn defn)
        {
            // Plain XOR of the two string hashes, so equal values cancel out: Name "Year" with
            // DimName "Year" gives 0, and swapping Name and DimName gives the same hash. A null
            // defn throws here.
            int hashCode = 0;
            if (defn.Name != null)
            {
                hashCode = hashCode ^ defn.Name.GetHashCode();
            }
            if (defn.DimName != null)
            {
                hashCode = hashCode ^ defn.DimName.GetHashCode();
            }
            return hashCode;
        }

        #endregion
    }

    /// <summary>
    /// Attributes in TM1
    /// </summary>
    [DataContract(Namespace = "")]
    public class CompareTM1AttributeDefn : TM1AttributeDefn
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string DimName { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string HierarchyName { get; set; }

        #region Constructors

        public CompareTM1AttributeDefn() : this("", "", "") { }
        /// <summary>
        /// attrType defaults to String; the parameterless constructor chains here with empty name,
        /// dimension and hierarchy.
        /// </summary>
        public CompareTM1AttributeDefn(string name, string dimensionName, string hierarchyName, ESAttributeType? attrType = ESAttributeType.String)
        {
            Name = name;
            DimName = dimensionName;
            HierarchyName = hierarchyName;
            AttributeType = attrType;
        }
        
        #endregion

        /// <summary>
        /// Suffixing each part before hashing keeps an equal Name and DimName from cancelling to 0,
        /// unlike the comparer above; the hierarchy is not mixed in, so attributes differing only
        /// by hierarchy hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            if (Name != null)
            {
                hashCode = hashCode ^ (Name + "attr").GetHashCode(); 
            }
            if (DimName != null)
            {
                hashCode = hashCode ^ (DimName + "dim").GetHashCode();
            }
            return hashCode;
        }
    }

    /// <summary>
    /// Chores
    /// </summary>
    [DataContract(Namespace = "")]
    public class CompareTM1ChoreDefn : TM1ChoreDefn
    {
        public CompareTM1ChoreDefn() : this("") { }
        public CompareTM1ChoreDefn(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Cubes in TM1
    /// </summary>
    [DataContract(Namespace = "")]
    public class CompareTM1CubeDefn : TM1ViewDefn
    {
        /// <summary>
        /// Cube definitions reuse the view definition type and expose CubeName under the serialized
        /// member Name.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Name
        {
            get { return CubeName; }
            set { CubeName = value; }
        }

        public CompareTM1CubeDefn() : this("") { }
        public CompareTM1CubeDefn(string name)
        {
            CubeName = name;
        }

    }

    /// <summary>
    /// Dimensions in TM1
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType(typeof(ESDimensionMemberList))]
    [KnownType(typeof(CompareTM1AttributeDefns))]
    [KnownType(typeof(CompareTM1MemberDefns))]
    public class CompareTM1DimensionDefn : TM1DimensionDefn
    {
        public CompareTM1DimensionDefn() : this("") { }
        public CompareTM1DimensionDefn(string dimensionName)
        {
            Name = dimensionName;
        }
    }

   /// <summary>
    /// TM1Application Dimension Members
    /// </summary>
    [DataContract(Namespace = "")]
    public class CompareTM1MemberDefn : ESBase
    {
        /// <summary>
        /// Static, so one value is shared by every member definition, and DataContractSerializer
        /// never writes it.
        /// </summary>
        public static string PreviousMemberID;

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string DimName { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string HierarchyName { get; set; }

        /// <summary>
        /// Among this type's own members, DataContractSerializer writes those without an Order
        /// first, here DimName and HierarchyName alphabetically, then ID through Attributes in this
        /// numeric order.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public string ID { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public string Name { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 3)]
        public ESMemberType MemberType { get; set; }
        /// <summary>
        /// With EmitDefaultValue false a weight of 0 is not written; reading such XML leaves Weight
        /// at 0, since the serializer does not run the constructor's 1.0 default.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 4)]
        public double Weight { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 5)]
        public List<ESMember> Hierarchy { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 6)]
        public List<ESMember> Children { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 7)]
        public List<ESAttribute> Attributes { get; set; }

        public CompareTM1MemberDefn() : this("", "", "") { }
        /// <summary>
        /// Children and HierarchyName are not set here and stay null; the hierarchy and attribute
        /// lists are stored as given, not copied.
        /// </summary>
        public CompareTM1MemberDefn(string memberName, string memberID, string dimensionName, double weight = 1.0,
            ESMemberType memberType = ESMemberType.Unknown, List<ESMember> memberHierarchy = null, List<ESAttribute> attributes = null)
        {
            Name = memberName;
            ID = memberID;
            DimName = dimensionName;
            Weight = weight;
            MemberType = memberType;
            Hierarchy = memberHierarchy;
            Attributes = attributes;
        }
    }

    /// <summary>
    /// Process in TM1
    /// </summary>
    [DataContract(Namespace = "")]
    public class CompareTM1ProcessDefn : TM1ProcessDefn
    {
        public CompareTM1ProcessDefn() : this("") { }
        public CompareTM1ProcessDefn(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Cube Rules in TM1
    /// </summary>
    [DataContract(Namespace = "")]
    public class CompareTM1RuleDefn : TM1RuleDefn
    {
        public CompareTM1RuleDefn() : this("") { }
        public CompareTM1RuleDefn(string cubeName)
        {
            CubeName = cubeName;
        }
    }

    /// <summary>
    /// Subsets in TM1
    /// </summary>
    [DataContract(Namespace = "")]
    public class CompareTM1SubsetDefn : TM1DimensionDefn
    {
        /// <summary>
        /// Not a data member, so DataContractSerializer does not write it.
        /// </summary>
        public ESSubsetSortDirection SortDirection;

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string DimName { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool Private { get; set; }

        #region Constructors

        public CompareTM1SubsetDefn() : this("", "", "") { }
        public CompareTM1SubsetDefn(string subsetName, string dimensionName, string hierarchyName)
        {
            // Subset and HierarchyName are inherited members; this type adds the dimension name
            // and the private flag.
            Subset = subsetName;
            DimName = dimensionName;
            HierarchyName = hierarchyName;
            SortDirection = ESSubsetSortDirection.None;
        }

        #endregion

        /// <summary>
        /// Mixes dimension, hierarchy and subset names with distinct suffixes, so "Sales" as a
        /// dimension and "Sales" as a subset add different hashes; Private and SortDirection take
        /// no part.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            if (DimName != null)
            {
                hashCode = hashCode ^ (DimName + "dim").GetHashCode();
            }
            if (HierarchyName != null)
            {
                hashCode = hashCode ^ (HierarchyName + "hier").GetHashCode();
            }
            if (Subset != null)
            {
                hashCode = hashCode ^ (Subset + "subs").GetHashCode();
            }
            return hashCode;
        }
    }

    /// <summary>
    /// Views in TM1
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class CompareTM1ViewDefn : TM1ViewDefn
    {
        /// <summary>
        /// Serialized as Name but stored in ViewName, as the cube type maps Name onto CubeName.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Name
        {
            get { return ViewName; }
            set { ViewName = value; }
        }

        /// <summary>
        /// These flags are left out of the XML when false and read back as false when absent.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool Private { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IsExtract { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool DrillToDetail { get; set; }

        public CompareTM1ViewDefn() : this("", "") { }
        /// <summary>
        /// Both names are set here; the parameterless constructor passes empty strings for view and
        /// cube.
        /// </summary>
        public CompareTM1ViewDefn(string viewName, string cubeName)
        {
            ViewName = viewName;
            CubeName = cubeName;
        }
    }
}
