using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Runtime.CompilerServices;
using EvviTix.ES;
using ESObjects;

namespace TM1APINet
{
    /// <summary>
    /// Class to manage interaction with an IBM TM1 OLAP Database.  Contains all the functions and methods needed to connect to a TM1 server, leverage the physical .dll API , and functions/methods needed to interact with a User's a TM1 Database.
    /// </summary>
	public partial class TM1APINetManager
	{
        #region TM1APINetManager Imports

        #region TM1APINetManager Subsets

        #endregion

        #endregion TM1APINetManager Imports

        #region TM1APINetManager functions for Subsets
        private IntPtr TM1SubsetElementListByNamesGet(IntPtr hWorkPool, IntPtr hSubset, ArrayList elemNames)
        {
            IntPtr hNewSubset = IntPtr.Zero;

            try
            {
                var aryElemHandles = new IntPtr[elemNames.Count];

                int i = 0;
                // One value handle per name, in list order; the names are assumed to be strings.
                foreach (string elemName in elemNames)
                    aryElemHandles[i++] = TM1ValString(elemName);

                var hElemNames = TM1ValArray(hWorkPool, aryElemHandles);
                hNewSubset = _dllTM1SubsetElementListByNamesGet(hWorkPool, hSubset, hElemNames);
            }
            catch (Exception ex)
            {
                // Only ex.InnerException is passed on, so the caught exception itself is not kept
                // as the inner exception; the same applies to the other wrappers here.
                throw new Exception("Unable to get element list by names.  [" + ex.Message + "]", ex.InnerException);
            }
            return hNewSubset;
        }

        private IntPtr TM1SubsetCreate(IntPtr hPool, IntPtr hDim)
        {
            IntPtr hSubset = IntPtr.Zero;

            try
            {
                hSubset = _dllTM1SubsetCreateEmpty(hPool, hDim);

                // A zero handle and a TM1 error value are both treated as failure.
                if (hSubset == IntPtr.Zero || TM1IsError(hSubset))
                    throw new Exception("Unable to create a new subset.");
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a new subset.  [" + ex.Message + "]", ex.InnerException);
            }

            return hSubset;
        }

        private IntPtr TM1SubsetElementInsert(IntPtr hPool, IntPtr hSubset, IntPtr hElement, int iPosition)
        {
            IntPtr hNewSubset = IntPtr.Zero;

            try
            {
                // Insertion happens only when the element handle is readable. Otherwise hNewSubset
                // stays IntPtr.Zero and is returned without an error.
                var isConsolidated = TM1ValObjectCanRead(hElement);

                if (isConsolidated)
                    hNewSubset = _dllTM1SubsetInsertElement(hPool, hSubset, hElement, TM1ValIndex(hPool, iPosition));

                if (TM1IsError(hNewSubset))
                    throw new Exception("Unable to insert element into the dimension subset.");

            }
            catch (Exception ex)
            {
                throw new Exception("Unable to insert element into the dimension subset.  [" + ex.Message + "]", ex.InnerException);
            }

            return hNewSubset;
        }

        private void TM1SubsetSelectByLevel(IntPtr hPool, IntPtr hSubset, int iLevel, bool bSelection)
        {
            try
            {
                // Level and selection flag are wrapped as TM1 values in hPool before the native
                // call.
                _dllTM1SubsetSelectByLevel(hPool, hSubset, TM1ValIndex(hPool, iLevel), TM1ValBool(hPool, bSelection));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to insert element into the dimension subset. [" + ex.Message + "]", ex.InnerException);
            }
        }

        #endregion

        #region TM1APINetManager Subsets/Selection

