using System;
using System.Collections.Generic;
using System.Collections;  // Hashtables are used to loop through DynamicList Objects
using System.Linq;


namespace TM1APINet
{
    using RenneNia;
    using ESObjects;


    public partial class TM1APINetManager
    {
        #region ------------------------- CHORE ------------------------

        /// <summary>
        /// Create a chore from a chore definition.
        /// </summary>
        /// <param name="choreName"></param>
        /// <param name="choreDefn"></param>
        /// <param name="errorInfo"></param>
        protected void TM1ChoreCreateByDefn(string choreName, ESChoreDefn choreDefn, ref Error errorInfo)
        {
            // The web API path creates the chore from the definition in one call and skips the
            // checks made on the native path below. The errorInfo argument is never set on this
            // path.
            if (_use_OData)
            {
                _oDataNet.TM1ChoreCreateByDefn(choreDefn);

                // Chore must be activated manually.
                if (choreDefn.Active)
                    _oDataNet.TM1ChoreActivate(choreName);
            }
            else
            {
                IntPtr hPool = System.IntPtr.Zero;
                IntPtr hChore = System.IntPtr.Zero;
                IntPtr hSteps = System.IntPtr.Zero;
                int days = 0;
                int hours = 0;
                int min = 0;
                int sec = 0;
                Boolean active = false;

                // Every early return below still reaches the finally block, so the value pool is
                // destroyed on all exits.
                try
                {
                    // The error is reported only when the caller passed a non-null errorInfo. With
                    // a null errorInfo the checks below return silently, and an exception is
                    // thrown on to the caller.
                    if (choreDefn == null)
                    {
                        // Error 02 - Chore Definition is not supplied.
                        if (errorInfo != null)
                            errorInfo = new Error("E-ESAPI-CHOR-0001", "Chore definition cannot be blank.");

                        return;
                    }

                    // All temporary values below, including string, index, real and array values,
                    // are allocated in this pool and freed together in the finally block.
                    hPool = TM1ValPoolCreate();

                    hChore = TM1ChoreCreateEmpty(hPool, choreName);

                    // A zero handle and an error value are both treated as a failed creation.
                    if (hChore == IntPtr.Zero || TM1IsError(hChore) == true)
                    {
                        if (errorInfo != null)
                            // Chore could not be created
                            errorInfo = new Error("E-ESAPI-CHOR-0001", "Unable to create empty chore.");

                        return;
                    }

                    // on error
                    if (TM1IsError(hChore) == true)
                    {
                        if (errorInfo != null)
                            // Chore could not be created
                            errorInfo = new Error("E-ESAPI-CHOR-0001", "Error occured while trying to create chore "
                                + "[" + choreName + "]. Error received: " + TM1ValErrorString(hChore));

                        return;
                    }

                    // Set start time
                    string startTime = !string.IsNullOrEmpty(choreDefn.StartTime) ? choreDefn.StartTime : DateTime.Now.ToString();
                    // When no start time is given, the local current time is used, formatted with
                    // the current culture's DateTime.ToString().
                    TM1ObjectPropertySet(hPool, hChore, TM1ChoreStartTime(), TM1ValString(startTime));

                    // set frequency
                    days = choreDefn.Days;
                    // Each part of the frequency is read separately, because the parts are
                    // zero-padded and concatenated into one string below.
                    hours = choreDefn.Hours;
                    min = choreDefn.Minutes;
                    sec = choreDefn.Seconds;

                    // validate frequency object
                    if (days + hours + min + sec < 1)
                    {
                        if (errorInfo != null)
                            // Chore could not be created
                            errorInfo = new Error("E-ESAPI-CHOR-0001", "Error occured while trying to create chore "
                                + "[" + choreName + "]. Error received: chore frequency is invalid.");

                        // The chore object already exists at this point but has not been
                        // registered. Destroying the pool in the finally block is the only
                        // cleanup.
                        return;
                    }

                    // Transform frequency to what TM1 expects: Example 000111111 (days, hours, minutes, seconds)
                    string freq = (string.Format("{0:000}", days))
                                   + (string.Format("{0:00}", hours))
                                   + (string.Format("{0:00}", min))
                                   + (string.Format("{0:00}", sec));
                    // The frequency is set as a string value, not as a number.
                    TM1ObjectPropertySet(hPool, hChore, TM1ChoreFrequency(), TM1ValString(freq));

                    // set active status
                    active = choreDefn.Active;

                    // Add the steps
                    if (choreDefn.Processes.Count == 0)
                    {
                        if (errorInfo != null)
                            // Chore could not be created
                            errorInfo = new Error("E-ESAPI-CHOR-0001", "Error occured while trying to create chore "
                                + "[" + choreName + "]. Error received: chore must contain at least 1 process.");

                        return;
                    }

                    // The steps array is sized to the full process count, with one slot per
                    // process.
                    IntPtr[] Steps = new IntPtr[choreDefn.Processes.Count];
                    int StepCounter = 0;
                    // Loop thru the step properies
                    foreach (ESChoreProcess cProcess in choreDefn.Processes)
                    {
                        // Process Name
                        string sProcName = cProcess.Name;
                        IntPtr Step = IntPtr.Zero;

                        // Processes with no name are skipped and get no step.
                        if (string.IsNullOrEmpty(sProcName))
                            continue;

                        // Get the params
                        IntPtr hStepIndex = TM1ValIndex(hPool, 16);    // Step property Index
                        IntPtr hProcName = TM1ValString(sProcName);         // Step property



                        // Parameters are passed in the order they appear in the definition,
                        // because the native step array is positional.
                        IntPtr[] sParams = new IntPtr[cProcess.Parameters.Count];      // Process Params
                        int paramCounter = 0;

                        // loop thru process params
                        foreach (ESChoreProcessParam cParam in cProcess.Parameters)
                        {
                            string val = cParam.Value;
                            IntPtr pVal = IntPtr.Zero;

                            // Numeric parameters are sent as real values built from the string.
                            // All other types are sent as strings.
                            if (cParam.Type == ChoreParamType.Numeric)
                                pVal = TM1ValReal(hPool, val);
                            else
                                pVal = TM1ValString(val);

                            sParams[paramCounter++] = pVal;
                        }

                        // Add the Params to the Params Value object
                        IntPtr[] processArray = new IntPtr[3] { hStepIndex, hProcName, TM1ValArray(hPool, sParams) };
                        Step = TM1ValArray(hPool, processArray);

                        // Add the Step to the Steps Values array object
                        Steps[StepCounter++] = Step;
                    }

                    // Add the steps back into the chore
                    hSteps = TM1ValArray(hPool, Steps);
                    // Steps must be set on the chore before it is registered, so that they are
                    // saved with it.
                    TM1ObjectPropertySet(hPool, hChore, TM1ChoreSteps(), hSteps);

                    // First register and save the chore
                    //
                    // on success: return a TM1 object handle to the chore.  on failure: return
                    // an Error TM1 value handle (test with TM1ISERROR() function after call.)
                    IntPtr hRegistered = TM1ObjectRegister(hPool, hServer, hChore, choreName);
                    if (TM1IsError(hRegistered) == true)
                    {
                        if (errorInfo != null)
                            errorInfo = new Error("E-ESAPI-CHOR-0001", "Error occured while trying to register chore "
                                + "[" + choreName + "]. Error received: " + TM1ValErrorString(hRegistered));

                        return;
                    }

                    // Activate chore after register
                    if (active == true)
                    {
                        hChore = TM1ObjectListHandleByNameGet(hPool, hServer,
                                    TM1ServerChores(), choreName);

                        TM1ObjectPropertySet(hPool, hChore, TM1ChoreActive(), TM1ValBool(hPool, active));
                    }
                }
                catch (Exception e)
                {
                    if (errorInfo != null)
                        errorInfo = new Error("E-ESAPI-CHOR-0002", e.Message, e);
                    else
                        throw;
                }
                finally
                {
                    // The pool is destroyed on every exit, including after an exception.
                    TM1ValPoolDestroy(hPool);
                }
            }
        }

