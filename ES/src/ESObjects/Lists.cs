using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
    /// <summary>
    /// A named object in a list; ID is the name the server knows it by.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    [KnownType(typeof(ESCubeItem))]
    [KnownType(typeof(ESDimensionItem))]
    [KnownType(typeof(ESSubsetItem))]
    [KnownType(typeof(ESViewItem))]
    [KnownType(typeof(ESHierarchyItem))]
    public class ESListItem : ESBase
    {
        [DataMember(EmitDefaultValue = false)]
        public string ID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public ESObjectType Type { get; set; }
        /// <summary>
        /// The item has objects under it, such as the views of a cube.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool HasChildren { get; set; }
    }

    /// <summary>
    /// A cube and its dimensions in cube order.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESCubeItem : ESListItem
    {
        [DataMember(EmitDefaultValue = false)]
        public ESDimensionList Dimensions { get; set; }
    }

    /// <summary>
    /// A dimension and how many members it has.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESDimensionItem : ESListItem
    {
        public ESDimensionItem()
        {
        }

        public ESDimensionItem(string name, int memberCount)
        {
            ID = name;
            Name = name;
            MemberCount = memberCount;
        }

        [DataMember(EmitDefaultValue = false)]
        public int MemberCount { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public ESHierarchyList Hierarchies { get; set; }

        /// <summary>
        /// True when Hierarchies holds at least one hierarchy.
        /// </summary>
        public bool HasHierarchies()
        {
            return Hierarchies != null && Hierarchies.Items != null && Hierarchies.Items.Count > 0;
        }
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class ESSubsetItem : ESListItem
    {
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class ESViewItem : ESListItem
    {
    }

    /// <summary>
    /// A hierarchy of a dimension, with its public and private subsets and its attributes.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESHierarchyItem : ESListItem
    {
        [DataMember(EmitDefaultValue = false)]
        public ESSubsetList Subsets { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public ESSubsetList PrivateSubsets { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<ESAttribute> Attributes { get; set; }
    }

    /// <summary>
    /// A list of items of one kind.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESList<T> : ESBase
        where T : ESListItem
    {
        [DataMember(EmitDefaultValue = false)]
        public ESListType Type { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<T> Items { get; set; } = new List<T>();
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class ESList : ESList<ESListItem>
    {
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class ESCubeList : ESList<ESCubeItem>
    {
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class ESDimensionList : ESList<ESDimensionItem>
    {
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class ESSubsetList : ESList<ESSubsetItem>
    {
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class ESHierarchyList : ESList<ESHierarchyItem>
    {
    }
}