        /// <summary>
        /// Calls the TM1 API and outputs a TM1 Subset as an datatable
        /// </summary>
        /// <param name="DimName">The name of the dimension</param>
        /// <param name="HierarchyName">The name of the hierarchy in which the desired subset is in.</param>
        /// <param name="SubsetName">The name of the subset, as well as datatable, the function will return.</param>
        /// <param name="AttrName1">String attribute that will be an included column in the return datatable results.</param>
        /// <param name="AttrName2">String attribute that will be an included column in the return datatable results.</param>
        /// <param name="AttrName3">String attribute that will be an included column in the return datatable results.</param>
        /// <param name="AttrName4">String attribute that will be an included column in the return datatable results.</param>
        /// <param name="AttrName5">String attribute that will be an included column in the return datatable results.</param>
        public ESSubset TM1SubsetMembers(string DimName, string HierarchyName, string SubsetName, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5, bool privateSubset = false)
		{
            var subsetDefn = new ESObjects.ESSubsetDefn();
            subsetDefn.DimName = DimName;
            subsetDefn.HierarchyName = HierarchyName;
            subsetDefn.Subset = SubsetName;
            subsetDefn.Private = privateSubset;
            subsetDefn.BreakHierarchy = BreakHierarchy;

            subsetDefn.Attributes = new List<ESAttributeDefn>();
            // Five attribute slots are always added, even when a name is null;
            // TM1SubsetGetProcessingOptions sorts this list by name later.
            subsetDefn.Attributes.Add(new ESAttributeDefn() { Name = AttrName1 });
            subsetDefn.Attributes.Add(new ESAttributeDefn() { Name = AttrName2 });
            subsetDefn.Attributes.Add(new ESAttributeDefn() { Name = AttrName3 });
            subsetDefn.Attributes.Add(new ESAttributeDefn() { Name = AttrName4 });
            subsetDefn.Attributes.Add(new ESAttributeDefn() { Name = AttrName5 });

            // This reads a named subset; TM1SubsetByMDX below sets MDX on the definition instead
            // of a subset name.
            return TM1SubsetByDefn(subsetDefn, false, false);
        }

        /// <summary>
        /// Returns a TM1 Subset as a datatable based of an MDX.
        /// </summary>
        /// <param name="DimName">The name of the dimension</param>
        /// <param name="HierarchyName">The name of the hierarchy in which the desired subset is in.</param>
        /// <param name="MDX">The anticipated MDX will come from the client side, built with dynamic selectors with values obtained from various widgets.</param>
        /// <param name="AttrName1">String attribute that will be an included column in the return datatable results.</param>
        /// <param name="AttrName2">String attribute that will be an included column in the return datatable results.</param>
        /// <param name="AttrName3">String attribute that will be an included column in the return datatable results.</param>
        /// <param name="AttrName4">String attribute that will be an included column in the return datatable results.</param>
        /// <param name="AttrName5">String attribute that will be an included column in the return datatable results.</param>
        public ESSubset TM1SubsetByMDX(string DimName, string HierarchyName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            var subsetDefn = new ESObjects.ESSubsetDefn();
            subsetDefn.DimName = DimName;
            subsetDefn.HierarchyName = HierarchyName;
            subsetDefn.MDX = MDX;
            subsetDefn.BreakHierarchy = BreakHierarchy;


            subsetDefn.Attributes = new List<ESAttributeDefn>();
            subsetDefn.Attributes.Add(new ESAttributeDefn() { Name = AttrName1 });
            subsetDefn.Attributes.Add(new ESAttributeDefn() { Name = AttrName2 });
            subsetDefn.Attributes.Add(new ESAttributeDefn() { Name = AttrName3 });
            subsetDefn.Attributes.Add(new ESAttributeDefn() { Name = AttrName4 });
            subsetDefn.Attributes.Add(new ESAttributeDefn() { Name = AttrName5 });
            
            return TM1SubsetByDefn(subsetDefn, false, false);
        }

        /// <summary>
        /// Retrieves the MDX for a given subset and hierarchy, if the given set is an MDX subset.
        /// </summary>
        /// <param name="DimName">The name of the TM1 Dimension.</param>
        /// <param name="HierarchyName">The name of the Hierarchy of the dimension.</param>
        /// <param name="SubsetName">The name of the Subset used to retrieve the hierarchies.</param>
        /// <param name="PrivateSubset">If true, retrieves the Private MDX, otherwise retrieves the Public MDX of the subset.</param>
        /// <returns>MDX expression for subset</returns>
        public string TM1SubsetExpression(string DimName, string HierarchyName, string SubsetName, bool PrivateSubset = false)
        {
			// Both the expression and the size are read through the OData client, not the native
			// API.
			return _oDataNet.TM1SubsetExpressionGet(DimName, HierarchyName, SubsetName, PrivateSubset);
		}

        /// <summary>
        /// Calls the TM1 API and returns the size of the TM1 Subset.
        /// </summary>
        /// <param name="DimName">The name of the dimension.</param>
        /// <param name="HierarchyName">The name of the hierarchy in which the desired subset is in.</param>
        /// <param name="SubsetName">The name of the subset.</param>
        /// <returns>Int count.</returns>
        public int TM1SubsetSizeGet(string DimName, string HierarchyName, string SubsetName)
        {
            return _oDataNet.TM1SubsetSizeGet(DimName, HierarchyName, SubsetName);
        }