        /// <summary>
        /// Deletes a Chore from a TM1 Server.
        /// If the Chore does not exist, it fails gracefully.
        /// Review the "SHOWERROR" directive if errors are being generated and not gracefully handled.
        /// </summary>
        /// <param name="sChoreName">Name of the Chore.</param>
        /// <returns>Throws an exception if the Chore does not exist.</returns>
        protected void TM1ChoreDelete(string choreName)
        {
            Error errorInfo = null;
            // A null errorInfo makes the overload below rethrow on failure instead of failing
            // silently.
            TM1ChoreDelete(choreName, ref errorInfo);
        }

        /// <summary>
        /// Deletes a Chore from a TM1 Server.
        /// If the Chore does not exist, it fails gracefully.
        /// Review the "SHOWERROR" directive if errors are being generated and not gracefully handled.
        /// </summary>
        /// <param name="sChoreName">Name of the Chore.</param>
        /// <returns>Throws an exception if the Chore does not exist.</returns>
        protected void TM1ChoreDelete(string choreName, ref Error errorInfo)
        {
            IntPtr hPool = System.IntPtr.Zero;

            // On the web API path, errors from the delete are not caught here and go straight to
            // the caller.
            if (_use_OData)
            {
                _oDataNet.TM1ChoreDelete(choreName);
            }
            else
            {
                try
                {
                    // prepare a private memory pool for temporary TM1 value memory management
                    hPool = TM1ValPoolCreate();

                    // Get the handle to the server chore
                    IntPtr hChore = TM1ObjectListHandleByNameGet(hPool, 
                        hServer, TM1ServerChores(), choreName);

                    // If a handle to the object was returned then delete it
                    if (hChore != System.IntPtr.Zero)
                        TM1ObjectDelete(hPool, hChore);
                }
                catch (Exception e)
                {
                    //Error is generated silently if errorInfo was not passed
                    if (errorInfo != null)
                        errorInfo = new Error("", e.Message, e);
                    else
                        throw;
                }
                finally
                {
                    // destroy the private memory pool. Getting rid of it will also destroy any TM1 values memory.
                    TM1ValPoolDestroy(hPool);
                }
            }
        }

        #endregion  ---------------- Chores ------------------ 


        #region  ---------------------- CUBE ------------------------

        /// <summary>
        /// Reads a value from the cube at the given coordinates.
        /// </summary>
        /// <param name="hPool"></param>
        /// <param name="hCube"></param>
        /// <param name="aryElems">Array of elements indicating where to retrieve data from. 
        /// The number of elements must match the number of dimensions in the cube exactly or 
        /// function will return null.</param>
        /// <returns></returns>
        private IntPtr TM1CubeCellValueGet(IntPtr hPool, IntPtr hCube, IntPtr[] aryElems)
        {

            IntPtr hReturnedData = IntPtr.Zero;

            try
            {
                // The element array length must equal the cube's dimension count.
                IntPtr Elements = TM1ValArray(hPool, aryElems, (ulong)aryElems.Length);
                hReturnedData = _dllTM1CubeCellValueGet(hPool, hCube, Elements);
            }
            catch (Exception e)
            {
                // Only the inner exception of the caught exception is kept, so the original
                // exception itself is not chained.
                throw new Exception("Unable to write data to a cube.    [" + e.Message + "]", e.InnerException);
            }
            return hReturnedData;
        }

        /// <summary>
        /// Writes a value to the cube at the given coordinates. Use TM1ViewOpen and TM1View* and TM1VirtualCubeCreate
        /// functions to create a transient cube where the values should be written.
        /// </summary>
        /// <param name="hPool">Handle to the pool where to look for the cube.</param>
        /// <param name="hCube">Paramter must contain a valid TM1 cube object created with a server object by a call to the 
        /// TM1CubeCreate function (hServer is required only for this function, the rest of the worksheet functions in 
        /// the library use no server handle). Parameter cannot be the empty array {}.</param>
        /// <param name="aryElems">Array of elements indicating where to store the value. 
        /// The number of elements must match the number of dimensions in the cube exactly. The array is flat 
        /// (not hierarchical). Cannot be empty array {}. Parameter cannot be the empty array {}.</param>
        /// <param name="hValue"></param>
        /// <returns></returns>
        private IntPtr TM1CubeCellValueSet(IntPtr hPool, IntPtr hCube,
         IntPtr[] aryElems, IntPtr hValue)
        {
            IntPtr hReturnedCode = IntPtr.Zero;

            try
            {
                // One element handle is needed per cube dimension, in dimension order.
                IntPtr Elements = TM1ValArray(hPool, aryElems, (ulong)aryElems.Length);
                hReturnedCode = _dllTM1CubeCellValueSet(hPool, hCube, Elements, hValue);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to write data to a cube.    [" + e.Message + "]", e.InnerException);
            }
            return hReturnedCode;
        }

        /// <summary>
        /// Writes multiple values to the cube at the given coordinates. Use TM1ViewOpen and TM1View* 
        /// and TM1VirtualCubeCreate functions to create a transient cube where the values should be written.
        /// </summary>
        /// <param name="hPool"></param>
        /// <param name="hCube"></param>
        /// <param name="aryCells"></param>
        /// <param name="aryValues"></param>
        /// <returns></returns>
        private IntPtr TM1CubeCellsValueSet(IntPtr hPool, IntPtr hCube,
                                            IntPtr[] aryCells, IntPtr[] aryValues)
        {
            IntPtr hReturnedCode = IntPtr.Zero;

            try
            {
                // The cells and values arrays are matched by position, so both must have the same
                // length and order.
                IntPtr Cells = TM1ValArray(hPool, aryCells, (ulong)aryCells.Length);
                IntPtr Values = TM1ValArray(hPool, aryValues, (ulong)aryValues.Length);

                hReturnedCode = _dllTM1CubeCellsValueSet(hPool, hCube, Cells, Values);

            }
            catch (Exception e)
            {
                throw new Exception("Unable to write data to a cube.    [" + e.Message + "]", e.InnerException);
            }
            return hReturnedCode;
        }

