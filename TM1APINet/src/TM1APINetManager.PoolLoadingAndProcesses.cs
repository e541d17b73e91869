using EvviTix.ES;
using RenneNia;
using ESObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace TM1APINet
{
    /// <summary>
    /// Provides TM1 API set of methods. Makes calls to low-level TM1API dll.
    /// </summary>
    public partial class TM1APINetManager
    {
        #region dll method declaration

        #endregion

        #region From TM1APIDefs.cs
        /// <summary>This function will rebind column member ids using 
        /// the specified pools, and pre-load their names and other 
        /// derived data.</summary>
        /// <param name="hTempMemberPool">The temporary pool to be used for intermediate data lookups</param>
        /// <param name="hView">The view from which the headers are to be loaded</param>
        /// <param name="Cols">The pools and lists initialized previously that will be used for the lookups</param>
        /// <returns>The member handles of the column headers.</returns>
        private IntPtr[] LoadColumnNamesIntoPools(IntPtr hTempMemberPool, IntPtr hView, TupleInfo Cols)
        {   // 9.5.2 modified
            // Fills the column headers. The view array holds the row-header columns first, so
            // column tuples start after the row subset count (startCol). Handles go into a flat
            // array in tuple-major order: index = (j - startCol - 1) * p + (i - 1).
            int nCols = 0, p = 0, startCol = 0;
            IntPtr hPool = IntPtr.Zero;
            IntPtr hColSubset = IntPtr.Zero;
            IntPtr hRowSubset = IntPtr.Zero;
            IntPtr hCurrentMember = IntPtr.Zero;
            IntPtr hCurrentElem = IntPtr.Zero;
            IntPtr hCurrentAttrName = IntPtr.Zero;
            IntPtr hCurrentAttr = IntPtr.Zero;
            // Fixed at 255 entries. Only the first p are set, and LoadObjectParentNamesIntoPool
            // stops at the first zero entry, so the unused tail marks the end.
            IntPtr[] aryColDims = new IntPtr[255];
            string[] aryElemNames = null;
            IntPtr[] aryObjectHandles = null;

            hPool = TM1ValPoolCreate();
            try
            {
                // Determine dimensionality
                nCols = TM1ViewArrayColumnCount(hPool, hView);   // 9.5.2 dll call added
                hColSubset = TM1ObjectPropertyGet(hPool, hView, TM1ViewColumnSubsets()); // renamed 9.5.2
                // p is the number of column dimensions nested on the column axis. Each column
                // tuple has p members.
                p = TM1ValArrayMaxSize(hColSubset);

                // Get names of subsets
                aryElemNames = new string[p]; // 9.5.2 added
                for (int i = 1; i <= p; i++)
                {
                    aryColDims[i - 1] = TM1ValArrayGet(hColSubset, i);

                    int idx = i - 1;
                    string dimCaption = "";

                    if (Cols.esViewDefn != null &&
                        Cols.esViewDefn.ColumnDims != null &&
                        idx < Cols.esViewDefn.ColumnDims.Count)
                    {
                        ESColumnDefn cd = Cols.esViewDefn.ColumnDims[idx];
                        dimCaption = cd.Caption;
                       
                    }

                    // Dimensions with no configured caption look up an attribute literally named
                    // "Caption".
                    if (string.IsNullOrEmpty(dimCaption))
                        dimCaption = "Caption";

                    aryElemNames[idx] = dimCaption;  // 9.5.2 added
                }

                hRowSubset = TM1ObjectPropertyGet(hPool, hView, TM1ViewRowSubsets());
                // Row subset count. It is the number of leading view-array columns taken by row
                // headers.
                startCol = TM1ValArrayMaxSize(hRowSubset);

                LoadObjectParentNamesIntoPool(aryColDims, Cols.hDimNamePool);

                int memberCount = 0;
                // Sized to nCols * p although only (nCols - startCol) * p slots are filled. For
                // example, nCols = 5, startCol = 2 and p = 2 fill slots 0..5 and leave the rest
                // zero.
                aryObjectHandles = new IntPtr[nCols * p];

                for (int j = startCol + 1; j <= nCols; j++)
                {
                    for (int i = 1; i <= p; i++)  // starting at 1
                    {
                        // TM1ViewArrayValueGet gives the element's index within the subset, and
                        // that index then selects the member from the dimension's subset element
                        // list.
                        aryObjectHandles[memberCount] = TM1ObjectListHandleByIndexGetFast(hTempMemberPool, aryColDims[i - 1], TM1SubsetElements(), TM1ViewArrayValueGet(hTempMemberPool, hView, j, i));
                        memberCount++;
                    }
                }

                //  15.3.12 added
                for (int i = 0; i < memberCount; i++)
                {
                    // Members the user cannot read are set to zero. Every later pass skips zero
                    // handles, so those members get no name, ID or format.
                    bool readAccess = TM1ValObjectCanRead(aryObjectHandles[i]);
                    if (!readAccess)
                        aryObjectHandles[i] = IntPtr.Zero;
                }

                memberCount = 0;
                // The per-dimension flags record whether the caption attribute and the "Format"
                // attribute exist. Later passes skip those lookups for dimensions where the probe
                // found nothing.
                bool bHavePrimaryAttribute = false;
                bool bHaveFormatAttribute = false;
                bool[] aryPrimaryAttribute = new bool[p];
                bool[] aryFormatAttribute  = new bool[p];


                IntPtr hTempPool = TM1ValPoolCreate();
                for (int i = 1; i <= p; i++) //col start
                {
                    for (int j = startCol + 1; j <= nCols; j++) // row start
                    {
                        hCurrentMember = aryObjectHandles[(j - startCol - 1) * p + (i - 1)];
                        if (hCurrentMember != IntPtr.Zero)
                        {
                            hCurrentAttr = TM1ObjectListHandleByNameGetFast(hPool, hCurrentMember, TM1ObjectAttributes(), aryElemNames[i - 1]);
                            if (hCurrentAttr == IntPtr.Zero || TM1IsError(hCurrentAttr))
                                aryPrimaryAttribute[i - 1] = false;
                            else
                            {
                                aryPrimaryAttribute[i - 1] = true;
                                bHavePrimaryAttribute = true;
                            }


                            hCurrentAttr = TM1ObjectListHandleByNameGetFast(hPool, hCurrentMember, TM1ObjectAttributes(), "Format");

                            if (hCurrentAttr == IntPtr.Zero || TM1IsError(hCurrentAttr))
                                aryFormatAttribute[i - 1] = false;
                            else
                            {
                                aryFormatAttribute[i - 1] = true;
                                bHaveFormatAttribute = true;
                            }

                            // The probe stops at the first readable member it finds in the pass,
                            // rather than querying every member.
                            break;
                        }
                        memberCount++;
                    }
                }
                TM1ValPoolDestroy(hTempPool);

                IntPtr[]
                    arAttribPrimary = new IntPtr[nCols * p],
                    arAttribFormat  = new IntPtr[nCols * p];

                memberCount = 0;
                for (int j = startCol + 1; j <= nCols; j++)
                {
                    for (int i = 1; i <= p; i++)
                    {
                        hCurrentMember = aryObjectHandles[memberCount];
                        if (hCurrentMember != IntPtr.Zero)
                        {
                            // Adds each readable member's name to hElemIDPool in tuple order, one
                            // value per readable member.
                            hCurrentElem = TM1ObjectPropertyGet(Cols.hElemIDPool, hCurrentMember, TM1ObjectName());
                            if (aryPrimaryAttribute[i - 1])
                                arAttribPrimary[memberCount] = TM1ObjectListHandleByNameGetFast(hPool, hCurrentMember, TM1ObjectAttributes(), aryElemNames[i - 1]);
                            if (aryFormatAttribute[i - 1])
                                arAttribFormat[memberCount] = TM1ObjectListHandleByNameGetFast(hPool, hCurrentMember, TM1ObjectAttributes(), "Format");
                        }
                        memberCount++;
                    }
                }

                // This pass runs only when some dimension has either attribute. It turns error
                // handles into zero so the final pass can fall back to the element name.
                if (bHaveFormatAttribute || bHavePrimaryAttribute)
                {
                    memberCount = 0;
                    for (int j = startCol + 1; j <= nCols; j++)
                    {
                        for (int i = 1; i <= p; i++)
                        {
                            hCurrentMember = aryObjectHandles[memberCount];
                            if (hCurrentMember != IntPtr.Zero)
                            {
                                if (aryPrimaryAttribute[i - 1])
                                {
                                    hCurrentAttr = arAttribPrimary[memberCount];
                                    if (hCurrentAttr == IntPtr.Zero || TM1IsError(hCurrentAttr))
                                        arAttribPrimary[memberCount] = IntPtr.Zero;
                                }

                                if (aryFormatAttribute[i - 1])
                                {
                                    hCurrentAttr = arAttribFormat[memberCount];
                                    if (hCurrentAttr == IntPtr.Zero || TM1IsError(hCurrentAttr))
                                        arAttribFormat[memberCount] = IntPtr.Zero;
                                }
                            }
                            memberCount++;
                        }
                    }
                }

                // Adds exactly one display value per readable member to hElemNamePool, in tuple
                // order: the caption attribute value if there is one, otherwise the element name.
                // Consumers rely on that one-to-one order.
                memberCount = 0;
                for (int j = startCol + 1; j <= nCols; j++)
                {
                    for (int i = 1; i <= p; i++)
                    {
                        hCurrentMember = aryObjectHandles[memberCount];
                        if (hCurrentMember != IntPtr.Zero)
                        {
                            if (aryPrimaryAttribute[i - 1])
                            {
                                hCurrentAttr = arAttribPrimary[memberCount];
                                if (hCurrentAttr == IntPtr.Zero)
                                    TM1ObjectPropertyGet(Cols.hElemNamePool, hCurrentMember, TM1ObjectName());
                                else
                                    TM1ObjectAttributeValueGetFast(Cols.hElemNamePool, hCurrentMember, hCurrentAttr);
                            }
                            else
                            {
                                TM1ObjectPropertyGet(Cols.hElemNamePool, hCurrentMember, TM1ObjectName());
                            }

                            // hFormatAttrPool only gains a value for members that have a non-error
                            // Format attribute handle.
                            if (aryFormatAttribute[i - 1])
                            {
                                hCurrentAttr = arAttribFormat[memberCount];
                                if (hCurrentAttr != IntPtr.Zero)
                                {
                                    TM1ObjectAttributeValueGetFast(Cols.hFormatAttrPool, hCurrentMember, hCurrentAttr);
                                }
                            }
                        }
                        memberCount++;
                    }
                }
                return aryObjectHandles;
            }
            finally
            {
                // Only the local lookup pool is destroyed. The caller-owned pools in Cols and
                // hTempMemberPool keep their values.
                TM1ValPoolDestroy(hPool);
            }
        }

        /// <summary>
        /// This function will rebind row member ids using the specified pools, and
        /// pre-load their names and other derived data. It also will also fill
        /// the array that maps the (x,y) cellset coordinates into the pools.
        /// </summary>
        /// <param name="hView">The view from which the headers should be loaded</param>
        /// <param name="Rows">The pools and lists initialized previously that will be used for the lookups</param>
        /// <returns>void</returns>
        private void LoadRowNamesIntoPools(IntPtr hView, TupleInfo Rows)
        {
            // Loads every row with no trace name and no start or end offset.
            LoadRowNamesIntoPools(hView, Rows, "", 0, 0);
        }

        /// <summary>
        /// This function will rebind row member ids using the specified pools, and
        /// pre-load their names and other derived data. It also will also fill
        /// the array that maps the (x,y) cellset coordinates into the pools.
        /// </summary>
        /// <param name="hView">The view from which the headers should be loaded</param>
        /// <param name="Rows">The pools and lists initialized previously that will be used for the lookups</param>
        /// <param name="traceName">A name displayed with log messages useful for tracing</param>
        /// <param name="startRow">Optional row parameter to offset headers.</param>
        /// <param name="endRow">Optional row parameter to set the upper limit on the number of headers.</param>
        /// <returns>void</returns>
        private void LoadRowNamesIntoPools(IntPtr hView, TupleInfo Rows, string traceName, int startRow, int endRow)
        {
            int rowLimit = 0;
            int totalRowCount = 0;

            // Discards the computed row limit and total row count.
            LoadRowNamesIntoPools(hView, Rows, traceName, startRow, endRow, ref rowLimit, ref totalRowCount);
        }



        /// <summary>
        /// This function will rebind row member ids using the specified pools, and
        /// pre-load their names and other derived data. It also will also fill
        /// the array that maps the (x,y) cellset coordinates into the pools.
        /// </summary>
        /// <param name="hView">The view from which the headers should be loaded</param>
        /// <param name="Rows">The pools and lists initialized previously that will be used for the lookups</param>
        /// <param name="traceName">A name displayed with log messages useful for tracing</param>
        /// <param name="startRow">Optional row parameter to offset headers.</param>
        /// <param name="endRow">Optional row parameter to set the upper limit on the number of headers.</param>
        /// <param name="rowLimit">Outputs the calculated maximum number of rows calculated by the ESV configuration filters.</param>
        /// <param name="totalRowCount">Outputs the total number of rows in the pool.</param>
        /// <returns>void</returns>
        private void LoadRowNamesIntoPools(IntPtr hView, TupleInfo Rows, string traceName, int startRow, int endRow, ref int rowLimit, ref int totalRowCount)
        {
            // Fills the row headers. The view array is addressed as (column, row), and the first
            // startCol rows hold the column headers. Row tuples therefore run from startRowNum to
            // nRows in view-array coordinates.
            int nRows = 0, p = 0, startCol = 0, startRowNum = 0;
            IntPtr hPool = TM1ValPoolCreate();
            IntPtr hRowSubset = IntPtr.Zero;
            IntPtr hAttrVal = IntPtr.Zero;
            IntPtr hCurrentMember = IntPtr.Zero;
            IntPtr hCurrentAttr = IntPtr.Zero;
            IntPtr hCurrentElem = IntPtr.Zero;
            IntPtr[] aryRowDims = new IntPtr[255];
            IntPtr hArrayPool = TM1ValPoolCreate();
            int[,] aryIndexes = null;
            IntPtr[,] aryElems = null;
            string[] aryElemNames = null;

            string rawTrace = traceName;
            // With no trace name given, log lines are tagged "Cube.Method" or "Cube.View".
            if (string.IsNullOrEmpty(rawTrace) && Rows.esViewDefn != null)
                rawTrace = Rows.esViewDefn.CubeName + "." + (string.IsNullOrEmpty(Rows.esViewDefn.MethodName) ? Rows.esViewDefn.ViewName : Rows.esViewDefn.MethodName);

            try
            {
                IntPtr colSubsets = TM1ObjectPropertyGet(hPool, hView, TM1ViewColumnSubsets());
                startCol = TM1ValArrayMaxSize(colSubsets);

                // The configured RowLimit caps the rows. A limit of 0, or one above the element
                // count, falls back to nElemCount.
                nRows = (Rows.esViewDefn != null ? Rows.esViewDefn.RowLimit : Rows.nElemCount);
                
                // according the topic on the documentation nRows be the minimum between rows in the pov
                if (Rows.nElemCount < nRows || nRows == 0)
                    nRows = Rows.nElemCount;

                // Converts the count into view-array row numbers by skipping the column-header
                // rows. Example: RowLimit 100, nElemCount 40 and startCol 3 give nRows = 43.
                nRows += startCol;

                // endRow replaces the limit rather than capping it. Example: startCol 3 and endRow
                // 10 give nRows = 13.
                if (endRow > 0)
                    nRows = startCol + endRow;

                // Example: startCol 3 and startRow 5 give startRowNum 8. With no startRow the
                // first data row is 4.
                startRowNum = startCol + 1;
                if (startRow > 0)
                    startRowNum = startCol + startRow;

                rowLimit = nRows;
                // Example: nRows 13 and startRowNum 8 give totalRowCount 5.
                totalRowCount = nRows - startRowNum;
                
                // When RowLimit truncates the element list, the column-header row count is added
                // back onto the reported total.
                if (Rows.esViewDefn != null && Rows.esViewDefn.RowLimit > 0 && Rows.esViewDefn.RowLimit < Rows.nElemCount)
                    totalRowCount = totalRowCount + startCol;

                // Determine dimensionality
                hRowSubset = TM1ObjectPropertyGet(hPool, hView, TM1ViewRowSubsets()); // renamed 9.5.2
                // p is the number of row dimensions nested on the row axis.
                p = TM1ValArrayMaxSize(hRowSubset);

                aryRowDims = new IntPtr[p];   // 9.5.2 added
                aryElemNames = new string[p]; // 9.5.2 added
               

                // Get names of subsets
                for (int i = 0; i < p; i++)
                {
                    string dimCaption = "";
                    if (Rows.esViewDefn != null &&
                        Rows.esViewDefn.RowDims != null &&
                        i < Rows.esViewDefn.RowDims.Count)
                    {
                        ESRowDefn rd = Rows.esViewDefn.RowDims[i];
                        dimCaption = rd.Caption;
                        
                    }

                    // Row dimensions with no configured caption look up an attribute named
                    // "Caption".
                    if (string.IsNullOrEmpty(dimCaption))
                        dimCaption = "Caption";

                    aryElemNames[i] = dimCaption;  // 9.5.2 added
                }

                // Load various properties as list handles
                WriteLog(LogLevel.Debug, AppSection.TM1API_Pools, "View [" + rawTrace + "] - Loading array handles");
                //4.1.2.4 B The columns lookup should start from the maximum between 1 and 1 plus the start column offset on purpose
                //because if the array is a range (beginning in 1) the method ValArrayGet with some parameters will return nulls
                for (int i = startRowNum; i <= nRows; i++) // rows start
                {
                    // This pass only queues values into hArrayPool. The next pass reads them back
                    // by position, so both loops must keep the same row-then-column order.
                    for (int j = 1; j <= p; j++) // cols start
                    {
                        TM1ViewArrayValueGet(hArrayPool, hView, j, i);
                    }
                }
                WriteLog(LogLevel.Debug, AppSection.TM1API_Pools, "View [" + rawTrace + "] - Array handles loaded");
             
                //4.3.0.5 B TM1API - Improve handling of long nested headers - Get all valIndexs before any other function calling
                int rowValCount = 0;
                // Indexed by view-array row minus one. Rows before startRowNum stay zero and are
                // never read.
                aryIndexes = new int[nRows, p];
                IntPtr hTempVal = IntPtr.Zero;
                for (int i = startRowNum; i <= nRows; i++) //  rows start
                {
                    for (int j = 1; j <= p; j++) // cols start
                    {
                        // rowValCount walks the pool in the order the previous loop filled it:
                        // pool slot k is row startRowNum + k / p, column k % p + 1.
                        hTempVal = TM1ValPoolGet(hArrayPool, rowValCount++);
                        aryIndexes[i-1, j-1] = TM1ValIndexGet(hTempVal);
                        //aryRowDims also for the Control Dimension
                        if (i == startRowNum)
                            aryRowDims[j - 1] = TM1ValArrayGet(hRowSubset, j);
                    }
                        
                }
                WriteLog(LogLevel.Debug, AppSection.TM1API_Pools, "View [" + rawTrace + "] - Array indexes loaded");
            
                // Adds one dimension name per row dimension to hDimNamePool, in dimension order.
                LoadObjectParentNamesIntoPool(aryRowDims, Rows.hDimNamePool);
                WriteLog(LogLevel.Debug, AppSection.TM1API_Pools, "View [" + rawTrace + "] - Parent names loaded");

                aryElems = new IntPtr[nRows, p];
                for (int i = startRowNum; i <= nRows; i++) // rows start
                {
                    for (int j = 1; j <= p; j++) // cols start
                    {
                        // The stored subset index selects the member from the dimension's subset
                        // element list. Members are added to Rows.hElemPool, which the caller
                        // owns.
                        aryElems[i-1, j-1] = TM1ObjectListHandleByIndexGetFast(Rows.hElemPool, aryRowDims[j - 1], TM1SubsetElements(), aryIndexes[i - 1, j - 1]);
                    }
                }
                WriteLog(LogLevel.Debug, AppSection.TM1API_Pools, "View [" + rawTrace + "] - Element IDs loaded");

                bool bHavePrimaryAttribute = false;
                bool bHaveFormatAttribute = false;
                bool[] aryPrimaryAttribute = new bool[p];
                bool[] aryFormatAttribute = new bool[p];

                IntPtr hTempPool = TM1ValPoolCreate();
                // The probe is per dimension. Each dimension checks the first non-zero member in
                // its column and stops there.
                for (int i = 1; i <= p; i++) // col start
                {
                    for (int j = startRowNum; j <= nRows; j++) //  row start
                    {
                        hCurrentMember = aryElems[j-1, i-1];
                        if (hCurrentMember != IntPtr.Zero)
                        {
                            hCurrentAttr = TM1ObjectListHandleByNameGetFast(hPool, hCurrentMember, TM1ObjectAttributes(), aryElemNames[i - 1]);
                            if (hCurrentAttr == IntPtr.Zero || TM1IsError(hCurrentAttr))
                                aryPrimaryAttribute[i - 1] = false;
                            else
                            {
                                aryPrimaryAttribute[i - 1] = true;
                                bHavePrimaryAttribute = true;
                            }


                            hCurrentAttr = TM1ObjectListHandleByNameGetFast(hPool, hCurrentMember, TM1ObjectAttributes(), "Format");

                            if (hCurrentAttr == IntPtr.Zero || TM1IsError(hCurrentAttr))
                                aryFormatAttribute[i - 1] = false;
                            else
                            {
                                aryFormatAttribute[i - 1] = true;
                                bHaveFormatAttribute = true;
                            }
                            break;
                        }
                    }
                }
                TM1ValPoolDestroy(hTempPool);

                WriteLog(LogLevel.Debug, AppSection.TM1API_Pools, "View [" + rawTrace + "] - Attribute checks performed");
                IntPtr[,] aryAttribPrimary = new IntPtr[nRows, p];
                IntPtr[,] aryAttribFormat = new IntPtr[nRows, p];
                for (int i = startRowNum; i <= nRows; i++) //  row start
                {
                    for (int j = 1; j <= p; j++) // col start
                    {
                        hCurrentMember = aryElems[i-1, j - 1];
                        if (hCurrentMember == IntPtr.Zero) continue;

                        // Adds each member's name to hElemIDPool in row-then-column order, one
                        // value per non-zero member.
                        hCurrentElem = TM1ObjectPropertyGet(Rows.hElemIDPool, hCurrentMember, TM1ObjectName());

                        if (aryPrimaryAttribute[j - 1])
                            aryAttribPrimary[i - 1, j - 1] = TM1ObjectListHandleByNameGetFast(hPool, hCurrentMember, TM1ObjectAttributes(), aryElemNames[j - 1]);

                        if (aryFormatAttribute[j - 1])
                            aryAttribFormat[i - 1, j - 1] = TM1ObjectListHandleByNameGetFast(hPool, hCurrentMember, TM1ObjectAttributes(), "Format");

                        //Prepare to pull all the dimension Attributes
                        if (Rows.esViewDefn != null)
                        {
                            if (Rows.esViewDefn.RowDims.Count >= j)
                            {
                                try
                                {
                                    ESRowDefn tmpRowDim = Rows.esViewDefn.RowDims[j - 1];
                                    if (tmpRowDim.Attributes != null)
                                    {
                                        foreach (ESAttributeDefn attr in tmpRowDim.Attributes)
                                        {
                                            string attrName = attr.Name;

                                            // Matched case-insensitively. A "parentid" attribute
                                            // goes to hParentIDPool instead of hAttrValPool. When
                                            // auto numbering is on, it is skipped here and loaded
                                            // once below instead.
                                            if (attrName.ToLower() == "parentid")
                                            {
                                                if (!Rows.esViewDefn.EnableAutoNumbering)
                                                {
                                                    GetAttribute(hPool, Rows.hParentIDPool, hCurrentMember, attrName, false);
                                                }
                                            }
                                            else
                                            {
                                                // Every other mapped attribute value for the member
                                                // is appended to hAttrValPool in mapping order.
                                                GetAttribute(hPool, Rows.hAttrValPool, hCurrentMember, attrName, false);
                                            }
                                        }
                                    }

                                    // With auto numbering, "parentid" is always requested for each
                                    // member, whether or not it is mapped.
                                    if (Rows.esViewDefn.EnableAutoNumbering)
                                        GetAttribute(hPool, Rows.hParentIDPool, hCurrentMember, "parentid", false);
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    //No pulling attributes from dimensions that don't have any Dimension Element/Attribute mapping
                                    continue;
                                }
                            }
                        }

                    }
                }
                WriteLog(LogLevel.Debug, AppSection.TM1API_Pools, "View [" + rawTrace + "] - Attributes loaded");

                // Turns error attribute handles into zero so the final pass falls back to the
                // element name or skips the format.
                if (bHaveFormatAttribute || bHavePrimaryAttribute)
                {
                    for (int i = startRowNum; i <= nRows; i++) //  row start
                    {
                        for (int j = 1; j <= p; j++) // col start
                        {
                            if (aryFormatAttribute[j - 1])
                            {
                                hCurrentAttr = aryAttribFormat[i - 1, j - 1];
                                if (hCurrentAttr == IntPtr.Zero || TM1IsError(hCurrentAttr))
                                    aryAttribFormat[i - 1, j - 1] = IntPtr.Zero;
                            }

                            if (aryPrimaryAttribute[j - 1])
                            {
                                hCurrentAttr = aryAttribPrimary[i - 1, j - 1];
                                if (hCurrentAttr == IntPtr.Zero || TM1IsError(hCurrentAttr))
                                    aryAttribPrimary[i - 1, j - 1] = IntPtr.Zero;
                            }
                        }
                    }
                }

                WriteLog(LogLevel.Debug, AppSection.TM1API_Pools, "View [" + rawTrace + "] - Element name check performed");

                for (int i = startRowNum; i <= nRows; i++) //  rows start
                {
                    for (int j = 1; j <= p; j++) // cols start
                    {
                        hCurrentMember = aryElems[i-1, j-1];
                        if (hCurrentMember != IntPtr.Zero)
                        {
                            // Adds exactly one display value per non-zero member to hElemNamePool,
                            // in row-then-column order: the caption attribute if present,
                            // otherwise the element name.
                            if (aryPrimaryAttribute[j - 1])
                            {
                                hCurrentAttr = aryAttribPrimary[i - 1, j - 1];
                                if (hCurrentAttr == IntPtr.Zero)
                                    TM1ObjectPropertyGet(Rows.hElemNamePool, hCurrentMember, TM1ObjectName());
                                else
                                    TM1ObjectAttributeValueGetFast(Rows.hElemNamePool, hCurrentMember, hCurrentAttr);
                            }
                            else
                            {
                                TM1ObjectPropertyGet(Rows.hElemNamePool, hCurrentMember, TM1ObjectName());
                            }

                            // hFormatAttrPool gains a value only for members with a valid Format
                            // attribute.
                            if (aryFormatAttribute[j - 1])
                            {
                                hCurrentAttr = aryAttribFormat[i - 1, j - 1];
                                if (hCurrentAttr != IntPtr.Zero)
                                {
                                    TM1ObjectAttributeValueGetFast(Rows.hFormatAttrPool, hCurrentMember, hCurrentAttr);
                                }
                            }
                        }
                    }
                }

                WriteLog(LogLevel.Debug, AppSection.TM1API_Pools, "View [" + rawTrace + "] - Element names loaded");
                Array.Clear(aryIndexes, 0, aryIndexes.Length);
            }
            finally
            {
                // Only the two local pools are destroyed. The pools in Rows are owned by the
                // caller and keep the loaded values.
                TM1ValPoolDestroy(hArrayPool);
                TM1ValPoolDestroy(hPool);
            }
        }

        /// <summary>Given an array of objects, this method will get the name of the parents from 
        /// those objects and load them into a string pool.</summary>
        /// <param name="aryObjectArray">The initialized array containing the objects</param>
        /// <param name="hParentNamePool">The pool that will be used to store the names.</param>
        /// <returns>void</returns>
        private void LoadObjectParentNamesIntoPool(IntPtr[] aryObjectArray, IntPtr hParentNamePool)
        {
            // Adds the parent (dimension) name of each object to hParentNamePool, in array order.
            // Processing stops at the first zero handle, which marks the end of a partly filled
            // array.
            IntPtr hPool = TM1ValPoolCreate();
            IntPtr hObject = IntPtr.Zero;
            IntPtr hObjectList = IntPtr.Zero;
            IntPtr hAttribute = IntPtr.Zero;
            bool bListExists = false;
            try
            {
                for (int i = 1; i <= aryObjectArray.Length; i++)
                {
                    if (aryObjectArray[i - 1] == IntPtr.Zero)
                        break;

                    hObject = TM1ObjectPropertyGet(hPool, aryObjectArray[i - 1], TM1ObjectParent());
                    hObjectList = TM1ObjectPropertyGet(hPool, hObject, TM1ObjectName());

                    // If the parent has a "Name" attribute, its value is used instead of the plain
                    // object name.
                    hAttribute = TM1ObjectListHandleByNameGet(hPool, hObject, TM1ObjectAttributes(), "Name");
                    bListExists = !TM1IsError(hAttribute);

                    if (bListExists)
                    {
                        hAttribute = TM1ObjectListHandleByNameGet(hPool, hObject, TM1ObjectAttributes(), "Name");
                        if (hAttribute == IntPtr.Zero)
                            TM1ObjectPropertyGet(hParentNamePool, hObject, TM1ObjectName());
                        else
                            TM1ObjectAttributeValueGet(hParentNamePool, hObject, hAttribute);
                    }
                    else
                    {
                        TM1ObjectPropertyGet(hParentNamePool, hObject, TM1ObjectName());
                    }
                }
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
        }

        /// <summary>
        /// Populates a temporary pool with the specific property values of a given list of handles.<p/>
        /// The caller is responsible for cleaning up the temporary pool when done.
        /// </summary>
        /// <param name="aryObjectHandles"></param>
        /// <param name="hProperty"></param>
        /// <returns></returns>
        private IntPtr TM1GetPropertyPool(IntPtr[] aryObjectHandles, IntPtr hProperty)
        { 
          // The returned pool holds one property value per handle, in array order.
          IntPtr 
            hPool = TM1ValPoolCreate();
            for (int i = 0; i < aryObjectHandles.Length; i++)
              TM1ObjectPropertyGet(hPool, aryObjectHandles[i], hProperty);
          return hPool;
        }

        /// <summary>
        /// Gets handles for the specified property
        /// </summary>
        /// <param name="aryObjectHandles">The handles for the objects of interest</param>
        /// <param name="hProperty">The handle for the property to be read</param>
        /// <returns>An IntPtr array with value handles for each object.</returns>
        private IntPtr[] TM1GetPropertyHandles(IntPtr[] aryObjectHandles, IntPtr hProperty)
        {
            IntPtr[] aryPropertyHandles;
            IntPtr hPool = TM1ValPoolCreate();

            try
            {
                for (int i = 0; i < aryObjectHandles.Length; i++)
                    TM1ObjectPropertyGet(hPool, aryObjectHandles[i], hProperty);

                aryPropertyHandles = new IntPtr[aryObjectHandles.Length];
                for (int i = 0; i < aryObjectHandles.Length; i++)
                    aryPropertyHandles[i] = TM1ValPoolGet(hPool, i);
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }

            return aryPropertyHandles;
        }

        /// <summary>
        /// Object list positions are 1-based, so list item i + 1 lands in pool slot i.
        /// </summary>
        private IntPtr[] TM1GetObjectListHandles(IntPtr hObject, IntPtr hListProperty)
        {
            int nListCount;
            IntPtr hPool = TM1ValPoolCreate();
            IntPtr hPoolList = TM1ValPoolCreate();
            IntPtr[] aryObjectLists;

            try
            {
                nListCount = TM1ObjectListCountGet(hPool, hObject, hListProperty);

                for (int i = 0; i < nListCount; i++)
                    TM1ObjectListHandleByIndexGetFast(hPoolList, hObject, hListProperty, i + 1);

                aryObjectLists = new IntPtr[nListCount];
                for (int i = 0; i < nListCount; i++)
                    aryObjectLists[i] = TM1ValPoolGet(hPoolList, i);

            }
            finally
            {
                TM1ValPoolDestroy(hPool);
                TM1ValPoolDestroy(hPoolList);
            }

            return aryObjectLists;
        }

        /// <summary>Converts an array of object handles to an array of strings returning the specified property
        /// as a string.</summary>
        /// <param name="aryObjectHandles">The handles for the objects of interest</param>
        /// <param name="hProperty">The handle for the property to be converted to a string array</param>
        /// <returns>A string array with the hProperty values for each object in the aryObjectHandles.
        /// </returns>
        /// <seealso cref="TM1GetObjectListStringProperty">TM1GetObjectListStringProperty</seealso>
        private string[] TM1GetStringProperty(IntPtr[] aryObjectHandles, IntPtr hProperty)
        {
            string[] aryResults = null;
            IntPtr hPool;

            // Empty input returns null, not an empty array.
            if (aryObjectHandles.Length == 0)
                return aryResults;

            aryResults = new string[aryObjectHandles.Length];

            hPool = TM1ValPoolCreate();

            try
            {
                for (int i = 0; i < aryObjectHandles.Length; i++)
                    TM1ObjectPropertyGet(hPool, aryObjectHandles[i], hProperty);

                for (int i = 0; i < aryObjectHandles.Length; i++)
                {
                    IntPtr hValue = TM1ValPoolGet(hPool, i);
                    // Values that are not strings (for example error values) come back as null in
                    // the same slot.
                    if (TM1ValType(hValue) == TM1ValTypeString())
                        aryResults[i] = TM1ValStringGet(hValue);
                    else
                        aryResults[i] = null;
                }
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }

            return aryResults;
        }

        private int[] TM1GetObjectListCounts(IntPtr[] aryObjectHandles, IntPtr hList)
        {
            int[] aryCounts = null;
            IntPtr hPool;

            // Empty input returns null, not an empty array.
            if (aryObjectHandles.Length == 0)
                return aryCounts;

            aryCounts = new int[aryObjectHandles.Length];

            hPool = TM1ValPoolCreate();

            try
            {
                // All counts are requested first and read back afterwards. Pool slot i matches
                // handle i.
                for (int i = 0; i < aryObjectHandles.Length; i++)
                    TM1ObjectListCountGetFast(hPool, aryObjectHandles[i], hList);

                for (int i = 0; i < aryObjectHandles.Length; i++)
                    aryCounts[i] = TM1ValIndexGet(TM1ValPoolGet(hPool, i));
                }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }

            return aryCounts;
        }


        /// <summary>Writes the specified property values for each object in <paramref name="aryObjectHandles"/>
        /// into an array of arrays of strings.  </summary>
        /// <param name="aryObjectHandles">The handles for the objects of interest</param>
        /// <param name="hList">The handle for the property to return</param>
        /// <param name="hProperty">The handle for the property to be converted to a string array</param>
        /// <returns>A string array with the hProperty values for each object in the aryObjectHandles.</returns>
        private string[][] TM1GetObjectListStringProperty(IntPtr[] aryObjectHandles, IntPtr hList, IntPtr hProperty)
        {
            // Returns one string array per object, each sized to that object's list count. Empty
            // input returns null.
            int[] aryListCounts = null;
            string[][] aryResults = null;
            IntPtr hListPool, hPropPool;

            if (aryObjectHandles.Length == 0)
                return aryResults;

            aryListCounts = TM1GetObjectListCounts(aryObjectHandles, hList);

            aryResults = new string[aryObjectHandles.Length][];
            for (int i = 0; i < aryObjectHandles.Length; i++)
                aryResults[i] = new string[aryListCounts[i]];

            hListPool = TM1ValPoolCreate();
            hPropPool = TM1ValPoolCreate();

            // For each dimension, gets a list of attrbutes to be get all the lists values with oneget calls
            try
            {
                // Requests are batched in three passes: list items, then their properties, then
                // string reads. i1 is the flat position, so all passes must iterate objects and
                // list items in the same nesting order.
                for (int i = 0; i < aryObjectHandles.Length; i++)
                {
                    for (int j = 0; j < aryListCounts[i]; j++)
                        TM1ObjectListHandleByIndexGetFast(hListPool, aryObjectHandles[i], hList, j + 1);
                }


                int i1 = 0;
                for (int i = 0; i < aryObjectHandles.Length; i++)
                {
                    for (int j = 0; j < aryListCounts[i]; j++) // adds the properties for each attribute
                        TM1ObjectPropertyGet(hPropPool, TM1ValPoolGet(hListPool, i1++), hProperty);
                }

                i1 = 0;
                for (int i = 0; i < aryObjectHandles.Length; i++)
                {
                    for (int j = 0; j < aryListCounts[i]; j++)
                        aryResults[i][j] = TM1ValStringGet(TM1ValPoolGet(hPropPool, i1++));
                }


            }
            finally
            {
                TM1ValPoolDestroy(hListPool);
                TM1ValPoolDestroy(hPropPool);
            }

            return aryResults;
        }

        private IntPtr[] TM1GetAccessibleObjectList(IntPtr hObjectPool)
        {
            // Despite its name, iNoAccess counts the readable objects.
            int iNoAccess = 0;
            bool[] aryAccessResults;
            IntPtr[] aryPoolObjects = null;
            IntPtr[] aryAccessibleObjects = null;
            int iPoolSize = TM1ValPoolCount(hObjectPool);
            aryPoolObjects = new IntPtr[iPoolSize];
            for (int i = 0; i < iPoolSize; i++)
                aryPoolObjects[i] = TM1ValPoolGet(hObjectPool, i);
            
            aryAccessResults = new bool[iPoolSize];
            for (int i = 0; i < iPoolSize; i++)
            {
                aryAccessResults[i] = TM1ValObjectCanRead(aryPoolObjects[i]);
                if (aryAccessResults[i])
                    iNoAccess++;
            }

            // When every object is readable, the full pool array is returned as-is. When none are
            // readable, an empty array is returned.
            if (iNoAccess != iPoolSize)
            {
                int iCounter = 0;
                aryAccessibleObjects = new IntPtr[iNoAccess];
                for (int i = 0; i < iPoolSize; i++)
                {
                    if (aryAccessResults[i])
                        aryAccessibleObjects[iCounter++] = aryPoolObjects[i];
                }
            }

            return (aryAccessibleObjects == null ? aryPoolObjects : aryAccessibleObjects);
        }

        #endregion

        public void TM1ProcessExecute(string ProcessName, List<RenneNia.Parameter> ParamList)
        {
            ProcessExecute(ProcessName, ParamList);
        }

        public void TM1ProcessExecute(string ProcessName, List<RenneNia.Parameter> ParamList, RenneNia.EmailInfo emailInfo)
        {
            ProcessExecute(ProcessName, ParamList, emailInfo);
        }

        protected RenneNia.Error ProcessExecute(string sProcessName, List<RenneNia.Parameter> ParamList)
        {
            return ProcessExecute(sProcessName, ParamList, null);
        }


        /// <summary>
        /// Converts the caller's parameters. A type of "numeric" (any case) becomes numeric, and
        /// any other value, including empty or null, becomes ESPPT_ANY.
        /// </summary>
        protected RenneNia.Error ProcessExecute(string sProcessName, List<RenneNia.Parameter> ParamList, RenneNia.EmailInfo emailInfo)
        {
            List<ESObjects.ESProcessParameter> nParamList = new List<ESProcessParameter>();
            foreach (RenneNia.Parameter item in ParamList)
            {
                ESProcessParameter p = new ESProcessParameter();
                p.Default = item.ParamValue;
                p.Name = item.ParamName;
                if (string.IsNullOrEmpty(item.ParamType))
                    p.Type = ESProcessParameterType.ESPPT_ANY;
                else
                    p.Type = (item.ParamType.ToLower() == "numeric" ? ESProcessParameterType.ESPPT_NUMERIC : ESProcessParameterType.ESPPT_ANY);

                nParamList.Add(p);
            }

            return TM1ProcessExecute(sProcessName, nParamList, emailInfo);
        }

        public RenneNia.Error TM1ProcessExecute(string sProcessName, List<ESProcessParameter> ParamList, RenneNia.EmailInfo emailInfo)
        {
            _oDataNet.TM1ExecuteProcessByName(sProcessName, ParamList);
            return null;
        }


        /// <summary>Gets a list of available turbo integrator processes on the server.</summary>
        /// <param name="IncludeControlObjects">All system level TI processes if True</param>
        /// <returns>ESList Contains a list of available turbo integrator processes on the server.</returns>
        public ESList TM1ServerProcesses(bool IncludeControlObjects)
        {
            return TM1ServerProcesses(IncludeControlObjects, false, false, null);
        }

        /// <summary>
        /// Published processes are listed first. An unpublished definition gets type NotSet, and a
        /// published one with an error text gets ErroredProcess.
        /// </summary>
        public ESList TM1ServerProcesses(bool IncludeControlObjects, bool IncludePrivateProcesses, 
                                            bool DisplayPublishedProcessesOnly, List<ESProcessDefn> PublishedProcesses)
        {
            ESList processList = new ESList();
            processList.Items = new List<ESListItem>();
            processList.Type = ESListType.TM1_SERVER_PROCESS;
            if (PublishedProcesses != null)
            {
                foreach (ESProcessDefn p in PublishedProcesses)
                {
                    //add the process if it actually published
                    string processName = p.GetMethodName();
                    ESObjectType processType = ESObjectType.NotSet;

                    if (p.IsPublished)
                    {
                        if (!string.IsNullOrEmpty(p.Error))
                            processType = ESObjectType.ErroredProcess;
                        else
                        {
                            processType = ESObjectType.Process;
                        }
                    }

                    processList.Items.Add(new ESListItem() { Name = processName, ID = processName, Type = processType });
                }
            }

            // Server processes are added afterwards unless only published ones are wanted. A null
            // PublishedProcesses yields just the server list.
            if (!DisplayPublishedProcessesOnly)
            {

                ESList tempList = _oDataNet.TM1ServerProcesses(IncludeControlObjects, IncludePrivateProcesses);

                foreach (ESListItem processItem in tempList.Items)
                {
                    //Dont add the process if its already there in the list
                    if (!(processList.Items.Exists(x => (x.Type == ESObjectType.Process || x.Type == ESObjectType.ErroredProcess)
                                                    && TextUtils.CleanName(x.ID).ToLower() == TextUtils.CleanName(processItem.ID).ToLower())))
                        processList.Items.Add(processItem);
                }
            }

            return processList;
        }



        /// <summary>Deletes a process.</summary>
        /// <param name="processName">The name of the process to be deleted</param>
        public void TM1ProcessDelete(string processName)
        {
            Error nError = null;
            TM1ProcessDelete(processName, ref nError);
        }

        /// <summary>
        /// Lists the names of the chores that use the process. An unknown process name yields an
        /// empty list.
        /// </summary>
        protected List<string> TM1ProcessChores(string processName, ref Error errorInfo)
        {
            List<string> nChoresList = new List<string>();
            IntPtr hPool = IntPtr.Zero;
            IntPtr hProcess = IntPtr.Zero;

            if (_use_OData)
            {
                ESList choresList = _oDataNet.TM1ProcessChores(processName);
                // A null OData result becomes an empty list.
                return (choresList != null ? choresList.Items.Select(x => x.Name).ToList() : new List<string>());
            }
            else
            {
                try
                {
                    hPool = TM1ValPoolCreate();
                    IntPtr hProcessList = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerProcesses(), processName);

                    if (hProcessList != IntPtr.Zero)
                    {
                        int numChores = TM1ObjectListCountGet(hPool, hProcessList, TM1ProcessChoresUsing());
                        // Chore list positions are 1-based.
                        for (int i = 1; i <= numChores; i++)
                        {
                            IntPtr hChoreList = TM1ObjectListHandleByIndexGet(hPool, hProcessList, TM1ProcessChoresUsing(), i);

                            nChoresList.Add(TM1ObjectNameGet(hChoreList));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is reported through errorInfo only when the caller passed a
                    // non-null Error. Otherwise the exception propagates.
                    if (errorInfo != null) errorInfo = new Error("", GetExceptionMessage(ex));
                    else throw ex;
                }
                finally
                {
                    TM1ValPoolDestroy(hPool);
                }

                return nChoresList;
            }
        }



        /// <summary>Deletes a process.</summary>
        /// <param name="processName">The name of the process to be deleted</param>
        /// <param name="errorInfo">Receives the error if one is supplied; otherwise the exception is rethrown</param>
        protected void TM1ProcessDelete(string processName, ref Error errorInfo)
        {
            IntPtr hPool = IntPtr.Zero;
            try
            {
                if (_use_OData)
                {
                    _oDataNet.TM1ProcessDelete(processName);
                }
                else
                {

                    hPool = TM1ValPoolCreate();
                    IntPtr hProcessList = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerProcesses(), processName);
                    if (hProcessList != IntPtr.Zero)
                    {
                        int numChores = TM1ObjectListCountGet(hPool, hProcessList, TM1ProcessChoresUsing());
                        IntPtr hChoreList = TM1ObjectListHandleByIndexGet(hPool, hProcessList, TM1ProcessChoresUsing(), 1);
                        string name = TM1ObjectNameGet(hChoreList);

                        TM1ObjectDelete(hPool, hProcessList);
                    }
                }
            }
            catch (Exception ex)
            {
                // As with chores, errors go into errorInfo only if the caller supplied one.
                // Otherwise they are rethrown.
                if (errorInfo != null) errorInfo = new Error("", GetExceptionMessage(ex));
                else throw ex;
            }
            finally
            {
                // The pool is only created on the non-OData path.
                if (!_use_OData) TM1ValPoolDestroy(hPool);
            }
        }
    }
}