		private SubsetProcOptions TM1SubsetGetProcessingOptions(ESDimensionDefn subsetDefn)
		{
			var options = new SubsetProcOptions();

			var hPool = TM1ValPoolCreate();

			try
			{
				// SortDirection is read only when the runtime type declares that member; the cast
				// assumes such a type is an ESSubsetDefn.
				if (subsetDefn.GetType().GetField("SortDirection") != null || subsetDefn.GetType().GetProperty("SortDirection") != null) options.SortDir = ((ESSubsetDefn)subsetDefn).SortDirection;

				var caption = subsetDefn.Caption;
                if (caption == null) caption = "";

				bool isCaptionAttr = false;
				if (subsetDefn.Attributes != null && subsetDefn.Attributes.Count() > 0)
				{
					// Attributes are sorted by name before CaptionAttributeIndex is taken, so that
					// index refers to the sorted list. It also replaces the caller's list on
					// subsetDefn.
					subsetDefn.Attributes = subsetDefn.Attributes.OrderBy(x => x.Name).ToList();
					// Requesting a "parentid" column switches on both parent IDs and parents. Null
					// names are skipped, as in the checks further down.
					options.IncludeParentID = subsetDefn.Attributes.Exists(p => p.Name != null && p.Name.ToLower() == "parentid");
					options.IncludeParents = options.IncludeParentID;

					if (caption != string.Empty)
					{
						// The loop does not break, so if the caption matches several attributes
						// ignoring case, the last match sets the index.
						for (int i = 0; i < subsetDefn.Attributes.Count(); i++)
						{
							if (subsetDefn.Attributes[i].Name != null && subsetDefn.Attributes[i].Name.ToLower() == caption.ToLower())
							{
								isCaptionAttr = true;
								options.CaptionAttributeIndex = i;
							}
						}
					}
				}

				// When the caption is not one of the requested attributes, it is appended so its
				// values are still loaded. RemoveCaptionAttribute marks it for removal from the
				// output, and its index is the last slot.
				if (!isCaptionAttr && caption != string.Empty)
				{
					if (subsetDefn.Attributes == null)
						subsetDefn.Attributes = new List<ESAttributeDefn>();
					subsetDefn.Attributes.Add(new ESAttributeDefn() { Name = caption });
					options.RemoveCaptionAttribute = true;
					options.CaptionAttributeIndex = subsetDefn.Attributes.Count() - 1;
				}

				// With no caption, the column is named "Caption".
				options.Caption = string.IsNullOrEmpty(caption) ? "Caption" : caption;

				if (subsetDefn.UseHierarchyRoot && !string.IsNullOrEmpty(subsetDefn.HierarchyRoot)) options.LineageRoot = subsetDefn.HierarchyRoot;
				options.IncludeLineage = subsetDefn.IncludeHierarchy;
				options.IncludeAttributesInLineage = subsetDefn.IncludeAttributesInHierarchy;

				if (subsetDefn.Attributes != null)
				{
					options.IncludeMemberDepth = subsetDefn.Attributes.Exists(p => !string.IsNullOrEmpty(p.Name) && p.Name.ToLower() == "memberdepth");
					options.IncludeMemberIndex = subsetDefn.Attributes.Exists(p => !string.IsNullOrEmpty(p.Name) && p.Name.ToLower() == "memberindex");
					options.IncludeMemberLevel = subsetDefn.Attributes.Exists(p => !string.IsNullOrEmpty(p.Name) && p.Name.ToLower() == "memberlevel");
					options.IncludeMemberType = subsetDefn.Attributes.Exists(p => !string.IsNullOrEmpty(p.Name) && p.Name.ToLower() == "membertype");
				}

				// This overrides the "membertype" check above, so member types are always loaded.
				options.IncludeMemberType = true;

				options.IncludeMemberWeight = subsetDefn.DisplayWeight;
				options.IncludeMemberInLineage = subsetDefn.IncludeMemberInHierarchy;
				options.FillGapsInLineage = subsetDefn.FillGapsInHierarchy;
				options.FillLineageRightToLeft = subsetDefn.FillGapsRToL;
                options.BreakHierarchy = subsetDefn.BreakHierarchy;
            }
			finally
			{
				// hPool is created and destroyed here, but nothing in between uses it.
				TM1ValPoolDestroy(hPool);
			}

			return options;
		}

