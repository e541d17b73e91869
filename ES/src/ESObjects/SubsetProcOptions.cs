using System;
using System.Collections.Generic;

namespace ESObjects
{
    /// <summary>
    /// Working state while the members of a subset are read from the native pools. PoolMembers
    /// is indexed from 1, as the native pools are; ReferenceIndex is the next free slot in
    /// ReferenceMembers.
    /// </summary>
    [Serializable]
    public class SubsetProcOptions
    {
        public string DimName;
        public string Caption;
        /// <summary>
        /// Position of the caption attribute in AttributeNameList; -1 when there is none.
        /// </summary>
        public int CaptionAttributeIndex = -1;
        public bool RemoveCaptionAttribute;
        public ESSubsetSortDirection SortDir;
        public bool BreakHierarchy;
        public bool IncludeAttributes;
        public bool IncludeParentID;
        public bool IncludeParents;
        public bool IncludeLineage;
        public bool IncludeAttributesInLineage;
        public bool IncludeMemberInLineage;
        public bool IncludeMemberDepth;
        public bool IncludeMemberIndex;
        public bool IncludeMemberLevel;
        public bool IncludeMemberType;
        public bool IncludeMemberWeight;
        public bool FillGapsInLineage;
        public bool FillLineageRightToLeft;
        public string LineageRoot;
        public ESMember LineageRootMember;
        public int MaxLineageDepth;
        public List<ESMember> RootList;
        public bool UsingCache;
        public bool AddingToCache;
        public int DimensionMemberCount;
        public int[] MemberIndexes;
        public PoolMember[] PoolMembers;
        public ESMember[] ReferenceMembers;
        public int ReferenceIndex;
        /// <summary>
        /// 1-based position of each wanted attribute in the dimension, or 0 for a member
        /// property such as MemberLevel.
        /// </summary>
        public int[] AttributeIndexList;
        public string[] AttributeNameList;
        public ESAttributeType[] AttributeTypeList;
    }

    /// <summary>
    /// A member as found in the native pool: its handle, its parents' pool indexes, and where
    /// its ESMember sits in ReferenceMembers once made.
    /// </summary>
    [Serializable]
    public class PoolMember
    {
        public IntPtr hMemberHandle;
        public IntPtr[] aryParentHandles;
        public int[] aryParentIndexes;
        public bool isSubsetMember;
        public bool hasMemberReference;
        public int referenceIndex;
    }
}
