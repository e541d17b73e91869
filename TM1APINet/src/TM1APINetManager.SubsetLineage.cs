/*
 * Turns the subset members held in SubsetProcOptions into ESMember trees with attributes and
 * lineage, and reads element parents and attributes through TM1 API calls. The two lists in
 * options point at each other: a reference member's Index selects its PoolMembers entry, and that
 * entry's referenceIndex leads back into ReferenceMembers, which is how the parent lookups move
 * from pool parents to member objects. TM1SubsetGetAttributes batches API calls into value pools
 * and reads the results back by position. TM1SubsetResolveComponents walks down from the subset
 * roots to set Parent, ParentId and Hierarchy, and TM1SubsetResolveLineage walks up from members
 * to one of options.RootList. TM1SubsetFillLineage pads Hierarchy lists that must already exist,
 * and the handle-level helpers (TM1FindParent, TM1MemberHierarchyGet, the GetAttribute overloads)
 * either return string values directly or queue requests into pools the caller owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using EvviTix.ES;
using ESObjects;
using RenneNia;
namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        #region "TM1 API Entry Points"
        #endregion
        /// <summary>
        /// Retrieves element attributes for each member included in a subset
        /// and updates the supplied Reference Members list in place
        /// </summary>
        /// <param name="options">Subset options</param>
        /// <param name="startIdx">Starting point to process members in the reference list</param>
        /// <returns>None</returns>
        private void TM1SubsetGetAttributes(SubsetProcOptions options, int startIdx = 0)
        {
            // A null AttributeIndexList means no attributes were requested, so no member is
            // touched and nothing is logged.
            if (options.AttributeIndexList == null) return;
            this.WriteLog(LogLevel.Debug5, AppSection.Subset, string.Format("Loading [{0}] member attributes", options.DimName), 814, "TM1SubsetGetAttributes", "D:\\Projects\\EvviTix\\Enterprise Services 5.0\\TM1APIMgr\\TM1SubsetsManager.cs");
            IntPtr[] aryAttribValPool;
            IntPtr hAttributeElement;
            int valPoolIdx;
            PoolMember pm;
            ESMember member;
            IntPtr hAttrValue = IntPtr.Zero;
            // iMemberCount sizes aryAttribValPool below, which is indexed by reference position i,
            // so it has to cover every position up to ReferenceIndex - 1.
            var iMemberCount = options.ReferenceMembers.Count();
            // attribIdx is the number of requested attributes; AttributeNameList and
            // AttributeTypeList are read with the same idx, so they need at least this many
            // entries. It is also the capacity used when a member's attribute list is created.
            int attribIdx = options.AttributeIndexList.Length;
            for (int idx = 0; idx < attribIdx; idx++)
            {
                //GET MEMBER ATTRIBUTES//
                if (options.AttributeIndexList[idx] == 0)
                {
                    //built-in element properties aren't stored as attributes, calculate these as we iterate members
                    for (int i = startIdx; i < options.ReferenceIndex; i++)
                    {
                        // Every pass covers only reference positions startIdx up to ReferenceIndex
                        // - 1 and skips null slots, so members below startIdx keep whatever
                        // attributes they already had.
                        if (options.ReferenceMembers[i] != null)
                        {
                            // The pool entry is found through the reference member's Index; its
                            // isSubsetMember flag marks members that are in the subset rather than
                            // present only as ancestors.
                            pm = options.PoolMembers[options.ReferenceMembers[i].Index];
                            // Ancestor-only members get attributes only when
                            // IncludeAttributesInLineage is set, because they are otherwise never
                            // shown with attributes.
                            if (options.IncludeAttributesInLineage == false && pm.isSubsetMember == false) continue;
                            member = options.ReferenceMembers[i];
                            // A slot value of 0 marks a built-in property computed from the
                            // ESMember itself. The attribute starts as a String with no value, so
                            // a name that matches none of the cases below is still added, with a
                            // null Value.
                            ESAttribute attribute = new ESAttribute 
                                                        { Name = options.AttributeNameList[idx] 
                                                            , DataType = ESAttributeType.String };
                            if (attribute.Name == "MemberLevel")
                            {
                                // Level, index and depth are switched to Numeric so later code
                                // that blanks values uses 0 for them rather than an empty string.
                                attribute.Value = member.Level;
                                attribute.DataType = ESAttributeType.Numeric;
                            }
                            else if (attribute.Name == "MemberIndex")
                            {
                                attribute.Value = member.Index;
                                attribute.DataType = ESAttributeType.Numeric;
                            }
                            else if (attribute.Name == "MemberDepth")
                            {
                                attribute.Value = member.Depth;
                                attribute.DataType = ESAttributeType.Numeric;
                            }
                            else if (attribute.Name == "MemberType")
                            {
                                // Types map to the codes C, N and S; any other member type leaves
                                // Value null.
                                if (member.Type == ESMemberType.Consolidated)
                                    attribute.Value = "C";
                                else if (member.Type == ESMemberType.Numeric)
                                    attribute.Value = "N";
                                else if (member.Type == ESMemberType.String)
                                    attribute.Value = "S";
                            }
                            else if (attribute.Name == "ParentID")
                            {
                                //derive parent member ID
                                if (pm.aryParentIndexes != null && pm.aryParentIndexes.Length > 0)
                                {
                                    //get the last element of the array, it will be for the direct parent
                                    //if there are duplicate parenting hierarchies in the dimension, their might be more than one parent 
                                    var directParentIndex = pm.aryParentIndexes.Last();
                                    // The last entry of aryParentIndexes is taken as the direct
                                    // parent, and its pool entry's referenceIndex leads to the
                                    // parent's member object. If the pool entry or the reference
                                    // slot is null, Value stays null and ParentId is left
                                    // unchanged.
                                    var directParentPM = options.PoolMembers[directParentIndex];
                                    if (directParentPM != null)
                                    {
                                        var directParentMember = options.ReferenceMembers[directParentPM.referenceIndex];
                                        if (directParentMember != null)
                                        {
                                            attribute.Value = directParentMember.ID;
                                            // Besides the attribute value, the member's own
                                            // ParentId is set to the same parent ID.
                                            options.ReferenceMembers[i].ParentId = directParentMember.ID;
                                        }
                                    }
                                }
                            }
                            // This branch relies on member.Attributes already being a list; only
                            // the custom-attribute branch below creates the list when it is
                            // missing.
                            member.Attributes.Add(attribute);
                        }
                    }
                }
                //user-defined element attributes
                else
                {
                    // Each custom attribute uses two value pools, one for attribute handles and
                    // one for attribute values. Both are destroyed in the finally block even if a
                    // call throws.
                    hAttributeElement = TM1ValPoolCreate();
                    hAttrValue = TM1ValPoolCreate();
                    try
                    {
                        // A non-zero slot is the attribute's position in the element's attribute
                        // list and is passed to the by-index lookup.
                        int attribIndex = options.AttributeIndexList[idx];
                        // Pass 1 of 4 queues one attribute-handle lookup per eligible member into
                        // hAttributeElement, in reference order.
                        for (int i = startIdx; i < options.ReferenceIndex; i++)
                        {
                            if (options.ReferenceMembers[i] != null)
                            {
                                pm = options.PoolMembers[options.ReferenceMembers[i].Index];
                                if (options.IncludeAttributesInLineage == false && pm.isSubsetMember == false) continue;
                                TM1ObjectListHandleByIndexGetFast(hAttributeElement, pm.hMemberHandle, TM1ObjectAttributes(), attribIndex);
                            }
                        }
                        // Pass 2 reads the queued handles back by pool position. valPoolIdx
                        // advances only for members that passed the same filters as pass 1, so
                        // position k belongs to the k-th queued member, and the handle is stored
                        // under that member's index i. Example: positions 0 to 2 with slot 1 null
                        // put pool positions 0 and 1 into aryAttribValPool[0] and [2].
                        valPoolIdx = 0;
                        aryAttribValPool = new IntPtr[iMemberCount];
                        for (int i = startIdx; i < options.ReferenceIndex; i++)
                        {
                            if (options.ReferenceMembers[i] != null)
                            {
                                pm = options.PoolMembers[options.ReferenceMembers[i].Index];
                                if (options.IncludeAttributesInLineage == false && pm.isSubsetMember == false) continue;
                                aryAttribValPool[i] = TM1ValPoolGet(hAttributeElement, valPoolIdx++);
                            }
                        }
                        // Pass 3 queues one value lookup per eligible member into hAttrValue, in
                        // the same order, each using the handle saved for its own index.
                        for (int i = startIdx; i < options.ReferenceIndex; i++)
                        {
                            if (options.ReferenceMembers[i] != null)
                            {
                                pm = options.PoolMembers[options.ReferenceMembers[i].Index];
                                if (options.IncludeAttributesInLineage == false && pm.isSubsetMember == false) continue;
                                TM1ObjectAttributeValueGetFast(hAttrValue, pm.hMemberHandle, aryAttribValPool[i]);
                            }
                        }
                        // The counter restarts because pass 4 again reads by position. All four
                        // loops must keep identical skip conditions, or values would land on other
                        // members.
                        valPoolIdx = 0;
                        for (int i = startIdx; i < options.ReferenceIndex; i++)
                        {
                            if (options.ReferenceMembers[i] != null)
                            {
                                pm = options.PoolMembers[options.ReferenceMembers[i].Index];
                                if (options.IncludeAttributesInLineage == false && pm.isSubsetMember == false) continue;
                                member = options.ReferenceMembers[i];
                                ESAttribute attribute = new ESAttribute();
                                attribute.IsCustom = true;
                                attribute.Name = options.AttributeNameList[idx];
                                attribute.DataType = options.AttributeTypeList[idx];
                                IntPtr hValue = TM1ValPoolGet(hAttrValue, valPoolIdx++);
                                // An error value leaves Value null. Real values become decimal,
                                // and any other type is read as a string.
                                if (TM1IsError(hValue) == false)
                                {
                                    if (TM1ValType(hValue) == TM1ValTypeReal()) attribute.Value = (decimal)TM1ValRealGet(hValue);
                                    else attribute.Value = TM1ValStringGet(hValue);
                                }
                                // A blank Caption attribute falls back to the member's current
                                // name.
                                if (attribute.Name == "Caption" && (attribute.Value == null || attribute.Value.ToString() == string.Empty))
                                    attribute.Value = member.Name;
                                // The caption slot renames the member to the attribute value, or
                                // to its ID when the value is empty. Because the Caption fallback
                                // above runs first, an empty attribute named Caption in this slot
                                // just keeps the current name.
                                if (idx == options.CaptionAttributeIndex)
                                {
                                    if (string.IsNullOrEmpty(Convert.ToString(attribute.Value)))
                                        member.Name = member.ID;
                                    else
                                        member.Name = attribute.Value.ToString();
                                    // With RemoveCaptionAttribute the caption only renames the
                                    // member and is not stored as an attribute.
                                    if (options.RemoveCaptionAttribute) continue; //we don't need this attribute anymore
                                }
                                // A list that exists but is empty is replaced as well as a missing
                                // one, with room for every requested attribute.
                                if (member.Attributes == null || member.Attributes.Count() == 0)
                                    member.Attributes = new List<ESAttribute>(attribIdx);
                                member.Attributes.Add(attribute);
                            }
                        }
                    }
                    finally
                    {
                        // The pools are destroyed after every attribute, so the handles saved in
                        // aryAttribValPool are not reused for the next attribute.
                        TM1ValPoolDestroy(hAttributeElement);
                        TM1ValPoolDestroy(hAttrValue);
                    }  
                }
            }
        }

        /// <summary>
        /// Flattens the tree into subset.Members: each original top-level member is followed by all
        /// of its descendants, depth first in child order. Example: roots A and B, with A → A1 →
        /// A11, give A, A1, A11, B. Children lists are left in place, so members still point to
        /// their children. MemberIndexes.Length is only the starting capacity.
        /// </summary>
        private void TM1SubsetBreakHierarchy(ESSubset subset, SubsetProcOptions options)
        {
            //move all nested members to 2nd level
            this.WriteLog(LogLevel.Debug5, AppSection.Subset, string.Format("Breaking hierarchy for [{0}] subset", options.DimName), 1002, "TM1SubsetBreakHierarchy", "D:\\Projects\\EvviTix\\Enterprise Services 5.0\\TM1APIMgr\\TM1SubsetsManager.cs");
            // The old list is kept and Members replaced before the loop, because the recursion
            // appends to subset.Members while the loop reads the saved list.
            var members = subset.Members;
            subset.Members = new List<ESMember>(options.MemberIndexes.Length);
            for (int i = 0; i < members.Count(); i++)
            {
                subset.Members.Add(members[i]);
                TM1SubsetBreakHierarchyRecurse(subset, members[i]);
            }
        }

        /// <summary>
        /// Appends a member's children in pre-order; a null Children list ends that branch.
        /// </summary>
        private void TM1SubsetBreakHierarchyRecurse(ESSubset subset, ESMember parent)
        {
            if (parent.Children == null) return;
            for (int j = 0; j < parent.Children.Count(); j++)
            {
                subset.Members.Add(parent.Children[j]);
                TM1SubsetBreakHierarchyRecurse(subset, parent.Children[j]);
            }
        }

        /// <summary>
        /// Resolves the dimension Hierarchy (Children and Lineage) for each member included in a subset
        /// </summary>
        /// <param name="subset">Subset object to process</param>
        /// <param name="options">Subset options</param>
        /// <returns>None</returns>
        private void TM1SubsetResolveComponents(ESSubset subset, SubsetProcOptions options)
        {
            this.WriteLog(LogLevel.Debug5, AppSection.Subset, string.Format("Resolving [{0}] member components", options.DimName), 1029, "TM1SubsetResolveComponents", "D:\\Projects\\EvviTix\\Enterprise Services 5.0\\TM1APIMgr\\TM1SubsetsManager.cs");
            // parentStack holds the path from the current root down to the member being visited.
            // Each root is pushed and popped, so the stack is empty again between roots.
            var parentStack = new Stack<ESMember>();
            //iterate through subset root members and start recursion
            for (int i = 0; i < subset.Members.Count(); i++)
            {
                parentStack.Push(subset.Members[i]);
                TM1SubsetResolveComponentsRecurse(parentStack, options);
                parentStack.Pop();
            }
        }

        /// <summary>
        /// Recursive function to traverse down one branch of the dimension Hierarchy and 
        /// configure Children and Lineage properties for each member
        /// </summary>
        /// <param name="parentStack"></param>
        /// <param name="options"></param>
        private void TM1SubsetResolveComponentsRecurse(Stack<ESMember> parentStack, SubsetProcOptions options)
        {
            // The top of the stack is the member being processed. Enumerating the stack gives that
            // member first, then its ancestors nearest first.
            var parentMember = parentStack.Peek();
            //if this is not a parent member
            if (parentMember.Children == null || parentMember.Children.Count() == 0)
            {
                if (parentStack.Count() == 0) return;
                if (options.IncludeLineage)
                {
                    // An existing Hierarchy is extended rather than cleared, so a second run
                    // inserts further entries until MaxLineageDepth is reached.
                    if (parentMember.Hierarchy == null) parentMember.Hierarchy = new List<ESMember>(options.MaxLineageDepth);
                    // Each ancestor copy is inserted at position 0, so the list ends up root
                    // first. The entry with the member's own Index is skipped. Once
                    // MaxLineageDepth entries exist, higher ancestors are dropped: with path R, X,
                    // Y, M and depth 2, M's lineage is X, Y.
                    foreach (var item in parentStack)
                    {
                        if (parentMember.Index != item.Index && parentMember.Hierarchy.Count() < options.MaxLineageDepth)
                        {
                            // Lineage entries are new objects carrying only ID, Name, Type and
                            // Index; attributes are cloned only when IncludeAttributesInLineage is
                            // set.
                            ESMember member = new ESMember
                            {
                                ID = item.ID
                                , Name = item.Name
                                , Type = item.Type
                                , Index = item.Index
                            };
                            if (options.IncludeAttributesInLineage && item.Attributes != null)
                                member.Attributes = item.Attributes.Clone();
                            parentMember.Hierarchy.Insert(0, member);
                        }
                    }
                }
            }
            //this is a parent member, recursive call to continue traversing down hierarchy
            else
            {
                for (int i = 0; i < parentMember.Children.Count(); i++)
                {
                    // The child is pushed before the recursive call and popped after it, so the
                    // stack matches the path at every depth.
                    parentStack.Push(parentMember.Children[i]);
                    // The Parent reference is set only when parents or lineage are requested,
                    // while ParentId is always set.
                    if (options.IncludeParents || options.IncludeLineage) 
                        parentMember.Children[i].Parent = parentMember;
                    parentMember.Children[i].ParentId = parentMember.ID;
                    TM1SubsetResolveComponentsRecurse(parentStack, options);
                    parentStack.Pop();
                }
                // Parent members get a lineage by the same rules as leaves. This runs after the
                // children are done, when this member is again on top of the stack.
                if (options.IncludeLineage) //linear ancestry maintains duplicate subset parent members 
                {
                    if (parentMember.Hierarchy == null) parentMember.Hierarchy = new List<ESMember>(options.MaxLineageDepth);
                    foreach (var item in parentStack)
                    {
                        if (parentMember.Index != item.Index && parentMember.Hierarchy.Count() < options.MaxLineageDepth)
                        {
                            ESMember member = new ESMember
                            {
                                ID = item.ID
                                , Name = item.Name
                                , Type = item.Type
                                , Index = item.Index
                            };
                            // Same as the leaf case, except the attributes are attached after
                            // insertion; since the same object is inserted, the result is
                            // identical.
                            parentMember.Hierarchy.Insert(0, member);
                            if (options.IncludeAttributesInLineage && item.Attributes != null)
                                member.Attributes = item.Attributes.Clone();
                        }
                    }
                }          
            }  
        }

        /// <summary>
        /// Resolves the Lineage for each member included in a subset
        /// </summary>
        /// <param name="subset">Subset object to resolve</param>
        /// <param name="options">Subset options</param>
        /// <returns>None</returns>
        private void TM1SubsetResolveLineage(ESSubset subset, SubsetProcOptions options)
        {
            this.WriteLog(LogLevel.Debug5, AppSection.Subset, string.Format("Resolving [{0}] member lineage", options.DimName), 1104, "TM1SubsetResolveLineage", "D:\\Projects\\EvviTix\\Enterprise Services 5.0\\TM1APIMgr\\TM1SubsetsManager.cs");
            ESMember member;
            // rootStack holds the upward path being explored. Its bottom entry is the member's own
            // reference member.
            var rootStack = new Stack<ESMember>();
            //iterate each member in the subset
            for (int i = 0; i < subset.Members.Count(); i++)
            {
                member = subset.Members[i];
                // Members that are roots, or whose lineage already starts at a root (for example
                // from TM1SubsetResolveComponents), are skipped.
                if (member.IsRoot) continue;
                if (member.Hierarchy != null && member.Hierarchy.Count() > 0 && member.Hierarchy[0].IsRoot) continue;
                // The reference member is reached through
                // PoolMembers[member.Index].referenceIndex, the same mapping the recursion uses
                // for parents.
                rootStack.Push(options.ReferenceMembers[options.PoolMembers[member.Index].referenceIndex]);
                // RootList order is the priority order: the first root that can be reached wins,
                // and later roots are not tried.
                for (int j = 0; j < options.RootList.Count(); j++) 
                {
                    //attempt to resolve the lineage to one of the possible roots
                    if (TM1SubsetResolveToRootRecurse(rootStack, member, options.RootList[j], options))
                        break;
                }
                // Popping leaves the stack empty for the next member.
                rootStack.Pop();
            }
        }

        /// <summary>
        /// Recursive function to traverse up one branch of the dimension Hierarchy and 
        /// configure Lineage properties for specified member
        /// </summary>
        /// <param name="member">Subset member object used as reference to build lineage tree</param>
        /// <param name="root">Subset member object used as reference for root member</param>
        /// <param name="options">Subset options</param>
        /// <returns>True/false based on success of resolving parent member to the specified root member</returns>
        private bool TM1SubsetResolveToRootRecurse(Stack<ESMember> rootStack
            , ESMember member
            , ESMember root
            , SubsetProcOptions options)
        {
            ESMember currentMember, parentMember;
            bool returnValue = false;
            // The top of the stack is the highest ancestor reached so far; its parents are
            // examined next.
            parentMember = rootStack.Peek(); //iterate to top of stack
            var pmParent = options.PoolMembers[parentMember.Index];
            // The loop bound comes from aryParentHandles while the indexes come from
            // aryParentIndexes, so the two arrays are expected to have the same length.
            for (int i = 0; i < pmParent.aryParentHandles.Length; i++)
            {
                var parentIndex = pmParent.aryParentIndexes[i];
                // A parent index of 0 is skipped rather than followed.
                if (parentIndex == 0) continue;
                // The reference member object itself goes into the lineage, not a copy, so later
                // changes to it show in every lineage that holds it.
                currentMember = options.ReferenceMembers[options.PoolMembers[parentIndex].referenceIndex];
                //if there is a lineage resolution to the specified root member, establish the hierarchy
                if (root.Index == pmParent.aryParentIndexes[i])
                {
                    if (member.Hierarchy == null)
                        member.Hierarchy = new List<ESMember>(options.MaxLineageDepth);
                    //iterate through ancestry parents bottom-up
                    if (member.Hierarchy.Count() < options.MaxLineageDepth)
                    {
                        member.Hierarchy.Add(currentMember);
                        foreach (var item in rootStack)
                        {
                            if (member.Hierarchy.Count() >= options.MaxLineageDepth) break;
                            // Only the bottom stack entry has the member's own Index; it reaches
                            // the lineage only through IncludeMemberInLineage and the padding
                            // below.
                            if (item.Index != member.Index)
                                member.Hierarchy.Add(item);
                            else if (options.IncludeMemberInLineage)
                            {
                                //logic to fill level positions to the right of the node with
                                //parent ids from the left-most position
                                ESMember gapMember = null;
                                // Padding places the member in the last slot. iFill is the number
                                // of free slots; iFill - 1 gaps are added, then the member.
                                // Example: MaxLineageDepth 5 and lineage R, P give iFill 3, two
                                // gaps, then M: R, P, g, g, M. With iFill of 1 or less no gap is
                                // added.
                                for (int iGaps = 1 // maintain literal start value
                                        , iFill = (options.MaxLineageDepth - member.Hierarchy.Count()) // maintain distance/end variance vector
                                        ; iGaps < iFill
                                        ; iGaps++)
                                {
                                    //create the member object to fill the gap in the lineage
                                    gapMember = new ESMember();
                                    //fill gaps in the lineage
                                    if (options.FillGapsInLineage)
                                    {
                                        if (options.FillLineageRightToLeft)
                                        {
                                            // In right-to-left mode each gap carries the member's
                                            // own ID and Name, sharing its attribute list.
                                            gapMember.ID = member.ID;
                                            gapMember.Name = member.Name;
                                            if (options.IncludeAttributesInLineage)
                                                gapMember.Attributes = member.Attributes;
                                        }
                                        else if (options.FillLineageRightToLeft == false)
                                        {
                                            //get the a reference to the right-most member in the lineage hierarchy
                                            if (member.Hierarchy.Count() > 0)
                                            {
                                                // Otherwise each gap copies the last entry; after
                                                // the first gap that entry is the gap itself, so the
                                                // nearest ancestor's ID and Name repeat across every
                                                // gap.
                                                var rightMember = member.Hierarchy[member.Hierarchy.Count() - 1];
                                                gapMember.ID = rightMember.ID;
                                                gapMember.Name = rightMember.Name;
                                                if (options.IncludeAttributesInLineage)
                                                    gapMember.Attributes = rightMember.Attributes;
                                            }
                                        }
                                    }
                                    // Gaps that still have no attributes get a clone of the
                                    // member's attributes with values blanked (0 for Numeric,
                                    // empty string otherwise), so every level carries the same
                                    // attribute names.
                                    if (options.IncludeAttributesInLineage && (gapMember.Attributes == null || gapMember.Attributes.Count == 0))
                                    {
                                        gapMember.Attributes = member.Attributes.Clone();
                                        //loop through all of the attributes and reset just to handle the value
                                        foreach (var att in gapMember.Attributes)
                                        {
                                            if (att.DataType == ESAttributeType.Numeric)
                                                att.Value = 0;
                                            else
                                                att.Value = "";
                                        }
                                    }
                                    member.Hierarchy.Add(gapMember);
                                }
                                // add specified ancestry member
                                gapMember = new ESMember
                                {
                                    ID = member.ID
                                    , Name = member.Name
                                    , Type = member.Type
                                    , Index = member.Index
                                };
                                // The member's closing entry shares the member's attribute list
                                // rather than a clone.
                                if (options.IncludeAttributesInLineage)
                                    gapMember.Attributes = member.Attributes;
                                member.Hierarchy.Add(gapMember);
                            }
                        }
                    }
                    // Success stops both this loop and every caller up the recursion.
                    return true;
                }
                //we haven't hit a root member yet, keep traversing up the hierarchy
                else
                {
                    // When the parent is not the root, it is pushed and its own parents are
                    // searched depth first, then popped. The search stops at the first branch that
                    // reaches the root.
                    rootStack.Push(currentMember);
                    returnValue = TM1SubsetResolveToRootRecurse(rootStack, member, root, options);
                    rootStack.Pop();
                    if (returnValue) break;
                }
            }
            // Returns false when no parent path from this stack top leads to the root.
            return returnValue;
        }

        /// <summary>
        /// Fills the gaps in the Lineage for each member included in a subset
        /// </summary>
        /// <param name="subset">Subset object to resolve</param>
        /// <param name="options">Subset options</param>
        /// <returns>None</returns>
        private void TM1SubsetFillLineage(ESSubset subset, SubsetProcOptions options)
        {
            //iterate each member in the subset
            for (int i = 0; i < subset.Members.Count(); i++)
                TM1SubsetFillLineageRecurse(subset.Members[i], options);
        }

        /// <summary>
        /// Recursive function to traverse down the dimension Hierarchy and 
        /// fill the Lineage of each member up to the maximum lineage depth
        /// </summary>
        /// <param name="member">Subset member object whose lineage is filled</param>
        /// <param name="options">Subset options</param>
        private void TM1SubsetFillLineageRecurse(ESMember member, SubsetProcOptions options)
        {
            // fillLength is the number of missing levels, and member.Hierarchy must already be a
            // list. A zero or negative value adds nothing. Example: MaxLineageDepth 4 with R, P
            // gives 2.
            var fillLength = options.MaxLineageDepth - member.Hierarchy.Count();
            ESMember gapMember = null;
            // Right-to-left mode appends at the end; the else branch mostly inserts at the front.
            if (options.FillLineageRightToLeft)
            {
                //logic to fill level positions to the right of the node with
                //parent ids from the left-most position
                for (int i = 0; i < fillLength; i++)
                {
                    if (options.FillGapsInLineage)
                    {
                        // The last entry is repeated as the same object, so R, P becomes R, P, P,
                        // P. An empty lineage first gets a copy of the member, which later
                        // iterations then repeat.
                        if (member.Hierarchy.Count() > 0)
                            member.Hierarchy.Add(member.Hierarchy[member.Hierarchy.Count() - 1]); //bounded check
                        else
                        {
                            gapMember = new ESMember
                            {
                                ID = member.ID
                                , Name = member.Name
                                , Type = member.Type
                                , Index = member.Index
                            };
                            if (options.IncludeAttributesInLineage)
                                gapMember.Attributes = member.Attributes;
                            member.Hierarchy.Add(gapMember);
                        }
                    }
                    else
                    {
                        // Without gap filling, blank members are added that carry only attribute
                        // names with unset values, keeping the same attribute columns on every
                        // level.
                        gapMember = new ESMember();
                        if (member.Attributes != null && options.IncludeAttributesInLineage)
                        {
                            gapMember.Attributes = new List<ESAttribute>();
                            foreach (var att in member.Attributes)
                                gapMember.Attributes.Add(new ESAttribute { Name = att.Name });
                        }
                        member.Hierarchy.Add(gapMember);
                    }
                }
            }
            else
            {
                for (int i = 0; i < fillLength; i++)
                {
                    if (options.FillGapsInLineage)
                    {
                        // Left fill repeats the first entry at the front, so R, P becomes R, R, R,
                        // P. An empty lineage first gets a copy of the member, which later
                        // iterations then copy to the front.
                        if (member.Hierarchy.Count() > 0)
                            member.Hierarchy.Insert(0, member.Hierarchy[0]); //bounded check
                        else
                        {
                            gapMember = new ESMember
                            {
                                ID = member.ID
                                , Name = member.Name
                                , Type = member.Type
                                , Index = member.Index
                            };
                            if (options.IncludeAttributesInLineage)
                                gapMember.Attributes = member.Attributes;
                            member.Hierarchy.Add(gapMember);
                        }
                    }
                    else
                    {
                        gapMember = new ESMember();
                        if (member.Attributes != null && options.IncludeAttributesInLineage)
                        {
                            gapMember.Attributes = new List<ESAttribute>();
                            foreach (var att in member.Attributes)
                                gapMember.Attributes.Add(new ESAttribute { Name = att.Name });
                        }
                        // Blank gaps go to the front only when LineageRootMember is set and is not
                        // a root; otherwise they are appended as in right-to-left mode.
                        if (options.LineageRootMember != null && options.LineageRootMember.IsRoot == false)
                            member.Hierarchy.Insert(0, gapMember);
                        else
                            member.Hierarchy.Add(gapMember);
                    }
                }
            }
            // Recursing into Children pads the lineage of nested members as well.
            if (member.Children != null)
            {
                for (int i = 0; i < member.Children.Count(); i++)
                    TM1SubsetFillLineageRecurse(member.Children[i], options);
            }
        }
        /// <summary>
        /// Given an element object, finds its parent element, 
        /// restricted to the elements of the reference dimension when one is supplied
        /// </summary>
        /// <param name="hWorkPool">Handle to work pool</param>
        /// <param name="hHierarchyPool"></param>
        /// <param name="hRefDim"></param>
        /// <param name="hElement"></param>
        /// <returns></returns>
        private IntPtr TM1FindParent(IntPtr hWorkPool
           , IntPtr hHierarchyPool
           , IntPtr hRefDim
           , IntPtr hElement
           , ref bool isError)
        {
            // isError is set only when the first parent is missing or an error; the walk in
            // TM1MemberHierarchyGet stops on it.
            isError = false;
            IntPtr hRefElement = IntPtr.Zero;
            // Parent lists are 1-based, so position 1 is the first parent.
            IntPtr hParent = TM1ObjectListHandleByIndexGet(hWorkPool, hElement, TM1ElementParents(), 1);
            if (hParent == IntPtr.Zero || TM1IsError(hParent))
            {
                isError = true;
                return IntPtr.Zero;
            }
            else if (hRefDim != IntPtr.Zero)
            {
                // With a reference dimension, a parent counts only if an element of that name
                // exists in hRefDim, looked up by name.
                IntPtr hName = TM1ObjectPropertyGet(hWorkPool, hParent, TM1ObjectName());
                hRefElement = TM1ObjectListHandleByNameGet(hWorkPool, hRefDim, TM1DimensionElements(), hName);
                // The remaining parents are tried in order 2 to the parent count, and the first
                // whose name is found wins. If none is found, IntPtr.Zero is returned with isError
                // left false.
                if (hRefElement == IntPtr.Zero) //element is not in reference dimension
                {
                    var attempt = 2;
                    int totalParents = TM1ObjectListCountGet(hWorkPool, hElement, TM1ElementParents());
                    while (attempt <= totalParents )
                    {
                        hParent = TM1ObjectListHandleByIndexGet(hWorkPool, hElement, TM1ElementParents(), attempt++);
                        if (hParent == IntPtr.Zero || TM1IsError(hParent)) continue;
                        hName = TM1ObjectPropertyGet(hWorkPool, hParent, TM1ObjectName());
                        hRefElement = TM1ObjectListHandleByNameGet(hWorkPool, hRefDim, TM1DimensionElements(), hName);
                        if (hRefElement != IntPtr.Zero) break;
                    }
                }
                // The returned handle is the matching parent from the work pool, not the element
                // in the reference dimension.
                if (hRefElement != IntPtr.Zero)
                {
                    if (hParent == IntPtr.Zero || TM1IsError(hParent))
                    {
                        isError = true;
                        return IntPtr.Zero;
                    }
                    IntPtr hRefElement2 = TM1ObjectListHandleByNameGet(hHierarchyPool, hRefDim, TM1DimensionElements(), hName);
                    return hParent;
                }
                else
                {
                    //this block is for performance issues of reconciled ancestry; this hierarchy structure is already compared against 
                    //the subset root pool on the first iteration of this private function and there will be no match to continue
                    //traversal to the top of the structure
                    return IntPtr.Zero;
                }
            }
            else
            {
                // Without a reference dimension the first parent is returned unchanged.
                IntPtr hParentH = TM1ObjectListHandleByIndexGet(hHierarchyPool, hElement, TM1ElementParents(), 1);
                
                return hParent;
            }     
        }

        /// <summary>
        /// Recursively retrieves all of the top-level ancestors for a given element.
        /// </summary>
        /// <param name="hWorkPool"></param>
        /// <param name="hHierarchyPool"></param>
        /// <param name="hRefDim"></param>
        /// <param name="hRefElement"></param>
        /// <param name="dimDefn"></param>
        /// <param name="hParentList"></param>
        protected void TM1MemberHierarchyGet(IntPtr hWorkPool
            , IntPtr hHierarchyPool
            , IntPtr hHierarchyAttrPool
            , IntPtr hHierarchyParentPool
            , IntPtr hRefDim
            , IntPtr hElement 
            , ESDimensionDefn dimDefn
            , List<IntPtr> hParentList
            , ref int hierarchyLength)
        {
            bool isError = false;
            // The first step starts from the element itself and later steps from each returned
            // parent, so hParentList runs from the nearest parent upward.
            IntPtr hParent = TM1FindParent(hWorkPool
                                         , hHierarchyPool
                                         , hRefDim
                                         , hElement
                                         , ref isError);
            // An error on the first step leaves hParentList and hierarchyLength unchanged.
            if (isError) return;
            // A zero handle returned without an error, meaning no parent was found in the
            // reference dimension, is still appended and counted.
            hParentList.Add(hParent);
            hierarchyLength++;
            // For each non-zero ancestor the configured attributes are queued (extractValue false)
            // into hHierarchyAttrPool, and parent names into hHierarchyParentPool. dimDefn and its
            // attributes must be TM1DimensionDefn and TM1AttributeDefn here, or the casts throw
            // InvalidCastException.
            if (hParent != IntPtr.Zero && dimDefn.IncludeAttributesInHierarchy && ((TM1DimensionDefn)dimDefn).Attributes != null)
                foreach (var attr in ((TM1DimensionDefn)dimDefn).Attributes)
                    GetAttribute(hWorkPool, hHierarchyAttrPool, hParent, ((TM1AttributeDefn)attr).Name, false, "", "", hHierarchyParentPool);
            // The loop ends only when TM1FindParent reports an error; every step before that adds
            // one handle and one to hierarchyLength.
            while (true)
            {
                hParent = TM1FindParent(hWorkPool
                                        , hHierarchyPool
                                        , hRefDim
                                        , hParent
                                        , ref isError);
                if (isError) break;
                hParentList.Add(hParent);
                hierarchyLength++;
                if (hParent != IntPtr.Zero && dimDefn.IncludeAttributesInHierarchy && ((TM1DimensionDefn)dimDefn).Attributes != null)
                    foreach (var attr in ((TM1DimensionDefn)dimDefn).Attributes)
                        GetAttribute(hWorkPool, hHierarchyAttrPool, hParent, ((TM1AttributeDefn)attr).Name, false, "", "", hHierarchyParentPool);
            }
        }
        /// <summary>
        /// Creates dimension object from subset object
        /// </summary>
        /// <param name="hWorkPool"></param>
        /// <param name="hRefSubset"></param>
        /// <returns></returns>
        protected IntPtr TM1RefDimCreate(IntPtr hWorkPool, IntPtr hRefSubset)
        {
            // Builds a flat dimension of simple elements named like the subset's elements,
            // suitable for the name lookups that TM1FindParent makes against hRefDim.
            IntPtr hRefDim = TM1DimensionCreateEmpty(hWorkPool);
            // Subset element positions are 1-based, and the count is read again on every
            // iteration; zero or error handles are skipped.
            for (int i = 1; i <= TM1ObjectListCountGet(hWorkPool, hRefSubset, TM1SubsetElements()); i++)
            {
                IntPtr hRefElement = TM1ObjectListHandleByIndexGet(hWorkPool, hRefSubset, TM1SubsetElements(), i);
                if (hRefElement != IntPtr.Zero && !TM1IsError(hRefElement))
                {
                    IntPtr hName = TM1ObjectPropertyGet(hWorkPool, hRefElement, TM1ObjectName());
                    // Only names are copied: every element is inserted as a simple element, with
                    // no parent structure.
                    TM1DimensionElementInsert(hWorkPool, hRefDim,
                        TM1ObjectNull(),
                        hName,
                        TM1ValIndex(hWorkPool, TM1TypeElementSimple()));
                }
            }
            return hRefDim;
        }
        /// <summary>
        /// Retrieves attribute information for specified element
        /// </summary>
        /// <param name="hElement">handle to element</param>
        /// <param name="AttrName">attribute name</param>
        /// <returns></returns>
        protected string GetAttribute(IntPtr hWorkPool
            , IntPtr hElement
            , string AttrName)
        {
            // Creates a value pool just for this call, extracts the value as a string and destroys
            // the pool before returning.
            IntPtr hValPool = TM1ValPoolCreate();
            string attributeValue = GetAttribute(hWorkPool
                        , hValPool
                        , hElement
                        , AttrName
                        , true);
            TM1ValPoolDestroy(hValPool);
            return attributeValue;
               
        }

        protected string GetAttribute(IntPtr hWorkPool
            , IntPtr hElement
            , string AttrName
            , string memberID
            , string memberName)
        {
            // Passes no value pool and extractValue true, so the value is only returned, never
            // queued; memberID and memberName feed the "id" and "name" cases.
            return GetAttribute(hWorkPool
                        , IntPtr.Zero
                        , hElement
                        , AttrName
                        , true
                        , memberID
                        , memberName);
        }

        protected string GetAttribute(IntPtr hWorkPool
            , IntPtr hValPool
            , IntPtr hElement
            , string AttrName
            , bool extractValue)
        {
            // Uses empty strings for ID and name, so "id" and "name" return empty strings through
            // this overload.
            return GetAttribute(hWorkPool
                        , hValPool
                        , hElement
                        , AttrName
                        , extractValue, "", "");
           
        }

        protected string GetAttribute(IntPtr hWorkPool
            , IntPtr hValPool
            , IntPtr hElement
            , string AttrName
            , bool extractValue
            , string memberID
            , string memberName)
        {
            // Passes no parent pool, so queued parent names go to hValPool.
            return GetAttribute(hWorkPool
                        , hValPool
                        , hElement
                        , AttrName
                        , extractValue
                        , memberID
                        , memberName
                        , IntPtr.Zero);

        }

        protected string GetAttribute(IntPtr hWorkPool
            , IntPtr hValPool
            , IntPtr hElement
            , string AttrName
            , bool extractValue
            , string memberID
            , string memberName, IntPtr hParentPool)
        {
            IntPtr hAttribute = IntPtr.Zero;
            string returnValue = null;
            IntPtr hParent = IntPtr.Zero;
            // Names are compared after ToLower, so "MemberLevel" and "memberlevel" match the same
            // case; any name outside the built-in list is read as an element attribute.
            switch (AttrName.ToLower())
            {
                case "memberlevel":
                    if (hElement == IntPtr.Zero) return null;
                    // With extractValue the level is returned as text. Otherwise it is queued into
                    // hValPool and null returned, and with neither nothing happens.
                    if (extractValue) returnValue = Convert.ToString(TM1ElementLevel(hWorkPool, hElement));
                    else if (hValPool != IntPtr.Zero)
                        TM1ObjectPropertyGet(hValPool, hElement, TM1ElementLevel());
                    break;
                case "membertype":
                    if (hElement == IntPtr.Zero) return null;
                    if (extractValue)
                    {
                        var iType = TM1ElementType(hWorkPool, hElement);
                        if (iType == TM1TypeElementConsolidated()) returnValue = "C";
                        else if (iType == TM1TypeElementSimple()) returnValue = "N";
                        else if (iType == TM1TypeElementString()) returnValue = "S";
                    }
                    else if (hValPool != IntPtr.Zero)
                        TM1ObjectPropertyGet(hValPool, hElement, TM1ElementType());
                    break;
                case "memberdepth":
                    // memberdepth is always "0", even for a zero element and in queue mode.
                    returnValue = "0";
                    break;
                case "parentid":
                    if (hElement == IntPtr.Zero) return null;
                    IntPtr hElementParent = IntPtr.Zero;
                    int iParents = 0;
                    // The parent count is taken from hValPool only when a value pool is given
                    // without a parent pool; otherwise it comes from the work pool.
                    if (hValPool != IntPtr.Zero && hParentPool == IntPtr.Zero)
                        iParents = TM1ObjectListCountGet(hValPool, hElement, TM1ElementParents());
                    else
                        iParents = TM1ObjectListCountGet(hWorkPool, hElement, TM1ElementParents());
                    // Parent positions are 1-based, hence i + 1. In extract mode names are joined
                    // with ';': for parents P1 and P2, the first pass gives null + "" + "P1" =
                    // "P1" and the second gives "P1;P2". No parents returns null. In queue mode
                    // names go to hParentPool when given, else to hValPool.
                    for (int i = 0; i < iParents; i++)
                    {
                        hElementParent = TM1ObjectListHandleByIndexGetFast(hWorkPool, hElement, TM1ElementParents(), i + 1);
                        if (extractValue) returnValue = returnValue + (returnValue == null ? "" : ";") + TM1ObjectNameGet(hWorkPool, hElementParent);
                        else if (hParentPool != IntPtr.Zero)
                            TM1ObjectPropertyGet(hParentPool, hElementParent, TM1ObjectName());
                        else if (hValPool != IntPtr.Zero)
                            TM1ObjectPropertyGet(hValPool, hElementParent, TM1ObjectName());
                    }
                    break;
                case "memberindex":
                    if (hElement == IntPtr.Zero) return null;
                    if (extractValue) returnValue = Convert.ToString(TM1ElementIndex(hWorkPool, hElement));
                    else if (hValPool != IntPtr.Zero)
                        TM1ObjectPropertyGet(hValPool, hElement, TM1ElementIndex());
                    break;
                case "id":
                    // id and name just echo the caller's values.
                    returnValue = memberID;
                    break;
                case "name":
                    returnValue = memberName;
                    break;
                default:
                    if (hElement == IntPtr.Zero) return null;
                    // A custom attribute's handle is looked up by name on the element. The value
                    // is returned in extract mode, or otherwise queued into hValPool with null
                    // returned.
                    hAttribute = TM1ObjectListHandleByNameGetFast(hWorkPool, hElement, TM1ObjectAttributes(), AttrName);
                    if (extractValue) returnValue = TM1ObjectAttributeValueGet(hWorkPool, hElement, hAttribute);
                    else if (hValPool != IntPtr.Zero)
                        TM1ObjectAttributeValueGet(hValPool, hElement, hAttribute, true);
                    break;
            }
            return returnValue;
        }
        /// <summary>
        /// Wrapper that exposes an non-recursive method for passing to handler
        /// </summary>
        /// <param name="DimName">Name of dimension</param>
        /// <param name="HierarchyName">Name of hierarchy</param>
        /// <param name="throwIfDimMissing">Used in handler to suppress error</param>
        /// <returns>ESSubsetList</returns>
        public ESSubsetList TM1DimensionSubsets(string DimName, string HierarchyName, bool throwIfDimMissing = true)
        {
            // The cast on null selects the overload taking a List<ESSubsetDefn>. Both flags are
            // fixed to false and the list to null; only throwIfDimMissing comes from the caller.
            return TM1DimensionSubsets(DimName, HierarchyName
                , false
                , false
                , (List<ESSubsetDefn>) null
                , throwIfDimMissing);
        }
    }
}