        /// <summary>
        /// Writes a value to the cube at the given coordinates. Use TM1ViewOpen and TM1View* and TM1VirtualCubeCreate
        /// functions to create a transient cube where the values should be written.
        /// </summary>
        /// <param name="hPool"></param>
        /// <param name="arySpread"></param>
        /// <param name="hCellRef"></param>
        /// <param name="sSpreadData"></param>
        /// <returns></returns>
        private IntPtr TM1CubeCellSpread(IntPtr hPool, IntPtr[] arySpread,
             IntPtr hCellRef, string sSpreadData)
        {
            IntPtr hReturnCode = IntPtr.Zero;

            try
            {

                IntPtr Elements = TM1ValArray(hPool, arySpread, (ulong)arySpread.Length);
                IntPtr hVal = TM1ValString(sSpreadData);

                // The spread goes through the server handle held by the class, not through a cube
                // handle.
                hReturnCode = _dllTM1CubeCellSpread(hPool, hServer, Elements, hCellRef, hVal);

            }
            catch (Exception e)
            {
                throw new Exception("Unable to spread data to the cube.    [" + e.Message + "]", e.InnerException);
            }
            return hReturnCode;
        }

        /// <summary>
        /// Implicitly create a virtual cube from an array of dimension handles, creates a valuefilled measures dimension.
        /// </summary>
        /// <param name="hPool"></param>
        /// <param name="hServer"></param>
        /// <param name="aryDims"></param>
        /// <returns></returns>
        private IntPtr TM1CubeCreate(IntPtr hPool, IntPtr hServer, IntPtr[] aryDims)
        {
            IntPtr hCube = IntPtr.Zero;
            try
            {
                IntPtr Dimensions = TM1ValArray(hPool, aryDims, (ulong)aryDims.Length);

                // Errors come back as an error value, not as an exception, so they are turned into
                // an exception here.
                hCube = _dllTM1CubeCreate(hPool, hServer, Dimensions);
                if (TM1IsError(hCube))
                    throw new Exception(TM1ValErrorString(hCube));
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create a cube.    [" + e.Message + "]", e.InnerException);
            }
            return hCube;
        }

        /// <summary>
        /// Gets the meta data information for a given cube from the TM1 Server.
        /// </summary>
        /// <param name="cubeName"> Name of the cube</param>
        /// <returns>ESCubeDefn object containing the meta data info such as RuleFile, Dimensions in the Cube</returns>
        public TM1CubeDefn TM1CubeMetadataGet(string cubeName)
        {

            // This always uses the web API, whatever the _use_OData setting.
            return _oDataNet.TM1CubeDefnGet(cubeName);
        }

        /// <summary>
        /// Retrieves a single level list of Cube from the server
        /// </summary>
        /// <returns></returns>
        public ESCubeList TM1ServerCubes()
        {
            return TM1ServerCubes(new QueryFilters(), null);
        }

        /// <summary>
        /// Retrieves a single level list of Cubes from the server
        /// </summary>
        /// <param name="filters">QueryFilters to be used to retrieve the list of cubes</param>
        /// <param name="PublishedViews">List of Published Views.  If Filters.Published == true, this must be provided</param>
        /// <returns>A List of Cubes</returns>
        public ESCubeList TM1ServerCubes(QueryFilters filters, List<ESViewDefn> PublishedViews = null)
        {
            // The list comes from the web API and is then filtered in place.
            ESCubeList lList = _oDataNet.TM1ServerCubes(filters);

            // The loop runs backwards so that removing an item does not shift the items still to
            // be visited.
            for (int i = lList.Items.Count - 1; i >= 0; i--)
            {
                ESCubeItem item = lList.Items[i];
                if (filters.PublishedOnly)
                {
                    // In published-only mode PublishedViews must be non-null, because Exists is
                    // called on it directly. Cube names are compared without case.
                    if (!(PublishedViews.Exists(x => !string.IsNullOrEmpty(x.CubeName) && x.CubeName.ToLower() == item.Name.ToLower() && x.IsPublished == true)))
                    {
                        lList.Items.Remove(item);
                        continue;
                    }
                }

                if (PublishedViews != null)
                {
                    // HasChildren is set from any view whose cube name matches the item ID,
                    // published or not.
                    if (PublishedViews.Exists(x => !string.IsNullOrEmpty(x.CubeName) && x.CubeName.ToLower() == item.ID.ToLower()))
                        item.HasChildren = true;
                }
            }

            return lList;
        }

        /// <summary>
        /// Creates a Cube of the give name.  The Cube will be populated by populating a new TM1CubeDefn object, 
        /// which is based on a View definition. While creating the cube, if the View, Cube, or Dims do not 
        /// exist all will be empty. preference is given to the View definition. Non-matching 
        /// Dims and Cubes will be ignored. So there is no consistency check. It is completely up to the developer.
        /// </summary>
        /// <param name="cubeName">Name of the Cube to create</param>
        /// <param name="dimensions">Dimensions to add to the cube</param>
        protected void TM1CubeCreate(string cubeName, string[] dimensions)
        {
            Error errorDetail = null;

            TM1CubeCreate(cubeName, dimensions, ref errorDetail);
        }

        /// <summary>
        /// Creates a Cube of the give name.  The Cube will be populated by populating a new TM1CubeDefn object, 
        /// which is based on a View definition. While creating the cube, if the View, Cube, or Dims do not 
        /// exist all will be empty. preference is given to the View definition. Non-matching 
        /// Dims and Cubes will be ignored. So there is no consistency check. It is completely up to the developer.
        /// </summary>
        /// <param name="strCubeName">Name of the Cube to create</param>
        /// <param name="dimensions">Dimensions to add to the cube</param>
        protected void TM1CubeCreate(string cubeName, string[] dimensions, ref Error errorInfo)
        {
            // errorInfo is not used here, so failures from the web API reach the caller as
            // exceptions.
            _oDataNet.TM1CubeCreate(cubeName, dimensions.ToList<string>());
        }

        /// <summary>
        /// Deletes a Cube from a TM1 Server.
        /// </summary>
        /// <param name="sCubeName">Name of the Cube.</param>
        /// <param name="errorInfo"></param>
        protected void TM1CubeDelete(string cubeName)
        {
            Error errorInfo = null;

            TM1CubeDelete(cubeName, ref errorInfo);
        }

