using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using ESObjects;
using System.Runtime.InteropServices;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {

        //--------------------------------------------------------
        // *****  Subset Retrieval
        //--------------------------------------------------------
        #region  Subsets

        // Get a Subset from Drills

        ///-----------------------------------------------------------------------------
        /// <summary>
        ///     Drills down from the specified member. Breaking Hierarchy will not cause the
        ///     consuming parent member ID's to show consolidated members
        ///     in the drill path as the members are drilled.
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="HierarchyName"></param>
        /// <param name="MemberID"></param>
        /// <returns></returns>
        ///-----------------------------------------------------------------------------
        public ESSubset TM1MemberDrill(string DimName, string HierarchyName, string MemberID, bool BreakHierarchy, string Sort,
            string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            // Define the MDX for the Drill
            string mdx = "{" + $"Hierarchize( {{TM1DrillDownMember( {{ [{ DimName }].[{ MemberID }] }}, All, Recursive )}})" + "}";

            // Populate the Required ESSSubsetDefn Element for the path we already have.
            ESSubsetDefn esSubsetTM1 = new ESSubsetDefn()
            {
                MDX = mdx,
                SortDirectionString = Sort,
                HierarchyName = HierarchyName,
                BreakHierarchy = BreakHierarchy,
                Attributes = new System.Collections.Generic.List<ESAttributeDefn>()
                {
                    new ESAttributeDefn() { Name = AttrName1 },
                    new ESAttributeDefn() { Name = AttrName2 },
                    new ESAttributeDefn() { Name = AttrName3 },
                    new ESAttributeDefn() { Name = AttrName4 },
                    new ESAttributeDefn() { Name = AttrName5 }
                }
            };

            // Make the Subset, including Members and/or Attributes, as specified.
            return TM1SubsetByDefn<ESObjects.ESSubsetDefn>(esSubsetTM1, false, false);
        }

        // Get a Subset from Drills Wit

        ///-----------------------------------------------------------------------------
        /// <summary>
        ///     Gets The Children of the specified member.  For example the child Accounts
        ///     within an Account member.  The Level of each member retrieved will have
        ///     a 1 greater level, and will not be Consolidated.
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="HierarchyName"></param>
        /// <param name="MemberID"></param>
        /// <returns></returns>
        ///-----------------------------------------------------------------------------
        public ESSubset TM1MemberChildren(string DimName, string HierarchyName, string MemberID, string Sort,
            string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            // Define the MDX for the Drill
            string mdx = "{ [" + DimName + "].[" + MemberID + "].children }";

            // Populate the Required ESSSubsetDefn Element for the path we already have.
            ESSubsetDefn esSubsetTM1 = new ESSubsetDefn()
            {
                MDX = mdx,
                SortDirectionString = Sort,
                HierarchyName = HierarchyName,
                Attributes = new System.Collections.Generic.List<ESAttributeDefn>()
                {
                    new ESAttributeDefn() { Name = AttrName1 },
                    new ESAttributeDefn() { Name = AttrName2 },
                    new ESAttributeDefn() { Name = AttrName3 },
                    new ESAttributeDefn() { Name = AttrName4 },
                    new ESAttributeDefn() { Name = AttrName5 }
                }
            };

            // Make the Subset, including Members and/or Attributes, as specified.
            return TM1SubsetByDefn<ESObjects.ESSubsetDefn>(esSubsetTM1, false, false);
        }

        ///-----------------------------------------------------------------------------
        /// <summary>
        ///     Gets a member specified by dimension, hierarchy and member id.
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="HierarchyName"></param>
        /// <param name="MemberID"></param>
        /// <returns></returns>
        ///-----------------------------------------------------------------------------
        public ESMember TM1Member(string DimName, string HierarchyName, string MemberID,
            string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {

            // Define the MDX for the Drill
            string mdx = "{ [" + DimName + "].[" + MemberID + "] }";

            // Populate the Required ESSSubsetDefn Element for the path we already have.
            ESSubsetDefn esSubsetTM1 = new ESSubsetDefn()
            {
                MDX = mdx,
                Name = DimName,     // Required for OData
                HierarchyName = HierarchyName,
                Attributes = new System.Collections.Generic.List<ESAttributeDefn>()
                {
                    new ESAttributeDefn() { Name = AttrName1 },
                    new ESAttributeDefn() { Name = AttrName2 },
                    new ESAttributeDefn() { Name = AttrName3 },
                    new ESAttributeDefn() { Name = AttrName4 },
                    new ESAttributeDefn() { Name = AttrName5 },
                    new ESAttributeDefn() { Name = "MemberLevel" }, // Required for OData
                    new ESAttributeDefn() { Name = "MemberType" }   // Required for OData
                }
            };

            // The MDX names a single member, so a found member is the first entry; a null Members
            // list means it was not found and null is returned.
            ESSubset memberSubset = TM1SubsetByDefn<ESSubsetDefn>(esSubsetTM1, false, false);
            // Get the Member, which if found, is in the first position.
            if (memberSubset.Members != null)
                return memberSubset.Members[0];
            else
                return null;

        }

        #endregion

        //--------------------------------------------------------
        // *****  Hierarchy Population
        //--------------------------------------------------------
        #region  Hierarchy Population

        // This routine assumes a sub subset was formed with members of interest.
        // The sub subset is created by tm1MemberDrill, tm1MemberChildren, or tm1MemberParents.
        // The sub subset will very likely not include all the members to display for the cube
        // in the dimension, since Privates must also be shown.
        // Based on this:
        // 	If the sub subset is all consolidations, the picklist will be populated with selected parents where rekeyed
        //		to show the consolidated member who prodived the rekeying.  Hence, the parent ID value passed in 1st
        //		will probapy eq the parent's ID. ( By AskTM1.)
        // 	If the sub subset is not all consolidations, then this routine assumes selected privates to be the children
        //		of the interesting parents passed in 2nd.  Any child found will be rekeyed to the consolidation (by
        //		AskTM1.)
        protected void TM1HierarchyAttributesPopulate(ESObjects.ESMember esMember, ESObjects.ESDimensionDefn esDimDefn,
            IntPtr hWorkPool, IntPtr hAttrPool, IntPtr hHierParentPool, int parentCount, ref int nAttrPoolIdx, ref int nHierParentPoolIdx)
        {
            // Add any attributes if they are specified in the Attributes collection, and
            // we are asked to include them.
            if (esDimDefn.IncludeAttributesInHierarchy && esDimDefn.Attributes != null)
            {
                // Be ready to accept attribute values.
                esMember.Attributes = new List<ESAttribute>();

                foreach (ESAttributeDefn attrDefn in esDimDefn.Attributes)
                {
                    // A new attribute is created for each definition, so every defined attribute
                    // appears on the member, in definition order.
                    ESObjects.ESAttribute esTM1Attr = new ESObjects.ESAttribute();

                    // Handling parentId differently than all other atttributes.
                    if (attrDefn.Name.ToLower() == "parentid")
                    {
                        esTM1Attr.Name = attrDefn.Name;
                        if (hHierParentPool != IntPtr.Zero)
                        {
                            IntPtr hAttrPoolMaxDrillPath = IntPtr.Zero;
                            // Each call reads parentCount slots and leaves nHierParentPoolIdx past
                            // them, so the next member's call starts at its own block. For
                            // example, with parentCount 3 and the index at 6, this reads slots 6
                            // to 8 and leaves the index at 9.
                            for (int iPathItems = 0; iPathItems < parentCount; iPathItems++)
                            {
                                string sAttr = "";
                                hAttrPoolMaxDrillPath = TM1ValPoolGet(hHierParentPool, nHierParentPoolIdx++);
                                if (hAttrPoolMaxDrillPath != IntPtr.Zero)
                                    sAttr += TM1ValStringGet(hAttrPoolMaxDrillPath);
                                // Value is overwritten on every pass, so after the loop it holds
                                // the string from the last slot read. An empty or missing slot
                                // gives "".
                                esTM1Attr.Value = sAttr;
                            }
                        }
                    }
                    else
                    {
                        // The value is read at the current index before any advance. The index is
                        // shared with later members through the ref parameter.
                        int idx = nAttrPoolIdx;
                        TM1AttributeValueGet(esTM1Attr, attrDefn.Name, hAttrPool, idx);
                        // The attribute pool index advances only for a member with an ID and for
                        // attributes other than memberdepth. A memberdepth value, or any value for
                        // a member without an ID, does not use up a pool slot.
                        if (!string.IsNullOrEmpty(esMember.ID) && attrDefn.Name.ToLower() != "memberdepth")
                            nAttrPoolIdx = nAttrPoolIdx + 1;
                    }

                    // Attributes never hold a null value, so consumers can read Value without a
                    // null check.
                    if (esTM1Attr.Value == null) esTM1Attr.Value = "";
                    esMember.Attributes.Add(esTM1Attr);
                }
            }
        }

        ///-----------------------------------------------------------------------------
        /// <summary>
        /// Fill with as many empties as we are missing, to the left or right, as
        /// desired.  Meant for use when drilling, using defauilt attributes or those
        /// that might be specified.  Level 0 is leftmost.
        /// </summary>
        /// <param name="esMember"></param>
        /// <param name="hierarchyList"></param>
        /// <param name="esDimDefn"></param>
        /// <param name="dimensionDepth"></param>
        ///-----------------------------------------------------------------------------
        public void TM1HierarchyFillGaps(ESObjects.ESMember esMember, System.Collections.Generic.List<ESObjects.ESMember> hierarchyList,
            ESObjects.ESDimensionDefn esDimDefn, int dimensionDepth)
        {
            // Leave if nothing to do.
            if (hierarchyList == null) return;

            // Add this to the hierarchy list if the property is set to do so.
            if (esDimDefn.IncludeMemberInHierarchy)
                hierarchyList.Add(esMember);

            // Pad out the hierarchy if we are asked to.
            if ((dimensionDepth - hierarchyList.Count) > 0)
            {
                // Decide were to insert the padding.
                int insertAt = esDimDefn.FillGapsRToL ? 0 : hierarchyList.Count;

                // Create what we will insert.
                ESObjects.ESMember newGap = new ESObjects.ESMember() { Name = "", ID = "" };
                // This starts as an empty list, so a gap always has a non-null Attributes
                // collection, even when no attribute definitions apply.
                newGap.Attributes = new List<ESAttribute>();

                // Determine if we use the current consolidation, or define new attributes.
                if (hierarchyList.Count > 0 && esDimDefn.FillGapsInHierarchy)
                {
                    // Use the last one to fill any gaps since we are defaulting to left to right.
                    ESObjects.ESMember esMemberSrc = null;
                    // When filling right to left, the gap copies the first (leftmost) entry;
                    // otherwise it copies the last entry. Assigning Attributes shares the source's
                    // list reference, so the gap and its source hold the same list.
                    if (esDimDefn.FillGapsRToL)
                        esMemberSrc = hierarchyList.First<ESObjects.ESMember>();
                    else
                        esMemberSrc = hierarchyList.Last<ESObjects.ESMember>();
                    newGap.Name = esMemberSrc.Name;
                    newGap.ID = esMemberSrc.ID;
                    newGap.Attributes = esMemberSrc.Attributes;
                }
                else
                {
                    // Add any attributes if they are specified in the Attributes collection, and
                    // we are asked to include them.
                    if (esDimDefn.IncludeAttributesInHierarchy && esDimDefn.Attributes != null)
                    {
                        // Add attribute info for each provided.
                        foreach (ESAttributeDefn attrDefn in esDimDefn.Attributes)
                            newGap.Attributes.Add(new ESAttribute() { Name = attrDefn.Name, Value = "" });
                    }
                }

                // The same newGap instance is inserted until the count reaches dimensionDepth. For
                // example, with depth 5 and 2 entries, it is inserted 3 times. insertAt stays
                // fixed, so all gaps end up together at the front, or after the original entries.
                while ((dimensionDepth - hierarchyList.Count) > 0)
                {
                    // Every gap is the same object, so changing one gap changes all of them.
                    hierarchyList.Insert(insertAt, newGap);
                }

            }

        }

        #endregion

        #region Exception Utilities

        /// <summary>
        /// Returns "" for null. A message taken from an ESError is used only when the exception is
        /// exactly a RuntimeWrappedException; otherwise the exception's own Message is used.
        /// </summary>
        public static string GetUnwrappedMessageText(Exception ex)
        {
            // Be sure the value was provided.
            String exceptionMessage = "";
            if (ex == null)
                return exceptionMessage;

            // If this is a wrapped exception, see if it is a TM1 error.
            if (ex.GetType() == typeof(RuntimeWrappedException))
            {
                RuntimeWrappedException rwEx = ((RuntimeWrappedException)ex);

                // The check is an exact type match, so a subclass of ESError does not qualify and
                // falls back to ex.Message.
                if (rwEx.WrappedException != null && rwEx.WrappedException.GetType() == typeof(ESError))
                {
                    ESError esTm1Err = (ESError)rwEx.WrappedException;
                    exceptionMessage = esTm1Err.Message;
                    // Details are appended on a new line only when present. For example, Message
                    // "Bad" with Details "X" gives "Bad\nX".
                    if (!String.IsNullOrEmpty(esTm1Err.Details))
                        exceptionMessage += "\n" + esTm1Err.Details;
                }
            }

            // This also applies when the ESError message was empty, so the result is never empty
            // unless ex.Message is.
            if (String.IsNullOrEmpty(exceptionMessage))
                // Just get the message from the exception.
                exceptionMessage = ex.Message;

            return exceptionMessage;
        }

        ///-----------------------------------------------------------------------------
        /// <summary>
        ///     Recursive method returns the specified exception message, including the
        ///     messages from any inner exceptions.
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        ///-----------------------------------------------------------------------------
        public static string GeExceptionMessageRecurse(Exception ex, string prefix = "", bool includeStackTrace = false)
        {
            if (ex == null)
                return "";

            string message;

            // The prefix is put in front of each exception's text at every level of the chain.
            message = prefix + GetUnwrappedMessageText(ex);

            // The stack trace is included only for this call's exception. The recursive call
            // passes the prefix but not includeStackTrace, so inner levels never show stack
            // traces.
            if (includeStackTrace && !string.IsNullOrEmpty(ex.StackTrace))
                message += System.Environment.NewLine + "StackTrace = " + ex.StackTrace;

            // Recurse and get the inner messages.
            if (ex.InnerException != null)
                message += System.Environment.NewLine + GeExceptionMessageRecurse(ex.InnerException, prefix);

            return message;
        }

        /// <summary>
        /// This is a convenience overload that discards the inner-message text.
        /// </summary>
        public static string GetExceptionMessage(Exception ex)
        {
            string innerExceptionMessage;
            return GetExceptionMessage(ex, out innerExceptionMessage);
        }

        public static string GetExceptionMessage(Exception ex, out string innerExceptionMessage)
        {
            innerExceptionMessage = "";

            if (ex == null)
                return "";

            // Get the top level unwrapped message
            String exceptionMessage = GetUnwrappedMessageText(ex);

            // Recurse and get the inner messages.
            String innerExceptionMsgs = TM1APINetManager.GeExceptionMessageRecurse(ex.InnerException);
            // The "Error Details:" block, preceded by a blank line, is added only when there is
            // inner text.
            if (!String.IsNullOrEmpty(innerExceptionMsgs))
                exceptionMessage += System.Environment.NewLine + System.Environment.NewLine
                    + "Error Details:" + System.Environment.NewLine + innerExceptionMsgs;

            innerExceptionMessage = innerExceptionMsgs;

            return exceptionMessage;
        }

        #endregion

        #region Error Handling

        private Boolean TM1IsError(IntPtr hTM1Val)
        {
            int type = 0;

            // A zero handle is treated as not an error.
            if (hTM1Val == IntPtr.Zero)
                return false;

            type = TM1ValType(hTM1Val);
            if (type == TM1ValTypeError())
                return true;

            return false;
        }


        /// <summary>
        /// Returns an exception with the given details.  If Throw Error = True, the
        /// exception will be thrown.
        /// </summary>
        /// <param name="Message"></param>
        /// <param name="ThrowError"></param>
        /// <returns></returns>
        private Exception TM1ErrorException(string Message, Boolean ThrowError)
        {
            Exception ex = new Exception(Message);
            // When ThrowError is false, the exception is returned unthrown for the caller to
            // decide what to do.
            if (ThrowError) throw ex;
            return ex;
        }

        private Exception TM1ErrorException(string Message, Boolean ThrowError, Exception InnerException)
        {
            Exception ex = new Exception(Message, InnerException);

            // These keys are added only when absent. The loop below then copies every key from the
            // inner exception's Data, so an inner exception's own TM1ErrorMessage or StackTrace
            // entry overwrites these values.
            if (!ex.Data.Contains("TM1ErrorMessage"))
                ex.Data.Add("TM1ErrorMessage", InnerException.Message);
            if (!ex.Data.Contains("StackTrace"))
                ex.Data.Add("StackTrace", InnerException.StackTrace);

            // Copy out any other data items.
            if (InnerException.Data != null)
            {
                foreach (string key in InnerException.Data.Keys)
                {
                    // On a duplicate key, the inner exception's value wins.
                    if (ex.Data.Contains(key))
                        ex.Data[key] = InnerException.Data[key];
                    else
                        ex.Data.Add(key, InnerException.Data[key]);
                }
            }

            if (ThrowError) throw ex;
            return ex;
        }

        /// <summary>
        /// See if TM1 returned an error.  If an error was found the proper null ref
        /// Exception will be returned.  Otherwise null ref will be returned, indicating
        /// that no error occurred.
        /// </summary>
        /// <param name="hTM1Val"></param>
        /// <param name="ThrowError"></param>
        /// <param name="Message"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        private Exception TM1ErrorCheck(IntPtr hTM1Val, Boolean ThrowError, string Message)
        {
            int iType = 0;

            // No pointer, no error to check .
            if (hTM1Val == System.IntPtr.Zero)
                return null;

            // Only error-typed values produce an exception. Any other value type returns null,
            // which means "no error".
            iType = TM1ValType(hTM1Val);
            if (iType == TM1ValTypeError())
            {
                Exception ex = new Exception(Message);
                // The native error code and string are attached in Data so callers can read them
                // without parsing the message.
                if (!ex.Data.Contains("TM1ErrorCode"))
                    ex.Data.Add("TM1ErrorCode", TM1ValErrorCode(hTM1Val));
                if (!ex.Data.Contains("TM1ErrorMessage"))
                    ex.Data.Add("TM1ErrorMessage", TM1ValErrorString(hTM1Val));
                if (ThrowError) throw ex;
                return ex;
            }
            else
                return null;
        }

        ///-----------------------------------------------------------------------------
        /// <summary>
        /// Managed wrapper for TM1ValErrorCode
        /// </summary>
        /// <param name="hTM1Val"></param>
        /// <returns></returns>
        ///-----------------------------------------------------------------------------
        private unsafe ulong TM1ValErrorCode(IntPtr hTM1Val)
        {
            ulong errCode = 0;
            try
            {
                if (hTM1Val != IntPtr.Zero)
                {
                    // The native error-code call is made only for error-typed values; any other
                    // value yields 0.
                    if (TM1IsError(hTM1Val))
                        errCode = _dllTM1ValErrorCode(hConnectUser.ToPointer(), hTM1Val.ToPointer());
                    else
                        errCode = 0;
                }
            }
            catch (Exception ex)
            {
                // The new exception embeds ex.Message in its text but carries ex.InnerException,
                // not ex itself, as its inner exception.
                throw new Exception("Unable to get the error code.   [" + ex.Message + "]", ex.InnerException);
            }

            return errCode;
        }

        ///-----------------------------------------------------------------------------
        /// <summary>
        /// Managed wrapper for TM1ValErrorString
        /// </summary>
        /// <param name="hTM1Val"></param>
        /// <returns></returns>
        ///-----------------------------------------------------------------------------
        private unsafe string TM1ValErrorString(IntPtr hTM1Val)
        {
            string strError = "";

            try
            {
                if (hTM1Val != IntPtr.Zero)
                {
                    // The native string is read as ANSI.
                    strError = Marshal.PtrToStringAnsi(_dllTM1ValErrorString(hConnectUser.ToPointer(), hTM1Val.ToPointer()));
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the error string value.   [" + ex.Message + "]", ex.InnerException);
            }

            return strError;
        }
        #endregion

        private IntPtr TM1FolderEntryAdd(IntPtr hPool, IntPtr hParent, IntPtr hEntryName, IntPtr hValue, IntPtr hURL)
        {
            IntPtr hFolder = IntPtr.Zero;
            try
            {
                hFolder = _dllTM1FolderEntryAdd(hPool, hParent, hEntryName, hValue, hURL);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a folder entry.    [" + ex.Message + "]", ex.InnerException);
            }
            return hFolder;
        }

        private IntPtr TM1EntryPublishUrl()
        {
            IntPtr hApp = IntPtr.Zero;
            try
            {
                hApp = _dllTM1EntryPublishUrl();
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a value pool.   [" + ex.Message + "]", ex.InnerException);
            }
            return hApp;
        }

        //--------------------------------------------------------
        // *****  Application Browser
        //--------------------------------------------------------

        /// <summary>
        /// Browse the filesystem and recusively return all entries.  Ordering is
        /// by folder first and then alphabetically by name.
        /// </summary>
        public List<ESObjects.ESApplication> TM1ServerApplications()
        {
            // Get all the applications wrapped in their folders.
            return TM1ApplicationEntries();
        }

        /// <summary>
        /// Browse the filesystem and recusively return all entries.  Ordering is
        /// by folder first and then alphabetically by name.
        /// </summary>
        public List<ESObjects.ESApplication> TM1ApplicationEntries()
        {
            // Use the OData browser if we are using OData.
            if (_use_OData)
                return _oDataNet.TM1ServerApplications();

            // We are using the API - Make the API call.
            IntPtr hPool = IntPtr.Zero;
            IntPtr hChild = IntPtr.Zero;
            System.Collections.Generic.List<ESObjects.ESApplication> esApplications = new List<ESObjects.ESApplication>();

            IntPtr hServerFolder = IntPtr.Zero;

            try
            {

                // The pool is created inside try so the finally block always destroys it, even if
                // browsing throws partway through.
                hPool = TM1ValPoolCreate();

                hServerFolder = TM1ObjectPropertyGet(hPool, hServer, TM1ServerFolder());

                // Cycle the application folder, getting all the application handles.
                int entryCount = TM1ObjectListCountGet(hPool, hServerFolder, TM1FolderEntries());
                // Folder list indices are 1-based, so the loop runs from 1 to entryCount
                // inclusive.
                for (int index = 1; index <= entryCount; index++)
                {
                    hChild = TM1ObjectListHandleByIndexGet(hPool, hServerFolder, TM1FolderEntries(), index);
                    ESObjects.ESApplication esApp = new ESObjects.ESApplication();
                    esApplications.Add(esApp);
                    // The entry is added to the result before it is populated, so the list order
                    // matches the folder's index order.
                    PopulateItemObject(hPool, esApp, hChild);

                    // If it is a folder, drill through it to get the entries.
                    if (TM1EntryType(hPool, hChild) == TM1EntryTypeFolder())
                        TM1ApplicationEntriesRecurse(hPool, esApp, hChild);
                }
            }
            finally
            {
                // Always destroy the pool we created.
                TM1ValPoolDestroy(hPool);
            }

            return esApplications;
        }

        /// <summary>
        /// Recusive call.  Loops though a subfolder, getting entries and then calling this
        /// method again if an appication is actually a folder.
        /// </summary>
        /// <param name="hWorkPool"></param>
        /// <param name="parentApp"></param>
        /// <param name="hParentFolder"></param>
        protected void TM1ApplicationEntriesRecurse(IntPtr hWorkPool, ESObjects.ESApplication parentApp, IntPtr hParentFolder)
        {
            IntPtr hAttrPool = IntPtr.Zero;
            IntPtr hAttr = IntPtr.Zero;
            IntPtr hItem = IntPtr.Zero;
            IntPtr hObj = IntPtr.Zero;

            int entryCount = TM1ObjectListCountGet(hWorkPool, hParentFolder, TM1FolderEntries());
            parentApp.Children = new System.Collections.Generic.List<ESObjects.ESApplication>();

            // Cycle the folder entries we were given..
            for (int index = 0; index < entryCount; index++)
            {
                ESObjects.ESApplication esAppChild = new ESObjects.ESApplication();
                parentApp.Children.Add(esAppChild);
                // A child's path is the parent's path plus the parent's name, joined with a
                // backslash. For example, parent TM1Path "A" and Name "B" give "A\B". A parent
                // with an empty path gives just "B".
                string path = parentApp.TM1Path;
                if (!String.IsNullOrEmpty(path))
                    path += @"\";
                path += parentApp.Name;
                esAppChild.TM1Path = path;

                // Index is 1 based for list items.
                hItem = TM1ObjectListHandleByIndexGet(hWorkPool, hParentFolder, TM1FolderEntries(), index + 1);
                PopulateItemObject(hWorkPool, esAppChild, hItem);

                // Is this actually a folder/ If so, drill into this new folder.
                if (TM1EntryType(hWorkPool, hItem) == TM1EntryTypeFolder())
                    TM1ApplicationEntriesRecurse(hWorkPool, esAppChild, hItem);
            }
        }

        /// <summary>
        /// Populates an application objects, with values from a TM1 object.  Note that
        /// the URL is also set if an application is an EXTR.
        /// </summary>
        /// <param name="hWorkPool"></param>
        /// <param name="esAppItem"></param>
        /// <param name="hItem"></param>
        protected void PopulateItemObject(IntPtr hWorkPool, ESApplication esAppItem, IntPtr hItem)
        {
            IntPtr hURL = TM1ObjectPropertyGet(hWorkPool, hItem, TM1EntryReference());
            esAppItem.URL = TM1ValStringGet(hURL);
            int objType = TM1EntryType(hWorkPool, hItem);
            if (objType == TM1EntryTypeBlob()) esAppItem.ApplicationTypeEnum = ESObjects.ESApplicationType.TM1BinaryDocument;
            else if (objType == TM1EntryTypeChore()) esAppItem.ApplicationTypeEnum = ESObjects.ESApplicationType.TM1Chore;
            else if (objType == TM1EntryTypeCube()) esAppItem.ApplicationTypeEnum = ESObjects.ESApplicationType.TM1Cube;
            else if (objType == TM1EntryTypeDimension()) esAppItem.ApplicationTypeEnum = ESObjects.ESApplicationType.TM1Dimension;
            else if (objType == TM1EntryTypeExternal())
            {
                // We need to indentify URL's by the URL, since the type is the same as it is
                // for a local document.
                if (string.IsNullOrEmpty(esAppItem.URL) || (!esAppItem.URL.ToLower().StartsWith("http://") && !esAppItem.URL.ToLower().StartsWith("https://")))
                    esAppItem.ApplicationTypeEnum = ESObjects.ESApplicationType.TM1External;
                else
                    esAppItem.ApplicationTypeEnum = ESObjects.ESApplicationType.TM1URL;
            }
            else if (objType == TM1EntryTypeFolder()) esAppItem.ApplicationTypeEnum = ESObjects.ESApplicationType.TM1Folder;
            else if (objType == TM1EntryTypeFolderReference()) esAppItem.ApplicationTypeEnum = ESObjects.ESApplicationType.TM1FolderReference;
            else if (objType == TM1EntryTypeProcess()) esAppItem.ApplicationTypeEnum = ESObjects.ESApplicationType.TM1Process;
            else if (objType == TM1EntryTypeSubset()) esAppItem.ApplicationTypeEnum = ESObjects.ESApplicationType.TM1Subset;
            else if (objType == TM1EntryTypeView()) esAppItem.ApplicationTypeEnum = ESObjects.ESApplicationType.TM1View;
            else esAppItem.ApplicationTypeEnum = ESObjects.ESApplicationType.unknown;

            // ApplicationType is the enum's name as text, so it always agrees with
            // ApplicationTypeEnum.
            esAppItem.ApplicationType = Enum.GetName(typeof(ESObjects.ESApplicationType), esAppItem.ApplicationTypeEnum);

            // Get the name from the app name pointer (which contains the app name including the extension) and assign the app name (without the extension)
            string appNameWithExt = TM1ObjectNameGet(hWorkPool, hItem);

            string appNameWOExt = "";
            // Folder-like entries keep their full name, because a dot in a folder name is not an
            // extension. For example, the file "Report.xlsx" gets Name "Report" and ID
            // "Report.xlsx", while the folder "Q1.Plans" keeps its full name in both.
            if (esAppItem.ApplicationTypeEnum != ESObjects.ESApplicationType.TM1Folder &&
                esAppItem.ApplicationTypeEnum != ESObjects.ESApplicationType.TM1FolderLink &&
                esAppItem.ApplicationTypeEnum != ESObjects.ESApplicationType.TM1FolderReference)
                appNameWOExt = Path.GetFileNameWithoutExtension(appNameWithExt);
            else
                appNameWOExt = appNameWithExt;

            esAppItem.Name = appNameWOExt;
            esAppItem.ID = appNameWithExt;
        }

        /// <summary>
        /// Ceats an application URLTM1 Publish URL, which is a regular TM1 External Object 
        /// that is named with a .extr extension, rather than with an .url extension.
        /// </summary>
        /// <param name="sURL"></param>
        /// <param name="sURLName"></param>
        /// <param name="sFolderPath"></param>
        public void TM1ApplicationURLAdd(string sURL, string sURLName, string sFolderPath)
        {
            ESApplicationDefn esApplicationDefn = new ESApplicationDefn()
            {
                    ApplicationTypeEnum = ESApplicationType.TM1ExternalObject,
                    URL = sURL,
                    ID = sURLName,
                    TM1Path = sFolderPath
            };

            _oDataNet.TM1AplicationCreate(esApplicationDefn);
        }

        /// <summary>
        /// Deletes an application URLTM1 Publish URL, which is a regular TM1 External Object 
        /// that is named with a .extr extension.
        /// </summary>
        /// <param name="FolderPath"></param>
        /// <param name="URLName"></param>
        public void TM1ApplicationURLDelete(string FolderPath, string URLName)
        {
            if (_use_OData)
            {
                ESApplicationDefn esApplicationDefn = new ESApplicationDefn()
                {
                    ID = URLName,
                    TM1Path = FolderPath
                };

                _oDataNet.TM1AplicationDelete(esApplicationDefn);
            }
            else
            {
                // Path segments are separated by '/', and each is matched case-insensitively
                // against the current folder's entries.
                string[] folders = FolderPath.Split('/');

                IntPtr hPool = TM1ValPoolCreate();

                try
                {
                    IntPtr hFolder = TM1ObjectPropertyGet(hPool, hServer, TM1ServerFolder());

                    foreach (string folderName in folders)
                    {
                        IntPtr hChild = IntPtr.Zero;
                        int contentCount = TM1ObjectListCountGet(hPool, hFolder, TM1FolderEntries());
                        for (int item = 1; item <= contentCount; item++)
                        {
                            hChild = TM1ObjectListHandleByIndexGet(hPool, hFolder, TM1FolderEntries(), item);
                            string name = TM1ObjectNameGet(hPool, hChild);
                            if (name.ToLower() == folderName.ToLower())
                            {
                                // On a match, the search descends into that entry. When a segment
                                // matches nothing, hFolder stays at the last matched level and the
                                // next segment is searched there.
                                hFolder = hChild;
                                break;
                            }

                        }
                    }

                    // Publish URLs are stored with the ".extr" extension, so it is appended to the
                    // supplied name.
                    IntPtr hApp = TM1ObjectListHandleByNameGet(hPool, hFolder, TM1FolderEntries(), URLName + ".extr");

                    // Delete the file.
                    if (hApp != IntPtr.Zero && !TM1IsError(hApp))
                        TM1ObjectDelete(hPool, hApp);

                }
                finally
                {
                    TM1ValPoolDestroy(hPool);
                }
            }
        }

        /// <summary>
        /// Add a REFERENCE ONLY to the specified file application in TM1.  TM1Api's 
        /// file reference method is very limited.  (i.e. the only option for file
        /// actually residing on the server.  Otherwise, only an XML directive is created.)
        /// </summary>
        /// <param name="FileLocation"></param>
        /// <param name="FileName"></param>
        /// <param name="FolderPath"></param>
        public void TM1ApplicationFileAdd(string FileLocation, string FileName, string FolderPath)
        {
            ESApplicationDefn esApplicationDefn = new ESApplicationDefn()
            {
                TM1Path = FolderPath,
                ID = FileName,
                URL = FileLocation
            };

            _oDataNet.TM1AplicationCreate(esApplicationDefn);
        }

        /// <summary>
        /// Gets a value pool's folder reference, which represents it's type, id and
        /// any id parameters.
        /// </summary>
        /// <param name="hWorkPool"></param>
        /// <param name="hParentFolder"></param>
        /// <param name="appName"></param>
        /// <returns></returns>
        protected IntPtr TM1ApplicationEntryReferenceGet(IntPtr hWorkPool, IntPtr hParentFolder, string appName)
        {
            // Is the parent folder valid?
            if (hParentFolder != IntPtr.Zero &&
                !TM1IsError(hParentFolder))
            {

                // Search the folder for the desired the child folder
                int entryCount = TM1ObjectListCountGet(hWorkPool, hParentFolder, TM1FolderEntries());
                for (int index = 1; index <= entryCount; index++)
                {

                    IntPtr hObj = TM1ObjectListHandleByIndexGet(hWorkPool, hParentFolder, TM1FolderEntries(), index);

                    if (hObj != IntPtr.Zero && !TM1IsError(hObj))
                    {

                        // Return its reference if it matches the search name.
                        string strv = TM1ObjectNameGet(hWorkPool, hObj);
                        // An entry matches on its full name or its name without extension,
                        // case-insensitively. The first matching entry in index order wins.
                        if (!string.IsNullOrEmpty(strv) &&
                            (strv.ToLower().Equals(appName.ToLower()) ||
                             Path.GetFileNameWithoutExtension(strv).ToLower().Equals(appName.ToLower()))
                            )
                            return TM1ObjectPropertyGet(hWorkPool, hObj, TM1EntryReference());

                    }

                }

            }

            // Zero means the parent folder was invalid or nothing matched.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Create a TM1 application defined by the supplied application object
        /// </summary>
        /// <param name="appDefn">Defines a valid ESApplicationDefn, with all required folder for the type</param>
        protected void TM1ApplicationCreate(ESApplicationDefn appDefn)
        {
            _oDataNet.TM1AplicationCreate(appDefn);
        }

        /// <summary>
        /// Update a TM1 application defined by the supplied application object.
        /// </summary>
        /// <param name="appDefn"></param>
        protected void TM1ApplicationPatch(ESApplicationDefn appDefn)
        {
            _oDataNet.TM1AplicationPatch(appDefn);
        }

        /// <summary>
        /// Addsd a TM1 bianry file application to the specified folder..
        /// </summary>
        /// <param name="sData"></param>
        /// <param name="sFileName"></param>
        /// <param name="sSystemName"></param>
        /// <param name="sFolderPath"></param>
        /// <param name="sReference"></param>
        protected void TM1ApplicationFileAddBinary(string sData, string sFileName, string sSystemName, string sFolderPath, string sReference, ref RenneNia.Error errorInfo)
        {
            ESApplicationDefn esApplicationDefn = new ESApplicationDefn()
            {
                Data = sData,
                ID = sFileName,
                TM1Path = sFolderPath,
                SystemName = sSystemName,
                ApplicationTypeEnum = ESApplicationType.TM1BinaryDocument
            };

            _oDataNet.TM1AplicationCreate(esApplicationDefn);
        }

        /// <summary>
        /// Delete the specified file.
        /// </summary>
        /// <param name="sFileName"></param>
        /// <param name="sFolderPath"></param>
        public void TM1ApplicationFileDelete(string sFileName, string sFolderPath)
        {
            RenneNia.Error err = null;
            TM1ApplicationFileDelete(sFileName, sFolderPath, ref err);
        }

        /// <summary>
        /// Delete the specified file.
        /// </summary>
        /// <param name="sFileName"></param>
        /// <param name="sFolderPath"></param>
        /// <param name="errorInfo"></param>
        protected void TM1ApplicationFileDelete(string sFileName, string sFolderPath, ref RenneNia.Error errorInfo)
        {

            // Make sure we have a file extension
            if (!Path.HasExtension(sFileName))
                sFileName += ".blob";

            if (_use_OData)
            {
                ESApplicationDefn esApplicationDefn = new ESApplicationDefn()
                {
                    ID = sFileName,
                    TM1Path = sFolderPath
                };

                _oDataNet.TM1AplicationDelete(esApplicationDefn);
            }
            else
            {
                string[] folders = sFolderPath.Split('/');
                IntPtr hValuePool = IntPtr.Zero;

                try
                {
                    hValuePool = TM1ValPoolCreate();

                    IntPtr hFolder = TM1ObjectPropertyGet(hValuePool, hServer, TM1ServerFolder());

                    foreach (string folderName in folders)
                    {
                        IntPtr hChild = IntPtr.Zero;
                        int contentCount = TM1ObjectListCountGet(hValuePool, hFolder, TM1FolderEntries());
                        for (int item = 1; item <= contentCount; item++)
                        {
                            hChild = TM1ObjectListHandleByIndexGet(hValuePool, hFolder, TM1FolderEntries(), item);
                            string name = TM1ObjectNameGet(hValuePool, hChild);
                            if (name.ToLower() == folderName.ToLower())
                            {
                                hFolder = hChild;
                                break;
                            }

                        }
                    }

                    // If our pointer is back spinning at the start then we did not find the folder
                    if ((hFolder == IntPtr.Zero || TM1IsError(hFolder)))
                        throw new System.Exception("Unable to get a handle to the object's folder");

                    // Now get the file.
                    IntPtr hFile = TM1ObjectListHandleByNameGet(hValuePool, hFolder, TM1FolderEntries(), sFileName);

                    // Delete the file.
                    if (hFile != IntPtr.Zero && !TM1IsError(hFile))
                        TM1ObjectDelete(hValuePool, hFile);
                    else
                    {
                        // Ok we didn't find and ID, try the file name. There is a slight chance we might accidentally find the wrong
                        // one if there are two files with the same name but different IDs
                        hFile = TM1ObjectListHandleByNameGet(hValuePool, hFolder, TM1FolderEntries(), sFileName);
                        if (hFile != IntPtr.Zero && !TM1IsError(hFile))
                            TM1ObjectDelete(hValuePool, hFile);
                    }

                    // When the native lookup returned an error value, its text is passed back
                    // through errorInfo instead of being thrown.
                    if (TM1IsError(hFile))
                        errorInfo = new RenneNia.Error("", TM1ValErrorString(hFile));
                }
                catch (Exception ex)
                {
                    // A non-null errorInfo means the caller wants failures reported rather than
                    // thrown. The public overload passes null, so it always rethrows.
                    if (errorInfo != null)
                        errorInfo = new RenneNia.Error("", ex.Message, ex);
                    else
                        throw ex;
                }
                finally
                {
                    // The pool is destroyed on every path, including after an error has been
                    // captured.
                    TM1ValPoolDestroy(hValuePool);
                }
            }
        }

        /// <summary>
        /// Adds the specified folder.
        /// </summary>
        /// <param name="sFolderPath"></param>
        protected void TM1FolderAdd(string sFolderPath)
        {
            ESApplicationDefn esApplicationDefn = new ESApplicationDefn()
            {
                TM1Path = sFolderPath,
                ApplicationTypeEnum = ESApplicationType.TM1Folder
            };

            _oDataNet.TM1AplicationCreate(esApplicationDefn);
        }

        public void TM1FolderDelete(string sFolderPath)
        {
            // Folders are simply apps, so we can use the Application Delete
            ESApplicationDefn esApplicationDefn = new ESApplicationDefn()
            {
                TM1Path = sFolderPath
            };

            _oDataNet.TM1AplicationDelete(esApplicationDefn);
        }

        /// <summary>
        /// Gets an application defintion object, including the contents of URL, XML file
        /// or DOM td.
        /// </summary>
        /// <param name="AppName"></param>
        /// <param name="FolderPath"></param>
        /// <param name="IncludeContent"></param>
        /// <returns></returns>
        public ESObjects.ESApplicationDefn TM1ApplicationDefnGet(string AppName, string FolderPath, bool IncludeContent)
        {
            IntPtr hPool = IntPtr.Zero;
            try
            {
                // A value pool is needed only for the native interface; with OData, hPool stays
                // zero and is passed as-is.
                if (!_use_OData)
                    hPool = TM1ValPoolCreate();

                // Added the folder path so that we can attempt to search for an app within the folder.
                return TM1ApplicationDefnGet(hPool, AppName, FolderPath, IncludeContent);
            }
            finally
            {
                // This mirrors the creation condition, so only a pool that was actually created is
                // destroyed.
                if (!_use_OData)
                    TM1ValPoolDestroy(hPool);
            }
        }

    }
}
