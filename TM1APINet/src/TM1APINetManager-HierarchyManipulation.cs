/*
 * Passes hierarchy create, patch, delete and save-as requests straight to _oDataNet, handing on
 * the dimension and hierarchy names, optional member tables and save-as flags unchanged. None of
 * these wrappers checks its arguments or a result. The two-argument delete builds a null Error
 * holder and calls the overload that takes it by ref; that overload never assigns it.
 */
#region Namespaces

using RenneNia;
using ESObjects;
using System;
using System.Collections;
using System.Data.OleDb;

#endregion

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        #region API Wrappers

        /// <summary>
        ///   API DLL wrapper for TM1HierarchyCreate
        /// </summary>
        protected void TM1HierarchyCreate(String DimName, String HierarchyName, Hashtable Members = null)
        {
            // Members defaults to null, and null is passed on as is when the caller gives no
            // member table.
            _oDataNet.TM1HierarchyCreate(DimName, HierarchyName, Members);
            return;
        }

        /// <summary>
        ///   API DLL wrapper for TM1HierarchyPatch
        /// </summary>
        protected void TM1HierarchyPatch(String DimName, String HierarchyName, Hashtable Members = null)
        {
            _oDataNet.TM1HierarchyPatch(DimName, HierarchyName, Members);
            return;
        }

        /// <summary>
        ///   API DLL wrapper for TM1HierarchyDelete
        /// </summary>
        protected void TM1HierarchyDelete(String DimName, String HierarchyName)
        {
            Error errorInfo = null;
            // The Error variable is only a holder for the ref parameter, and it is dropped after
            // the call.
            TM1HierarchyDelete(DimName, HierarchyName, ref errorInfo);
            return;
        }

        /// <summary>
        ///   API DLL wrapper for TM1HierarchyDelete
        /// </summary>
        protected void TM1HierarchyDelete(String DimName, String HierarchyName, ref Error errorInfo)
        {
            // errorInfo is left exactly as the caller passed it, so it cannot report a failure
            // from this call.
            _oDataNet.TM1HierarchyDelete(DimName, HierarchyName);

            return;
        }

        /// <summary>
        ///   API DLL wrapper for TM1HierarchySaveAs
        /// </summary>
        protected void TM1HierarchySaveAs(String DimName, String SrcHierarchyName, String DstHierarchyName, Boolean Overwrite,
                       Boolean KeepExistingAttributes)
        {
            _oDataNet.TM1HierarchySaveAs(DimName, SrcHierarchyName, DstHierarchyName, Overwrite, KeepExistingAttributes);
            return;
        }

        #endregion
    }
}