        /// <summary>
        /// Deletes a Cube from a TM1 Server.
        /// </summary>
        /// <param name="sCubeName">Name of the Cube.</param>
        /// <param name="errorInfo"></param>
        protected void TM1CubeDelete(string cubeName, ref Error errorInfo)
        {
            // errorInfo is not used here, so failures from the web API reach the caller as
            // exceptions.
            _oDataNet.TM1CubeDelete(cubeName);
        }


        #endregion ------------- CUBE ------------------


        #region ---------------- DIMENSION ------------------- 

        /// <summary>
        /// Print out the properties of a given dimension. 
        /// </summary>
        /// <param name="hTM1Val">IntPrt to the TM1Val</param>
        public void DebugTM1ValType(IntPtr hTM1Val)
        {
            DebugTM1ValType(hTM1Val, "");
        }

        /// <summary>
        /// Print out the type of TM1 value.
        /// </summary>
        /// <param name="hTM1Val">A valid TM1Val IntPtr</param>
        /// <param name="Prefix">Prefix, optional</param>
        private void DebugTM1ValType(IntPtr hTM1Val, string Prefix)
        {
        }

        /// <summary>
        /// Updates a dimension. There is no specific order specified for 
        /// the provided HierarchyObjects, so the function will internally sort them into the 
        /// most efficient order. For example, the function will process ChildRel and NewMemberDef
        ///  before ParentMemberDef. If a childat index specified lies outside the allowed range 
        ///  for a consolidation then a new Element will be inserted and the 
        /// WasInserted and WasClipped members of the HierarchObject state will be changed to TRUE and FALSE respectively.
        /// </summary>
        /// <param name="hWorkPool"> Pool to look for values.</param>
        /// <param name="hOldDim"> A valid dimension object . New or existing. HierarchyObjects cannot be empty array {}.</param>
        /// <param name="hNewDim"></param>
        public void TM1DimensionUpdate(IntPtr hWorkPool, IntPtr hOldDim, IntPtr hNewDim)
        {
            IntPtr hDim = IntPtr.Zero;
            try
            {
                hDim = _dllTM1DimensionUpdate(hWorkPool, hOldDim, hNewDim);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to update dimension.    [" + e.Message + "]", e.InnerException);
            }

            // A zero return is treated as success. Only a non-zero error value raises an
            // exception.
            if (hDim != IntPtr.Zero && TM1IsError(hDim))
                throw new Exception("Unable to update dimension. " + TM1ValErrorString(hDim));
        }

        /// <summary>
        /// Create an empty dimension object. 
        /// Caution: Dimension object persists after TM1ValPoolDestroy function; you must destroy it by 
        /// using the TM1DimensionDelete function.
        /// </summary>
        /// <param name="hWorkPool">Pool to look for data.</param>
        /// <returns>IntPrt to the Empty dimension.</returns>
        protected IntPtr TM1DimensionCreateEmpty(IntPtr hWorkPool)
        {
            IntPtr hDim;
            hDim = IntPtr.Zero;
            try
            {
                // ignored parameter, use server object
                hDim = _dllTM1DimensionCreateEmpty(hWorkPool, hServer);
                if (TM1IsError(hDim))
                    throw new Exception(TM1ValErrorString(hDim));
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create dimension.    [" + e.Message + "]", e.InnerException);
            }
            return hDim;
        }

        /// <summary>
        /// Checks whether a dimension is implicitly defined.
        /// </summary>
        /// <param name="hWorkPool"></param>
        /// <param name="hDim"></param>
        /// <returns></returns>
        public Boolean TM1DimensionCheck(IntPtr hWorkPool, IntPtr hDim)
        {
            Boolean bResult;
            bResult = false;
            try
            {
                // The native result is a boolean value handle, which is converted to a .NET bool.
                bResult = TM1ValBoolGet(_dllTM1DimensionCheck(hWorkPool, hDim));
            }
            catch (Exception e)
            {
                throw new Exception("Unable to check dimension.    [" + e.Message + "]", e.InnerException);
            }
            return bResult;
        }

        /// <summary>
        /// Returns the names of dimensions part of the CubeName param.
        /// </summary>
        /// <param name="CubeName"></param>
        /// <returns>List of Dimesions</returns>
        public List<ESDimension> TM1CubeDimensions(string CubeName)
        {
            return _oDataNet.TM1CubeDimensions(CubeName);
        }

        /// <summary>
        /// Retrieve the Attribues in a Dimension Hierarchy.
        /// </summary>
        /// <param name="DimName">Dimension Name</param>
        /// <param name="HierarchyName">Hierarchy Name</param>
        /// <returns>List of Attributes</returns>
        public List<ESAttribute> TM1DimensionAttributes(string DimName, string HierarchyName)
        {
            return _oDataNet.TM1DimensionAttributes(DimName, HierarchyName);
        }

        /// <summary>
        /// Given the dimension name, return if the dimension exists
        /// </summary>
        /// <param name="DimName"></param>
        /// <returns>TRUE if dimension exists</returns>
        public bool TM1DimensionExists(string DimName)
        {
            return _oDataNet.TM1DimensionExists(DimName);
        }

        /// <summary>
        /// Get depth of the hierarchy.
        /// </summary>
        /// <param name="DimName">Dimension Name</param>
        /// <param name="HierarchyName">Hierarchy of the dimension</param>
        /// <returns>Depth of the hierarchy</returns>
        public int TM1DimensionDepthGet(string DimName, string HierarchyName)
        {
            return _oDataNet.TM1DimensionDepthGet(DimName, HierarchyName);
        }

        /// <summary>
        /// Get size of a given hierarchy
        /// </summary>
        /// <param name="DimName">Name of Dimension</param>
        /// <param name="HierarchyName">Name of the Hierarchy</param>
        /// <returns>Size of the hierarchy.</returns>
        public int TM1DimensionSizeGet(string DimName, string HierarchyName)
        {
            return _oDataNet.TM1DimensionSizeGet(DimName, HierarchyName);
        }

        /// <summary>
        /// Retrieves a single level list of Dimensions from the server
        /// </summary>
        /// <returns></returns>
        public ESDimensionList TM1ServerDimensions()
        {
            return TM1ServerDimensions(new QueryFilters(), null);
        }

