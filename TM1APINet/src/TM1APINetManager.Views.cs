using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using RenneNia;
using ESObjects;
using System.IO;
using EvviTix.ES;
using static EvviTix.ES.Log;
using System.Collections;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        private IntPtr TM1ViewArrayValueGet(IntPtr hPool, IntPtr hView, int iColumn, int iRow)
        {
            IntPtr hVal = IntPtr.Zero;
            try
            {
                // Column and row positions are wrapped as index values in the given pool before
                // the native call. The returned handle belongs to that pool.
                hVal = _dllTM1ViewArrayValueGet(hPool, hView, TM1ValIndex(hPool, iColumn), TM1ValIndex(hPool, iRow));
            }
            catch (Exception ex)
            {
                // The rethrown exception keeps the message text but takes the original's inner
                // exception, not the original itself.
                throw new Exception("Unable to get a value from the view.    [" + ex.Message + "]", ex.InnerException);
            }
            return hVal;
        }
        private IntPtr TM1ViewArrayFormattedValueGet(IntPtr hPool, IntPtr hView, int iColumn, int iRow)
        {
            IntPtr hVal = IntPtr.Zero;
            try
            {
                hVal = (IntPtr)_dllTM1ViewArrayFormattedValueGet(hPool, hView, TM1ValIndex(hPool, iColumn), TM1ValIndex(hPool, iRow));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get a value from the view.    [" + ex.Message + "]", ex.InnerException);
            }
            return hVal;
        }
        private int TM1ViewArrayAxisTupleCount(IntPtr hPool, IntPtr hView, int iAxis)
        {
            IntPtr hTuples = IntPtr.Zero;
            int iVal = 0;
            try
            {
                hTuples = _dllTM1ViewArrayAxisTupleNof(hPool, hView, TM1ValIndex(hPool, iAxis));
                // An error handle yields a count of 0 instead of an exception, so callers cannot
                // tell an error from an empty axis.
                if (!TM1IsError(hTuples))
                    iVal = TM1ValIndexGet(hTuples);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get number of tuples in an axis.    [" + ex.Message + "]", ex.InnerException);
            }
            return iVal;
        }
        private IntPtr TM1ViewArrayAxisTupleGet(IntPtr hPool, IntPtr hView, int iAxis, int iTuple)
        {
            IntPtr hTuple = IntPtr.Zero;
            try
            {
                hTuple = _dllTM1ViewArrayAxisTupleGet(hPool, hView, TM1ValIndex(hPool, iAxis), TM1ValIndex(hPool, iTuple));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get a tuple from an axis within a view.    [" + ex.Message + "]", ex.InnerException);
            }
            return hTuple;
        }
        private IntPtr TM1ViewCreate(IntPtr hPool, IntPtr hCube, IntPtr hTitleSubsetArray, IntPtr hColumnSubsetArray, IntPtr hRowSubsetArray)
        {
            IntPtr hView = IntPtr.Zero;
            try
            {
                hView = _dllTM1ViewCreate(hPool, hCube, hTitleSubsetArray, hColumnSubsetArray, hRowSubsetArray);
                // An error handle from the server is turned into an exception carrying the
                // server's error text.
                if (TM1IsError(hView))
                    throw new Exception(TM1ValErrorString(hView));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get a tuple from an axis within a view.    [" + ex.Message + "]", ex.InnerException);
            }
            return hView;
        }
        private IntPtr TM1ViewCreate(IntPtr hPool, IntPtr hCube, IntPtr[] hTitleSubsetArray, IntPtr[] hColumnSubsetArray, IntPtr[] hRowSubsetArray)
        {
            // The three arrays are built in the same pool as the view. They are passed on in
            // title, column, row order, which differs from the order they are built in here.
            IntPtr hArrayRows = TM1ValArray(hPool, hRowSubsetArray);
            IntPtr hArrayCols = TM1ValArray(hPool, hColumnSubsetArray);
            IntPtr hArrayTitle = TM1ValArray(hPool, hTitleSubsetArray);
            return TM1ViewCreate(hPool, hCube, hArrayTitle, hArrayCols, hArrayRows);
        }
        private IntPtr TM1ViewExtractGetNext(IntPtr hPool, IntPtr hView)
        {
            IntPtr hExtract = IntPtr.Zero;
            try
            {
                // Each call returns the next extract value handle from the server. The caller
                // decides when the extract is finished.
                hExtract = _dllTM1ViewExtractGetNext(hPool, hView);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to extract the view.    [" + ex.Message + "]", ex.InnerException);
            }
            return hExtract;
        }
        /// <summary>
        /// Create an extract from a view.
        /// </summary>
        /// <param name="hPool">Our local processing pool.</param>
        /// <param name="hView">Pointer to view we are extracting from.</param>
        /// <returns>Pointer to view extract</returns>
        private IntPtr TM1ViewExtractCreate(IntPtr hPool, IntPtr hView)
        {
            IntPtr hExtract = IntPtr.Zero;
            try
            {
                // The extract handle lives in hPool, and later GetNext calls read through it.
                hExtract = _dllTM1ViewExtractCreate(hPool, hView);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to extract the view.    [" + ex.Message + "]", ex.InnerException);
            }
            return hExtract;
        }
        #region View Public Methods

        /// <summary>
        /// Get the list of dimensions in a view.
        /// </summary>
        /// <param name="cubeName">Cube name.</param>
        /// <param name="viewName">View name</param>
        /// <param name="privateView">Is this a private view.</param>
        /// <returns>List of view dimensions.</returns>
        public ESList TM1ViewDimensions(string cubeName, string viewName, bool privateView = false)
        {
            ESList esDims = new ESList();
            esDims.Items = new List<ESListItem>();
            esDims.Type = ESListType.ViewDims;

            // With no view name, the cube's dimensions are returned with a member count of 0. If
            // the cube dimension lookup returns null, execution falls through to the view
            // definition request with the empty name.
            if (String.IsNullOrEmpty(viewName))
            {
                List<ESDimension> tm1Dims = TM1CubeDimensions(cubeName);
                if (tm1Dims != null)
                {
                    ESList list = new ESList();
                    list.Items = new List<ESListItem>();
                    foreach (ESDimension d in tm1Dims)
                    {
                        list.Items.Add(new ESDimensionItem(d.Name, 0));
                    }
                    return list;
                }
            }

            ESViewDefn defn = _oDataNet.GetViewDefn(cubeName, viewName, 0, privateView);
            // A missing definition is an error here rather than an empty list.
            if (defn == null)
                throw new Exception("Unable to get the list of view dimensions. Cube [" + cubeName + "], View [" + viewName + "].");

            // Dimensions are listed titles first, then rows, then columns, each with the count of
            // members in its definition.
            foreach (ESTitleDefn d in defn.TitleDims)
                esDims.Items.Add(new ESDimensionItem(d.Name, d.Members.Count));
            foreach (ESRowDefn d in defn.RowDims)
                esDims.Items.Add(new ESDimensionItem(d.Name, d.Members.Count));
            foreach (ESColumnDefn d in defn.ColumnDims)
                esDims.Items.Add(new ESDimensionItem(d.Name, d.Members.Count));
            return esDims;
        }
        /// <summary>
        /// Zero out a view.
        /// </summary>
        /// <exception cref="Exception"></exception>
        public void TM1ViewZeroOut(string cubeName, string viewName, ref Error errorInfo, bool privateView = false)
        {
            // Zeroing is delegated to the REST layer, and errorInfo is not filled in here.
            _oDataNet.ZeroOutView(cubeName, viewName, privateView);
        }
        /// <summary>
        /// Return a cubes definition including list of which dimensions are on what axis.
        /// </summary>
        /// <param name="CubeName">Cube name.</param>
        /// <exception cref="Exception"></exception>
        /// <returns>The cube definition.</returns>
        public ESViewDefn TM1CubeDefnGet(string CubeName)
        {
            ESViewDefn view = new ESViewDefn();
            view.CubeName = CubeName;
            List<ESDimension> cubeDims = TM1CubeDimensions(CubeName);
            if (cubeDims == null) return view;
            int iDim = 0;
            foreach (ESDimension dim in cubeDims)
            {
                // The last cube dimension goes on columns, the second-to-last on rows and every
                // earlier one on titles. For 5 dimensions, indexes 0 to 2 become titles, 3 the row
                // and 4 the column. A one-dimension cube gets a column and no row, and an empty
                // list gives a definition with no axes.
                if ((cubeDims.Count - iDim) == 2)
                {
                    // Row and column axes select every member of their dimension. Title dimensions
                    // get no MDX here.
                    view.RowDims.Add(new ESRowDefn() { Name = dim.Name, MDX = "{[" + dim.Name + "].Members}" });
                }
                else if ((cubeDims.Count - iDim) == 1)
                {
                    view.ColumnDims.Add(new ESColumnDefn() { Name = dim.Name, MDX = "{[" + dim.Name + "].Members}" });
                }
                else
                {
                    ESTitleDefn eTitleDefn = new ESTitleDefn() { Name = dim.Name };
                    view.TitleDims.Add(eTitleDefn);
                }
                iDim++;
            }
            return view;
        }
        /// <summary>
        /// Returns a view definition for a given cube and view name. If the view
        /// name is blank or empty, the cube definition is returned.
        /// </summary>
        /// <param name="cubeName">The cube name.</param>
        /// <param name="viewName">Cube view.</param>
        /// <param name="largeSubsetThreshold">Threshold as which a subset is considerd to be large.</param>
        /// <exception cref="Exception"></exception>
        public ESViewDefn TM1ViewDefnGet(string cubeName, string viewName, int largeSubsetThreshold = 0,
            bool privateView = false)
        {
            // A null or empty view name yields the default cube layout instead of a server view
            // definition.
            if (string.IsNullOrEmpty(viewName))
                return TM1CubeDefnGet(cubeName);
            else 
                 return _oDataNet.GetViewDefn(cubeName, viewName, largeSubsetThreshold, privateView);
        }

        /// <summary>
        /// Given an ES Dimension and  a Cube get the Dimension Definition.  This function will give you the 
        /// dim definition and not add any mdx.
        /// </summary>
        /// <param name="cubeName">The Cube name.</param>
        /// <param name="viewName">The view name.</param>
        /// <param name="dimNameFilters">The dimension names to find.</param>
        /// <exception cref="Exception"></exception>
        public List<TM1DimensionDefn> FindDimDefnsByName(string cubeName,
            string viewName, params string[] dimNameFilters)
        {
            List<TM1DimensionDefn> tm1Dims = new List<TM1DimensionDefn>();
            // An empty or missing filter list returns an empty list without contacting the server.
            if (dimNameFilters == null || dimNameFilters.Length == 0) return tm1Dims;
            ESViewDefn viewDefn = _oDataNet.GetViewDefn(cubeName,
                viewName, 0, false);

            if (viewDefn != null)
            {
                foreach (string filter in dimNameFilters)
                {
                    if (viewDefn.TitleDims != null)
                    {
                        // Names match case-insensitively. For each filter the axes are searched
                        // titles, rows, then columns, and the first hit wins. A filter yields at
                        // most one definition, and a repeated filter adds the same definition
                        // again.
                        TM1DimensionDefn tm1Dim = viewDefn.TitleDims.FirstOrDefault(
                            x => x.Name.ToLower() == filter.ToLower());
                        if (tm1Dim != null)
                        {
                            tm1Dims.Add(tm1Dim);
                            // continue stops the search so the same filter cannot also be added
                            // from a later axis.
                            continue;
                        }
                    }

                    if (viewDefn.RowDims != null)
                    {
                        TM1DimensionDefn tm1Dim = viewDefn.RowDims.FirstOrDefault(
                            x => x.Name.ToLower() == filter.ToLower());
                        if (tm1Dim != null)
                        {
                            tm1Dims.Add(tm1Dim);
                            continue;
                        }
                    }

                    if (viewDefn.ColumnDims != null)
                    {
                        TM1DimensionDefn tm1Dim = viewDefn.ColumnDims.FirstOrDefault(
                            x => x.Name.ToLower() == filter.ToLower());
                        // Filters that match no axis are silently left out, so the result can be
                        // shorter than the filter list.
                        if (tm1Dim != null)
                            tm1Dims.Add(tm1Dim);
                    }
                }
            }
            return tm1Dims;
        }

        /// <summary>
        /// Get all the views for the given cube.
        /// </summary>
        /// <param name="CubeName">The cube name.</param>
        /// <exception cref="Exception"></exception>
        /// <returns>List of views for the given cube.</returns>
        public ESList TM1CubeViews(string CubeName)
        {
            return TM1CubeViews(CubeName, false, false, null);
        }

        /// <summary>
        /// Get all the views for the given cube.
        /// </summary>
        /// <param name="CubeName">The cube name.</param>
        /// <param name="IncludePrivateViews">Include private views.</param>
        /// <param name="DisplayPublishedViewsOnly">Display published views only.</param>
        /// <param name="publishedViews">Published views (if any already loaded).</param>
        /// <exception cref="Exception"></exception>
        /// <returns>List of views for the given cube.</returns>
        public ESList TM1CubeViews(string CubeName, bool IncludePrivateViews, bool DisplayPublishedViewsOnly, List<ESPublishedView> publishedViews)
        {
            ESList cubeViews = new ESList();
            cubeViews.Items = new List<ESListItem>();
            cubeViews.Type = ESListType.CubeView;

            if (publishedViews != null)
            {
                // Only entries with a definition and a cube name are considered. The cube name is
                // matched case-insensitively by lowering both sides.
                List<ESPublishedView> esPublishedViews = publishedViews.Where(x => x.ViewDefn != null &&
                    x.ViewDefn.CubeName != null && x.ViewDefn.CubeName.ToLower() == CubeName.ToLower()).ToList();
                foreach (ESPublishedView esPublishedView in esPublishedViews)
                {
                    // With DisplayPublishedViewsOnly set, unpublished entries are dropped here,
                    // and the server views below are skipped as well.
                    if (DisplayPublishedViewsOnly && !esPublishedView.ViewDefn.IsPublished)
                    {
                        continue;
                    }
                    string sViewName = esPublishedView.ViewDefn.GetMethodName();
                    ESObjectType objectType = ESObjectType.PublishedView_Option;

                    // Published status ranks an error first, then connect-extract (inactive),
                    // otherwise active. An unpublished connect-extract view is marked unpublished,
                    // and any other unpublished one stays an option.
                    if (esPublishedView.ViewDefn.IsPublished)
                    {
                        if (!String.IsNullOrEmpty(esPublishedView.ViewDefn.Error))
                            objectType = ESObjectType.PublishedView_WithError;
                        else
                        {
                            if (esPublishedView.ViewDefn.IsConnectExtract)
                                objectType = ESObjectType.PublishedView_Inactive;
                            else
                                objectType = ESObjectType.PublishedView_Active;
                        }
                    }
                    else
                    {
                        if (esPublishedView.ViewDefn.IsConnectExtract)
                            objectType = ESObjectType.PublishedView_Unpublished;
                    }
                    // The view name serves as both display name and ID.
                    cubeViews.Items.Add(new ESViewItem()
                    {
                        Name = sViewName,
                        ID = sViewName,
                        Type = objectType,
                    });
                }
            }

            // Server views are appended after the published entries with no duplicate check. A
            // view present in both lists appears twice.
            if (!DisplayPublishedViewsOnly)
            {
                ESList tm1Cubes = _oDataNet.TM1CubeViews(CubeName, IncludePrivateViews);
                // Each server item is cast to ESViewItem as it is enumerated. Any other item type
                // throws InvalidCastException.
                foreach (ESViewItem item in tm1Cubes.Items)
                {
                    cubeViews.Items.Add(item);
                }
            }
            return cubeViews;
        }
        /// <summary>
        /// Gets a view from an existing cube and view name.
        /// </summary>
        /// <param name="cubeName">The cube name.</param>
        /// <param name="viewName">The view name.</param>
        /// <param name="privateView">Is this a private view.</param>
        /// <exception cref="Exception"></exception>
        /// <returns>A view.</returns>
        public ESView TM1View(string cubeName, string viewName, bool privateView = false)
        {
            return _oDataNet.GetNativeView(cubeName, viewName, privateView);
        }

        public void ESViewBySql(string sql, Stream outputStream, Func<string, ESPublishedView> getPublishedView,
            Func<ESPublishedView, List<ESDataColumnInfo>> getViewColumns,
            Func<ESPublishedView, ESRow, Hashtable> getMappedValues,
            Func<ESPublishedView, ESViewDefn> getViewDefn,
            EvviTix.ES.Managed.RequestContextNet context)
        {
            _oDataNet.ESViewBySql(sql, outputStream, getPublishedView, getViewColumns, getMappedValues,
                getViewDefn, context);
        }
        /// <summary>
        /// Get a view from a view defintion (datasource).
        /// </summary>
        /// <param name="viewDefn">The view definition.</param>
        /// <param name="privateView">Is this a private view.</param>
        /// <exception cref="Exception"></exception>
        public ESView TM1ViewByDefn(ESViewDefn viewDefn, bool privateView = false)
        {
            // The threshold result is discarded here. 0 is passed as the threshold.
            bool isAboveThreshold = false;
            return TM1ViewByDefn(viewDefn, 0, ref isAboveThreshold, privateView);
        }
        /// <summary>
        /// Get a view from a view defintion (cellset).
        /// </summary>
        /// <param name="viewDefn">The view definition.</param>
        /// <param name="largeViewThreshold">Cells above which a view is considered to be a large view.</param>
        /// <param name="isAboveThreshold">Is the view cell count above the given threshold.</param>
        /// <param name="privateView">Is this a private view.</param>
        /// <exception cref="Exception"></exception>
        public ESView TM1ViewByDefn(ESViewDefn viewDefn, int largeViewThreshold, ref bool isAboveThreshold,
            bool privateView = false)
        {
            // setParent is always passed as false on this path.
            return TM1ViewByDefn(viewDefn, 0, ref isAboveThreshold, false, privateView);
        }
        /// <summary>
        /// Get a view from a view defintion (cellset).
        /// </summary>
        /// <param name="viewDefn">The view definition.</param>
        /// <param name="largeViewThreshold">Cells above which a view is considered to be a large view.</param>
        /// <param name="isAboveThreshold">Is the view cell count above the given threshold.</param>
        /// <param name="setParent">Should the parent element be set.</param>
        /// <param name="privateView">Is this a private view.</param>
        /// <exception cref="Exception"></exception>
        public ESView TM1ViewByDefn(ESViewDefn viewDefn, int largeViewThreshold, ref bool isAboveThreshold,
            bool setParent, bool privateView = false)
        {
            return TM1ViewByDefn(viewDefn, largeViewThreshold, ref isAboveThreshold, setParent, 0, 0, privateView);
        }
        /// <summary>
        /// Get a view from a view defintion (cellset).
        /// </summary>
        /// <param name="viewDefn">The view definition.</param>
        /// <param name="largeViewThreshold">Cells above which a view is considered to be a large view.</param>
        /// <param name="isAboveThreshold">Is the view cell count above the given threshold.</param>
        /// <param name="setParent">Should the parent element be set.</param>
        /// <param name="startRow">Starting row.</param>
        /// <param name="endRow">Ending row.</param>
        /// <param name="privateView">Is this a private view.</param>
        /// <exception cref="Exception"></exception>
        public ESView TM1ViewByDefn(ESViewDefn viewDefn, int largeViewThreshold, ref bool isAboveThreshold,
            bool setParent, int startRow, int endRow, bool privateView = false)
        {
            // No email information is passed, and the view is requested as public through this
            // overload.
            return TM1ViewByDefn(viewDefn, largeViewThreshold, ref isAboveThreshold, setParent,
                startRow, endRow, null, false, null);
        }
        /// <summary>
        /// Create a TM1 view based on a view definition and return it.
        /// This methods fleshes out missing information in the ESViewDefn.
        /// </summary>
        /// <param name="viewDefn">The view definition.</param>
        /// <param name="largeViewThreshold">Threshold to consider a view large.</param>
        /// <param name="isAboveThreshold">Is the view cell count above the given threshold.</param>
        /// <param name="setParent">Should the parent element be set.</param>
        /// <param name="privateView">Is this a private view.</param>
        /// <param name="onObjectCreated">An optional callback for whenever an object is created (used for streaming)</param>
        /// <exception cref="Exception"></exception>
        /// <returns>A view.</returns>
        public ESView TM1ViewByDefn(ESViewDefn viewDefn, int largeViewThreshold, ref bool isAboveThreshold,
            bool setParent, int startRow, int endRow, EmailInfo emailInfo, bool privateView = false,
            Action<ESBase> onObjectCreated = null, int chunkSize = 5000)
        {
            // All MDX filling and attribute sorting below works on the clone, and the clone is
            // what is sent to the server.
            ESViewDefn esViewDefn = viewDefn.Clone();
            foreach (ESTitleDefn esTitleDefn in esViewDefn.TitleDims)
            {
                // Only blank MDX is generated from the library definition. Explicit MDX is kept as
                // is.
                if (String.IsNullOrEmpty(esTitleDefn.MDX))
                    esTitleDefn.MDX = esTitleDefn.LibraryToMDX();
            }

            foreach (ESRowDefn esRowDefn in esViewDefn.RowDims)
            {
                if (String.IsNullOrEmpty(esRowDefn.MDX))
                    esRowDefn.MDX = esRowDefn.LibraryToMDX();
                // Row attributes are ordered by name using culture-sensitive string comparison, so
                // column order does not depend on definition order.
                if (esRowDefn.Attributes != null)
                    esRowDefn.Attributes.Sort((x, y) => x.Name.CompareTo(y.Name));
            }

            foreach (ESColumnDefn esColumnDefn in esViewDefn.ColumnDims)
            {
                if (String.IsNullOrEmpty(esColumnDefn.MDX))
                    esColumnDefn.MDX = esColumnDefn.LibraryToMDX();
            }
            // The definition is always requested as flattened, whatever the caller passed.
            esViewDefn.IsFlattened = true;
            return _oDataNet.GetView(esViewDefn, onObjectCreated);
        }
        /// <summary>
        /// Clear or zero out a view dimension.
        /// </summary>
        /// <param name="viewDefn">The view to be cleared.</param>
        /// <exception cref="Exception"></exception>
        protected void TM1ViewClearByDefn(ESViewDefn viewDefn)
        {
            // This overload always clears a public view.
            TM1ViewClearByDefn(viewDefn, false);
        }
        /// <summary>
        /// Clear or zero out the view the definition names.
        /// </summary>
        /// <param name="viewDefn">The view to be cleared.</param>
        /// <param name="privateView">Is this a private view.</param>
        protected void TM1ViewClearByDefn(ESViewDefn viewDefn, bool privateView)
        {
            _oDataNet.ZeroOutView(viewDefn.CubeName, viewDefn.ViewName, privateView);
        }
        /// <summary>
        /// Process rows from a TM1 view.
        /// </summary>
        /// <param name="hViewDataPool">View data pool.</param>
        /// <param name="hViewFormatDataPool">Formatted view data pool.</param>
        /// <param name="esView">View we are processing.</param>
        /// <param name="hView">Pointer to the TM1 view.</param>
        /// <param name="startRow">Starting row we are processing.</param>
        /// <param name="endRow">Ending row we are processing.</param>
        /// <param name="options">Processing options for our view.</param>
        public void TM1ViewProcessRows(IntPtr hViewDataPool, IntPtr hViewFormatDataPool,
            ESView esView, IntPtr hView, int startRow, int endRow, ViewProcessingOptions options)
        {
            int poolIdx = 0;
            int formattedDataPoolIdx = 0;
            uint uValTypeTM1ValTypeStr = TM1ValTypeString();
            uint uValTypeTM1ValTypeNbr = TM1ValTypeReal();
            WriteLog(LogLevel.Debug, AppSection.Content, "Creating row data for [" + options.CubeName + "." +
                options.ViewName + "]");

            // rowIndex always starts at 0, whatever startRow is, so the subset index arrays and
            // the data pools must hold only the requested slice. The loop runs endRow - startRow
            // times, and none when endRow <= startRow.
            for (int rowIndex = 0, i = startRow; i < endRow; ++i)
            {
                // poolIdx and formattedDataPoolIdx carry over from row to row, so both pools must
                // hold values row by row. With 3 data columns, the third row (rowIndex 2) reads
                // pool slots 6, 7 and 8.
                var esRow = TM1ViewBuildRow(hViewDataPool, hViewFormatDataPool, rowIndex, 
                    false, ref poolIdx, ref formattedDataPoolIdx, options);
                esRow.RefParent = esView;
                // When a callback is given, rows are handed to it and never stored in
                // esView.RowSet. Streaming callers therefore get an empty row set.
                if (options.OnObjectCreated != null)
                    options.OnObjectCreated(esRow);
                else
                    esView.RowSet.Rows.Add(esRow);
                rowIndex++;
            }
        }
        /// <summary>
        /// Used to build an template row that is added to our view definition.
        /// </summary>
        private ESRow TM1ViewBuildRowTemplate(ViewProcessingOptions options)
        {
            int poolIdx = 0;
            int formattedDataPoolIdx = 0;
            // Zero pool handles are never read, because the empty-row flag bypasses every pool
            // access.
            return TM1ViewBuildRow(IntPtr.Zero, IntPtr.Zero, 0, true, ref poolIdx, ref formattedDataPoolIdx, options);
        }
        /// <summary>
        /// Build a row for a given set of row subsets and view data.
        /// </summary>
        /// <param name="hViewDataPool">View data pool.</param>
        /// <param name="hViewFormatDataPool">View formatted data pool.</param>
        /// <param name="idxRowNum">Row index we are processing.</param>
        /// <param name="emptyRow">Flag to indicate if we are building an empty template row.</param>
        /// <param name="poolIdx">Our data pool index.</param>
        /// <param name="formattedDataPoolIdx">Our formatted data pool index.</param>
        /// <param name="options">View processing options.</param>
        /// <exception cref="Exception"></exception>
        private ESRow TM1ViewBuildRow(IntPtr hViewDataPool, IntPtr hViewFormatDataPool, int idxRowNum,
            bool emptyRow, ref int poolIdx, ref int formattedDataPoolIdx, ViewProcessingOptions options)
        {
            uint uValTypeTM1ValTypeStr = TM1ValTypeString();
            // The value type codes are fetched once per row and compared with each cell's type.
            uint uValTypeTM1ValTypeNbr = TM1ValTypeReal();
            ESRow esRow = new ESRow();

            for (int idxRowDim = 0; idxRowDim < options.NumRowDims; idxRowDim++)
            {
                int sIdx;
                ESMember esMember = null;
                if (!emptyRow)
                {
                    // Both lookups use the row position within the slice. Each row dimension's
                    // SubsetIndexes and Subset.Members must have at least endRow - startRow
                    // entries.
                    sIdx = options.RowOptions[idxRowDim].SubsetIndexes[idxRowNum];
                    esMember = options.RowOptions[idxRowDim].Subset.Members[idxRowNum];
                }
                else
                {
                    // The template copies the first subset member so that blanking its values
                    // below leaves the real subset member untouched.
                    if (options.RowOptions[idxRowDim].Subset != null &&
                        options.RowOptions[idxRowDim].Subset.Members != null &&
                        options.RowOptions[idxRowDim].Subset.Members.Count > 0)
                    {
                        esMember = options.RowOptions[idxRowDim].Subset.Members[0].Clone();
                    }
                    else
                    {
                        // With no members to copy, an empty member is built from the subset
                        // definition so the template still has the same attribute and hierarchy
                        // shape as real rows.
                        DimProcessingOptions dimOptions = options.RowOptions[idxRowDim];
                        esMember = new ESMember();
                        if (dimOptions.SubsetDefn.Attributes != null)
                        {
                            int i = 0;
                            foreach (ESAttributeDefn attrDefn in dimOptions.SubsetDefn.Attributes)
                            {
                                // i counts attribute definitions, including the skipped one. It
                                // must match the caption attribute index, so it is advanced before
                                // continue.
                                if (i == dimOptions.SubsetProcessingOptions.CaptionAttributeIndex &&
                                    dimOptions.SubsetProcessingOptions.RemoveCaptionAttribute)
                                {
                                    i++;
                                    continue;
                                }
                                ESAttribute esAttribute = new ESAttribute();
                                esAttribute.Name = attrDefn.Name;
                                esMember.Attributes.Add(esAttribute);
                                i++;
                            }
                        }
                        if (dimOptions.SubsetDefn.IncludeHierarchy)
                        {
                            esMember.Hierarchy = new List<ESMember>();
                            // One empty parent is added for each level up to MaxLineageDepth.
                            // Template rows then have as many hierarchy slots as the deepest real
                            // lineage.
                            for (int i = 0; i < dimOptions.SubsetProcessingOptions.MaxLineageDepth; i++)
                            {
                                ESMember parent = new ESMember();
                                // Each parent gets its own clone of the attributes, so blanking
                                // one level does not touch another.
                                if (dimOptions.SubsetDefn.IncludeAttributesInHierarchy)
                                    parent.Attributes = esMember.Attributes.Clone();
                                esMember.Hierarchy.Add(parent);
                            }
                        }
                    }
                }

                ESRowDimension esRowDimension = new ESRowDimension();
                esRowDimension.ID = esMember.ID;
                esRowDimension.Name = esMember.Name;
                esRowDimension.ParentID = esMember.ParentId;
                esRowDimension.Hierarchy = esMember.Hierarchy;
                esRowDimension.Attributes = esMember.Attributes;

                // Template values are reset by type: numeric attributes become 0 and all others
                // "". Parent names and IDs become "".
                if (emptyRow)
                {
                    if (esRowDimension.Hierarchy != null)
                    {
                        foreach (ESMember parent in esRowDimension.Hierarchy)
                        {
                            parent.Name = "";
                            parent.ID = "";
                            if (parent.Attributes != null)
                            {
                                foreach (ESAttribute attr in parent.Attributes)
                                {
                                    if (attr.DataType == ESAttributeType.Numeric)
                                        attr.Value = 0;
                                    else
                                        attr.Value = "";
                                }
                            }
                        }
                    }
                    if (esRowDimension.Attributes != null)
                    {
                        foreach (ESAttribute attr in esRowDimension.Attributes)
                        {
                            if (attr.DataType == ESAttributeType.Numeric)
                                attr.Value = 0;
                            else
                                attr.Value = "";
                        }
                    }
                }
                esRowDimension.DimName = options.RowOptions[idxRowDim].DimName;
                esRow.RowDimensions.Add(esRowDimension);
            }

            // Column slots follow the row dimension slots. options.Columns is indexed from 0,
            // hence the offset. With NumRowDims 2 and NumColumns 5, Columns[0] to Columns[2] are
            // read.
            for (int idxColDim = options.NumRowDims; idxColDim < options.NumColumns; idxColDim++)
            {
                var cProcOpts = options.Columns[idxColDim - options.NumRowDims];
                ESColumn esColumn = new ESColumn();
                esColumn.ID = cProcOpts.ID;
                esColumn.Name = cProcOpts.Name;

                if (!emptyRow)
                {
                    // Both pool indexes advance for every data column, even when the value type is
                    // neither string nor real. This keeps the two pools aligned with the columns,
                    // and such a cell keeps no Value.
                    var hTM1Val = TM1ValPoolGet(hViewDataPool, poolIdx++);
                    var hTM1FormatVal = TM1ValPoolGet(hViewFormatDataPool, formattedDataPoolIdx++);
                    int iTM1ValType = TM1ValType(hTM1Val);

                    if (iTM1ValType == uValTypeTM1ValTypeStr)
                    {
                        esColumn.Value = TM1ValStringGet(hTM1Val);
                        // The formatted text always comes from the formatted pool, whatever the
                        // raw type is.
                        esColumn.FormattedValue = TM1ValStringGet(hTM1FormatVal);
                    }
                    else if (iTM1ValType == uValTypeTM1ValTypeNbr)
                    {
                        // The explicit double-to-decimal cast throws OverflowException for NaN,
                        // infinity or magnitudes beyond decimal's range.
                        esColumn.Value = (decimal)TM1ValRealGet(hTM1Val);
                        esColumn.FormattedValue = TM1ValStringGet(hTM1FormatVal);
                    }
                }
                else
                {
                    // Template data values follow the source type: "" for strings and 0.00 (a
                    // double) for everything else.
                    if (cProcOpts.SourceDataType == ESDataType.String)
                        esColumn.Value = "";
                    else
                        esColumn.Value = 0.00;
                }

                esColumn.DataType = cProcOpts.DataType;
                esColumn.SourceDataType = cProcOpts.SourceDataType;
                esRow.Columns.Add(esColumn);
            }
            return esRow;
        }

        /// <summary>
        /// Load the ESView properties from a our template view and row.
        /// </summary>
        /// <param name="esView">View being populated.</param>
        /// <param name="hView">TM1 view that is being processed.</param>
        /// <param name="viewDefn">View definition.</param>
        /// <param name="options">View processing options.</param>
        private void TM1ViewLoadESViewProperties(ESView esView, IntPtr hView, ESViewDefn viewDefn,
            ViewProcessingOptions options)
        {
            esView.ViewName = options.ViewName;
            esView.CubeName = options.CubeName;
            // The sandbox name is copied only when sandboxes are enabled. Otherwise the view keeps
            // its current value.
            if (options.EnableSandboxes)
                esView.SandboxName = options.SandboxName;
            esView.SpreadConsolidations = options.SpreadConsolidations;
            string sColDimName = "";
            string sDelim = null;
            // Column dimension names, with the object prefix removed, are joined by "|". sDelim
            // starts as null, which adds nothing, so there is no leading delimiter. Two dimensions
            // give for example "Year|Month".
            for (int i = 0; i < options.NumColumnDims; i++)
            {
                string colDimName = options.ColumnOptions[i].DimName.RemovePrefix(_objectPrefix);
                sColDimName += sDelim + colDimName;
                sDelim = "|";
            }
            esView.RowSet.ColDims = sColDimName;
            // The template row is built from the same options as the data rows, so both have the
            // same column layout.
            esView.RowTemplate = TM1ViewBuildRowTemplate(options);
        }

        private static ESColumn GetColumnForViewExtract(string sElemID, string sElemName, object value, bool isString)
        {
            ESColumn esColumn = new ESColumn();
            esColumn.Name = sElemName;
            esColumn.ID = sElemID;
            // The column takes the given value as is. isString decides both the display type and
            // the source type.
            esColumn.Value = value;
            esColumn.DataType = isString ? FormattedType.String : FormattedType.Numeric;
            esColumn.SourceDataType = isString ? ESDataType.String : ESDataType.Number;
            return esColumn;
        }

        /// <summary>
        /// Get attributes that require us to extract from a TM1 list and add them to our
        /// attribute list.
        /// </summary>
        /// <param name="hWorkPool">Work pool used to extract the attribute data.</param>
        /// <param name="hElement">TM1 element we are working with.</param>
        /// <param name="viewDefn">View defintion.</param>
        /// <param name="colAttrs">List of column attributes.</param>
        /// <param name="dimName">Name of TM1 dimension.</param>
        /// <param name="memberID">TM1 member ID.</param>
        /// <param name="memberName">TM1 member name.</param>
        private void StoreColumnAttr(IntPtr hWorkPool,
            IntPtr hElement, ESViewDefn viewDefn,
            List<ESColumnAttribute> colAttrs,
            string dimName,
            string memberID,
            string memberName)
        {
            // Without a definition there is nothing to match against, so no attributes are
            // recorded.
            if (viewDefn == null)
                return;
            ESColumnDefn tm1Dim = viewDefn.GetColumnDimensionByName(dimName);
            // Only column dimensions carry column attributes. Dimensions on other axes are
            // ignored.
            if (tm1Dim != null)
            {
                foreach (ESAttributeDefn tm1Attribute in tm1Dim.Attributes)
                {
                    string sAttrName = tm1Attribute.Name;
                    // If this member is already recorded under this attribute name, it is skipped.
                    // This stops the same value from being appended twice.
                    List<ESColumnAttribute> csAttr = colAttrs.Where(x => x.Name == sAttrName &&
                        x.Dimensions.Where(y => y.ID == memberID).ToList().Count > 0).ToList();
                    if (csAttr.Count > 0)
                        continue;
                    List<ESColumnAttribute> csAttrs = colAttrs.Where(x => x.Name == sAttrName).ToList();
                    // The first member seen for an attribute name creates its entry. Later members
                    // extend it.
                    if (csAttrs.Count == 0)
                        // There isn't an existing one so create a new one and add it.
                    {
                        ESColumnAttribute esColumnAttribute = new ESColumnAttribute();
                        esColumnAttribute.Name = sAttrName;
                        esColumnAttribute.Value =
                            GetAttribute(hWorkPool, hElement, sAttrName, memberID, memberName);
                        esColumnAttribute.Dimensions.Add(new ESColumnAttributeDimension()
                        {
                            DimName = dimName,
                            ID = memberID,
                        });
                        colAttrs.Add(esColumnAttribute);
                        // A new entry gets its flattened name right away when the definition is
                        // flattened.
                        if (viewDefn.IsFlattened)
                            esColumnAttribute.GenerateFlattenedColumnName();
                    }
                    else
                    // We have an existing column attribute, we now need to either
                    // add values or append values depending on whether the attribute
                    // values are all the same.
                    {
                        string sDelim = "|";
                        // Values of the "name" attribute (in any case) are joined with "_". All
                        // other attributes are joined with "|". For example, two members give
                        // "A_B" for name and "x|y" for others.
                        if (sAttrName.ToLower() == "name")
                            sDelim = "_";
                        foreach (ESColumnAttribute csAttr1 in csAttrs)
                        {
                            // The value is appended to every existing entry with this name, and
                            // each entry records the member.
                            csAttr1.Value = csAttr1.Value + sDelim + GetAttribute(hWorkPool,
                                hElement, sAttrName, memberID, memberName);
                            csAttr1.Dimensions.Add(new ESColumnAttributeDimension()
                            {
                                DimName = dimName,
                                ID = memberID,
                            });
                            // The flattened column name is regenerated after each change so it
                            // reflects every member now included.
                            if (viewDefn.IsFlattened)
                                csAttr1.GenerateFlattenedColumnName();
                        }
                    }
                }
            }
        }
        public void TM1ViewWrite(ESPublishedView esPublishedView, bool batchWrite = true)
        {
            ErrorList errorList = null;
            // The error list passed down starts as null.
            TM1ViewWrite(esPublishedView, ref errorList, null, batchWrite);
        }
        public void TM1ViewWrite(ESPublishedView esPublishedView, EmailInfo emailInfo)
        {
            ErrorList errorList = null;
            TM1ViewWrite(esPublishedView, ref errorList, emailInfo);
        }
        public void TM1ViewWrite(ESPublishedView esPublishedView,
            ref ErrorList errorList)
        {
            TM1ViewWrite(esPublishedView, ref errorList, null);
        }
        /// <summary>
        /// Write a publish view.
        /// </summary>
        /// <param name="esPublishedView">View we are publishing.</param>
        /// <param name="errorList">Errors encountered.</param>
        /// <param name="batchWrite">Write out in batch or clear and then write.</param>
        /// <param name="ignoreConsolidations">
        /// Ignore elements that have consolidations as their value.
        /// This setting ignores them and does not write; setting
        /// this to false writes 0.
        /// </param>
        public void TM1ViewWrite(ESPublishedView esPublishedView,
            ref ErrorList errorList,
            EmailInfo emailInfo,
            bool batchWrite = true,
            bool ignoreConsolidations = false)
        {
            // Results.Results must hold an ESView. Any other type throws InvalidCastException
            // before anything is written.
            ESView esView = (ESView)esPublishedView.Results.Results;
            ESViewDefn viewDefn = esPublishedView.ViewDefn;
            _oDataNet.WriteView(esView, viewDefn);
        }
        /// <summary>
        /// Create a view from a view defintion.
        /// </summary>
        /// <param name="viewDefn">View defintion.</param>
        /// <param name="errorInfo">Error encountered.</param>
        /// <param name="isPrivate">Is this a private view.</param>
        public void TM1ViewCreateByDefn(ESViewDefn viewDefn, ref Error errorInfo,
            bool isPrivate = false)
        {
            // Creation goes through the REST layer, and any failure surfaces as an exception from
            // there.
            _oDataNet.CreateView(viewDefn, isPrivate);
        }
        /// <summary>
        /// Delete a TM1 view.
        /// </summary>
        /// <param name="sCubeName">Cube name.</param>
        /// <param name="sViewName">View name.</param>
        /// <param name="privateView">Is this a private view.</param>
        public void TM1ViewDelete(string sCubeName, string sViewName, bool privateView = false)
        {
            Error errorInfo = null;
            TM1ViewDelete(sCubeName, sViewName, ref errorInfo, privateView);
        }
        /// <summary>
        /// Delete a TM1 view.
        /// </summary>
        /// <param name="sCubeName">Cube name.</param>
        /// <param name="sViewName">View name.</param>
        /// <param name="errorInfo">Error information.</param>
        /// <param name="privateView">Is this a private view.</param>
        public void TM1ViewDelete(string sCubeName, string sViewName, ref Error errorInfo, bool privateView = false)
        {
            // Deletion goes through the REST layer, and errorInfo is not filled in here.
            _oDataNet.DeleteView(sCubeName, sViewName, privateView);
        }
        #endregion
    }
}