		private void GetAttributeInclusionList(IntPtr hDim, ESDimensionDefn subsetDefn, SubsetProcOptions options)
		{
			if (!options.IncludeAttributes) return;

			IntPtr hDimList = IntPtr.Zero;
			IntPtr hPool = IntPtr.Zero;
			IntPtr hTypeValue = IntPtr.Zero;
			IntPtr hAttPool = IntPtr.Zero;
			IntPtr hTypePool = IntPtr.Zero;
			IntPtr hTypePoolValue = IntPtr.Zero;
			IntPtr hAttPoolValue = IntPtr.Zero;

			hPool = TM1ValPoolCreate();
			hAttPool = TM1ValPoolCreate();
			hAttPoolValue = TM1ValPoolCreate();
			hTypePoolValue = TM1ValPoolCreate();
			hTypePool = TM1ValPoolCreate();

			try
			{
				hDimList = TM1ObjectListHandleByIndexGetFast(hPool, hDim, TM1DimensionElements(), 1);

				var nDimTotal = TM1ObjectListCountGet(hPool, hDimList, TM1ObjectAttributes());

				if(nDimTotal > 0)
				{
					// With no attributes requested, every attribute of the dimension is queued
					// into hAttPool by 1-based position. Otherwise each one is looked up by name.
					if(subsetDefn.Attributes == null || subsetDefn.Attributes.Count() == 0)
					{
						for (int i = 0; i < nDimTotal; i++) TM1ObjectListHandleByIndexGetFast(hAttPool, hDimList, TM1ObjectAttributes(), i + 1);
					}
					else
					{
						for (int i = 0; i < subsetDefn.Attributes.Count(); i++) TM1ObjectListHandleByNameGetFast(hAttPool, hDimList, TM1ObjectAttributes(), subsetDefn.Attributes[i].Name);
					}

					// The array sizes come from what actually landed in the pool, not from the
					// number of requested names.
					int nPoolCount = TM1ValPoolCount(hAttPool);
					var attrHandle = new IntPtr[nPoolCount];
					options.AttributeIndexList = new int[nPoolCount];

					for (int i = 0; i < nPoolCount; i++) attrHandle[i] = TM1ValPoolGet(hAttPool, i);

					options.AttributeNameList = TM1GetStringProperty(attrHandle, TM1ObjectName());
					TM1ValPoolDestroy(hTypePool);
					hTypePool = IntPtr.Zero;
					hTypePool = TM1GetPropertyPool(attrHandle, TM1AttributeType());
					options.AttributeTypeList = new ESAttributeType[nPoolCount];
					for (int i = 0; i < nPoolCount; i++)
					{
						hTypeValue = TM1ValPoolGet(hTypePool, i);
						int type = TM1ValIndexGet(hTypeValue);
						if (type == TM1TypeAttributeAlias())
							options.AttributeTypeList[i] = ESAttributeType.Alias;
						else if (type == TM1TypeAttributeNumeric())
							options.AttributeTypeList[i] = ESAttributeType.Numeric;
						else if (type == TM1TypeAttributeString())
							options.AttributeTypeList[i] = ESAttributeType.String;
					}

					if (subsetDefn.Attributes == null || subsetDefn.Attributes.Count() == 0)
					{
						// AttributeIndexList holds 1-based positions within the dimension's
						// attribute list.
						for (int i = 0; i < nPoolCount; i++) options.AttributeIndexList[i] = i + 1;
					}
					else
					{
						attrHandle = TM1GetObjectListHandles(hDimList, TM1ObjectAttributes());
						string[] attrNames = TM1GetStringProperty(attrHandle, TM1ObjectName());
						for (int i = 0; i < subsetDefn.Attributes.Count(); i++)
						{
							// Name matching here is case-sensitive. A requested name that does not
							// match keeps index 0, and its name is copied over when the looked-up
							// name is null.
							for (int j = 0; j < attrNames.Length; j++)
								if (subsetDefn.Attributes[i].Name == attrNames[j]) options.AttributeIndexList[i] = j + 1;
							if (options.AttributeNameList[i] == null) options.AttributeNameList[i] = subsetDefn.Attributes[i].Name;
                        }
					}
				}
				else
				{
                    // The dimension has no attributes, so the requested names are kept with index
                    // 0 and no type is set.
                    if (subsetDefn.Attributes != null && subsetDefn.Attributes.Count() > 0)
					{
						options.AttributeNameList = new string[subsetDefn.Attributes.Count()];
						options.AttributeTypeList = new ESAttributeType[subsetDefn.Attributes.Count()];
						options.AttributeIndexList = new int[subsetDefn.Attributes.Count()];

						for (int i = 0; i < subsetDefn.Attributes.Count(); i++)
						{
							var attr = subsetDefn.Attributes[i];
							// Null or empty names leave a null name and index 0 in their slot.
							if (!string.IsNullOrEmpty(attr.Name))
							{
								options.AttributeNameList[i] = attr.Name;
								options.AttributeIndexList[i] = 0;
							}
						}
					}
				}

			}
			finally
			{
				TM1ValPoolDestroy(hAttPoolValue);
				TM1ValPoolDestroy(hTypePoolValue);
				TM1ValPoolDestroy(hAttPool);
				TM1ValPoolDestroy(hPool);
				if (hTypePool != IntPtr.Zero) TM1ValPoolDestroy(hTypePool);
			}
		}