        /// <summary>
        /// Retrieves a single level list of Dimensions from the server
        /// </summary>
        /// <param name="filters">QueryFilters to be used to retrieve the list of dimensions</param>
        /// <param name="PublishedSubsets">List of Published Subsets.  If Filters.Published == true, this must be provided</param>
        /// <returns>A List of Dimensions</returns>
        public ESDimensionList TM1ServerDimensions(QueryFilters filters, List<ESSubsetDefn> PublishedSubsets)
        {
            ESDimensionList lList = _oDataNet.TM1ServerDimensions(filters);


            // Filtering happens only in published-only mode. With no published subsets at all, the
            // result is empty.
            if (filters.PublishedOnly)
            {
                if (PublishedSubsets == null || PublishedSubsets.Count == 0)
                {
                    lList.Items.Clear();
                    return lList;
                }

                // The loop runs backwards so that removing an item does not shift the items still
                // to be visited. Dimension names are compared without case.
                for (int i = lList.Items.Count - 1; i >= 0; i--)
                {
                    ESDimensionItem item = lList.Items[i];
                    if (
                            !(
                                PublishedSubsets.Exists(x => !string.IsNullOrEmpty(x.DimName) && x.DimName.ToLower() == item.Name.ToLower() && x.IsPublished == true)
                             )
                        )
                        lList.Items.Remove(item);
                }
            }

            //Check Published Subsets collection gainst the dimensions returned and set HasChildren property accordingly
            foreach (ESDimensionItem listItem in lList.Items)
            {
                // HasChildren is set when any subset, published or not, names this dimension.
                if (PublishedSubsets != null)
                {
                    if (PublishedSubsets.Exists(x => !string.IsNullOrEmpty(x.DimName) && x.DimName.ToLower() == listItem.Name.ToLower()))
                        listItem.HasChildren = true;
                }
            }

            return lList;
        }

        /// <summary>
        /// Creates a Dimension of the give name
        /// </summary>
        /// <param name="sDimName">Name of the Dimension to create</param>
        protected void TM1DimensionCreate(string sDimName)
        {
            // A non-null errorInfo is passed here, unlike the other no-error overloads.
            Error errorInfo = new Error();
            TM1DimensionCreate(sDimName, ref errorInfo);
        }

        /// <summary>
        /// Creates a Dimension of the give name
        /// </summary>
        /// <param name="sDimName">Name of the Dimension to create</param>
        protected void TM1DimensionCreate(string sDimName, ref Error errorInfo,
                            Hashtable memberLookup = null)
        {
            // errorInfo is not used here, so failures from the web API reach the caller as
            // exceptions.
            _oDataNet.TM1DimensionCreate(sDimName, memberLookup);

        }

        /// <summary>
        /// Deletes a Dimension from a TM1 Server.
        /// </summary>
        /// <param name="sDimName">Name of the Dimension.</param>
        protected void TM1DimensionDelete(string sDimName)
        {
            Error errorInfo = null;
            TM1DimensionDelete(sDimName, ref errorInfo);
        }

        /// <summary>
        /// Deletes a Dimension from a TM1 Server.
        /// </summary>
        /// <param name="sDimName">Name of the Dimension.</param>
        protected void TM1DimensionDelete(string sDimName, ref Error errorInfo)
        {
            _oDataNet.TM1DimensionDelete(sDimName);
        }

        // -------------- ELEMENTS -----------
        /// <summary>
        /// Get the element type of element in a given dimension.
        /// </summary>
        /// <param name="hPool"> Pool handle to look for TM1 values.</param>
        /// <param name="hElem"> Element handle.</param>
        /// <returns></returns>
        private int TM1ElementType(IntPtr hPool, IntPtr hElem)
        {
            int intReturn = 0;

            try
            {
                // The property value is an index value, which is read as an int.
                intReturn = TM1ValIndexGet(TM1ObjectPropertyGet(hPool, hElem, TM1ElementType()));
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get the element type.  [" + e.Message + "]", e.InnerException);
            }
            return intReturn;
        }

        /// <summary>
        /// Get the element index of element in a given dimension.
        /// </summary>
        /// <param name="hPool">Pool handle to look for TM1 values.</param>
        /// <param name="hElem">Element handle.</param>
        /// <returns></returns>
        private int TM1ElementIndex(IntPtr hPool, IntPtr hElem)
        {
            int intReturn = 0;

            try
            {
                intReturn = TM1ValIndexGet(TM1ObjectPropertyGet(hPool, hElem, TM1ElementIndex()));
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get the element level.  [" + e.Message + "]", e.InnerException);
            }
            return intReturn;
        }

        /// <summary>
        ///  Get the element hierarchical level in a given dimension.
        /// </summary>
        /// <param name="hPool"> Pool to look for TM1 values.</param>
        /// <param name="hElem"> Element handle.</param>
        /// <returns>Level indictor as an int.</returns>
        private int TM1ElementLevel(IntPtr hPool, IntPtr hElem)
        {
            int intReturn = 0;

            try
            {
                intReturn = TM1ValIndexGet(TM1ObjectPropertyGet(hPool, hElem, TM1ElementLevel()));
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get the element level.  [" + e.Message + "]", e.InnerException);
            }
            return intReturn;
        }

        /// <summary>
        /// Insert an element in a dimension.
        /// </summary>
        /// <param name="hPool">Pool handle to look for TM1 Values.</param>
        /// <param name="hDimension">A valid dimension handle.</param>
        /// <param name="hElement">An Element handle.</param>
        /// <param name="hName">A name.</param>
        /// <param name="hType">Type.</param>
        /// <returns>requested string value </returns>
        protected IntPtr TM1DimensionElementInsert(IntPtr hPool, IntPtr hDimension, IntPtr hElement, IntPtr hName, IntPtr hType)
        {
            IntPtr hReturnCode = IntPtr.Zero;
            try
            {
                // The native return handle is passed back as is. The caller must check it for an
                // error.
                hReturnCode = _dllTM1DimensionElementInsert(hPool, hDimension, hElement, hName, hType);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to insert the element.  [" + e.Message + "]", e.InnerException);
            }
            return hReturnCode;
        }

