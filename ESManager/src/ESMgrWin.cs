using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Windows.Forms;
using TM1APINet;
using RenneNia;
using ESObjects;
using System.Security.Principal;

namespace ESManager
{
#region Helper objects for filtering

    /// <summary>
    /// A filter over trace items: returns true for an item that should be kept.
    /// </summary>
    public delegate bool UserFilterLevelDelegate(ESTraceItem item);

#endregion
	/// <summary>
	/// Defines the interface between ES admin utility and data layer manager
	/// </summary>
    public class ESMgrWin
    {
        #region Internal Api Wrapper

        /// <summary>
        /// Api object accessor
        /// </summary>
        public TM1APINetManager Api
        {
            get { return _apiManager; }
            set { _apiManager = value; }
        }

        private TM1APINetManager _apiManager = null;
        #endregion

        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        public ESMgrWin(ESConfig esConfig)
        {
            //Load config, logger, language and cache managers
            EvviTix.ES.Managed.ConfigNet cfgNet = new EvviTix.ES.Managed.ConfigNet(esConfig);
            ESConfig config = cfgNet.GetESConfig();
            
            // With no language path configured, the current directory is used.
            if (String.IsNullOrEmpty(config.LanguagePath))
                config.LanguagePath = RenneNia.MiscUtils.GetCurrentDirectory();
            // A trailing backslash is added so that language file names can be appended to the
            // path directly.
            if (!config.LanguagePath.EndsWith(@"\"))
                config.LanguagePath += @"\";

            // The construction order matters: language first, then the logger, which takes it. The
            // data cache takes both, and the Api manager takes the language, logger and cache.
            EvviTix.ES.Managed.LanguageNet langNet = new EvviTix.ES.Managed.LanguageNet(config.LanguagePath, "Language", "en");
            EvviTix.ES.Managed.LoggerNet logNet = new EvviTix.ES.Managed.LoggerNet(langNet);
            // The logger and the cache are initialized from the same config object, and the cache
            // and Api use the "Default" section, before any call goes through Api.
            logNet.Initialize(cfgNet);
            EvviTix.ES.Managed.DataCacheNet dcNet = new EvviTix.ES.Managed.DataCacheNet(langNet, logNet);
            dcNet.Initialize(cfgNet, "Default");

            Api = new TM1APINetManager(langNet,logNet);
            Api.Initialize(cfgNet, dcNet, "Default");
        }

        #endregion

        #region Utility methods

        /// <summary>
        /// Utility method to login to a TM1 server instance
        /// </summary>
        /// <param name="sHost">mandatory, the host server to connect to</param>
        /// <param name="sServer">the TM1 server name</param>
        /// <param name="sUserName">the user name for the TM1 session</param>
        /// <param name="sPassword">the password for the TM1 session</param>
        /// <param name="sCertFile">optinal cert file for authentication</param>
        /// <param name="sCertID">optinal cert id for authentication</param>
        /// <param name="isIntegrated">determines if the authentication is manual (default) or integrated</param>
        /// <returns>true = login is successful, false = otherwise </returns>
        public virtual bool Login(string sHost, string sServer, string sUserName, string sPassword, string sCertFile, string sCertID, bool isIntegrated = false)
        {
            TM1Connection tm1Conn = new TM1Connection();
            tm1Conn.AdminHost = sHost;
            tm1Conn.TM1Server = sServer;
            tm1Conn.UserName = sUserName;
            tm1Conn.Password = sPassword;
            tm1Conn.CertFile = sCertFile;
            tm1Conn.CertID = sCertID;
            // Only the flag selects integrated mode. Otherwise AuthType is empty, and the other
            // Login overload connects with basic authentication.
            tm1Conn.AuthType = (isIntegrated) ? "integrated" : "";
            return this.Login(tm1Conn);
        }

        /// <summary>
        /// Method to login to a TM1 server instance using a supplied connection
        /// </summary>
        /// <param name="tm1Connection">connection object</param>
        /// <returns>true = login is successful, false = otherwise </returns>
        public virtual bool Login(TM1Connection tm1Connection)
        {
            // The disconnect and the new connect happen under one lock hold, so no other call can
            // run against a half-closed or half-opened session in between.
            lock (_Lock)
            {
                // if already connected then disconnect first
                if (this.IsConnected())
                    this.Disconnect();

                try
                {
                    // A null AuthType is treated as empty, and matching ignores case. Any value
                    // not listed below, including an empty one, falls through to basic
                    // authentication.
                    switch ((tm1Connection.AuthType ?? "").ToLower())
                    {
                        case "camnamespace":
                            {
                                Api.TM1SystemServerConnectWithCAMNamespace(tm1Connection, false);
                                break;
                            }
                        case "camnamespaceintegrated":
                            {
                                // A CamUri already on the connection is used as given. The server
                                // is asked for its dispatch URI only when none was supplied.
                                string camUri = tm1Connection.CamUri;
                                if (string.IsNullOrEmpty(camUri))
                                    camUri = Api.TM1CAMDispatchUriGet(tm1Connection);
                                // With no URI from either source the exception is caught below,
                                // logged, and Login returns false.
                                if (string.IsNullOrEmpty(camUri))
                                    throw new System.Exception("Unable to get CAM dispatch URI.");
                                // The passport request gets a separate connection holding only the
                                // CAM fields and the API version. The server, host and certificate
                                // values are passed to the connect call on their own.
                                TM1Connection camConn = new TM1Connection { CamUri = camUri, UserName = tm1Connection.UserName, Password = tm1Connection.Password, CamNamespace = tm1Connection.CamNamespace, VersionMajor = Api.API_Major_Version, VersionMinor = Api.API_Minor_Version };
                                string camPassport = MiscUtils.CAMPassportGet(camConn);
                                if (string.IsNullOrEmpty(camPassport))
                                    throw new System.Exception("Unable to get CAM passport.");
                                Api.TM1SystemServerConnectWithCAMPassport(camPassport, tm1Connection.TM1Server, tm1Connection.AdminHost, tm1Connection.CertFile, tm1Connection.CertID, false);
                                break;
                            }
                        case "campassport":
                            {
                                string camPassport = tm1Connection.CamPassport;
                                if (string.IsNullOrEmpty(camPassport))
                                {
                                    TM1Connection camConn = new TM1Connection { CamUri = tm1Connection.CamUri, UserName = tm1Connection.UserName, Password = tm1Connection.Password, VersionMajor = Api.API_Major_Version, VersionMinor = Api.API_Minor_Version };
                                    camPassport = MiscUtils.CAMPassportGet(camConn);
                                    if (string.IsNullOrEmpty(camPassport))
                                        throw new System.Exception("Unable to get CAM passport using dispatch URI [" + tm1Connection.CamUri + "]");
                                    tm1Connection.CamPassport = camPassport;
                                }
                                Api.TM1SystemServerConnectWithCAMPassport(tm1Connection, false);
                                break;
                            }
                        case "integrated":
                            {
                                // Integrated login connects under the identity returned by
                                // Impersonate.
                                WindowsImpersonationContext impersonationContext = Impersonation.Impersonate();
                                try
                                {
                                    Api.ConnectIntegrated(tm1Connection, false);
                                }
                                finally
                                {
                                    if (impersonationContext != null)
                                        Impersonation.Unimpersonate(impersonationContext);
                                }
                                break;
                            }
                        default:
                            {
                                Api.ConnectBasic(tm1Connection, false);
                                break;
                            }
                    }
                }
                catch (System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }

            // Success is read back from the server state, not from the switch. Any exception from
            // a connect call has already been logged, so a failed login shows up only as false
            // here.
            return IsConnected();
        }

        /// <summary>
		/// Utility method to determine if instance is connected to a TM1 server
		/// </summary>
        /// <returns>true = is connected, false = otherwise </returns>
		public bool IsConnected()
		{
            lock(_Lock)
            {
                try
                {
                    // Errors raised while checking the connection are logged and reported as not
                    // connected, not thrown to the caller.
                    return Api.IsConnected();
                }
                catch(System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }
			return false;
		}
		
		/// <summary>
		/// Utility method to disconnect from a TM1 server instance
		/// </summary>
		public void Disconnect()
		{
            lock(_Lock)
            {
                try
                {
                    // A failure while disconnecting is logged only, so Login still goes on to the
                    // connect attempt.
                    Api.Disconnect();
                }
                catch(System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }
		}

        #endregion

        #region AdminSvr methods
		/// <summary>
		/// Utility method to retrieve list of cubes on a TM1 server
		/// </summary>
		/// <param name="bIncludeControlObjs">true = include control cubes</param>
		/// <returns>ESCubeList object</returns>
		public ESCubeList TM1Cubes(bool bIncludeControlObjs)
		{
            lock(_Lock)
            {
                try
                {
                    if(IsConnected())
                    {
                        QueryFilters filters = new QueryFilters();
                        filters.IncludeControlObjects = bIncludeControlObjs;
                        return Api.TM1ServerCubes(filters);
                    }
                }
                catch(System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }
			// Null means either no connection or a logged error, and callers cannot tell which
			// from the return value alone.
			return null;
		}
		
		/// <summary>
		/// Utility method to retrieve list of views on a cube
		/// </summary>
		/// <param name="sCubeName">name of cube</param>
		/// <returns>ESList of UserViewObjects</returns>
		public ESList TM1CubeViews(string sCubeName)
		{
            lock(_Lock)
            {
                try
                {
                    if(IsConnected())
                    {
                        return this.Api.TM1CubeViews(sCubeName);
                    }
                }
                catch(System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }
            return null;
		}

        /// <summary>
        /// Utility method to retrieve list of subsets on a TM1 dimension
        /// </summary>
        /// <param name="sDimension">name of dimension</param>
        /// <param name="sHierarchy">name of hierarchy</param>
        /// <returns>ESSubsetList</returns>
        public ESSubsetList TM1DimensionSubsets(string sDimension, string sHierarchy)
        {
            lock (_Lock)
            {
                try
                {
                    if (IsConnected())
                    {
                        return this.Api.TM1DimensionSubsets(sDimension, sHierarchy, true);
                    }
                }
                catch (System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }
            return null;
        }

		#endregion
	
		#region TM1ProcessDefn methods

        /// <summary>
        /// Utility method to retrieve a process definition object
        /// </summary>
        /// <param name="sProcName">name of process</param>
        /// <returns>ESProcessDefn object</returns>
        public ESProcessDefn TM1ProcessDefn(string sProcName)
        {
            lock (_Lock)
            {
                try
                {
                    if (IsConnected())
                    {
                        return Api.TM1ProcessDefnGet(sProcName);
                    }
                }
                catch (System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Utility method to execute a TM1 process by name
        /// </summary>
        /// <param name="sProcessName">The TM1 process name to execute</param>
        public void TM1ExecuteProcessByName(string sProcessName)
        {
            lock (_Lock)
            {
                try
                {
                    if (IsConnected())
                    {
                        // The process runs with an empty parameter list, so its parameters keep
                        // their defaults on the server.
                        Api.TM1ProcessExecute(sProcessName, new List<RenneNia.Parameter>());
                    }
                }
                catch (System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }
        }

        /// <summary>
        /// Utility method to create a TM1 process object using the passed in process definition
        /// </summary>
        /// <param name="defn">ESProcssDefn with cube, MDX info for creating and executing a process </param>
        /// <returns>returns newly created ESProcessDefn object or null </returns>
        public ESProcessDefn TM1CreateProcessByDefn(ESProcessDefn defn)
        {
            ESProcessDefn procDefn = null;
            lock (_Lock)
            {
                try
                {
                    if (IsConnected())
                    {
                        ErrorList errList = new ErrorList();
                        //generate a unique name
                        System.String procName = System.DateTime.UtcNow.Ticks.ToString();
                        // This overwrites the caller's Name on the object passed in, so the caller
                        // sees the generated name afterwards.
                        defn.Name = procName;
                        Api.TM1ProcessCreateByDefn(defn);
                        if (errList.List != null && errList.List.Count > 0)
                        {
                            foreach (Error err in errList.List)
                                ESTraceLog.AddItem("Error creating process. " + err.Message);
                        }

                        // On the OData path the caller's definition is returned as it stands, with
                        // the generated name, and the process is not read back from the server.
                        if (Api.Use_OData)
                            return defn;

                        // Retrieve the process from TM1 with it's correct process values
                        procDefn = Api.TM1ProcessDefnGet(procName);
                        // check if process cube is what's defined.
                        if (procDefn == null || procDefn.Datasource.Cube != defn.Datasource.Cube)
                            return null;
                    }
                }
                catch (System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }
            // This is still null when there was no connection or an exception was logged.
            return procDefn;
        }

        /// <summary>
        /// Utility method to create a process using given properties
        /// </summary>
        /// <param name="sCube">the cube to create this process against</param>
        /// <param name="sProlog"></param>
        /// <param name="sMetaData"></param>
        /// <param name="sData"></param>
        /// <param name="sEpilog"></param>
        /// <param name="sTypeName"></param>
        /// <param name="esType"></param>
        /// <returns>returns new ESProcessDefn object or null if unsuccessful</returns>
        public ESProcessDefn TM1CreateProcess(string sCube, string sProlog = "",
            string sMetaData = "", string sData = "", string sEpilog = "",
            string sTypeName = "", ESProcessDatasourceType esType = ESProcessDatasourceType.ESProcessDatasourceCubeView)
        {
            ESProcessDefn procDefn = new ESProcessDefn();
            // The process is set to run in the foreground and not to be saved, with no success
            // notification or web method.
            procDefn.Background = false;
            procDefn.Save = false;
            procDefn.SuccessNotify = null;
            procDefn.WebMethod = null;

            // Summary Tab Properties
            procDefn.Prolog = sProlog;
            procDefn.MetaData = sMetaData;
            procDefn.Data = sData;
            procDefn.Epilog = sEpilog;

            // Advanced Parameters
            procDefn.Parameters = new List<ESProcessParameter>();
            ESProcessParameter esProcParamater = new ESProcessParameter();
            esProcParamater.Type = ESProcessParameterType.ESProcessParameterString;
            procDefn.Parameters.Add(esProcParamater);

            // Advanced Datasource
            procDefn.Datasource = new ESProcessDatasource();
            procDefn.Datasource.Unicode = false;
            procDefn.Datasource.Cube = sCube;
            procDefn.Datasource.Delimiter = ",";
            // A value of 0 means no input rows are skipped as headers.
            procDefn.Datasource.HeaderRecords = 0;
            procDefn.Datasource.Name = "TM1";
            procDefn.Datasource.Type = esType;
            // The view name is placed in Datasource.View whatever esType is.
            procDefn.Datasource.View = sTypeName;

            // Get the dim names for the selected cube
            List<ESDimension> dimNames = TM1CubeDimensions(sCube);
            // Count of the dims
            if (dimNames != null && dimNames.Count > 0)
            {
                // Advanced Columns
                procDefn.Datasource.Columns = new List<ESProcessColumn>();
                // Variables are numbered from 1 in cube dimension order, and the value column
                // comes last. For example, a cube with 3 dimensions gives col1, col2 and col3 at
                // VarPosition 1 to 3, then "value" at VarPosition 4.
                int varPos = 1;
                foreach (ESDimension dimName in dimNames)
                {
                    ESProcessColumn col = new ESProcessColumn();
                    col.ColType = ESProcessColType.ESProcessColTypeDefault;
                    col.Length = 0;
                    col.Type = ESProcessVarType.ESProcessVarTypeString;
                    // Position stays 0 for every column. Only VarPosition tells the columns apart.
                    col.Position = 0;
                    col.Name = "col" + varPos;
                    col.VarPosition = varPos++;
                    procDefn.Datasource.Columns.Add(col);
                }


                // Add Row for Value
                ESProcessColumn colValue = new ESProcessColumn();
                colValue.ColType = ESProcessColType.ESProcessColTypeDefault;
                colValue.Length = 0;
                colValue.Type = ESProcessVarType.ESProcessVarTypeString;
                colValue.Position = 0;
                colValue.Name = "value";
                colValue.VarPosition = varPos++;
                procDefn.Datasource.Columns.Add(colValue);
            }

            procDefn.WizardData = new ESProcessWizardData();
            procDefn.WizardData.AdditionalValues.Add(new SerializableTuple("CubeAction", "1511"));     //CubeClearData
            procDefn.WizardData.AdditionalValues.Add(new SerializableTuple("DataAction", "1503"));     //CubeSetData
            procDefn.WizardData.AdditionalValues.Add(new SerializableTuple("CubeLogChanges", "0"));     //disable logging

            // Create the process
            return TM1CreateProcessByDefn(procDefn);
        }

        /// <summary>
        /// Utility method to delete a process
        /// </summary>
        /// <param name="sProcName">name of process</param>
        public void TM1DeleteProcess(string sProcName)
        {
            lock (_Lock)
            {
                try
                {
                    if (IsConnected())
                    {
                        Api.TM1ProcessDelete(sProcName);
                    }
                }
                catch (System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }
        }
        #endregion

		#region TM1View methods
        /// <summary>
        /// Utility method to create a TM1 view object using the passed in view definition.
        /// </summary>
        /// <param name="viewDefn">ESViewDefn object</param>
        /// <returns>true = view create successful</returns>
        public bool TM1ViewCreateByDefn(ESViewDefn viewDefn)
        {
            lock (_Lock)
            {
                try
                {
                    if (IsConnected())
                    {
                        Error err = new Error();
                        Api.TM1ViewCreateByDefn(viewDefn, ref err, false);
                        if(!err.Success)
                            ESTraceLog.AddItem("Error creating view. " + err.Message);
                        // The success flag comes from the Error object filled by the Api call. The
                        // message has already been logged when it is false.
                        return err.Success;
                        
                    }
                }
                catch (System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
                // This false covers both the not-connected case and a caught exception.
                return false;
            }
        }

        /// <summary>
        /// Utility method to delete a view
        /// </summary>
        /// <param name="sCubeName">name of cube</param>
        /// <param name="sViewName">name of view</param>
        public void TM1ViewDelete(string sCubeName, string sViewName)
        {
            lock (_Lock)
            {
                try
                {
                    if (IsConnected())
                    {
                        Api.TM1ViewDelete(sCubeName, sViewName);
                    }
                }
                catch (System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }
        }

		/// <summary>
		/// Utility method to retrieve definition of a view
		/// </summary>
		/// <param name="sCubeName">name of cube</param>
		/// <param name="sViewName">name of view</param>
		/// <returns>ESViewDefn object</returns>
		public ESViewDefn TM1ViewDefnGet(string sCubeName, string sViewName)
		{
            lock(_Lock)
            {
                try
                {
                    if(IsConnected())
                    {
                        return Api.TM1ViewDefnGet(sCubeName, sViewName, 0);
                    }
                }
                catch(System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }
            return null;
		}

        /// <summary>
        /// Utility method to retrieve the dimensions of a cube
        /// </summary>
        /// <param name="sCubeName">name of cube</param>
        /// <returns>list of ESDimension objects</returns>
        public List<ESDimension> TM1CubeDimensions(string sCubeName)
        {
            lock (_Lock)
            {
                try
                {
                    if (IsConnected())
                    {
                        return Api.TM1CubeDimensions(sCubeName);
                    }
                }
                catch (System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }
            return null;
        }

		/// <summary>
		/// Utility method to get the data cube view of a TM1 view based on the passed in view definition
		/// </summary>
		/// <param name="viewDefn">view defn object with view identifiers</param>
		/// <returns>ESView object or null</returns>
        public ESView TM1ViewByDefn(ESViewDefn viewDefn)
		{
            lock(_Lock)
            {
                try
                {
                    if(IsConnected())
                    {
                        ESView esv = Api.TM1ViewByDefn(viewDefn);
                        // A view returned without a RowTemplate counts as a failure and gives
                        // null. A null esv throws here, and that is caught and logged like any
                        // other error.
                        if(esv.RowTemplate != null)
                            return esv;
                    }
                }
                catch(System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }
			return null;
		}

        /// <summary>
        /// Utility method to get the data cube view of a TM1 view 
        /// </summary>
        /// <param name="sCubeName">name of the cube</param>
        /// <param name="sViewName">name of the view</param>
        /// <returns>ESView object or null</returns>
        public ESView TM1View(string sCubeName, string sViewName)
        {
            ESViewDefn defn = new ESViewDefn();
            defn.CubeName = sCubeName;
            defn.ViewName = sViewName;
            return TM1ViewByDefn(defn);
        }
		#endregion
		
		#region TM1Ess methods
		/// <summary>
		/// Utility method to get the individual member data of a TM1 row based on the passed in row definition
		/// </summary>
		/// <param name="rowDefn">ESRowDefn object with subset identifiers</param>
		/// <returns>ESSubset object or null</returns>
		public ESSubset TM1SubsetByDefn(ESRowDefn rowDefn)
		{
            lock(_Lock)
            {
                try
                {
                    if(IsConnected())
                    {
                        // The row and column overloads differ only in the definition type passed
                        // to the generic Api call. Both pass false for the two flags.
                        return Api.TM1SubsetByDefn<ESRowDefn>(rowDefn, false, false);
                    }
                }
                catch(System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }
			return null;
		}
		/// <summary>
		/// Utility method to get the individual member data of a TM1 column based on the passed in column definition
		/// </summary>
		/// <param name="colDefn">ESColumnDefn object with subset identifiers</param>
		/// <returns>ESSubset object or null</returns>
		public ESSubset TM1SubsetByDefn(ESColumnDefn colDefn)
		{
            lock(_Lock)
            {
                try
                {
                    if(IsConnected())
                    {
                        return Api.TM1SubsetByDefn<ESColumnDefn>(colDefn, false, false);
                    }
                }
                catch(System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }
			return null;
		}
		
		/// <summary>
		/// Utility method to get the individual member data of specified dimension and hierarchy
		/// </summary>
		/// <param name="sDimName">dimension name</param>
		/// <param name="sHierarchyName">hierarchy name</param>
		/// <param name="BreakHierarchy"></param>
		/// <param name="Sort"></param>
		/// <param name="AttrName1"></param>
		/// <param name="AttrName2"></param>
		/// <param name="AttrName3"></param>
		/// <param name="AttrName4"></param>
		/// <param name="AttrName5"></param>
		/// <returns>ESSubset object or null</returns>
		public ESSubset TM1DimensionMembers(string sDimName, string sHierarchyName, bool BreakHierarchy = true, string Sort = "",
            string AttrName1 = "", string AttrName2 = "", string AttrName3 = "", string AttrName4 = "", string AttrName5 = "")
		{
            lock(_Lock)
            {
                try
                {
                    if(IsConnected())
                    {
                        // The sort and attribute names are passed through unchanged. Empty
                        // defaults leave the choice to the Api.
                        return Api.TM1DimensionMembers(sDimName, sHierarchyName, BreakHierarchy, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
                    }
                }
                catch(System.Exception ex)
                {
                    ESTraceLog.AddItem(ex);
                }
            }
			return null;
		}

     #endregion
        /// <summary>
        /// One static lock is shared by every instance, so all calls through any ESMgrWin in the
        /// process run one at a time. The lock is re-entrant for the same thread, so methods that
        /// call IsConnected or TM1CubeDimensions while already holding it do not deadlock.
        /// </summary>
        private static Object _Lock = new Object();

        /// <summary>
        /// Utility methods
        /// </summary>
        public class Utils
        {
            /// <summary>
            /// Returns the exception message.
            /// </summary>
            /// <param name="ex"></param>
            /// <returns></returns>
            public static string GetExceptionMessage(System.Exception ex)
            {
                string dummy;
                // The inner exception message is discarded. Use the other overload when it is
                // needed.
                return TM1APINet.TM1APINetManager.GetExceptionMessage(ex, out dummy);
            }

            /// <summary>
            /// Returns the exception message.
            /// </summary>
            /// <param name="ex"></param>
            /// <param name="innerExceptionMessage"></param>
            /// <returns></returns>
            public static string GetExceptionMessage(System.Exception ex, out string innerExceptionMessage)
            {
                return TM1APINet.TM1APINetManager.GetExceptionMessage(ex, out innerExceptionMessage);
            }
        } // Utils
    }
}
