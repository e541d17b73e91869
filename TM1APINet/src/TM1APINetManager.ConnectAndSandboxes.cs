using EvviTix.ES;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using ESObjects;
using RenneNia;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {

        #region TM1 API Methods

        #region Processes

        /// <summary>
        /// Gets a process definition based on the process name specified.
        /// </summary>
        /// <param name="ProcessName">The name of the process to get.</param>
        /// <returns>The defintion of the process.</returns>
        public ESProcessDefn TM1ProcessDefnGet(string ProcessName)
        {
            return _oDataNet.TM1ProcessDefnGet(ProcessName);
        }

        /// <summary>
        /// Gets a process definition based on the process name with the filters specified.
        /// </summary>
        /// <param name="ProcessName">The process name.</param>
        /// <param name="Filters">The filter specification.</param>
        /// <returns>The definition of the process.</returns>
        public ESProcessDefn TM1ProcessDefnGet(string ProcessName, ProcessDefnQueryFilters Filters)
        {
            return _oDataNet.TM1ProcessDefnGet(ProcessName, Filters);
        }

        /// <summary>
        /// Creates a process based on the process definition passed in
        /// </summary>
        /// <param name="ProcessDefn">The process definition</param>
        public void TM1ProcessCreateByDefn(ESProcessDefn ProcessDefn)
        {
            _oDataNet.TM1ProcessCreateByDefn(ProcessDefn);

        }
        /// <summary>
        /// Patches a process based on the provided process definition
        /// </summary>
        /// <param name="ProcessDefn">The process definition</param>
        public void TM1ProcessPatchByDefn(ESProcessDefn ProcessDefn)
        {

            _oDataNet.TM1ProcessPatchByDefn(ProcessDefn);

        }

        #endregion

        #region Rules

        /// <summary>
        /// Attaches a rule to a cube
        /// </summary>
        /// <param name="hPool"></param>
        /// <param name="hRule"></param>
        /// <returns></returns>
        protected bool TM1RuleAttach(IntPtr hPool, IntPtr hRule)
        {

            IntPtr hResult = IntPtr.Zero;
            try
            {
                hResult = _dllTM1RuleAttach(hPool, hRule);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to attach rule.  [" + ex.Message + "]", ex.InnerException);
            }

            // The native call returns a value handle, which is converted to a bool here.
            var bReturn = TM1ValBoolGet(hResult);

            return bReturn;

        }

        /// <summary>
        /// Checks the syntax of a rule
        /// </summary>
        /// <param name="hPool"></param>
        /// <param name="hRule"></param>
        /// <returns></returns>
        protected bool TM1RuleCheck(IntPtr hPool, IntPtr hRule)
        {

            bool bReturn = false;

            try
            {
                // The syntax check result arrives as a value handle and is converted to a bool.
                bReturn = TM1ValBoolGet(_dllTM1RuleCheck(hPool, hRule));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to attach rule.  [" + ex.Message + "]", ex.InnerException);
            }


            return bReturn;

        }

        /// <summary>
        /// Creates an empty rule for a cube.
        /// </summary>
        /// <param name="hPool"></param>
        /// <param name="hCube"> Handle to a cube object.</param> 
        /// <param name="hType">Rule type in the form of a Handle. TM1RuleTypeStandardGet() returns the correct handle.</param> 
        /// <returns></returns>

        protected IntPtr TM1RuleCreateEmpty(IntPtr hPool, IntPtr hCube, IntPtr hType)
        {

            IntPtr hReturn = IntPtr.Zero;

            try
            {
                hReturn = _dllTM1RuleCreateEmpty(hPool, hCube, hType);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create empty rule.  [" + ex.Message + "]", ex.InnerException);
            }


            return hReturn;

        }

        /// <summary>
        /// Detaches a rule from a cube
        /// </summary>
        /// <param name="hPool"></param>
        /// <param name="hRule">Handle to a rule object.</param>
        protected void TM1RuleDetach(IntPtr hPool, IntPtr hRule)
        {
            IntPtr hResult = IntPtr.Zero;

            try
            {
                hResult = _dllTM1RuleDetach(hPool, hRule);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to detach rule.  [" + ex.Message + "]", ex.InnerException);
            }


        }

        /// <summary>
        /// Gets a line of a rule by line number
        /// </summary>
        /// <param name="hPool"></param>
        /// <param name="hRule">Handle to a rule object.</param>
        /// <param name="iPosition">Line in the rule to return.</param>
        /// <returns></returns>
        protected string TM1RuleLineGet(IntPtr hPool, IntPtr hRule, int iPosition)
        {
            string sReturn = string.Empty;

            try
            {
                // The line position is wrapped as an index value in the given pool before the
                // native call.
                sReturn = TM1ValStringGet(_dllTM1RuleLineGet(hPool, hRule, TM1ValIndex(hPool, iPosition)));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to detach rule.  [" + ex.Message + "]", ex.InnerException);
            }

            return sReturn;
        }

        /// <summary>
        /// Inserts a line in a rule.
        /// </summary>
        /// <param name="hPool"></param>
        /// <param name="hRule">Handle to a rule object.</param>
        /// <param name="iPosition">Line number in the rule to insert at.</param>
        /// <param name="sLine">Line to insert in the rule</param>

        protected void TM1RuleLineInsert(IntPtr hPool, IntPtr hRule, int iPosition, string sLine)
        {

            IntPtr hResult = IntPtr.Zero;

            try
            {
                // The position and the line text are both converted to value handles before
                // insertion.
                hResult = _dllTM1RuleLineInsert(hPool, hRule, TM1ValIndex(hPool, iPosition), TM1ValString(sLine));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to insert line into the rule.  [" + ex.Message + "]", ex.InnerException);
            }
        }

        /// <summary>
        /// Create a rule for a cube
        /// </summary>
        /// <param name="cubeName">The name of the cube.</param>
        /// <param name="rule">The rule text.  See the TM1 Rules Guide.</param>
        protected void TM1RuleCreate(string cubeName, string rule)
        {
            RenneNia.Error errorInfo = null;
            TM1RuleCreate(cubeName, rule, ref errorInfo);
        }

        /// <summary>
        /// Create a rule for a cube
        /// </summary>
        /// <param name="cubeName">The name of the cube.</param>
        /// <param name="rule">The rule text.  See the TM1 Rules Guide.</param>
        /// <param name="errorInfo">Error information if there is a compile error.</param>
        protected void TM1RuleCreate(string cubeName, string rule, ref Error errorInfo)
        {
            _oDataNet.TM1CubeRuleCreate(cubeName, rule);
        }

        /// <summary>
        /// Deletes a rule
        /// </summary>
        /// <param name="cubeName">The name of the cube the rule is for.</param>
        protected void TM1RuleDelete(string cubeName, string rule)
        {
            RenneNia.Error errorInfo = null;
            TM1RuleDelete(cubeName, rule, ref errorInfo);
        }

        /// <summary>
        /// Deletes a rule
        /// </summary>
        /// <param name="cubeName">The name of the cube the rule is for.</param>
        /// <param name="errorInfo">Error information if there is a compile error.</param>
        protected void TM1RuleDelete(string cubeName, string rule, ref Error errorInfo)
        {
            _oDataNet.TM1CubeRuleDelete(cubeName);
        }


        /// <summary>
        /// Get a cube's rule definition payload
        /// </summary>
        /// <param name="CubeName"></param>
        /// <returns></returns>
        public ESRuleDefn TM1CubeRuleDefnGet(string CubeName)
        {
            return _oDataNet.TM1RuleDefnGet(CubeName);
        }

        #endregion

        #region Sandboxes

        /// <summary>
        /// Returns a list of sandboxes on the server as a generic List
        /// </summary>
        /// <returns></returns>
        public List<ESSandbox> TM1ServerSandboxes()
        {
            // Sandbox calls need API minor version 5 or later. Every public sandbox method repeats
            // this check, so an older API fails fast with the same message.
            if (_API_Minor_Version < 5)
                throw new Exception("Sandbox methods not supported by this API version.");

            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hSandbox = IntPtr.Zero;
            var ret = new List<ESSandbox>();

            try
            {
                // The pool lives only for this call and is destroyed in the finally block. Names
                // are copied into strings before return, so no pool handle escapes.
                hWorkPool = TM1ValPoolCreate();
                IntPtr hSandboxes = _dllTM1ServerSandboxes(hWorkPool, hServer);
                int iCount = TM1ObjectPrivateListCountGet(hWorkPool, hServer, hSandboxes);

                // The private list uses 1-based positions, so i + 1 maps loop index 0 to list
                // position 1.
                for (int i = 0; i < iCount; i++)
                {
                    hSandbox = TM1ObjectPrivateListHandleByIndexGet(hWorkPool, hServer, hSandboxes, i + 1);
                    // An error handle stops the loop early. The list holds only the sandboxes read
                    // up to that point and no exception is raised.
                    if (TM1IsError(hSandbox))
                        break;

                    string sName = TM1ObjectNameGet(hWorkPool, hSandbox);
                    var sandbox = new ESSandbox();
                    sandbox.Name = sName;
                    // The sandbox name doubles as its ID.
                    sandbox.ID = sName;
                    sandbox.IsSandboxUpdated = false;
                    // A null or empty name stays false. Any other name except "base", in any
                    // casing, is flagged true.
                    if (!string.IsNullOrEmpty(sName))
                    {
                        if (sName.ToLower() != "base")
                            sandbox.IsSandboxUpdated = true;
                    }
                    ret.Add(sandbox);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the sandbox list.   [" + ex.Message + "]", ex.InnerException);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }

            return ret;
        }

        /// <summary>
        /// Returns name of active sandbox
        /// </summary>
        /// <returns></returns>
        public string TM1SandboxGetActive()
        {
            if (_API_Minor_Version < 5)
                throw new Exception("Sandbox methods not supported by this API version.");

            IntPtr hSandbox = IntPtr.Zero;
            IntPtr hWorkPool = IntPtr.Zero;

            try
            {
                hWorkPool = TM1ValPoolCreate();
                hSandbox = _dllTM1ServerActiveSandboxGet(hWorkPool, hServer);
                // An error handle falls through to the empty-string return. The early return
                // inside try still runs the finally block, so the pool is destroyed.
                if (!TM1IsError(hSandbox))
                    return TM1ObjectNameGet(hWorkPool, hSandbox);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the active sandbox.   [" + ex.Message + "]", ex.InnerException);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }

            return "";
        }

        /// <summary>
        /// Sets the active sandbox on the current server
        /// </summary>
        /// <param name="sSandboxName"></param>
        public void TM1SandboxSetActive(string sSandboxName)
        {
            if (_API_Minor_Version < 5)
                throw new Exception("Sandbox methods not supported by this API version.");

            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hSandbox = IntPtr.Zero;

            try
            {
                hWorkPool = TM1ValPoolCreate();

                // "[base]" in any casing, null and empty all select the base model rather than a
                // named sandbox.
                if (sSandboxName != null && sSandboxName.ToLower() == "[base]")
                    sSandboxName = null;

                if (string.IsNullOrEmpty(sSandboxName))
                    hSandbox = TM1BaseModel();
                else
                    hSandbox = TM1SandboxGet(hWorkPool, sSandboxName);

                // An error handle for the target sandbox leaves the active sandbox unchanged and
                // raises nothing.
                if (!TM1IsError(hSandbox))
                    _dllTM1ServerActiveSandboxSet(hWorkPool, hServer, hSandbox);
            }
            catch (Exception ex)
            {
                throw new Exception("Error occured while setting the active sandbox to [" + sSandboxName + "] - " + ex.Message, ex.InnerException);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// Commits the changes in the current user's sandbox to the base database on the server. 
        /// After the merge is completed the sandbox and his data changes is removed from the server.
        /// </summary>
        /// <param name="SandboxName">Name of the sandbox whose changes will be committed. Null and empty strings mean the user's active one.</param>
        public void TM1SandboxCommit(string SandboxName)
        {
            if (_API_Minor_Version < 5)
                throw new Exception("Sandbox methods not supported by this API version.");

            // Commit is a merge into the base database. A null IntoSandbox resolves to the base
            // model, and a blank SandboxName resolves to the active sandbox inside
            // TM1SandboxMerge.
            TM1SandboxMerge(SandboxName, null);
        }

        /// <summary>
        /// Delete a sandbox on the TM1 server
        /// </summary>
        /// <param name="SandboxName"></param>
        public void TM1SandboxDelete(string SandboxName)
        {
            if (_API_Minor_Version < 5)
                throw new Exception("Sandbox methods not supported by this API version.");

            IntPtr hSandbox = IntPtr.Zero;
            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hResult = IntPtr.Zero;

            try
            {
                hWorkPool = TM1ValPoolCreate();

                // A blank name returns without deleting anything. The finally block still destroys
                // the pool.
                if (string.IsNullOrEmpty(SandboxName))
                    return;

                hSandbox = TM1SandboxGet(hWorkPool, SandboxName);
                hResult = _dllTM1ObjectDestroy(hWorkPool, hSandbox);

                if (TM1IsError(hResult))
                    throw new Exception("Unable to delete sandbox [" + SandboxName + "] - " + TM1ValErrorString(hResult));
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// Resets the user's active sandbox to its base version. Only valid for personal sandboxes (non public)
        /// </summary>
        /// <param name="SandboxName">Name of the sandbox. Null and empty strings mean the user's active one.</param>
        public void TM1SandboxReset(string SandboxName)
        {
            if (_API_Minor_Version < 5)
                throw new Exception("Sandbox methods not supported by this API version.");

            IntPtr hSandbox = IntPtr.Zero;
            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hResult = IntPtr.Zero;

            try
            {
                hWorkPool = TM1ValPoolCreate();

                // A blank name resolves to the active sandbox. If there is no active sandbox, the
                // name stays "" and TM1SandboxGet throws "Blank sandbox name specified".
                if (string.IsNullOrEmpty(SandboxName))
                    SandboxName = TM1SandboxGetActive();

                hSandbox = TM1SandboxGet(hWorkPool, SandboxName);
                hResult = _dllTM1ServerSandboxDiscardAllChanges(hWorkPool, hSandbox);

                if (TM1IsError(hResult))
                    throw new Exception("Unable to discard changes for sandbox [" + SandboxName + "] - " + TM1ValErrorString(hResult));
            }
            catch (Exception ex)
            {
                throw new Exception("Error occured while trying to reset sandbox [" + SandboxName + "] - " + ex.Message, ex.InnerException);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// Merges the changes of ondi sandbox into another. With this the IntoSandbox gains all changes 
        /// existed in FromSandbox. After the merge only the "IntoSandbox" remains on the server.
        /// blank FromSandbox means the current active sandbox.
        /// blank IntoSandbox means to merge into the base database.
        /// </summary>
        /// <param name="FromSandbox">Name of the sandbox from which the changes will be merged. "" means the current active sandbox.</param>
        /// <param name="SandboxName">Name of the sandbox into which the changes will be merged "" or "[base]" means the base database.</param>
        public void TM1SandboxMerge(string FromSandbox, string IntoSandbox)
        {
            if (_API_Minor_Version < 5)
                throw new Exception("Sandbox methods not supported by this API version.");

            IntPtr hFromSandbox = IntPtr.Zero;
            IntPtr hIntoSandbox = IntPtr.Zero;
            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hResult = IntPtr.Zero;

            try
            {
                hWorkPool = TM1ValPoolCreate();

                // "[base]" as the source is cleared and then replaced by the active sandbox name
                // below. The source is therefore never the base model.
                if (FromSandbox != null && FromSandbox.ToLower() == "[base]")
                    FromSandbox = null;

                if (string.IsNullOrEmpty(FromSandbox))
                    FromSandbox = TM1SandboxGetActive();

                hFromSandbox = TM1SandboxGet(hWorkPool, FromSandbox);

                if (IntoSandbox != null && IntoSandbox.ToLower() == "[base]")
                    IntoSandbox = null;

                // Only the target may be the base model. Null, empty or "[base]" maps to
                // TM1BaseModel().
                if (string.IsNullOrEmpty(IntoSandbox))
                    hIntoSandbox = TM1BaseModel();
                else
                    hIntoSandbox = TM1SandboxGet(hWorkPool, IntoSandbox);

                // The index value 1 is passed as the last merge argument.
                IntPtr hIndex = TM1ValIndex(hWorkPool, 1);
                hResult = _dllTM1ServerSandboxMerge(hWorkPool, hFromSandbox, hIntoSandbox, hIndex);

                // An error handle becomes an exception here. The catch below wraps it again, so
                // the message carries both texts.
                if (TM1IsError(hResult))
                    throw new Exception("Unable to merge sandbox [" + FromSandbox + "] into [" + IntoSandbox + "] - " + TM1ValErrorString(hResult));
            }
            catch (Exception ex)
            {
                throw new Exception("Error occured while trying to merge sandbox [" + FromSandbox + "] into [" + IntoSandbox + "] - " + ex.Message, ex.InnerException);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// Returns a view that is based on the current view definition but in the specified sandbox.
        /// Use TM1SandboxGetActive to determine the current active sanbox name.
        /// </summary>
        /// <param name="CubeName">Cube</param>
        /// <param name="ViewName">View name</param>
        /// <param name="UseLabels">Flag for whether to use element labels</param>
        /// <param name="SandboxName">Sandbox name</param>
        /// <returns></returns>
        public ESView TM1SandboxView(string CubeName, String ViewName, bool UseLabels,  String SandboxName)
        {
            // buildup the view
            string prevActiveSandBox = TM1SandboxGetActive();
            // The server's active sandbox is switched for the read and set back afterwards.
            TM1SandboxSetActive(SandboxName);
            ESViewDefn vd = new ESViewDefn();
            vd.CubeName = CubeName;
            vd.ViewName = ViewName;
            vd.UseLabels = UseLabels;
            vd.SandboxName = SandboxName;
            try
            {
                return TM1ViewByDefn(vd, privateView: false);
            }
            finally
            {
                // The base model is named "Base", which TM1SandboxSetActive takes as blank.
                TM1SandboxSetActive(string.Equals(prevActiveSandBox, "base", StringComparison.OrdinalIgnoreCase) ? null : prevActiveSandBox);
            }
        }

        public void TM1SandboxViewByXML(string ViewDefnXML, String SandboxName)
        {

        }

        /// <summary>
        /// Creates a sandbox on the TM1 server
        /// </summary>
        /// <param name="sSandboxName"></param>
        /// <param name="BasedOn">Name of the sandbox that the content new sandbox will start with. Null or empty string means a brand new sandbox. "[BASE]" can also be used to mean the base sandbox.</param>
        public void TM1SandboxCreate(string sSandboxName, string BasedOn)
        {
            if (_API_Minor_Version < 5)
                throw new Exception("Sandbox methods not supported by this API version.");

            IntPtr hResult = IntPtr.Zero;
            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hBasedOn = IntPtr.Zero;

            try
            {
                hWorkPool = TM1ValPoolCreate();

                // TM1SandboxExists reports blank or "[base]" names as existing, so a blank or
                // "[base]" new name fails here with "already exists".
                if (TM1SandboxExists(hWorkPool, sSandboxName))
                    throw new Exception("Sandbox [" + sSandboxName + "] already exists.");

                // "[base]" in any casing counts the same as null or empty. The new sandbox is then
                // created empty instead of cloned.
                if (BasedOn != null && BasedOn.ToLower() == "[base]")
                    BasedOn = null;

                if (string.IsNullOrEmpty(BasedOn))
                {
                    hResult = _dllTM1ServerSandboxCreate(hWorkPool, hServer, TM1ValString(sSandboxName));
                }
                else
                {
                    // A clone needs its source to exist first. Otherwise it throws before any
                    // server change.
                    if (!TM1SandboxExists(hWorkPool, BasedOn))
                        throw new Exception("Sandbox [" + BasedOn + "] does not exist.");

                    hBasedOn = TM1SandboxGet(hWorkPool, BasedOn);
                    hResult = _dllTM1ServerSandboxClone(hWorkPool, hBasedOn, TM1ValString(sSandboxName));
                }

                if (TM1IsError(hResult))
                    throw new Exception("Unable to create sandbox [" + sSandboxName + "] from [" + BasedOn + "] - " + TM1ValErrorString(hResult));
            }
            catch (Exception ex)
            {
                throw new Exception("Error occured while creating sandbox [" + sSandboxName + "] from sandbox [" + BasedOn + "] - " + ex.Message, ex.InnerException);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// Determines existence of a sandbox
        /// </summary>
        /// <param name="hWorkPool"></param>
        /// <param name="sSandboxName"></param>
        /// <returns></returns>
        protected bool TM1SandboxExists(IntPtr hWorkPool, string sSandboxName)
        {
            if (_API_Minor_Version < 5)
                throw new Exception("Sandbox methods not supported by this API version.");

            IntPtr hSandbox = IntPtr.Zero;
            bool bReturn = false;

            try
            {
                // The "[base]" comparison ignores case, for example "[BASE]" and "[Base]" both
                // match.
                if (sSandboxName.ToLower() == "[base]")
                    sSandboxName = null;

                // Blank or "[base]" always counts as existing, because the base model is always
                // present.
                if (string.IsNullOrEmpty(sSandboxName))
                    return true;

                hSandbox = TM1ObjectPrivateListHandleByNameGet(hWorkPool, hServer, _dllTM1ServerSandboxes(hWorkPool, hServer), sSandboxName);

                // A zero handle means not found and returns false without an error check. Any
                // other non-error handle means found.
                if (hSandbox == IntPtr.Zero)
                    return false;

                if (!TM1IsError(hSandbox))
                    bReturn = true;
            }
            catch (Exception ex)
            {
                throw new Exception("Error occured while trying determine existence of sandbox [" + sSandboxName + "] - " + ex.Message, ex.InnerException);
            }

            return bReturn;
        }

        /// <summary>
        /// Gets the handle of a sandbox
        /// </summary>
        /// <param name="hWorkPool"></param>
        /// <param name="sSandboxName"></param>
        /// <returns></returns>
        protected IntPtr TM1SandboxGet(IntPtr hWorkPool, string sSandboxName)
        {
            if (_API_Minor_Version < 5)
                throw new Exception("Sandbox methods not supported by this API version.");

            IntPtr hReturn = IntPtr.Zero;

            try
            {
                // The base model cannot be looked up here. Callers map blank or "[base]" to
                // TM1BaseModel() before calling.
                if (string.IsNullOrEmpty(sSandboxName))
                    throw new Exception("Blank sandbox name specified.");

                hReturn = TM1ObjectPrivateListHandleByNameGet(hWorkPool, hServer, _dllTM1ServerSandboxes(hWorkPool, hServer), sSandboxName);

                // A zero handle and an error handle both count as not found and throw.
                if (TM1IsError(hReturn) | hReturn == IntPtr.Zero)
                    throw new Exception("Unable to find sandbox [" + sSandboxName + "] - " + TM1ValErrorString(hReturn));
            }
            catch (Exception ex)
            {
                throw new Exception("Error occured while trying to locate sandbox [" + sSandboxName + "] - " + ex.Message, ex.InnerException);
            }

            return hReturn;
        }


        /// <summary>
        /// Primarily for the ExcelAddin
        /// </summary>
        public string ActiveSandbox
        {
            get
            {
                return TM1SandboxGetActive();
            }
            set
            {
                TM1SandboxSetActive(value);
            }
        }

        #endregion

  

        #region Connect / Server Methods
       
        /// <summary>
        /// Sets the admin host for the server to connect. Used in Connect details with some methods, ie CAM namespace
        /// </summary>
        /// <param name="sAdminHost">Specified admin host</param>
        private void TM1SystemAdminHostSet(string sAdminHost)
        {
            try
            {
                _dllTM1SystemAdminHostSetUTF8(hConnectUser, sAdminHost);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to set the admin host.   [" + ex.Message + "]", ex.InnerException);
            }
        }

        /// <summary>
        /// Sets a CA PEM file path so the application sends TM1 requests to a secure TM1JS or TM1 server using SSL
        /// </summary>
        /// <returns>none</returns>
        /// TM1_DLL int TM1IMPEXP_LINKING TM1SystemSetAdminSSLCertAuthority(TM1ConnectionHandle hConnectUser, _TCHAR* szCertificateFilePath);
        private void TM1SystemSetAdminSSLCertAuthority(string sCertFile)
        {
            try
            {
                _dllTM1SystemSetAdminSSLCertAuthority(hConnectUser, sCertFile);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to connect to set the SLL Authority.   [" + ex.Message + "]", ex.InnerException);
            }
        }

        /// <summary>
        /// Sets a CA certificate name so the application sends TM1 requests to a secure TM1JS or TM1 server using SSL *Windows Only*
        /// </summary>
        /// <returns>none</returns>
        /// TM1_DLL int TM1IMPEXP_LINKING TM1SystemSetAdminSSLCertID(TM1ConnectionHandle hConnectUser, _TCHAR* cert_id);
        private void TM1SystemSetAdminSSLCertID(string sCertID)
        {
            try
            {
                _dllTM1SystemSetAdminSSLCertID(hConnectUser, sCertID);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to connect to set the SLL CertID.   [" + ex.Message + "]", ex.InnerException);
            }
        }

        /// <summary>
        /// Get the number oof servers returned from the OSC
        /// </summary>
        /// <returns>integer number of servers.</returns>
        /// TM1_DLL int TM1IMPEXP_LINKING TM1SystemServerConnectNof(TM1ConnectionHandle hConnectUser);
        private int TM1SystemServerNof()
        {
            int iReturn = 0;

            try
            {
                iReturn = _dllTM1SystemServerNof(hConnectUser);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the number of servers.   [" + ex.Message + "]", ex.InnerException);
            }

            return iReturn;

        }

        /// <summary>
        /// Returns the version number of the API dll.
        /// </summary>
        /// <returns>The version number of the API dll.</returns>
        /// TM1_DLL int TM1IMPEXP_LINKING TM1SystemVersionGet(void);
        protected int TM1SystemServerVersionGet()
        {
            int iReturn = 0;

            try
            {
                iReturn = _dllTM1SystemVersionGet();
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the version number.   [" + ex.Message + "]", ex.InnerException);
            }

            return iReturn;

        }

        /// <summary>
        /// Gets the handle of a server that the user is connected to
        /// </summary>
        /// <param name="sServerName"></param>
        /// <returns></returns>
        /// TM1_DLL TM1ServerHandle TM1IMPEXP_LINKING TM1SystemServerHandle(TM1ConnectionHandle hConnectUser,
        ///    const _TCHAR* szServerName);

        private IntPtr TM1SystemServerHandle(string sServerName)
        {

            IntPtr hReturn = IntPtr.Zero;

            try
            {
                hReturn = _dllTM1SystemServerHandle(hConnectUser, sServerName);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get a server handle.   [" + ex.Message + "]", ex.InnerException);
            }

            return hReturn;

        }



        /// <summary>
        /// Connect to the server specified
        /// </summary>
        /// <param name="sServerName">TM1 Server Name</param>
        /// <param name="sUserName">TM1 User Name</param>
        /// <param name="sPassword">TM1 Password</param>
        /// <returns>Server handle</returns>
        /// TM1_DLL TM1ServerHandle TM1IMPEXP_LINKING TM1SystemServerConnect(
        ///    TM1ValHandle hPool,
        ///    TM1ConnectionHandle hConnectUser,
        ///    const _TCHAR* szServerName,
        ///    const _TCHAR* szUsername,
        ///    const _TCHAR* szPassword);

        private IntPtr TM1SystemServerConnect(string sServerName, string sUserName, string sPassword)
        {
            IntPtr hReturn = IntPtr.Zero;
            IntPtr hServer = IntPtr.Zero;
            IntPtr hUsr = IntPtr.Zero;
            IntPtr hPass = IntPtr.Zero;

            try
            {
                // These string values are created with a pool argument of 0, not with a work pool.
                hServer = TM1ValString(sServerName, 0);
                hUsr = TM1ValString(sUserName, 0);
                hPass = TM1ValString(sPassword, 0);
                hReturn = _dllTM1SystemServerConnect(hConnectPool, hServer, hUsr, hPass);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to connect to the server.   [" + ex.Message + "]", ex.InnerException);
            }

            return hReturn;
        }


        /// <summary>
        /// Attempts to connect to the server using a Microsoft Windows authenticated connection.
        /// </summary>
        /// <param name="sServerName">Name of the TM1 Server you wish to connect to.</param>
        /// <returns>Handle to connected server.</returns>
        /// TM1_DLL TM1ServerHandle TM1IMPEXP_LINKING TM1SystemServerConnectIntegratedLogin(TM1ValHandle hPool, const _TCHAR *szServerName);
        private IntPtr TM1SystemServerConnectIntegratedLogin(IntPtr hPool, string sServerName)
        {

            IntPtr hReturn = IntPtr.Zero;
            IntPtr hServer = IntPtr.Zero;

            try
            {
                hServer = TM1ValString(hPool, sServerName);
                hReturn = _dllTM1SystemServerConnectIntegratedLogin(hPool, hServer);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to connect to the server using integrated login.   [" + ex.Message + "]", ex.InnerException);
            }

            return hReturn;

        }

        /// <summary>
        /// Allocates a handle for a connection to a TM1 server.
        /// </summary>
        /// <param name="hPool">Handle to the pool object that will be used to store value objects created during the execution of this method.</param>
        /// <param name="hServer">Server handle returned by TM1ServerConnectIntegratedLogin().</param>
        /// <param name="sMasterServerName">(optional) Name of the master server connection. Defaults to server name if set to NULL or empty string.</param>
        /// <param name="sUsername">Required.</param>
        /// <param name="sPassword">Required.</param>
        /// <param name="sNamespace">Multiple namespaces can be used for a single login.</param>
        /// <param name="bUseIntegratedSecurity">Boolean to indicate whether or not to use an Integrated login.</param>
        /// <returns>The handle to the connection.</returns>
        /// TM1_DLL TM1ConnectionHandle TM1IMPEXP_LINKING TM1ConnectionCreateEx(TM1ValHandle hPool,
        /// TM1ServerHandle hServer,
        /// const _TCHAR* szMasterServerName,
        /// const _TCHAR* szUsername,
        /// const _TCHAR* szPassword,
        /// const _TCHAR* szNamespace,
        /// TM1ValHandle bUseIntegratedSecurity);

        private IntPtr TM1ConnectionCreateEx(IntPtr hPool, IntPtr hServer, string sMasterServerName, string sUsername, string sPassword, string sNamespace, bool bUseIntegratedSecurity)
        {


            IntPtr hReturn = IntPtr.Zero;
            IntPtr hMaster = IntPtr.Zero;
            IntPtr hUserName = IntPtr.Zero;
            IntPtr hPassword = IntPtr.Zero;
            IntPtr hNamespace = IntPtr.Zero;
            IntPtr hUsingIntegrated = IntPtr.Zero;

            // The values are built in the caller's pool before the try block. A failure while
            // building them is not wrapped with the connection message.
            hMaster = TM1ValString(hPool, sMasterServerName);
            hUserName = TM1ValString(hPool, sUsername);
            hPassword = TM1ValString(hPool, sPassword);
            hNamespace = TM1ValString(hPool, sNamespace);
            hUsingIntegrated = TM1ValBool(hPool, bUseIntegratedSecurity);

            try
            {
                hReturn = _dllTM1ConnectionCreateEx(hPool, hServer, hMaster, hUserName, hPassword, hNamespace, hUsingIntegrated);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to connect to the server using integrated login.   [" + ex.Message + "]", ex.InnerException);
            }

            return hReturn;


        }



        /// <summary>
        ///  Determines whether the specified connection handle is valid and the connection is currently active.
        /// </summary>
        /// <param name="hPool">Handle to the pool object that will be used to store value objects created during the execution of this method.</param>
        /// <param name="hConnection">Handle to a connection object.</param>
        /// <returns>1 if the connection handle is valid and currently active, 0 otherwise.</returns>
        /// TM1_DLL TM1ValHandle TM1IMPEXP_LINKING TM1ConnectionCheck(TM1ValHandle hPool,
        ///     TM1ConnectionHandle hConnection);
        private bool TM1ConnectionCheck(IntPtr hPool, IntPtr hConnection)
        {
            bool bReturn = false;

            IntPtr hResult = IntPtr.Zero;

            try
            {
                // A zero pool or zero connection returns false without calling the server.
                if (hPool != IntPtr.Zero && hConnection != IntPtr.Zero)
                {
                    hResult = _dllTM1ConnectionCheck(hPool, hConnection);
                    bReturn = TM1ValBoolGet(hResult);
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Unable to check connection to the server", ex);
            }

            return bReturn;
        }

        /// <summary>
        /// Disconnects the specified server.
        /// </summary>
        /// <param name="hServer">Server handle returned from TM1SystemServerConnect()</param>
        /// <returns></returns>
        /// TM1_DLL TM1ValHandle TM1IMPEXP_LINKING TM1SystemServerDisconnect(
        ///    TM1ValHandle hPool,
        ///    TM1ServerHandle hServer);

        private bool TM1SystemServerDisconnect(IntPtr hPool, IntPtr hServer)
        {
            bool bReturn = false;
            IntPtr hResult = IntPtr.Zero;

            try
            {
                // Zero handles skip the native call and return false.
                if (hPool != IntPtr.Zero && hServer != IntPtr.Zero)
                {
                    hResult = _dllTM1SystemServerDisconnect(hPool, hServer);
                    this.hServer = IntPtr.Zero;
                    bReturn = TM1ValBoolGet(hResult);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to disconnect from the server.   [" + ex.Message + "]", ex.InnerException);
            }

            return bReturn;
        }

        /// <summary>
        /// Connect with CAM namespace
        /// </summary>
        /// <param name="namespace">The CAM namespace</param>
        /// <param name="serverName">The TM1 server name</param>
        /// <param name="userName">The TM1 user</param>
        /// <param name="password">The TM1 password</param>
        /// <param name="AdminHost">Admin host</param>
        /// <param name="CertFile">ssl cert file (and path)</param>
        /// <param name="CertID">ssl cert id (with no path)</param>
        /// <param name="reInitialize">Reinitialize connection to the OSC if it exists</param>
        /// <param name="CAMDispatchUri">The CAM dispatch uri. This is used with the Admin host and Certificate information to log into the server.</param>
        public void TM1SystemServerConnectWithCAMNamespace(string CAMNamespace, string serverName, string userName, string password,
            string AdminHost, string CertFile, string CertID, bool reInitialize = false, string CAMDispatchUri = "")
        {
            var connection = new TM1Connection();
            connection.AuthType = "CAMNamespace";
            connection.AdminHost = AdminHost;
            connection.TM1Server = serverName;
            connection.CertFile = CertFile;
            connection.CertID = CertID;
            connection.UserName = userName;
            connection.Password = password;
            connection.CamNamespace = CAMNamespace;
            connection.CamUri = CAMDispatchUri;
            TM1SystemServerConnectWithCAMNamespace(connection, reInitialize);
        }

        public void TM1SystemServerConnectWithCAMNamespace(TM1Connection connection, bool reInitialize = false)
        {
            // In OData mode only the connection details are stored. No native pool or server
            // handle is touched.
            if(_use_OData)
            {
                _oDataNet.SetConnection(connection);
                return;
            }

            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hCAMNamespace = IntPtr.Zero;
            IntPtr hCAMUserName = IntPtr.Zero;
            IntPtr hCAMPassword = IntPtr.Zero;

            try
            {
                // Initialization runs when no server handle exists yet, or when reInitialize
                // forces it.
                if (this.hServer == IntPtr.Zero || reInitialize)
                   SystemInitialize(connection.AdminHost, connection.CertFile, connection.CertID);

                // A new login is made only without a server handle. An existing handle skips
                // straight to the error check below.
                if (this.hServer == IntPtr.Zero)
                {
                    hWorkPool = TM1ValPoolCreate();

                    //1.Create array object
                    IntPtr[] hCAMPlaceholder = { TM1ValString(connection.CamNamespace), TM1ValString(connection.UserName), TM1ValString(connection.Password) };
                    var hCAMArray = TM1ValArray(hWorkPool, hCAMPlaceholder);

                    hServer = _dllTM1SystemServerConnectWithCAMNamespace(hConnectPool, TM1ValString(connection.TM1Server), hCAMArray);
                    // A zero handle is treated as a failure separate from an error handle.
                    if (hServer == IntPtr.Zero)
                        throw new Exception("Unable to obtain server handle");
                }

                if (TM1IsError(hServer))
                {
                    // An "already connected" error is not fatal. The existing server handle is
                    // looked up by server name and reused.
                    if (TM1ValErrorCode(hServer) == TM1ErrorSystemServerClientAlreadyConnected())
                    {
                        WriteLog(LogLevel.Info, AppSection.User, "CAM namespace login already connected. Reusing the server connection...");
                        hServer = TM1SystemServerHandle(connection.TM1Server);
                    }
                    else
                    {
                        // Any other error code aborts the connection with the server's error text.
                        throw new Exception(TM1ValErrorString(hServer));
                    }
                }

            }
            catch (Exception ex)
            {
                hServer = IntPtr.Zero;
                throw new Exception("Unable to connect to the server using CAM namespace [" + connection.CamNamespace + "]. [" + ex.Message + "]", ex.InnerException);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// Connect with CAM passport
        /// </summary>
        /// <param name="passport">CAM Passport string</param>
        /// <param name="serverName">The TM1 server name</param>
        /// <param name="AdminHost">Admin host</param>
        /// <param name="CertFile">ssl cert file (and path)</param>
        /// <param name="CertID">ssl cert id (with no path)</param>
        /// <param name="reInitialize">Reinitialize connection to the OSC if it exists</param>
        public void TM1SystemServerConnectWithCAMPassport(string passport, string serverName,
            string AdminHost, string CertFile, string CertID, bool reInitialize = false)
        {
            var connection = new TM1Connection();
            connection.AuthType = "CAMPassport";
            connection.AdminHost = AdminHost;
            connection.TM1Server = serverName;
            connection.CertFile = CertFile;
            connection.CertID = CertID;
            connection.CamPassport = passport;
            TM1SystemServerConnectWithCAMPassport(connection, reInitialize);
        }

        public void TM1SystemServerConnectWithCAMPassport(TM1Connection connection, bool reInitialize = false)
        {

            if(_use_OData)
            {
                _oDataNet.SetConnection(connection);
                return;
            }
            IntPtr hWorkPool = IntPtr.Zero;
            IntPtr hCAMPaspt = IntPtr.Zero;
            try
            {
                //1. Check server handle and whether reinitialize should happen
                if (this.hServer == IntPtr.Zero || reInitialize)
                   SystemInitialize(connection.AdminHost, connection.CertFile, connection.CertID);

                if (this.hServer == IntPtr.Zero)
                {
                    hWorkPool = TM1ValPoolCreate();

                    //1.Create array object
                    IntPtr[] hCAMPlaceholder = { TM1ValString(connection.CamPassport) };
                    var hCAMArray = TM1ValArray(hWorkPool, hCAMPlaceholder);

                    hServer = _dllTM1SystemServerConnectWithCAMPassport(hConnectPool, TM1ValString(connection.TM1Server), hCAMArray);

                    if (hServer == IntPtr.Zero)
                        throw new Exception("Unable to obtain server handle");

                }

                //5. Now, see if the connection was a success or failure
                if (TM1IsError(hServer))
                {
                    // This matches the CAM namespace path: an existing login is reused instead of
                    // failing.
                    if (TM1ValErrorCode(hServer) == TM1ErrorSystemServerClientAlreadyConnected())
                    {
                        WriteLog(LogLevel.Info, AppSection.User, "CAM passport login already connected. Reusing the server connection...");
                        hServer = TM1SystemServerHandle(connection.TM1Server);
                    }
                    else
                    {
                        throw new Exception(TM1ValErrorString(hServer));
                    }
                }
            }
            catch (Exception ex)
            {
                hServer = IntPtr.Zero;
                throw new Exception("Unable to connect to the server using CAM passport. [" + ex.Message + "]", ex.InnerException);
            }
            finally
            {
                TM1ValPoolDestroy(hWorkPool);
            }


        }


        /// <summary>
        /// Connect to a TM1 Server, use this version when using normal security
        /// </summary>
        /// <param name="ServerName">The TM1 server name</param>
        protected void ConnectIntegrated(string ServerName)
        {
            ConnectIntegrated("localhost", ServerName);
        }

        /// <summary>
        /// Connect to a TM1 Server with the specified Admin Host, using normal security
        /// </summary>
        /// <param name="AdminHost">The admin host</param>
        /// <param name="ServerName">The TM1 server name</param>
        protected void ConnectIntegrated(string AdminHost, string ServerName)
        {
            // A fixed certificate path and certificate ID are used when the caller gives none.
            ConnectIntegrated(AdminHost, ServerName,
                @"D:\Applix\bin\ssl\applixca.pem",
                "tm1adminserver", false);
        }


        /// <summary>
        /// Connect to a TM1 Server with the specified connection details, using normal security
        /// </summary>
        /// <param name="AdminHost">The admin host</param>
        /// <param name="ServerName">The TM1 server name</param>
        /// <param name="CertFile">ssl cert file (and path)</param>
        /// <param name="CertID">ssl cert id (with no path)</param>
        public void ConnectIntegrated(string AdminHost, string ServerName, string CertFile, string CertID, bool reInitialize = false)
        {
            var connection = new TM1Connection();
            connection.AuthType = "Integrated";
            connection.AdminHost = AdminHost;
            connection.TM1Server = ServerName;
            connection.CertFile = CertFile;
            connection.CertID = CertID;
            ConnectIntegrated(connection, reInitialize);
        }

        public void ConnectIntegrated(TM1Connection connection, bool reInitialize = false)
        {
            // Integrated connections only hand the details to the OData layer. reInitialize is not
            // used on this path.
            _oDataNet.SetConnection(connection);
        }

        /// <summary>
        /// Connect to a TM1 Server, use this version when using basic authentication.
        /// </summary>
        /// <param name="AdminHost">The admin host</param>
        /// <param name="ServerName">The TM1 server name</param>
        /// <param name="UserName">The TM1 username</param>
        /// <param name="Password">The TM1 password</param>
        protected void ConnectBasic(string AdminHost, string ServerName, string UserName, string Password)
        {
            ConnectBasic(AdminHost, ServerName, UserName, Password,
                @"D:\Applix\bin\ssl\applixca.pem",
                "tm1adminserver", false);

        }

        /// <summary>
        /// Connect to a TM1 Server with the specified connection details
        /// </summary>
        /// <param name="AdminHost">The admin host</param>
        /// <param name="ServerName">The TM1 server name</param>
        /// <param name="UserName">The TM1 username</param>
        /// <param name="Password">The TM1 password</param>
        /// <param name="CertFile">ssl cert file (and path)</param>
        /// <param name="CertID">ssl cert id (with no path)</param>
        public void ConnectBasic(string AdminHost, string ServerName, string UserName, string Password, string CertFile, string CertID, bool reInitialize = false)
        {

            var connection = new TM1Connection();
            connection.AuthType = "Basic";
            connection.AdminHost = AdminHost;
            connection.TM1Server = ServerName;
            connection.UserName = UserName;
            connection.Password = Password;
            connection.CertFile = CertFile;
            connection.CertID = CertID;
            ConnectBasic(connection, reInitialize);
        }


        public void ConnectBasic(TM1Connection connection, bool reInitialize = false)
        {
            // Basic connections only hand the details to the OData layer. reInitialize is not used
            // on this path.
            _oDataNet.SetConnection(connection);
        }

        #endregion Connect/Server Methods




        #region Older methods

        public void UpdateConnection(string UserName, string Password, string CAMNamespace, string CAMPassport)
        {
            _oDataNet.UpdateConnection(UserName, Password, CAMNamespace, CAMPassport);
        }

        public void TM1ConnectionSet(string conn)
        {
            _oDataNet.SetConnection(conn);
        }

        public string TM1ServerName()
        {
            return _oDataNet.TM1ServerName();
        }

        public string TM1ConnectionUsernameGet()
        {
            var user = _oDataNet.ActiveUser();
            // With no active user the name is an empty string, never null.
            return user != null ? user.Name : "";
        }

        public void Disconnect()
        {
            // On the native path the server session ends as well.
            if (!_use_OData)
                TM1SystemServerDisconnect(hConnectPool, hServer);
            _oDataNet.Disconnect();
        }

        public bool IsConnected()
        {
            return IsConnected(false);
        }

        public bool IsConnected(bool throwOnFailure)
        {
            // The native path reports its own server session: a handle that is not an error value.
            if (!_use_OData)
                return hServer != IntPtr.Zero && !TM1IsError(hServer);
            return _oDataNet.IsConnected(throwOnFailure);
        }


        protected void CheckConnection()
        {
            // Every operation that calls this throws when the connection is missing or lost.
            if (!IsConnected()) throw new Exception("Not connected to TM1 server, or connection to server lost");
        }


        public bool TM1IsConnected()
        {
           return IsConnected();
        }

        #region Security

        /// <summary>
        /// Gets the user groups of the principal
        /// </summary>
        /// <returns></returns>
        public List<string> UserGroups()
        {
            return _oDataNet.UserGroups();
        }


        /// <summary>
        /// Determines whether the current principal is a TM1 Admin.
        /// </summary>
        /// <returns></returns>
        public bool TM1IsAdmin()
        {
            return _oDataNet.IsAdmin();
        }

        public User ActiveUser()
        {
            return _oDataNet.ActiveUser();
        }
        #endregion

        #region Subset Methods


        /// <summary>
        /// The size of a chunk of elements to read from a subset when iterating. 
        /// A value of 1 means to read 1 element per WebService call. So size of 100 means
        /// get 100 elements
        /// </summary>
        public int SubsetChunkSize
        {
            get
            {
                // This sets how many elements one subset read fetches per web service call, for
                // example 100 returns up to 100 elements per call.
                return _subsetChunkSize;
            }
            set
            {
                _subsetChunkSize = value;
            }
        }


        private IntPtr TM1SubsetSelectByPattern(IntPtr hWorkPool, IntPtr hSubset, string pattern, bool selection)
        {

            IntPtr hReturn = IntPtr.Zero;

            try
            {
                // The pattern string is created without the work pool, while the selection flag is
                // created in it.
                hReturn = _dllTM1SubsetSelectByPattern(hWorkPool, hSubset, TM1ValString(pattern), TM1ValBool(hWorkPool, selection));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to select by pattern.    [" + ex.Message + "]", ex.InnerException);
            }

            return hReturn;
        }


        private bool TM1SubsetCheck(IntPtr hWorkPool, IntPtr hSubset)
        {
            bool bReturn = false;

            try
            {
                bReturn = TM1ValBoolGet(_dllTM1SubsetCheck(hWorkPool, hSubset));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to check subset.    [" + ex.Message + "]", ex.InnerException);
            }

            return bReturn;

        }

        private void TM1SubsetSortByHierarchy(IntPtr hWorkPool, IntPtr hSubset)
        {
            try
            {
                _dllTM1SubsetSortByHierarchy(hWorkPool, hSubset);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to sort the elements in the subset.    [" + ex.Message + "]", ex.InnerException);
            }

        }

        private void TM1SubsetSelectNone(IntPtr hWorkPool, IntPtr hSubset)
        {
            try
            {
                _dllTM1SubsetSelectNone(hWorkPool, hSubset);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to clear the selection flag from the selected elements in the subset.    [" + ex.Message + "]", ex.InnerException);
            }
        }


        private void TM1SubsetSelectionKeep(IntPtr hWorkPool, IntPtr hSubset)
        {
            try
            {
                _dllTM1SubsetSelectionKeep(hWorkPool, hSubset);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to remove non-selected elements from the subset.    [" + ex.Message + "]", ex.InnerException);
            }
        }

        private void TM1SubsetSelectionDelete(IntPtr hWorkPool, IntPtr hSubset)
        {
            try
            {
                _dllTM1SubsetSelectionDelete(hWorkPool, hSubset);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to delete selected elements from the subset.    [" + ex.Message + "]", ex.InnerException);
            }
        }

        private void TM1SubsetSelectionInsertChildren(IntPtr hWorkPool, IntPtr hSubset)
        {
            try
            {
                _dllTM1SubsetSelectionInsertChildren(hWorkPool, hSubset);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to insert children under the selected elements. [" + ex.Message + "]", ex.InnerException);
            }
        }


        private void TM1SubsetAll(IntPtr hSubset)
        {
            try
            {
                // This call takes the connection handle instead of a work pool.
                _dllTM1SubsetAll(hConnectUser, hSubset);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to populate subset with all elements from the parent dimension.    [" + ex.Message + "]", ex.InnerException);
            }
        }

        /// <summary>
        /// Updates the subset name.
        /// </summary>
        /// <param name="hPool">Handle to the pool object that will be used to store value objects created during the execution of this method.</param>
        /// <param name="hOldSubset">Handle of the subset whose data will be replaced.</param>
        /// <param name="hNewSubset">Handle of the subset whose data will be replacing that of the old subset.</param>
        /// <returns></returns>
        /// TM1_DLL TM1ValHandle TM1IMPEXP_LINKING TM1SubsetUpdate(
        ///    TM1ValHandle hPool,
        ///    TM1SubsetHandle hOldSubset,
        ///    TM1SubsetHandle hNewSubset);

        private IntPtr TM1SubsetUpdate(IntPtr hPool, IntPtr hOldSubset, IntPtr hNewSubset)
        {

            IntPtr hReturn = IntPtr.Zero;

            try
            {
                hReturn = _dllTM1SubsetUpdate(hPool, hOldSubset, hNewSubset);

                // An error handle becomes an exception here. The catch then adds the hint that
                // neither the dimension nor the new subset may be empty.
                if (TM1IsError(hReturn))
                    throw new Exception("Unable to update subset.");
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to update subset. Please make sure the dimension and the new subset are not empty. [" + ex.Message + "]", ex.InnerException);
            }

            return hReturn;
        }

        #endregion Subset Methods
        #endregion Older methods
        #endregion TM1 API Methods
    }
}