        /// <summary>
        /// Get Members of a given Dimension Hierarchy using the MDX supplied
        /// </summary>
        /// <param name="DimName">Name of the Dimension from which elements are to be returned</param>
        /// <param name="HierarchyName">Name of the Dimension.  if "" = main hierarchy</param>
        /// <param name="MDX">MDX</param>
        /// <param name="BreakHierarchy">If there is an attribute in the sAttributes list, should it be used to break the hierarchy</param>
        /// <param name="sort"></param>
        /// <param name="sAttributes">List of Attribute Names to add to the MDX</param>
        /// <param name="includeHeirarchy">Do you want to break down the returned members in its own hierarchy to hold upto 5 levels of members. 
        /// If False, list items will be added at the same level to the results_List attribute</param>
        /// <param name="displayType">displayType is used to show numeric or string datatypes along with the individiual member when including hierarchy</param>
        /// <param name="displayWeight">displayWeight is used to show the element weight of the member included in the hierarchy for each member column</param>
        /// <param name="includeHeirarchyAttrs">If includeHierarchy is set to true, this property can be set to true to used to 
        /// include attributes in the Hierarchy for each member column</param>
        /// <returns>Cached Subset</returns>
        public ESSubset TM1DimensionMembersByMDX(string DimName, string HierarchyName, string MDX,
                                                 bool BreakHierarchy = false, ESSubsetSortDirection sort = default(ESSubsetSortDirection),
                                                 List<string> sAttributes = null, bool includeHeirarchy = false,
                                                 bool displayType = false, bool displayWeight = false,
                                                 bool includeHeirarchyAttrs = false, bool addToCache = false)
        {
            ESSubsetDefn cDefn = new ESSubsetDefn();
            cDefn.MDX = MDX;
            cDefn.DimName = DimName;
            cDefn.HierarchyName = HierarchyName;
            cDefn.BreakHierarchy = BreakHierarchy;
            cDefn.SortDirection = sort;
            // Attributes always starts as an empty list, never null, so the callee can enumerate
            // it.
            cDefn.Attributes = new List<ESAttributeDefn>();

            /// add the attributes to the defn
            if (sAttributes != null)
            {
                foreach (string attrNm in sAttributes)
                {
                    // Blank attribute names are dropped. This lets the five-name overloads pass
                    // unused slots as null or "".
                    if (!string.IsNullOrEmpty(attrNm))
                        cDefn.Attributes.Add(new ESAttributeDefn() { Name = attrNm });
                }
            }

            cDefn.IncludeHierarchy = includeHeirarchy;
            cDefn.IncludeAttributesInHierarchy = includeHeirarchyAttrs;
            cDefn.DisplayType = displayType;
            cDefn.DisplayWeight = displayWeight;

            // The subset is built flat (BuildHierarchy false). It is cached only when addToCache
            // is true.
            return TM1SubsetByDefn<ESSubsetDefn>(cDefn, loadLookup: false, addToCache: addToCache);
        }

        /// <summary>
        /// Evaluate an MDX against a Dimension Heirarchy.
        /// </summary>
        /// <param name="DimName">Name of the Dimension from which elements are to be returned</param>
        /// <param name="HierarchyName">Name of the Dimension.  if "" = main hierarchy</param>
        /// <param name="MDX">MDX</param>
        /// <param name="AttrName1">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName2">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName3">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName4">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName5">Name of the 1st Attribute to retrieve</param>
        /// <returns></returns>
        public ESSubset TM1DimensionMembersByMDX(string DimName, string HierarchyName, string MDX, bool BreakHierarchy,
                                     string AttrName1, string AttrName2, string AttrName3,
                                     string AttrName4, string AttrName5)
        {
            return TM1DimensionMembersByMDX(DimName, HierarchyName, MDX, BreakHierarchy, default(ESSubsetSortDirection),
                new List<string> { AttrName1, AttrName2, AttrName3, AttrName4, AttrName5 }, false, false, false, false);

        }

        /// <summary>
        /// Retrieve Members of a given Dimension Hierarchy from a given Member, by Level
        /// </summary>
        /// <param name="DimName">Name of the Dimension from which elements are to be returned</param>
        /// <param name="HierarchyName">Name of the Dimension.  if "" = main hierarchy</param>
        /// <param name="Level">Level to be returned</param>
        /// <param name="MemberID">Member Elem ID from which elements are to be retrieved</param>
        /// <param name="AttrName1">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName2">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName3">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName4">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName5">Name of the 1st Attribute to retrieve</param>
        /// <returns></returns>
        public ESSubset TM1DimensionMembersByLevelFromMember(string DimName, string HierarchyName, int Level, string MemberID, string Sort,
                                     string AttrName1, string AttrName2, string AttrName3,
                                     string AttrName4, string AttrName5)
        {
            // Sort is parsed without case. A null, empty or unknown value gives the default direction.
            string MDX = "{Hierarchize( TM1FilterByLevel( {TM1DrillDownMember( { [" + MDXEscapeName(DimName) + "].[" + MDXEscapeName(MemberID) + "] }, All, Recursive )}, " + Level.ToString() + "))}";
            return TM1DimensionMembersByMDX(DimName, HierarchyName, MDX, false, ParseSortDirection(Sort),
                new List<string> { AttrName1, AttrName2, AttrName3, AttrName4, AttrName5 }, false, false, false, false);
        }

        /// <summary>
        /// Retrieve Members of a given Dimension Hierarchy, by Level
        /// </summary>
        /// <param name="DimName">Name of the Dimension from which elements are to be returned</param>
        /// <param name="HierarchyName">Name of the Dimension.  if "" = main hierarchy</param>
        /// <param name="Level">Level to be returned</param>
        /// <param name="Sort"></param>
        /// <param name="AttrName1">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName2">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName3">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName4">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName5">Name of the 1st Attribute to retrieve</param>
        /// <returns></returns>
        public ESSubset TM1DimensionMembersByLevel(string DimName, string HierarchyName, int Level, string Sort,
                                     string AttrName1, string AttrName2, string AttrName3,
                                     string AttrName4, string AttrName5)
        {
            // Level is counted from the leaves in TM1 level numbering, so 0 returns the leaf
            // members.
            string MDX = "{Hierarchize( TM1FilterByLevel( TM1SubsetAll( [" + MDXEscapeName(DimName) + "]), " + Level.ToString() + " ))}";
            return TM1DimensionMembersByMDX(DimName, HierarchyName, MDX, false,
                ParseSortDirection(Sort),
                new List<string> { AttrName1, AttrName2, AttrName3, AttrName4, AttrName5 },
            false, false, false, false);
        }

        /// <summary>
        /// Retrieve Members of a given Dimension Hierarchy filtered by attribute
        /// </summary>
        /// <param name="DimName">Name of the Dimension from which elements are to be returned</param>
        /// <param name="HierarchyName">Name of the Dimension.  if "" = main hierarchy</param>
        /// <param name="AttrName">Name of the Attribute to filter on</param>
        /// <param name="AttrValue">Value of the Attribute to filter on</param>
        /// <param name="Sort"></param>
        /// <param name="AttrName1">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName2">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName3">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName4">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName5">Name of the 1st Attribute to retrieve</param>
        /// <returns></returns>
        public ESSubset TM1DimensionMembersByAttribute(string DimName, string HierarchyName, string AttrName, string AttrValue,
                                                bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3,
                                                string AttrName4, string AttrName5)
        {
            // The attribute value is escaped for a double-quoted MDX string, and the names are
            // escaped for brackets.
            string MDX = "{ FILTER( TM1SubsetAll( [" + MDXEscapeName(DimName) + "] ), [" + MDXEscapeName(DimName) + "].[" + MDXEscapeName(AttrName) + "] = \"" + MDXEscapeString(AttrValue) + "\")}";
            return TM1DimensionMembersByMDX(DimName, HierarchyName, MDX, BreakHierarchy, ParseSortDirection(Sort),
                new List<string> { AttrName1, AttrName2, AttrName3, AttrName4, AttrName5 }, false, false, false, false);
        }