		private void TM1SubsetLoadCachedMembers(CachedDimension cache, IntPtr hSubset, ESSubset subset, ESDimensionDefn defn, SubsetProcOptions options)
		{
			WriteLog(LogLevel.Debug, AppSection.DataSvcHelper, "Loading [" + options.DimName + "] subset members from cache");
		}

		private void TM1SubsetGetMemberProperties(SubsetProcOptions options, int startRow = 0, int endRow = 0)
		{
			if (options.UsingCache) return;

			WriteLog(LogLevel.Trace, AppSection.DataSvcHelper, "Loading [" + options.DimName + "] member properties");

			ESMember mbr;
			int processed = 0;

			if (options.IncludeLineage && options.RootList == null)
				options.RootList = new List<ESObjects.ESMember>();

			if (options.ReferenceMembers == null)
				options.ReferenceMembers = new ESMember[options.DimensionMemberCount + 1];

			// Everything from this index up to the new ReferenceIndex was added by this call; the
			// property loaders below only fetch that range.
			int startIdx = options.ReferenceIndex;

			// Index 0 is never visited, so pool members are numbered from 1; ReferenceMembers is
			// sized DimensionMemberCount + 1 for the same reason.
			for (int i = 1; i < options.PoolMembers.Count(); i++)
			{
				// The hasMemberReference flag makes repeated calls skip members already processed,
				// so only new members are appended after startIdx.
				if ((options.PoolMembers[i] != null) && (options.PoolMembers[i].hMemberHandle != IntPtr.Zero) && !options.PoolMembers[i].hasMemberReference)
				{
					// When filling the cache, a member is stored at its own pool index; otherwise
					// members are packed one after another from the running ReferenceIndex.
					int refIdx = options.AddingToCache ? i : options.ReferenceIndex;
					options.PoolMembers[i].referenceIndex = refIdx;
					mbr = new ESMember
					{
						Index = i
					};

					if (options.IncludeLineage)
					{
						mbr.IsRoot = true;
						// A member counts as a root only when every parent index is zero. An empty
						// parent array therefore also makes it a root.
						for (int j = 0; j < options.PoolMembers[i].aryParentIndexes.Length; j++)
							if (options.PoolMembers[i].aryParentIndexes[j] != 0) mbr.IsRoot = false;
						if (mbr.IsRoot && string.IsNullOrEmpty(options.LineageRoot)) options.RootList.Add(mbr);
					}

					options.ReferenceMembers[refIdx] = mbr;
					options.ReferenceIndex++;
					options.PoolMembers[i].hasMemberReference = true;
					processed++;
				}
			}

			WriteLog(LogLevel.Debug, AppSection.DataSvcHelper, "Loaded " + processed + " subset members for [" + options.DimName + "]");

			// Each loader walks the same startIdx..ReferenceIndex range. The ID load runs first
			// because it fills LineageRootMember and RootList, which depend on member names.
			TM1SubsetGetMemberID(options, startIdx);
			TM1SubsetGetMemberType(options, startIdx);
			TM1SubsetGetMemberLevel(options, startIdx);
			TM1SubsetGetAttributes(options, startIdx);
		}

