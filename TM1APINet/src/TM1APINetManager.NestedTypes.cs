using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

using RenneNia;
using ESObjects;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        /// <summary>
        /// Being a struct, a copy duplicates the handle values, so every copy refers to the same
        /// value pools and they must be treated as one owner's resources.
        /// </summary>
        public struct TupleInfo
        {
            public Int32 nDimCount;                              // INPUT, OUTPUT: Number of titles/dimensions
            public Int32 nElemCount;                             // INPUT, OUTPUT: Number of title/column/row elements (aka members) - there can be more elements than dimensions because an TM1 MDX tuple could include the same dimension multiple times. An example would be [Elem 1], [Elem 1], [Y], where the first Elem 1 would specify the title and the second Elem 1 would specify the column (the third entry would specify the row)
            public Int32 nAttrValPoolIdx;                        // OUTPUT: Value pool index to element format string value
            public Int32 nParentIDPoolIdx;                       // OUTPUT: Value pool index to element numeric parent ID
            public nint hDimNamePool;                                // INPUT: Dimension name value pool [value can be NULL--Optional]
            public nint hElemPool;                                   // INPUT: Element value pool [value can be NULL--Optional]
            public nint hElemIDPool;                                 // INPUT: Element ID value pool [value can be NULL--Optional]
            public nint hElemNamePool;                               // INPUT: Element name value pool [value can be NULL--Optional]
            public nint hFormatAttrPool;                             // INPUT, OUTPUT: Format values pool
            public nint hAttrValPool;                                // OUTPUT: Format values pool to retrieve element format string
            public nint hParentIDPool;                               // OUTPUT: value pool to element's numeric parent ID
            public nint hCaptionPool;                                // INPUT: Element caption value pool [value can be NULL--Optional]
            public XMLViewOptions viewOpts;                      // INPUT: Optional - view options to help with processing
            public ESViewDefn esViewDefn;                        // INPUT: Optional - view definition to help with processing

            /// <summary>
            /// Creates all eight value pools up front, so callers receive handles rather than the
            /// optional zero handles described on the fields. Counts and pool indexes start at 0,
            /// and viewOpts and esViewDefn keep their default values. Nothing here releases the
            /// pools.
            /// </summary>
            public static TupleInfo CreateInstance(TM1APINetManager apiNetMgr)
            {
                return new TupleInfo
                {
                    nDimCount = 0,
                    nElemCount = 0,
                    nAttrValPoolIdx = 0,
                    nParentIDPoolIdx = 0,
                    hDimNamePool = apiNetMgr.TM1ValPoolCreate(),
                    hElemPool = apiNetMgr.TM1ValPoolCreate(),
                    hElemIDPool = apiNetMgr.TM1ValPoolCreate(),
                    hElemNamePool = apiNetMgr.TM1ValPoolCreate(),
                    hFormatAttrPool = apiNetMgr.TM1ValPoolCreate(),
                    hAttrValPool = apiNetMgr.TM1ValPoolCreate(),
                    hParentIDPool = apiNetMgr.TM1ValPoolCreate(),
                    hCaptionPool = apiNetMgr.TM1ValPoolCreate()
                };
            }
        }

        private class GroupInfo
        {
            public String DimName { get => dimName; set => dimName = value; }
            public String Group { get => group; set => group = value; }

            /// <summary>
            /// Starting at an empty string means an unset name or group reads as empty rather than
            /// null.
            /// </summary>
            private String dimName = "";
            private String group = "";
        };

        public class ColumnProcessingOptions
        {
            public String ColumnName;
            public ESMember[] Members;
        }

        /// <summary>
        /// Sits inside ViewProcessingOptions arrays, so it must stay serializable for the view
        /// options to serialize.
        /// </summary>
        [Serializable]
        public class DimProcessingOptions
        {
            public String DimName;             // input
            public Int32[] SubsetIndexes;     // output
            public ESSubset Subset;           // output
            public ESDimensionDefn SubsetDefn;     // output
            public SubsetProcOptions SubsetProcessingOptions;

        }

        /// <summary>
        /// Serializable requires every other field's type to be serializable as well; adding a
        /// field of another type breaks serialization of the whole object.
        /// </summary>
        [Serializable]
        public class ViewProcessingOptions
        {
            public String ViewName;  // input
            public String CubeName;  // input
            public String SandboxName;  // input
            public Int32 StartRow;  // input
            public Int32 EndRow;  // input
            public Int32 ChunkSize;  // input
            public Int32 NumColumnDims;  // output
            public Int32 NumRowDims;  // output
            public Int32 NumTitleDims;  // output
            public Int32 NumRows;  // output
            public Int32 NumColumns;  // output

            public Boolean SetParent = false;  // input
            public Boolean EnableSandboxes = false;  // input
            public Boolean SpreadConsolidations = false;  // input
            public Boolean IsFirstRow = false;  // is first query to retrieve data for first N [chunk size]
            public Boolean IsPreview = false;  // first request in which the view will be created

            public Int32 RowLimit;  // output
            public DimProcessingOptions[] TitleOptions = null;

            public DimProcessingOptions[] ColumnOptions = null;

            public DimProcessingOptions[] RowOptions = null;
            public ESColumn[] Columns = null;
            /// <summary>
            /// Skipped by serialization, so a deserialized copy always has no callback and it has
            /// to be reassigned after the copy is made.
            /// </summary>
            [NonSerialized()]
            public Action<ESBase> OnObjectCreated = null;
        };
    }
}