        /// <summary>
        /// Retrieve All the Members of a given Dimension Hierarchy.
        /// </summary>
        /// <param name="DimName">Name of the Dimension from which elements are to be returned</param>
        /// <param name="HierarchyName">Name of the Dimension.  if "" = main hierarchy</param>
        /// <param name="AttrName1">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName2">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName3">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName4">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName5">Name of the 1st Attribute to retrieve</param>
        /// <returns></returns>
        public ESSubset TM1DimensionMembers(string DimName, string HierarchyName, bool BreakHierarchy, string Sort,
                                     string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            // This is the only builder that puts HierarchyName into the MDX itself.
            string MDX = "{ Hierarchize( [" + MDXEscapeName(DimName) + "].[" + MDXEscapeName(HierarchyName) + "].Members ) }";

            ESSubsetSortDirection Direction = default(ESSubsetSortDirection);
            // TryParse ignores case. An unknown value leaves the default direction in place
            // instead of throwing.
            if (!string.IsNullOrEmpty(Sort))
                Enum.TryParse<ESSubsetSortDirection>(Sort, true, out Direction);

            return TM1DimensionMembersByMDX(DimName, HierarchyName, MDX, BreakHierarchy, Direction,
                new List<string> { AttrName1, AttrName2, AttrName3, AttrName4, AttrName5 }, false, false, false, false);
        }

        /// <summary>
        /// Retrieve all the Leaves in a given Dimension Hierarchy.
        /// </summary>
        /// <param name="DimName">Name of the Dimension from which elements are to be returned</param>
        /// <param name="HierarchyName">Name of the Dimension.  if "" = main hierarchy</param>
        /// <param name="Sort"></param>
        /// <param name="AttrName1">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName2">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName3">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName4">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName5">Name of the 1st Attribute to retrieve</param>
        /// <returns></returns>
        public ESSubset TM1DimensionLeaves(string DimName, string HierarchyName, string Sort,
                                     string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            string MDX = "{Hierarchize( TM1FilterByLevel( TM1SubsetAll( [" + MDXEscapeName(DimName) + "]), 0))}";

            ESSubsetSortDirection SortDirection = default(ESSubsetSortDirection);
            if (!string.IsNullOrEmpty(Sort))
            {
                // Only "asc" and "desc" in any case are recognized. Anything else keeps the
                // default direction.
                if (Sort.ToLower() == "asc")
                    SortDirection = ESSubsetSortDirection.ASC;
                else if (Sort.ToLower() == "desc")
                    SortDirection = ESSubsetSortDirection.DESC;
            }


            return TM1DimensionMembersByMDX(DimName, HierarchyName, MDX, false, SortDirection,
                new List<string> { AttrName1, AttrName2, AttrName3, AttrName4, AttrName5 }, false, false, false, false);
        }

        protected void TM1DimensionElementsInsert(string DimName, string HierarchyName, List<ESMember> Members)
        {
            // On the native path this call does nothing.
            if (_use_OData)
                _oDataNet.TM1DimensionElementsInsert(DimName, HierarchyName, Members);
        }

        /// <summary>
        /// Inserts a new element in to the specified Hierarchy
        /// </summary>
        /// <param name="DimName">Name of the Dimension</param>
        /// <param name="HierarchyName">Name of the Hierarchy</param>
        /// <param name="ParentMemberID">Parent Member ID in the Hierarchy</param>
        /// <param name="MemberID">Member ID of the new member</param>
        /// <param name="MemberName">Member Name of the new member</param>
        /// <param name="MemberType">Type of the member (Numeric, String. Consolidated)</param>
        /// <param name="Weight">Weight to be applied</param>
        public void TM1DimensionElementInsert(string DimName, string HierarchyName, string ParentMemberID,
                            string MemberID, string MemberName,  string MemberType, double Weight)
        {
            Error errorInfo = null;
            TM1DimensionElementInsert(DimName, HierarchyName, ParentMemberID,
                                      MemberID, MemberName, MemberType, Weight, ref errorInfo);

        }

        /// <summary>
        /// Inserts a new element in to the specified Hierarchy
        /// </summary>
        /// <param name="sDimName">Name of the Dimension</param>
        /// <param name="sHierarchyName">Name of the Hierarchy</param>
        /// <param name="sMemberID">Member ID of the new member</param>
        /// <param name="sMemberNamee">Member Name of the new member</param>
        /// <param name="MemberType">Type of the member (Numeric, String. Consolidated)</param>
        /// <param name="sParent">Parent Member ID in the Hierarchy</param>
        protected void TM1DimensionElementInsert(string sDimName, string sHierarchyName, string sParent,
                             string MemberID, string MemberName,  string MemberType, double Weight, 
                             ref Error errorInfo)
        {
            // The empty string stands for "no insert-after element".
            TM1DimensionElementInsert(sDimName, sHierarchyName, sParent, "",
                                    MemberID, MemberName, MemberType, Weight, ref errorInfo);
        }
        /// <summary>
        /// Inserts a new element in to the specified Hierarchy
        /// </summary>
        /// <param name="sDimName">Name of the Dimension</param>
        /// <param name="sHierarchyName">Name of the Hierarchy</param>
        /// <param name="sMemberID">Member ID of the new member</param>
        /// <param name="sMemberNamee">Member Name of the new member</param>
        /// <param name="sMemberType">Type of the member (Numeric, String. Consolidated)</param>
        /// <param name="sParent">Parent Member ID in the Hierarchy</param>
        /// <param name="nInsertAfterElementPosition">Where to insert the element</param>
        protected void TM1DimensionElementInsert(string sDimName, string sHierarchyName, string sParent,
                                                 string sInsertAfterElement, string MemberID, string MemberName, 
                                                 string MemberType, double Weight, 
                                                 ref Error errorInfo)
        {
            try
            {
                // The insert position argument is fixed at -1, and sInsertAfterElement and
                // MemberName are not passed on.
                _oDataNet.TM1DimensionElementInsert(sDimName, sHierarchyName, MemberID, 
                    sParent, MemberType, -1, Weight);
                
            }
            catch (Exception e)
            {
                //Error is generated silently if errorInfo was not passed
                if (errorInfo != null)
                    errorInfo = new Error("", e.Message);
                else
                    throw e;

            }
        }

        /// <summary>
        /// Deletes an element from a dimension
        /// </summary>
        /// <param name="sDimName">Name of the dimension from which an element is deleted</param>
        /// <param name="ElemID">Element ID of the member to be deleted</param>
        public void TM1DimensionElementDelete(string DimName, string HierarchyName, string ElemID)
        {
            Error errorInfo = null;
            TM1DimensionElementDelete(DimName, HierarchyName, ElemID, ref errorInfo);
        }

        /// <summary>
        /// Deletes an element from a dimension
        /// </summary>
        /// <param name="sDimName">Name of the dimension from which an element is deleted</param>
        /// <param name="sElemName">Name of the member to be deleted</param>
        public void TM1DimensionElementDelete(string DimName, string HierarchyName, string ElemID, ref Error errorInfo)
        {
        }



