/*
 * Gathers subset listings and definitions for a dimension hierarchy, builds hierarchy MDX for
 * reference subsets, and hands subset reads, creation, replacement and deletion to _oDataNet.
 * Listings merge caller-supplied published definitions with the server's own list, and the
 * published entries come first so they win on duplicate names. The second half wraps native
 * delegates named _dll... that create and read TM1 value handles (booleans, indexes, reals,
 * strings, arrays), fetch type constants, and drive rowsets and MDX view arrays. Readers pass
 * hConnectUser as the first native handle and return a default for a zero handle without calling
 * native code. Creators take a pool handle, and the string helpers default it to hConnectPool.
 * Wrappers with a try block rethrow a new Exception that embeds the caught message and passes on
 * the caught exception's InnerException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;


namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        /// <summary>
        /// Return all of the subsets along with published subsets for a given dimension / hierarchy.
        /// </summary>
        public ESObjects.ESSubsetList TM1DimensionSubsets(string dimName, string hierarchyName, bool IncludePrivateSubsets
                                                        , bool DisplayPublishedSubsetsOnly
                                                        , List<ESObjects.ESSubsetDefn> publishedSubsets
                                                        , bool throwIfDimMissing = true)
        {
            // The reply is always marked as a Tree list, whichever sources feed it.
            ESObjects.ESSubsetList reply = new ESObjects.ESSubsetList();
            reply.Type = ESObjects.ESListType.Tree;

            // A null publishedSubsets list skips this block, so only server subsets can appear.
            if (publishedSubsets != null)
            {
                // Published definitions are matched to the dimension case-insensitively through
                // ToLower, and entries with a null or empty DimName never match. dimName itself
                // must be non-null once any entry has a DimName, since it is lowered inside the
                // predicate.
                var dimPubSubsets = publishedSubsets.Where(x => !string.IsNullOrEmpty(x.DimName) && x.DimName.ToLower() == dimName.ToLower()).ToList();

                foreach (ESObjects.ESSubsetDefn sd in dimPubSubsets)
                {
                    // The method name serves as both Name and ID of the added item, and that ID is
                    // what the later duplicate check compares.
                    string methodName = sd.GetMethodName();
                    // Type choice: an unpublished definition stays Subset; a published one becomes
                    // Error when its Error text is non-empty, otherwise PublishedSubset. For
                    // example, IsPublished true with Error "x" yields Error, and IsPublished false
                    // with any Error stays Subset.
                    ESObjects.ESObjectType rType = ESObjects.ESObjectType.Subset;

                    if (sd.IsPublished)
                    {
                        if (!string.IsNullOrEmpty(sd.Error))
                            rType = ESObjects.ESObjectType.Error;
                        else
                            rType = ESObjects.ESObjectType.PublishedSubset;
                    }

                    reply.Items.Add(new ESObjects.ESSubsetItem() { Name = methodName, ID = methodName, Type = rType });
                }
            }

            // With DisplayPublishedSubsetsOnly set, the server is never queried and the reply
            // holds only the matched definitions.
            if (!DisplayPublishedSubsetsOnly)
            {
                ESObjects.ESSubsetList tempSubsets;

                // IncludePrivateSubsets is passed straight to _oDataNet, which decides whether
                // private subsets appear in the server list.
                tempSubsets = _oDataNet.TM1DimensionSubsets(dimName, hierarchyName, IncludePrivateSubsets);
           
                foreach (var subsetItem in tempSubsets.Items)
                {
                    // A server item is skipped when its ID, after RenneNia.TextUtils.CleanName and
                    // ToLower, equals that of an item already in reply. Published items were added
                    // first, so a published entry wins over a server subset of the same cleaned
                    // name. Repeated server IDs also collapse, since reply grows while looping.
                    // E.g. if cleaning leaves "Top10" and "TOP10" unchanged, both lower to "top10"
                    // and only the first is kept.
                    if (!reply.Items.Exists(x => RenneNia.TextUtils.CleanName(x.ID).ToLower() == RenneNia.TextUtils.CleanName(subsetItem.ID).ToLower()))
                        reply.Items.Add(subsetItem);
                }
            }
            
            
            // Result order: matched published definitions first, in list order, then the remaining
            // server subsets in the order _oDataNet returned them.
            return reply;
        }

        /// <summary> 
        /// 
        /// Create a Reference Subset Definition.
        /// 
        /// This can be used to get a list of values without MDX that uses Subsets directly
        ///  when passing a DimensionDefn object to the TM1SubsetByDefn.
        ///  (currently does not work with libraries or SQL as you don't go thru ReferenceDimensionGet().
        /// 
        /// This DefnCreate pass the control to servers MDX function rather than building Write it's own.
        /// For the most functionality, see classic equivalent.  (ReferenceDimensionGet)
        /// (Currently not complete version in the classic equivalent.)
        /// </summary>

        public ESObjects.ESSubsetDefn TM1ReferenceSubsetDefnCreate(ESObjects.ESDimensionDefn esDimDefn)
        {
            // Only DimName, Attributes, BreakHierarchy and MDX are set here; every other field
            // keeps the ESSubsetDefn default.
            ESObjects.ESSubsetDefn reply = new ESObjects.ESSubsetDefn();
            string dimName = esDimDefn.Name;

            // When the argument is itself an ESSubsetDefn, the dimension comes from its DimName
            // instead of Name.
            if (esDimDefn is ESObjects.ESSubsetDefn)
                dimName = ((ESObjects.ESSubsetDefn)esDimDefn).DimName;

            // Attributes are taken from the source definition by plain assignment.
            reply.Attributes = esDimDefn.Attributes;

            // BreakHierarchy is always set to true on the reference definition.
            reply.BreakHierarchy = true;
            reply.DimName = dimName;
            // The default expression covers every member of the hierarchy in hierarchical order.
            // E.g. dimension Region with hierarchy Region gives {Hierarchize( {
            // [Region].[Region].Members })}. Names are placed verbatim inside the square brackets.
            reply.MDX = "{Hierarchize( { [" + dimName + "].[" + esDimDefn.HierarchyName + "].Members })}";

            // The root form replaces the default only when HierarchyRoot is non-empty and
            // UseHierarchyRoot is true. TM1DrillDownMember with All, Recursive expands the root
            // member through all its descendants, so the result holds the root and everything
            // below it, still hierarchized.
            if (!string.IsNullOrEmpty(esDimDefn.HierarchyRoot) && esDimDefn.UseHierarchyRoot)
            {
                reply.MDX = "{Hierarchize( {TM1DrillDownMember( { [" + dimName + "].[" + esDimDefn.HierarchyName + "].[" + esDimDefn.HierarchyRoot + "] }, All, Recursive )})}";
            }

            return reply;
        }

        /// <summary> 
        /// 
        /// Get the subset information object for the specified dimension, hierarchy and subset combination.
        /// 
        /// dimName          [Required] Dimension of the subset being requested.
        /// hierarchyName    [Required] Hierarchy of the subset being requested.  Leave blank to use the default.
        /// subsetname       [Required] Name of the subset information being requested.
        /// privateSubset    [Optional] True if the subset is a private subset.  False to use a published subset
        /// </summary>
        public ESObjects.ESSubsetDefn TM1SubsetDefnGet(string dimName, string hierarchyName, string subsetName, bool privateSubset = false)
        {
            // All the work is in _oDataNet.GetSubsetDefn; this method adds no checks of its own.
            return _oDataNet.GetSubsetDefn(dimName, hierarchyName, subsetName, privateSubset);
            
        }

        /// <summary> 
        /// 
        /// Get the subset information object for the specified dimension, hierarchy and subset combination.
        /// 
        /// dimName          [Required] Dimension of the subset being requested.
        /// hierarchyName    [Required] Hierarchy of the subset being requested.  Leave blank to use the default.
        /// subsetname       [Required] Name of the subset information being requested.
        /// privateSubset    [Optional] True if the subset is a private subset.  False to use a published subset
        /// </summary>
        public ESObjects.ESSubsetDefn TM1SubsetDefnGetOLD(string dimName, string hierarchyName, string subsetName, bool privateSubset = false)
        {
            // The definition starts with the requested identity, so it still names the subset even
            // if no expression or members are found.
            ESObjects.ESSubsetDefn reply = new ESObjects.ESSubsetDefn() { DimName = dimName, Name = subsetName, HierarchyName = hierarchyName, Private = privateSubset };

            // A non-empty expression marks an expression-based subset; it is fetched before the
            // alias so both can go on the same reply.
            string memberExpr = TM1SubsetExpression(dimName, hierarchyName, subsetName, privateSubset);
            // The alias is read with the same four arguments as the expression.
            reply.Alias = _oDataNet.TM1SubsetAliasGet(dimName, hierarchyName, subsetName, privateSubset);

            // An empty alias is normalised to null so callers see a single no-alias value.
            if (reply.Alias == string.Empty) reply.Alias = null;

            // Caption is set only when an alias exists; otherwise it stays at its default.
            if (!string.IsNullOrEmpty(reply.Alias)) reply.Caption = reply.Alias;

            // Expression-based subsets return early with MDX set, so Subset and Members stay unset
            // and no member fetch is made.
            if (!string.IsNullOrEmpty(memberExpr))
            {
                reply.MDX = memberExpr;
                return reply;
            }

            // Other subsets fall through to a member fetch. A null result leaves the reply with
            // only identity, alias and caption.
            ESObjects.ESSubset subset = TM1SubsetMembers(dimName, hierarchyName, subsetName, true, "", "", "", "", "", privateSubset);

            if (subset != null)
            {
                // Subset is set to the name only when the member fetch returned an object.
                reply.Subset = subsetName;

                if (subset.Members != null)
                {
                    // Members is created only when at least one member came back, so an empty
                    // subset leaves Members at its default.
                    if (subset.Members.Count > 0)
                    {
                        reply.Members = new ESObjects.ESDimensionMemberList();
                        // Only member IDs are kept; any other data from the fetched members is
                        // dropped.
                        reply.Members.AddRange(subset.Members.Select(x => x.ID));
                    }
                }
            }

            return reply;
        }

        /// <summary> 
        /// Get the subset specified from the subset definition.
        /// </summary>
        public ESObjects.ESSubset TM1SubsetByDefn<T>(T subsetDefn, bool loadLookup = false, bool addToCache = false)
        {
            ESObjects.ESDimensionDefn dimDefn = null;

            // subsetDefn must be an ESDimensionDefn or a derived type. For any other T the as cast
            // yields null, and the Library check below throws a NullReferenceException.
            ESObjects.ESDimensionDefn esDimDefn = subsetDefn as ESObjects.ESDimensionDefn;

            // For library-based definitions, MDX from LibraryToMDX is set on the clone returned by
            // Clone, not on esDimDefn. Other definitions are passed on as they are.
            if (esDimDefn.Library != null)
            {
                dimDefn = RenneNia.JavaScriptSerializerExtensions.Clone<ESObjects.ESDimensionDefn>(esDimDefn);
                dimDefn.MDX = esDimDefn.LibraryToMDX();
            }
            else dimDefn = esDimDefn;

            // _oDataNet.GetSubset resolves the definition, and a null reply is passed back
            // unchanged.
            ESObjects.ESSubset reply = _oDataNet.GetSubset(dimDefn);

            // LoadLookupTable runs only when loadLookup is set and both the subset and its Members
            // exist.
            if (loadLookup && reply != null && reply.Members != null)
                reply.LoadLookupTable();

            return reply;
        }

        /// <summary>
        /// Returns what _oDataNet.TM1SubsetExistsPrivate reports for that dimension, hierarchy and
        /// subset name.
        /// </summary>
        public bool IsPrivateSubset(string dimName, string hierarchyName, string subsetName)
        {
            return _oDataNet.TM1SubsetExistsPrivate(dimName, hierarchyName, subsetName);
        }

        /// <summary> 
        /// Replace the contents of the subset with a new subset object.
        /// 
        /// sDimName        [Required] Dimension of the subset being modified.
        /// sHierarchyName  [Required] Hierarchy of the subset being modified. Leave blank to use the default.
        /// sSubsetName     [Required] Name of the subset being modified.
        /// subsetDefn      [Required] Subset Info/Definition object to use as a based of the replacement subset.
        /// errorInfo       [optional] Error information parameter.  (Exceptions are thrown if none specified.)
        /// </summary>
        protected void TM1SubsetReplace(string sDimName, string sHierarchyName, string sSubsetName, ESObjects.ESSubsetDefn subsetDefn, ref RenneNia.Error errorInfo)
        {
            // Replacement is two steps: the subset is emptied, then the definition is patched onto
            // it. A failure in the empty step skips the patch.
            try
            {
                // Emptying uses the name arguments and subsetDefn.Private, while the patch uses
                // only subsetDefn, so both must refer to the same subset.
                _oDataNet.TM1SubsetEmpty(sDimName, sHierarchyName, sSubsetName, subsetDefn.Private);
                _oDataNet.TM1SubsetPatchByDefn(subsetDefn);
            }
            catch (Exception e)
            {
                // Error capture is opt-in: the caller passes a non-null errorInfo placeholder. On
                // failure it is replaced with a new Error holding the message and exception, and
                // nothing is thrown. With errorInfo null, the exception is rethrown with its stack
                // intact.
                if (errorInfo != null)
                    errorInfo = new RenneNia.Error("", e.Message, e);
                else
                    throw;
            }
        }


        /// <summary> 
        /// Create a subset using the subset definition
        /// 
        /// </summary>
        public void TM1SubsetCreateByDefn(ESObjects.ESSubsetDefn subsetDefn)
        {
            // Passing a null error holder makes failures reach the caller as exceptions.
            RenneNia.Error error = null;
            TM1SubsetCreateByDefn(subsetDefn, ref error);
        }

        /// <summary> 
        /// Create a subset using the subset definition
        /// 
        /// </summary>
        public void TM1SubsetCreateByDefn(ESObjects.ESSubsetDefn subsetDefn, ref RenneNia.Error errorInfo)
        {
            // Exceptions from _oDataNet.TM1SubsetCreateByDefn propagate to the caller.
            _oDataNet.TM1SubsetCreateByDefn(subsetDefn);
        }

        /// <summary>
        /// Hands the dimension, hierarchy, source and destination names to
        /// _oDataNet.TM1SubsetSaveAs; exceptions propagate to the caller.
        /// </summary>
        protected void TM1SubsetSaveAs(string DimName, string HierarchyName, string SrcSubsetName , string DstSubsetName)
        {
            _oDataNet.TM1SubsetSaveAs(DimName, HierarchyName, SrcSubsetName, DstSubsetName);
        }
        /// <summary> 
        /// 
        /// Delete the specified subset.  An exception will be thrown to caller if there is an error and errorInfo is null.
        /// Otherwise the exception will be placed in the errorInfo object provided.
        /// 
        /// sDimName        [Required] Dimension of the subset being deleted.
        /// sHierarchyName  [Required] Hierarchy of the subset being deleted.
        /// sSubsetName     [Required] Name of the subset being deleted.
        /// errorInfo       [optional] Error information parameter.  (Exceptions are thrown if none specified.)
        /// privateSubset   [optional] If the subset is a private subset.  (True = Yes / False = No)
        /// </summary>
        protected void TM1SubsetDelete(string sDimName, string sHierarchyName, string sSubsetName)
        {
            // A null holder means failures throw, and privateSubset is passed as false.
            RenneNia.Error errorInfo = null;
            TM1SubsetDelete(sDimName, sHierarchyName, sSubsetName, ref errorInfo, false);
        }
        /// <summary> 
        /// 
        /// Delete the specified subset.  An exception will be thrown to caller if there is an error and errorInfo is null.
        /// Otherwise the exception will be placed in the errorInfo object provided.
        /// 
        /// sDimName        [Required] Dimension of the subset being deleted.
        /// sHierarchyName  [Required] Hierarchy of the subset being deleted.
        /// sSubsetName     [Required] Name of the subset being deleted.
        /// errorInfo       [optional] Error information parameter.  (Exceptions are thrown if none specified.)
        /// privateSubset   [optional] If the subset is a private subset.  (True = Yes / False = No)
        /// </summary>
        protected void TM1SubsetDelete(string sDimName, string sHierarchyName, string sSubsetName, ref RenneNia.Error errorInfo, bool privateSubset = false)
        {
            try
            {
                // privateSubset is forwarded to _oDataNet unchanged.
                _oDataNet.TM1SubsetDelete(sDimName, sHierarchyName, sSubsetName, privateSubset);
            }
            catch (Exception e)
            {
                // Same opt-in capture rule as TM1SubsetReplace: a non-null errorInfo receives the
                // failure, and a null one lets it propagate.
                if (errorInfo != null)
                    errorInfo = new RenneNia.Error("", e.Message, e);
                else
                    throw e;
            }
        }

        ////// MANAGED //////

        private int TM1ValType(IntPtr hTM1Val)
        {
            // A zero hTM1Val returns 0 without calling native code.
            int iTM1ValType = 0;

            try
            {
                if ( hTM1Val != IntPtr.Zero )
                {
                    // The native result is narrowed with unchecked, so an out-of-range value wraps
                    // rather than throwing. Reading uses hConnectUser as the user handle.
                    unsafe { iTM1ValType = unchecked((int)_dllTM1ValType(hConnectUser.ToPointer(), hTM1Val.ToPointer())); }
                }
            }
            catch (Exception e)
            {
                // The wrapper carries the caught message in its text and passes on the caught
                // exception's InnerException.
                throw new Exception("Unable to get value type.   [" + e.Message + "]", e.InnerException);
            }
            return iTM1ValType;
        }

        /// <summary>
        /// Same zero-handle and unchecked-cast rules as TM1ValType, for the object-type query.
        /// </summary>
        private int TM1ValObjectType(IntPtr hTM1Val)
        {
            int   iTM1ValObjectType = 0;

            try
            {
                if (hTM1Val != IntPtr.Zero)
                {
                    unsafe {  iTM1ValObjectType = unchecked((int)_dllTM1ValObjectType(hConnectUser.ToPointer(), hTM1Val.ToPointer())); }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get object type.   [" + e.Message + "]", e.InnerException);
            }
            return iTM1ValObjectType;
        }

        /// <summary>
        /// Creates a boolean value in hPool; true is sent as 1 and false as 0.
        /// </summary>
        private IntPtr TM1ValBool( IntPtr hPool, bool bValue)
        {
            IntPtr hTM1Val = IntPtr.Zero;
            
            try
            {
                hTM1Val = _dllTM1ValBool(hPool, bValue ? (System.UInt16)1 : (System.UInt16)0);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create a boolean value.   [" + e.Message + "]", e.InnerException);
            }
            return hTM1Val;
        }

        /// <summary>
        /// Any nonzero native result reads as true, and a zero handle reads as false without a
        /// native call.
        /// </summary>
        private bool TM1ValBoolGet(IntPtr hTM1Val)
        {
            bool   bBool = false;
            UInt16 usBool = 0;

            try
            {
                if (hTM1Val != IntPtr.Zero)
                {
                    unsafe { usBool = unchecked((System.UInt16)_dllTM1ValBoolGet(hConnectUser.ToPointer(), hTM1Val.ToPointer())); }
                    if (usBool != 0) bBool = true;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get a boolean value.   [" + e.Message + "]", e.InnerException);
            }
            return bBool;
        }

        /// <summary>
        /// This index reader is used by all the type getters below; a zero handle yields 0.
        /// </summary>
        private int TM1ValIndexGet(IntPtr hTM1Val)
        {
            int iIndex = 0;

            try
            {
                if (hTM1Val != IntPtr.Zero)
                {
                    unsafe { iIndex = unchecked((int)_dllTM1ValIndexGet(hConnectUser.ToPointer(), hTM1Val.ToPointer())); }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get a index value.   [" + e.Message + "]", e.InnerException);
            }
            return iIndex;
        }

        /// <summary>
        /// Creates an index value in hPool and treats a zero handle from native code as failure.
        /// </summary>
        private IntPtr TM1ValIndex(IntPtr hPool, int iIndex)
        {
            IntPtr hIndex = IntPtr.Zero;

            try
            {
                unsafe
                {
                    hIndex = (IntPtr)_dllTM1ValIndex(hPool.ToPointer(), iIndex);
                    // This exception is thrown inside the try, so the catch rewraps it. The final
                    // message repeats the text, once bare and once in brackets, and has no inner
                    // exception because the first one had none.
                    if (hIndex == IntPtr.Zero)
                        throw new Exception("Unable to create an index.   Possibly out of memory.");
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create an index.   Possibly out of memory.   [" + e.Message + "]", e.InnerException);
            }
            return hIndex;
        }

        private IntPtr TM1ValReal(IntPtr hPool, string sValue)
        {
            return (TM1ValReal(hPool, Convert.ToDouble(sValue))) ;
        }

        private IntPtr TM1ValReal(IntPtr hPool, double dValue)
        {
            IntPtr hReal = IntPtr.Zero;

            try
            {
                hReal = _dllTM1ValReal(hPool, dValue);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create a numeric value.   [" + e.Message + "]", e.InnerException);
            }
            return hReal;
        }

        /// <summary>
        /// This reader passes hConnectUser and the handle as IntPtr values rather than raw
        /// pointers; a zero handle returns 0.
        /// </summary>
        private double TM1ValRealGet(IntPtr hTM1Val)
        {
            double dReal = 0;
            try
            {
                if (hTM1Val != IntPtr.Zero)
                {
                    dReal = _dllTM1ValRealGet(hConnectUser, hTM1Val);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get real value.   [" + e.Message + "]", e.InnerException);
            }
            return dReal;
        }

        /// <summary>
        /// Overloads without a pool use hConnectPool, and a size of 0 means the size is taken from
        /// the string.
        /// </summary>
        private IntPtr TM1ValString(string sString)
        {
            return (TM1ValString(hConnectPool, sString, 0));
        }

        private IntPtr TM1ValString(string sString, uint uiMaxSize)
        {
            return (TM1ValString(hConnectPool, sString, uiMaxSize));
        }

        private IntPtr TM1ValString(IntPtr hPool, string sString)
        {
            return (TM1ValString(hPool, sString, 0));
        }

        private IntPtr TM1ValString(IntPtr hPool, string sString, uint uiMaxSize)
        {
            IntPtr hString = IntPtr.Zero;

            try
            {

                // A null string is sent as an empty one, so the native call always receives text.
                if (sString == null) sString = "";
                // Size 0 becomes the character count plus one, leaving room for a terminator:
                // "Sales" gives 6, and an empty string gives 1.
                if (uiMaxSize == 0) uiMaxSize = unchecked((uint)(sString.Length + 1));

                unsafe
                {
                    // A zero handle from native code counts as failure and is rewrapped by the
                    // catch below, as in TM1ValIndex.
                    hString = (IntPtr)_dllTM1ValString(hPool.ToPointer(), sString, uiMaxSize);
                    if (hString == IntPtr.Zero)
                        throw new Exception("Unable to create a string.   Possibly out of memory.");
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create a string.   Possibly out of memory.   [" + e.Message + "]", e.InnerException);
            }
            return hString;
        }

        /// <summary>
        /// These are wide-character twins of the TM1ValString overloads, with the same hConnectPool
        /// and size-0 defaults.
        /// </summary>
        private IntPtr TM1ValStringW(string sString)
        {
            return (TM1ValStringW(hConnectPool, sString, 0));
        }

        private IntPtr TM1ValStringW(string sString, uint uiMaxSize)
        {
            return (TM1ValStringW(hConnectPool, sString, uiMaxSize));
        }

        private IntPtr TM1ValStringW(IntPtr hPool, string sString)
        {
            return (TM1ValStringW(hPool, sString, 0));
        }

        private IntPtr TM1ValStringW(IntPtr hPool, string sString, uint uiMaxSize)
        {
            IntPtr hString = IntPtr.Zero;

            try
            {

                // Same null and size rules as TM1ValString: null becomes empty, and size 0 becomes
                // Length + 1.
                if (sString == null) sString = "";
                if (uiMaxSize == 0) uiMaxSize = unchecked((uint)(sString.Length + 1));

                unsafe
                {
                    hString = (IntPtr)_dllTM1ValStringW(hPool.ToPointer(), sString, uiMaxSize);
                    if (hString == IntPtr.Zero)
                        throw new Exception("Unable to create a string.   Possibly out of memory.");
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create a string.   Possibly out of memory.   [" + e.Message + "]", e.InnerException);
            }
            return hString;
        }

        /// <summary>
        /// Builds an encrypted string value in hPool with the same null and size rules as the other
        /// string creators. A zero result is reported as failure.
        /// </summary>
        private IntPtr TM1ValStringEncryptW(IntPtr hPool, string sString, uint uiMaxSize)
        {
            IntPtr hString = IntPtr.Zero;

            try
            {

                if (sString == null) sString = "";
                if (uiMaxSize == 0) uiMaxSize = unchecked((uint)(sString.Length + 1));

                unsafe
                {
                    hString = (IntPtr)_dllTM1ValStringEncryptW(hPool.ToPointer(), sString, uiMaxSize);
                    if (hString == IntPtr.Zero)
                        throw new Exception("Unable to encrypt a string.   Possibly out of memory.");
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to encrypt a string.   Possibly out of memory.   [" + e.Message + "]", e.InnerException);
            }
            return hString;
        }

        private string TM1ValStringGet(IntPtr hTM1Val)
        {
            // The one-argument reader passes hConnectUser as the first native handle, through the
            // parameter named hPool.
            return TM1ValStringGet (hConnectUser, hTM1Val);
        }

        private string TM1ValStringGet(IntPtr hPool, IntPtr hTM1Val)
        {
            // A zero handle returns an empty string, never null.
            string sString = "";
            try
            {
                if (hTM1Val != IntPtr.Zero)
                {
                    // The returned pointer is read as single-byte text.
                    unsafe { sString = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(_dllTM1ValStringGet(hPool.ToPointer(), hTM1Val.ToPointer())); }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get a string value.   [" + e.Message + "]", e.InnerException);
            }
            return sString;
        }

        private string TM1ValStringGetW(IntPtr hTM1Val)
        {
            // Always reads through hConnectUser; a zero handle returns an empty string.
            string sString = "";
            try
            {
                if (hTM1Val != IntPtr.Zero)
                {
                    // The wide call's result is read as wide-character text.
                    unsafe { sString = System.Runtime.InteropServices.Marshal.PtrToStringUni(_dllTM1ValStringGetW(hConnectUser.ToPointer(), hTM1Val.ToPointer())); }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get a string value.   [" + e.Message + "]", e.InnerException);
            }
            return sString;
        }

        

        /// <summary>
        /// Creates an array of MaxSize slots by passing a buffer of MaxSize zero handles to the
        /// native call.
        /// </summary>
        private IntPtr TM1ValArray(IntPtr hPool, ulong MaxSize )
        {
            IntPtr hArray = IntPtr.Zero;
            IntPtr[] VArray = new IntPtr[ MaxSize];

            try
            {
                hArray = _dllTM1ValArray(hPool, VArray, MaxSize);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create a value array.   [" + e.Message + "]", e.InnerException);
            }

            return hArray;
        }

        /// <summary>
        /// The length comes from counting non-zero entries. The three-argument overload then copies
        /// that many entries from the start, so populated handles are expected first: [a, b, 0]
        /// gives a two-element array {a, b}. A null aValues returns a zero handle without a native
        /// call.
        /// </summary>
        private IntPtr TM1ValArray(IntPtr hPool, IntPtr[] aValues)
        {
            IntPtr hArray = IntPtr.Zero;

            ulong uPopulated = 0;

            try
            {
                if (aValues != null)
                {
                    for (int x = 0; x < aValues.Length; x++)
                    {
                        if (aValues[x] != IntPtr.Zero) uPopulated++;
                    }

                    hArray = TM1ValArray(hPool, aValues, uPopulated);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create a value array.   [" + e.Message + "]", e.InnerException);
            }

            return hArray;
        }

        /// <summary>
        /// Copies the first MaxSize entries of aValues into a fresh buffer. aValues must hold at
        /// least MaxSize entries, or the copy throws and the catch rewraps it. A null aValues
        /// returns zero.
        /// </summary>
        private IntPtr TM1ValArray(IntPtr hPool, IntPtr[] aValues, ulong MaxSize)
        {
            IntPtr hArray = IntPtr.Zero;
            IntPtr[] VArray = new IntPtr[ MaxSize ];

            try
            {
                if (aValues != null)
                {
                    for (int x = 0; x < (int)MaxSize; x++)
                    {
                        VArray[x] = aValues[x];
                    }
                    hArray = _dllTM1ValArray(hPool, VArray, MaxSize);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create a value array.   [" + e.Message + "]", e.InnerException);
            }

            return hArray;
        }

        /// <summary>
        /// Each element is turned into a string value in the same hPool, and the array length
        /// equals sList.Count.
        /// </summary>
        private IntPtr TM1ValArray(IntPtr hPool, ArrayList sList)    // Strings
        {
            IntPtr hArray = IntPtr.Zero;
            IntPtr[] aValues = new IntPtr[ sList.Count ];

            try
            {
                if (sList != null)
                {
                    int sLX = 0;
                    foreach ( String s in sList)
                    {
                        // An element that is not a string makes the foreach cast throw, and the
                        // catch below rewraps that exception.
                        aValues[ sLX++] = TM1ValString(hPool, s);
                    }
                    hArray = _dllTM1ValArray(hPool, aValues, (ulong)sList.Count);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create a value array.   [" + e.Message + "]", e.InnerException);
            }
            return hArray;
        }

        /// <summary>
        /// Index reads go through hConnectUser, and a zero array handle returns a zero value
        /// handle. This overload casts the int index to uint before the call.
        /// </summary>
        private IntPtr TM1ValArrayGet(IntPtr hArray, int iIndex)
        {
            IntPtr hValue = IntPtr.Zero;

            try
            {
                if (hArray != IntPtr.Zero)
                {
                    hValue = _dllTM1ValArrayGet(hConnectUser, hArray, (uint)iIndex);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get a value from an array.   [" + e.Message + "]", e.InnerException);
            }
            return hValue;
        }

        /// <summary>
        /// Same as the int overload, but takes the index already unsigned.
        /// </summary>
        private IntPtr TM1ValArrayGet(IntPtr hArray, uint uIndex)
        {
            IntPtr hValue = IntPtr.Zero;

            try
            {
                if (hArray != IntPtr.Zero)
                {
                    hValue = _dllTM1ValArrayGet(hConnectUser, hArray, uIndex);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get a value from an array.   [" + e.Message + "]", e.InnerException);
            }
            return hValue;
        }

        /// <summary>
        /// Stores hValue at iIndex and returns the handle the native call gives back. A zero array
        /// handle returns zero without a call.
        /// </summary>
        private IntPtr TM1ValArraySet(IntPtr hArray, IntPtr hValue, int iIndex)
        {
            IntPtr hValueOld = IntPtr.Zero;

            try
            {
                if (hArray != IntPtr.Zero)
                {
                    hValueOld = _dllTM1ValArraySet (hConnectUser, hArray, hValue, (uint)iIndex);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get a value from an array.   [" + e.Message + "]", e.InnerException);
            }
            return hValueOld;
        }

        /// <summary>
        /// Reads the array's maximum size through _dllTM1ValArrayMaxSize; a zero handle gives 0.
        /// </summary>
        private int TM1ValArrayMaxSize(IntPtr hArray)
        {
            int iSize = 0;

            try
            {
                if (hArray != IntPtr.Zero)
                {
                    iSize = _dllTM1ValArrayMaxSize(hConnectUser, hArray);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get the max size of an array.   [" + e.Message + "]", e.InnerException);
            }
            return iSize;
        }

        /// <summary>
        /// Reads the array's size through _dllTM1ValArraySize; a zero handle gives 0.
        /// </summary>
        private int TM1ValArraySize(IntPtr hArray)
        {
            int iSize = 0;

            try
            {
                if (hArray != IntPtr.Zero)
                {
                    iSize = _dllTM1ValArraySize(hConnectUser, hArray);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get the size of an array.   [" + e.Message + "]", e.InnerException);
            }
            return iSize;
        }

        /// <summary>
        /// Any nonzero native result means updatable, and a zero handle reads as not updatable.
        /// </summary>
        private bool TM1ValIsUpdatable(IntPtr hValue)
        {
            UInt16 usValue = 0;
            try
            {
                if (hValue != IntPtr.Zero)
                {
                    usValue = unchecked((System.UInt16)_dllTM1ValIsUpdatable(hConnectUser, hValue));
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to determine if value is updatable.   [" + e.Message + "]", e.InnerException);
            }
            return (usValue == 0 ? false : true);
        }

        /// <summary>
        /// Any nonzero native result means changed, and a zero handle reads as unchanged.
        /// </summary>
        private bool TM1ValIsChanged(IntPtr hValue)
        {
            UInt16 usValue = 0;
            try
            {
                if (hValue != IntPtr.Zero)
                {
                    usValue = unchecked((System.UInt16)_dllTM1ValIsChanged(hConnectUser, hValue));
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to determine if value is changed.   [" + e.Message + "]", e.InnerException);
            }
            return (usValue == 0 ? false : true);
        }

        /// <summary>
        /// Each getter from here on fetches a constant value handle from its native function and
        /// reads its index through TM1ValIndexGet. None adds a try of its own, and a zero handle
        /// gives 0.
        /// </summary>
        private int TM1CubeCellValueUndefined()
        {
            return TM1ValIndexGet(_dllTM1CubeCellValueUndefined());
        }

        private Int32 TM1TypeAttribute()
        {
            return TM1ValIndexGet(_dllTM1TypeAttribute ());
        }

        private Int32 TM1TypeAttributeAlias()
        {
            return TM1ValIndexGet(_dllTM1TypeAttributeAlias());
        }

        private Int32 TM1TypeAttributeNumeric()
        {
            return TM1ValIndexGet(_dllTM1TypeAttributeNumeric());
        }

        private Int32 TM1TypeAttributeString()
        {
            return TM1ValIndexGet(_dllTM1TypeAttributeString());
        }

        private Int32 TM1TypeBlob()
        {
            return TM1ValIndexGet(_dllTM1TypeBlob());
        }

        private Int32 TM1TypeChore()
        {
            return TM1ValIndexGet(_dllTM1TypeChore());
        }

        private Int32 TM1TypeClient()
        {
            return TM1ValIndexGet(_dllTM1TypeClient());
        }

        private Int32 TM1TypeConnection()
        {
            return TM1ValIndexGet(_dllTM1TypeConnection());
        }

        private Int32 TM1TypeCube()
        {
            return TM1ValIndexGet(_dllTM1TypeCube());
        }

        private Int32 TM1TypeDimension()
        {
            return TM1ValIndexGet(_dllTM1TypeDimension());
        }

        private Int32 TM1TypeElement()
        {
            return TM1ValIndexGet(_dllTM1TypeElement());
        }

        private Int32 TM1TypeElementConsolidated()
        {
            return TM1ValIndexGet(_dllTM1TypeElementConsolidated());
        }

        private Int32 TM1TypeElementSimple()
        {
            return TM1ValIndexGet(_dllTM1TypeElementSimple());
        }

        private Int32 TM1TypeElementString()
        {
            return TM1ValIndexGet(_dllTM1TypeElementString());
        }

        private Int32 TM1TypeGroup()
        {
            return TM1ValIndexGet(_dllTM1TypeGroup());
        }

        private Int32 TM1TypeODBO()
        {
            return TM1ValIndexGet(_dllTM1TypeODBO());
        }

        private Int32 TM1TypeODBORowset()
        {
            return TM1ValIndexGet(_dllTM1TypeODBORowset());
        }

        private Int32 TM1TypePerspective()
        {
            return TM1ValIndexGet(_dllTM1TypePerspective());
        }

        private Int32 TM1TypeProcess()
        {
            return TM1ValIndexGet(_dllTM1TypeProcess());
        }

        private Int32 TM1TypeQuery()
        {
            return TM1ValIndexGet(_dllTM1TypeQuery());
        }

        private Int32 TM1TypeReplication()
        {
            return TM1ValIndexGet(_dllTM1TypeReplication());
        }

        private Int32 TM1TypeRule()
        {
            return TM1ValIndexGet(_dllTM1TypeRule());
        }

        private Int32 TM1TypeRuleCalculation()
        {
            return TM1ValIndexGet(_dllTM1TypeRuleCalculation());
        }

        private Int32 TM1TypeRuleDrill()
        {
            return TM1ValIndexGet(_dllTM1TypeRuleDrill());
        }

        private Int32 TM1TypeSQLNotSupported()
        {
            return TM1ValIndexGet(_dllTM1TypeSQLNotSupported());
        }

        private Int32 TM1TypeSQLNumericColumn()
        {
            return TM1ValIndexGet(_dllTM1TypeSQLNumericColumn());
        }

        private Int32 TM1TypeSQLStringColumn()
        {
            return TM1ValIndexGet(_dllTM1TypeSQLStringColumn());
        }

        private Int32 TM1TypeSQLTable()
        {
            return TM1ValIndexGet(_dllTM1TypeSQLTable());
        }

        private Int32 TM1TypeServer()
        {
            return TM1ValIndexGet(_dllTM1TypeServer());
        }

        private Int32 TM1TypeSubset()
        {
            return TM1ValIndexGet(_dllTM1TypeSubset());
        }

        private Int32 TM1TypeSystem()
        {
            return TM1ValIndexGet(_dllTM1TypeSystem());
        }

        private Int32 TM1TypeText()
        {
            return TM1ValIndexGet(_dllTM1TypeText());
        }

        private Int32 TM1TypeVariableNumeric()
        {
            return TM1ValIndexGet(_dllTM1TypeVariableNumeric());
        }

        private Int32 TM1TypeVariableString()
        {
            return TM1ValIndexGet(_dllTM1TypeVariableString());
        }

        private Int32 TM1TypeView()
        {
            return TM1ValIndexGet(_dllTM1TypeView());
        }

        /// <summary>
        /// The entry-type constants follow the same pattern as the object-type getters above.
        /// </summary>
        private Int32 TM1EntryTypeBlob()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeBlob());
        }

        private Int32 TM1EntryTypeChore()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeChore());
        }

        private Int32 TM1EntryTypeCube()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeCube());
        }

        private Int32 TM1EntryTypeDimension()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeDimension());
        }

        private Int32 TM1EntryTypeExternal()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeExternal());
        }

        private Int32 TM1EntryTypeFolder()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeFolder());
        }

        private Int32 TM1EntryTypeFolderReference()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeFolderReference());
        }

        private Int32 TM1EntryTypeProcess()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeProcess());
        }

        private Int32 TM1EntryTypeSubset()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeSubset());
        }

        private Int32 TM1EntryTypeView()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeView());
        }

        /// <summary>
        /// Reads an entry's type in two steps. It fetches the property named by _dllTM1EntryType()
        /// through TM1ObjectPropertyGet, then reads that property's index.
        /// </summary>
        private int TM1EntryType(IntPtr hPool, IntPtr hEntry)
        {
            int iValue = 0;

            try
            {
                IntPtr hValue = TM1ObjectPropertyGet (hPool, hEntry, _dllTM1EntryType());

                // TM1ValIndexGet returns 0 when the property handle is zero.
                iValue = TM1ValIndexGet(hValue);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get the entry type.    [" + e.Message + "]", e.InnerException);
            }
            return iValue;
        }

        /// <summary>
        /// Passes the rowset, row range and column array handles straight to the native call and
        /// returns its array handle without checking it.
        /// </summary>
        private IntPtr TM1OLEDBRowsetGetData(IntPtr hPool, IntPtr hRowset, IntPtr hStartRow, IntPtr hEndRow, IntPtr  hColsArray)
        {
            IntPtr hArray = IntPtr.Zero;

            try
            {
                hArray = _dllTM1OLEDBRowsetGetData(hPool, hRowset, hStartRow, hEndRow, hColsArray );
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get the rowset data.    [" + e.Message + "]", e.InnerException);
            }
            return hArray;
        }

        // TM1RDBMS_API void *TM1OLEDBRowsetGet(void *pPool, void *hParent, const NVALD *hRowsetType, const NVALD *hRestrictionsArray);

        private IntPtr TM1OLEDBRowsetGet(IntPtr hPool, IntPtr hParent, IntPtr hRowsetType, IntPtr hRestrictionsArray)
        {
            // Returns the native rowset handle as given by _dllTM1OLEDBRowsetGet.
            IntPtr hRowset = IntPtr.Zero;

            try
            {
                hRowset = _dllTM1OLEDBRowsetGet(hPool, hParent, hRowsetType, hRestrictionsArray);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get the rowset.    [" + e.Message + "]", e.InnerException);
            }
            return hRowset;
        }

        // TM1DB_API void *TM1ViewCreateByExpression(void *pPool, TM1Connection *pConnection, const TM1Value *hExpression);

        private IntPtr TM1ViewCreateByMDX(IntPtr hPool, string MDXExpression)
        {
            // The MDX text is allocated in hConnectPool by the one-argument TM1ValString, not in
            // hPool, and the view is created against hServer.
            IntPtr hView = IntPtr.Zero;

            try
            {
                hView = _dllTM1ViewCreateByExpression(hPool, hServer, TM1ValString(MDXExpression)); 
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get create the MDX view.    [" + e.Message + "]", e.InnerException);
            }
            return hView;
        }

        private IntPtr TM1ViewArrayConstruct(IntPtr hPool, IntPtr hView)
        {
            IntPtr hResults = IntPtr.Zero;

            try
            {
                // Builds the view's result array in hPool; the count and axis readers below work
                // on the returned handle.
                hResults = _dllTM1ViewArrayConstruct(hPool, hView);
            }
            catch ( Exception e )
            {
                throw new Exception ("Unable to construct the view.    [" + e.Message + "]", e.InnerException);
            }
            return hResults;
        }

        // TM1DB_API NVALD *TM1ViewArrayDestroy(void *pPool, void *pView);

        private IntPtr TM1ViewArrayDestroy(IntPtr hPool, IntPtr hView)
        {
            // Releases the view array through native code and returns whatever handle that call
            // gives back.
            IntPtr hResults = IntPtr.Zero;

            try
            {
                hResults = _dllTM1ViewArrayDestroy(hPool, hView);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to destroy the view.    [" + e.Message + "]", e.InnerException);
            }
            return hResults;
        }

        // TM1DB_API NVALD *TM1ViewArrayAxisIndexGet(void *pPool, void *pView, NVALD *hViewAxisIndex);

        private IntPtr TM1ViewArrayAxisIndexGet(IntPtr hPool, IntPtr hView, int iIndex)
        {
            IntPtr hResult = IntPtr.Zero;

            try
            {
                // The axis number is first turned into an index value in the same pool. A failure
                // to create it is already wrapped once when this catch wraps it again.
                hResult = _dllTM1ViewArrayAxisIndexGet(hPool, hView, TM1ValIndex (hPool, iIndex));
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get number of axes in a view.    [" + e.Message + "]", e.InnerException);
            }

            return hResult;
        }

        // TM1DB_API NVALD *TM1ViewArrayAxisNof(void *pPool, void *pView);



        private int TM1ViewArrayAxesCount(IntPtr hPool, IntPtr hView)
        {
            IntPtr  hResults = IntPtr.Zero;
            int     iAxes = 0;

            try
            {
                hResults = _dllTM1ViewArrayAxesNof (hPool, hView);
                // An error handle yields 0 axes instead of an exception, so 0 may mean either no
                // axes or a failed call.
                if (!TM1IsError(hResults))
                    iAxes = TM1ValIndexGet(hResults);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get number of axes in a view.    [" + e.Message + "]", e.InnerException);
            }
            return iAxes;
        }



        private int TM1ViewArrayColumnCount(IntPtr hPool, IntPtr hView)
        {
            IntPtr hResults = IntPtr.Zero;
            int iAxes = 0;

            try
            {
                // Same error-to-zero rule as the axis count, for columns.
                hResults = _dllTM1ViewArrayColumnsNof(hPool, hView);
                if (!TM1IsError(hResults))
                    iAxes = TM1ValIndexGet(hResults);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get number of columns in a view.    [" + e.Message + "]", e.InnerException);
            }
            return iAxes;
        }

        private int TM1ViewArrayRowCount(IntPtr hPool, IntPtr hView)
        {
            IntPtr hResults = IntPtr.Zero;
            int iAxes = 0;

            try
            {
                // Same error-to-zero rule as the axis count, for rows.
                hResults = _dllTM1ViewArrayRowsNof(hPool, hView);
                if (!TM1IsError(hResults))
                    iAxes = TM1ValIndexGet(hResults);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get number of rows in a view.    [" + e.Message + "]", e.InnerException);
            }
            return iAxes;
        }

    }
}