		private void TM1SubsetGetMemberID(SubsetProcOptions options, int startIdx = 0)
		{
			int j;
            PoolMember mbr;
			IntPtr hPool = TM1ValPoolCreate();
			IntPtr hAtt = TM1ValPoolCreate();

			ESMember refMbr;
			try
            {
				for (int i = startIdx; i < options.ReferenceIndex; i++)
				{
					if (options.ReferenceMembers[i] != null)
                    {
						mbr = options.PoolMembers[options.ReferenceMembers[i].Index];
						TM1ObjectPropertyGet(hPool, mbr.hMemberHandle, TM1ObjectName());
					}
				}

				// j counts only the non-null references, so the same null check must appear in
				// both passes or the values shift onto the wrong members.
				j = 0;
				for (int i = startIdx; i < options.ReferenceIndex; i++)
				{
					if (options.ReferenceMembers[i] != null)
					{
						refMbr = options.ReferenceMembers[i];

						refMbr.ID = TM1ValStringGet(TM1ValPoolGet(hPool, j++));
						refMbr.Name = refMbr.ID;

						// Matching the lineage root by name ignores case. When a root name is set,
						// members are not added to RootList as top-level roots in
						// TM1SubsetGetMemberProperties; only this match is added.
						if (!string.IsNullOrEmpty(options.LineageRoot) && options.LineageRoot.ToLower() == refMbr.ID.ToLower())
						{
							options.RootList.Add(refMbr);
							options.LineageRootMember = refMbr;
						}
					}
				}
			}finally
            {
				TM1ValPoolDestroy(hPool);
				TM1ValPoolDestroy(hAtt);
            }
		}

		private void TM1SubsetGetMemberType(SubsetProcOptions options, int startIdx = 0)
		{
			if (!options.IncludeMemberType) return;

			WriteLog(LogLevel.Trace, AppSection.DataSvcHelper, "Loading [" + options.DimName + "] member Type");

			ESMember refMbr;
			PoolMember mbr;
			IntPtr hPool = TM1ValPoolCreate();

			try
            {
				for (int i = startIdx; i < options.ReferenceIndex; i++)
				{
					if (options.ReferenceMembers[i] != null)
					{
						mbr = options.PoolMembers[options.ReferenceMembers[i].Index];
						TM1ObjectPropertyGet(hPool, mbr.hMemberHandle, TM1ElementType());
					}
				}

				int j = 0;
				for (int i = startIdx; i < options.ReferenceIndex; i++)
				{
					if (options.ReferenceMembers[i] != null)
					{
						refMbr = options.ReferenceMembers[i];
						int type = TM1ValIndexGet(TM1ValPoolGet(hPool, j++));

						// Element type codes that are not consolidated, simple or string map to
						// None rather than throwing.
						if (type == TM1TypeElementConsolidated())
							refMbr.Type = ESMemberType.Consolidated;
						else if (type == TM1TypeElementSimple())
							refMbr.Type = ESMemberType.Simple;
						else if (type == TM1TypeElementString())
							refMbr.Type = ESMemberType.String;
						else
							refMbr.Type = ESMemberType.None;
					}
				}
			}
			finally
            {
				TM1ValPoolDestroy(hPool);
            }
		}

		private void TM1SubsetGetMemberLevel(SubsetProcOptions options, int startIdx = 0)
		{
			if (!options.IncludeMemberLevel) return;

			WriteLog(LogLevel.Trace, AppSection.DataSvcHelper, "Loading [" + options.DimName + "] member Level");

			PoolMember mbr;
			IntPtr hPool = TM1ValPoolCreate();
			IntPtr hAtt = TM1ValPoolCreate();
			try
			{
				for (int i = startIdx; i < options.ReferenceIndex; i++)
				{
					if (options.ReferenceMembers[i] != null)
					{
						mbr = options.PoolMembers[options.ReferenceMembers[i].Index];
						TM1ObjectPropertyGet(hPool, mbr.hMemberHandle, TM1ElementLevel());
					}
				}

				int j = 0;
				for (int i = startIdx; i < options.ReferenceIndex; i++)
				{
					if (options.ReferenceMembers[i] != null)
						options.ReferenceMembers[i].Level = TM1ValIndexGet(TM1ValPoolGet(hPool, j++));
                }
			}
			finally
			{
                TM1ValPoolDestroy(hPool);
				TM1ValPoolDestroy(hAtt);
			}
		}
		#endregion TM1APINetManager functions for Subsets

	}
}