        /// <summary>
        /// Writes the attribute values of the given members and their children.
        /// </summary>
        /// <param name="dimName"></param>
        /// <param name="hierarchyName"></param>
        /// <param name="members"></param>
        public void TM1MemberAttributesWriteRecurse(string dimName, string hierarchyName, List<ESMember> members)
        {
            if (members != null)
            {
                foreach (ESMember subMem in members)
                {
                    if (subMem.Attributes != null)
                    {
                        foreach (ESAttribute attr in subMem.Attributes)
                        {
                            // Every attribute value is written as text, whatever its type.
                            TM1AttributeValueSet(attr.Value.ToString(), dimName, hierarchyName, subMem.ID, attr.Name);

                        }
                    }

                    // The call recurses into children, so all descendants are written, with depth
                    // limited only by the call stack.
                    if (subMem.Children != null)
                        TM1MemberAttributesWriteRecurse(dimName, hierarchyName, subMem.Children);
                }
            }
        }

        /// <summary>
        /// Retrieve Members of a member from a Dimension Hierarchy, filter by Leaves
        /// </summary>
        /// <param name="DimName">Name of the Dimension from which elements are to be returned</param>
        /// <param name="HierarchyName">Name of the Dimension.  if "" = main hierarchy</param>
        /// <param name="MemberID">Name of the Member</param>
        /// <param name="AttrName1">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName2">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName3">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName4">Name of the 1st Attribute to retrieve</param>
        /// <param name="AttrName5">Name of the 1st Attribute to retrieve</param>
        /// <returns></returns>
        public ESSubset TM1MemberLeaves(string DimName, string HierarchyName, string MemberID, string Sort,
                                        string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            string MDX = "{Hierarchize( TM1FilterByLevel( {TM1DrillDownMember( { [" + MDXEscapeName(DimName) + "].[" + MDXEscapeName(MemberID) + "] }, All, Recursive )}, 0))}";

            // BreakHierarchy is true here, so an attribute sort uses BASC or BDESC and ignores the
            // parent-child order.
            MDX = this.MDXAddSort(DimName, MDX, Sort, true);

            ESSubsetDefn cDefn = new ESSubsetDefn();
            cDefn.MDX = MDX;
            cDefn.HierarchyName = HierarchyName;
            cDefn.SortDirectionString = Sort;
            cDefn.Attributes = new List<ESAttributeDefn>();
            cDefn.Attributes.Add(new ESAttributeDefn() { Name = AttrName1 });
            cDefn.Attributes.Add(new ESAttributeDefn() { Name = AttrName2 });
            cDefn.Attributes.Add(new ESAttributeDefn() { Name = AttrName3 });
            cDefn.Attributes.Add(new ESAttributeDefn() { Name = AttrName4 });
            cDefn.Attributes.Add(new ESAttributeDefn() { Name = AttrName5 });

            return TM1SubsetByDefn<ESSubsetDefn>(cDefn, loadLookup: false, addToCache: false);
        }

        /// <summary>
        /// Decorate the MDX with sorting
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="MDXExpression"></param>
        /// <param name="Sort"></param>
        /// <param name="BreakHierarchy"></param>
        /// <returns>The MDX expression, wrapped with the requested sort.</returns>
        private string MDXAddSort(string DimName, string MDXExpression, string Sort, bool BreakHierarchy)
        {

            string SortStr = null;
            string AttrName = null;
            string MDX = MDXExpression;

            /// default sort asking
            if (Sort == null)
                return MDX;
            else if (Sort == "")
                return MDX;
            else if (Sort.Length < 3)
                return MDX;

            // A bracketed part of Sort names the attribute to sort on. For example, "asc[Caption]"
            // gives AttrName "[Caption]", which is used as it is, brackets included, inside the
            // ElementAttributes cube reference.
            if (Sort.Contains("[") && Sort.Contains("]"))
            {
                AttrName = Sort.Substring(Sort.IndexOf('['), Sort.IndexOf(']') - Sort.IndexOf('[') + 1);
                SortStr = "[}ElementAttributes_" + MDXEscapeName(DimName) + "].([" + MDXEscapeName(DimName) + "].CurrentMember, " +
                                                "[}ElementAttributes_" + MDXEscapeName(DimName) + "]." + AttrName + ")";

                if (BreakHierarchy)
                {
                    if (Sort.Substring(0, 3).ToLower() == "asc")
                        MDX = "{ORDER( " + MDXExpression + ", " + SortStr + ", BASC)}";
                    else if (Sort.Substring(0, 4).ToLower() == "desc")
                        MDX = "{ORDER( " + MDXExpression + ", " + SortStr + ", BDESC)}";
                }
                else
                {
                    if (Sort.Substring(0, 3).ToLower() == "asc")
                        MDX = "{ORDER( " + MDXExpression + ", " + SortStr + ", ASC)}";
                    else if (Sort.Substring(0, 4).ToLower() == "desc")
                        MDX = "{ORDER( " + MDXExpression + ", " + SortStr + ", DESC)}";
                }
            }
            else
            {
                // Without an attribute, TM1SORT orders the members by name.
                if (Sort.Substring(0, 3).ToLower() == "asc")
                    MDX = "{TM1SORT( " + MDXExpression + ", ASC)}";
                else if (Sort.Substring(0, 4).ToLower() == "desc")
                    MDX = "{TM1SORT( " + MDXExpression + ", DESC)}";
            }

            return MDX;
        }

        /// <summary>
        /// Escapes a name for use inside square brackets in an MDX expression.
        /// </summary>
        private static string MDXEscapeName(string name)
        {
            // A closing bracket is doubled so the name cannot end the bracketed identifier early.
            // For example, "a]b" becomes "a]]b". Null and "" are returned unchanged.
            return string.IsNullOrEmpty(name) ? name : name.Replace("]", "]]");
        }

        /// <summary>
        /// Escapes a value for use inside a double quoted MDX string.
        /// </summary>
        private static string MDXEscapeString(string value)
        {
            // A double quote is doubled so it stays inside the MDX string literal. For example,
            // a"b becomes a""b.
            return string.IsNullOrEmpty(value) ? value : value.Replace("\"", "\"\"");
        }

        /// <summary>
        /// Parses a sort direction without case, giving the default direction for null, empty or unknown values.
        /// </summary>
        private static ESSubsetSortDirection ParseSortDirection(string Sort)
        {
            ESSubsetSortDirection Direction = default(ESSubsetSortDirection);
            if (!string.IsNullOrEmpty(Sort) && !Enum.TryParse<ESSubsetSortDirection>(Sort, true, out Direction))
                Direction = default(ESSubsetSortDirection);
            return Direction;
        }

        #endregion ------------- DIMENSION ------------------ 
    }
}
