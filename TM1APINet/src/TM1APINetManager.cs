/*
 * Binds the TM1APINetManager class to the native tm1api.dll entry points and to a few kernel32
 * module-loading functions, and holds the configuration, handle and OData fields that the class's
 * methods share. Most of the tm1api functions follow one pattern. Arguments are built as value
 * handles in a pool and passed as IntPtr or void* to an action function. The returned handle is
 * classified with _dllTM1ValType against the TM1ValType codes, then read with a typed getter such
 * as _dllTM1ValRealGet or _dllTM1ValStringGet. The library needs a fixed order of calls:
 * _dllTM1APIInitialize, then _dllTM1SystemOpen for a user handle, a pool from
 * _dllTM1ValPoolCreate, then the admin host and connection calls; at the end come disconnection,
 * pool destruction, _dllTM1SystemClose and _dllTM1APIFinalize. Each extern is resolved lazily on
 * its first call, so the kernel32 functions can steer which tm1api.dll is loaded only if they run
 * before any tm1api entry point.
 */
using EvviTix.ES;
using System;
using System.Runtime.InteropServices;
using System.Text;
using ESObjects;

namespace TM1APINet
{
    /// <summary>
    /// This class manages the TM1API DLL.
    /// </summary>
    /// <remarks>This is a managed api to the unmanaged TM1API.DLL. The tm1api.dll contains
    /// entry points that perform TM1 api functions.
    /// Calls to the API subroutines will then communicate with this class.</remarks>
    public partial class TM1APINetManager
    {

        /// <summary>
        /// Explicitly null until a configuration object is assigned, so any code reading _config
        /// has to cope with the unset state.
        /// </summary>
        private ESConfig _config = null;

        /// <summary>
        /// Starts as IntPtr.Zero until a native call's result is stored in it, so zero marks a
        /// handle not yet obtained.
        /// </summary>
        private IntPtr hConnectUser;

        /// <summary>
        /// Starts as IntPtr.Zero; what is stored here is an unmanaged handle, so the garbage
        /// collector does not release what it refers to, and freeing it is left to the matching
        /// native destroy or close call.
        /// </summary>
        private IntPtr hConnectPool;

        /// <summary>
        /// Starts as IntPtr.Zero; being a plain IntPtr, it is not cleared when the native object it
        /// refers to is released, so a stale value stays non-zero.
        /// </summary>
        private IntPtr hServer;

        /// <summary>
        /// Reference field with no initializer, so it is null until assigned and any call through
        /// it depends on that assignment having happened.
        /// </summary>
        private TM1ODataNet _oDataNet;

        /// <summary>
        /// TM1 API initialisation, to be called before any other tm1api entry point. The first call
        /// to any tm1api declaration loads the DLL under the search order in effect at that moment,
        /// so SetDllDirectory or LoadLibrary must run earlier if they are to decide which
        /// tm1api.dll is used.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint="TM1APIInitialize")]
        private static extern void _dllTM1APIInitialize();

        /// <summary>
        /// Counterpart of _dllTM1APIInitialize and meant as the last tm1api call, after user
        /// handles are closed and pools destroyed; handles kept past this point refer to released
        /// library state.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1APIFinalize")]
        private static extern void _dllTM1APIFinalize();

        /// <summary>
        /// Returns the user handle that the system-level calls (admin host, SSL settings, server
        /// reload and server count) take as hUser; it stays valid until passed to
        /// _dllTM1SystemClose.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemOpen")]
        private static extern IntPtr _dllTM1SystemOpen();

        /// <summary>
        /// Takes the user handle as a raw void*, so a caller holding it in an IntPtr converts with
        /// ToPointer() inside an unsafe block; after this call the handle is no longer valid.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemClose")]
        private static unsafe extern void _dllTM1SystemClose(void* hUser);

        /// <summary>
        /// Needs no handle, so it can be called at any point after initialisation; its
        /// pointer-sized result is passed on as an argument rather than decoded.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ConnectionUseIntegratedSecurity")]
        private static extern IntPtr _dllTM1ConnectionUseIntegratedSecurity();

        /// <summary>
        /// With CharSet.Auto the runtime binds GetModuleHandleW on Windows and passes the name as
        /// UTF-16. It returns the base of a module already loaded in the process without adding a
        /// reference, or IntPtr.Zero if none matches, so it can test whether tm1api.dll is loaded
        /// without loading it.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        /// <summary>
        /// No CharSet is given, so the default Ansi setting binds GetModuleFileNameA and the
        /// StringBuilder is filled from an ANSI buffer. nSize must not exceed the builder's
        /// Capacity; the result is the number of characters copied, 0 on failure (reason via
        /// Marshal.GetLastWin32Error, enabled by SetLastError), and equal to nSize when the path
        /// was cut short.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint GetModuleFileName([In] IntPtr hModule, [Out] StringBuilder lpFilename, [In][MarshalAs(UnmanagedType.U4)] int nSize);

        /// <summary>
        /// The default Ansi charset binds LoadLibraryA, so the path goes through the ANSI code
        /// page. A successful call returns a module handle and adds one reference, and IntPtr.Zero
        /// means the load failed. Loading tm1api.dll by full path before the first tm1api call
        /// makes later DllImport resolution reuse that already loaded module.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        /// <summary>
        /// Releases one reference taken by LoadLibrary; the module unloads only when its count
        /// reaches zero, so it should not be called for tm1api.dll while its entry points are still
        /// in use.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Binds SetDllDirectoryA under the default Ansi charset; StdCall is the same as the
        /// default Winapi convention on Windows. The directory joins the search order used by later
        /// LoadLibrary calls and by DllImport when it first loads tm1api.dll, and passing null
        /// restores the default order; a DLL that is already loaded is unaffected.
        /// </summary>
        [DllImport("Kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetDllDirectory( string lpPathName);

        /// <summary>
        /// Object, attribute and value are all handles; hValue is a value created in hPool, for a
        /// numeric attribute a real value built with _dllTM1ValReal.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectAttributeValueSet")]
        private static extern IntPtr _dllTM1ObjectAttributeValueSet(IntPtr hPool, IntPtr hObject, IntPtr hAttribute, IntPtr hValue);

        /// <summary>
        /// hType is the attribute's kind, one of those listed by the _dllTM1TypeAttribute* codes
        /// (alias, numeric, string), and hName is a string value in hPool.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectAttributeInsert")]
        private static extern IntPtr _dllTM1ObjectAttributeInsert(IntPtr hPool, IntPtr hObject, IntPtr hAttributeBefore, IntPtr hName, IntPtr hType);


        /// <summary>
        /// Takes no value argument: the attribute handle alone identifies what is removed from
        /// hObject.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectAttributeDelete")]
        private static extern IntPtr _dllTM1ObjectAttributeDelete(IntPtr hPool, IntPtr hObject, IntPtr hAttribute);

        /// <summary>
        /// Opens a blob for transfer; TM1BlobGet and TM1BlobPut operate on it only between this
        /// call and TM1BlobClose.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1BlobOpen")]
        public static extern IntPtr TM1BlobOpen(IntPtr hPool, IntPtr hBlob);

        /// <summary>
        /// buf is a blittable byte array, so the marshaler pins it and passes only its address, and
        /// the native side writes straight into it; whatever count n requests must fit in buf,
        /// since no length crosses the boundary.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1BlobGet")]
        public static extern int TM1BlobGet(IntPtr hPool, IntPtr hBlob, int x, int n, byte[] buf);

        /// <summary>
        /// Same pinning as TM1BlobGet, in the other direction: the native side reads the data from
        /// the start of buf.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1BlobPut")]
        public static extern int TM1BlobPut(IntPtr hPool, IntPtr hBlob, int x, int n, byte[] buf);

        /// <summary>
        /// Second overload on the same entry point, chosen by the compiler when a string is passed.
        /// With the default Ansi charset the string is copied to a null-terminated ANSI buffer for
        /// the call, so n has to count bytes of that converted text, which for non-ASCII text can
        /// differ from string.Length.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1BlobPut")]
        public static extern int TM1BlobPut(IntPtr hPool, IntPtr hBlob, int x, int n, string buf);

        /// <summary>
        /// Ends the open, get or put, close sequence for hBlob; the result is a plain int rather
        /// than a value handle.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1BlobClose")]
        public static extern int TM1BlobClose(IntPtr hPool, IntPtr hBlob);

        /// <summary>
        /// Public despite the underscore naming used for the private wrappers here, so code outside
        /// the class can call it; hName is a string value handle, whereas TM1BlobCreateFromFile
        /// takes a managed path string.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1BlobCreate")]
        public static extern IntPtr _dllTM1BlobCreate(IntPtr hPool, IntPtr hServer, IntPtr hName);

        /// <summary>
        /// sPath is marshaled as an ANSI null-terminated copy under the default charset.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1BlobCreateFromFile")]
        public static extern IntPtr TM1BlobCreateFromFile(IntPtr hPool, IntPtr hServer, string sPath);

        /// <summary>
        /// Parameterless declarations such as this one need neither user nor pool and return a
        /// pointer-sized code. Such codes are passed where the list and property getters
        /// (_dllTM1ObjectListCountGet, _dllTM1ObjectPropertyGet) expect a property, after being
        /// wrapped in a value in the pool the call uses.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ServerBlobs")]
        public static extern IntPtr TM1ServerBlobs();

        [DllImport("tm1api.dll", EntryPoint = "TM1BlobSize")]
        public static extern IntPtr TM1BlobSize();

        /// <summary>
        /// Runs the chore referenced by hChore; the returned handle has to be checked with
        /// _dllTM1ValType for an error value before it is relied on.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ChoreExecute")]
        private static extern IntPtr _dllTM1ChoreExecute(IntPtr hPool, IntPtr hChore);

        /// <summary>
        /// Builds a chore named by the hChoreName string value on hServer; like other CreateEmpty
        /// results, it exists only in hPool until registered with _dllTM1ObjectRegister.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ChoreCreateEmpty")]
        private static extern IntPtr _dllTM1ChoreCreateEmpty(IntPtr hPool, IntPtr hServer, IntPtr hChoreName);

        [DllImport("tm1api.dll", EntryPoint = "TM1ChoreStartTime")]
        private static extern IntPtr TM1ChoreStartTime();

        [DllImport("tm1api.dll", EntryPoint = "TM1ChoreFrequency")]
        private static extern IntPtr TM1ChoreFrequency();

        [DllImport("tm1api.dll", EntryPoint = "TM1ChoreSteps")]
        private static extern IntPtr TM1ChoreSteps();

        [DllImport("tm1api.dll", EntryPoint = "TM1ChoreActive")]
        private static extern IntPtr TM1ChoreActive();

        /// <summary>
        /// hArrayOfElements is an array value holding one element handle per cube dimension, in the
        /// cube's dimension order. A wrong count or a bad element is reported through error values
        /// matching TM1ErrorCubeNumberOfKeysInvalid and TM1ErrorCubeKeyInvalid.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1CubeCellValueGet")]
        private static extern IntPtr _dllTM1CubeCellValueGet(IntPtr hPool, IntPtr hCube, IntPtr hArrayOfElements);

        /// <summary>
        /// Uses the same cell addressing as _dllTM1CubeCellValueGet plus hValue; a refused write
        /// comes back as an error value whose code matches one of the TM1ErrorCubeCellWriteStatus
        /// codes declared below.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1CubeCellValueSet")]
        private static extern IntPtr _dllTM1CubeCellValueSet(IntPtr hPool, IntPtr hCube, IntPtr hArrayOfElements, IntPtr hValue);

        /// <summary>
        /// Applies the spreading described by the sSpreadData value to the cells in vArrayOfCells
        /// relative to vCellReference; failure surfaces as the code from TM1ErrorDataSpreadFailed.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1CubeCellSpread")]
        private static extern IntPtr _dllTM1CubeCellSpread(IntPtr hPool, IntPtr hServer, IntPtr vArrayOfCells,
                                            IntPtr vCellReference, IntPtr sSpreadData);

        [DllImport("tm1api.dll", EntryPoint = "TM1CubeCellSpreadStatusGet")]
        private static extern IntPtr _dllTM1CubeCellSpreadStatusGet(IntPtr hPool, IntPtr hServer, IntPtr hCells, IntPtr hCellRange);

        [DllImport("tm1api.dll", EntryPoint = "TM1CubeCellSpreadViewArray")]
        private static extern IntPtr _dllTM1CubeCellSpreadViewArray(IntPtr hPool, IntPtr hView, IntPtr aCellRange, IntPtr aCellRef, IntPtr sControl);

        /// <summary>
        /// hArrayOfDimensions is an array value of dimension handles; the returned cube stays
        /// unregistered until passed to _dllTM1ObjectRegister with a name.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1CubeCreate")]
        private static extern IntPtr _dllTM1CubeCreate(IntPtr hPool, IntPtr hServer, IntPtr hArrayOfDimensions);

        /// <summary>
        /// Bulk form of _dllTM1CubeCellValueSet: hArrayOfCells and hArrayOfValues are parallel
        /// arrays, entry i of the values going to the cell addressed by entry i of the cells.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1CubeCellsValueSet")]
        private static extern IntPtr _dllTM1CubeCellsValueSet(IntPtr hPool, IntPtr hCube, IntPtr hArrayOfCells, IntPtr hArrayOfValues);

        [DllImport("tm1api.dll", EntryPoint = "TM1CubeViews")]
        private static extern IntPtr TM1CubeViews();

        [DllImport("tm1api.dll", EntryPoint = "TM1CubeDimensions")]
        private static extern IntPtr TM1CubeDimensions();

        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionElements")]
        private static extern IntPtr TM1DimensionElements();

        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionSubsets")]
        private static extern IntPtr TM1DimensionSubsets();

        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionNofLevels")]
        private static extern IntPtr TM1DimensionNofLevels();

        /// <summary>
        /// Replaces hOldDim on the server with hNewDim, typically a copy from
        /// _dllTM1ObjectDuplicate that has been edited and passed _dllTM1DimensionCheck.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionUpdate")]
        private static extern IntPtr _dllTM1DimensionUpdate(IntPtr hWorkPool, IntPtr hOldDim, IntPtr hNewDim);

        /// <summary>
        /// Starts a new dimension in hWorkPool; elements are added with
        /// _dllTM1DimensionElementInsert, and the dimension goes through _dllTM1DimensionCheck
        /// before it can be registered.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionCreateEmpty")]
        private static extern IntPtr _dllTM1DimensionCreateEmpty(IntPtr hWorkPool, IntPtr hServer);

        /// <summary>
        /// Validates hDim before registration or update; the returned handle reports success or an
        /// error value.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionCheck")]
        private static extern IntPtr _dllTM1DimensionCheck(IntPtr hWorkPool, IntPtr hDim);

        [DllImport("tm1api.dll", EntryPoint = "TM1ElementComponents")]
        private static extern IntPtr TM1ElementComponents();

        [DllImport("tm1api.dll", EntryPoint = "TM1ElementParents")]
        private static extern IntPtr TM1ElementParents();

        [DllImport("tm1api.dll", EntryPoint = "TM1ElementType")]
        private static extern IntPtr TM1ElementType();

        [DllImport("tm1api.dll", EntryPoint = "TM1ElementLevel")]
        private static extern IntPtr TM1ElementLevel();

        [DllImport("tm1api.dll", EntryPoint = "TM1ElementIndex")]
        private static extern IntPtr TM1ElementIndex();

        /// <summary>
        /// hType is an element kind taken from the _dllTM1TypeElementSimple, Consolidated or String
        /// codes, and hName a string value; hElement places the new element relative to an existing
        /// one.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionElementInsert")]
        private static extern IntPtr _dllTM1DimensionElementInsert(IntPtr hPool, IntPtr hDimension, IntPtr hElement, IntPtr hName, IntPtr hType);

        /// <summary>
        /// Returns void, so unlike the other dimension edits there is no result handle to inspect
        /// for errors.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionElementDelete")]
        private static extern void _dllTM1DimensionElementDelete(IntPtr hPool, IntPtr hElement);

        /// <summary>
        /// Makes hComponent a child of the consolidated element hElement, with hWeight a real value
        /// giving its weight in the consolidation.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionElementComponentAdd")]
        private static extern IntPtr _dllTM1DimensionElementComponentAdd(IntPtr hPool, IntPtr hElement, IntPtr hComponent, IntPtr hWeight);

        /// <summary>
        /// Reads back the weight set by _dllTM1DimensionElementComponentAdd as a value handle,
        /// decoded with _dllTM1ValRealGet.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionElementComponentWeightGet")]
        private static extern IntPtr _dllTM1DimensionElementComponentWeightGet(IntPtr hPool, IntPtr hConsolidatedElement, IntPtr hElement);

        /// <summary>
        /// The TM1Error* functions return 64-bit codes, the same width as _dllTM1ValErrorCode, so
        /// an error value's code can be compared with them directly.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorObjectIsRegistered")]
        private static extern UInt64 TM1ErrorObjectIsRegistered();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeKeyInvalid")]
        private static extern UInt64 TM1ErrorCubeKeyInvalid();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeNumberOfKeysInvalid")]
        private static extern UInt64 TM1ErrorCubeNumberOfKeysInvalid();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellValueTypeMismatch")]
        private static extern UInt64 TM1ErrorCubeCellValueTypeMismatch();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorObjectSecurityNoReadRights")]
        private static extern UInt64 TM1ErrorObjectSecurityNoReadRights();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorObjectSecurityNoWriteRights")]
        private static extern UInt64 TM1ErrorObjectSecurityNoWriteRights();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorObjectSecurityNoAdminRights")]
        private static extern UInt64 TM1ErrorObjectSecurityNoAdminRights();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorDataSpreadFailed")]
        private static extern UInt64 TM1ErrorDataSpreadFailed();

        /// <summary>
        /// The TM1ErrorCubeCellWriteStatus* codes tell why a cell write was refused: access,
        /// reservation or lock at cube or element level, a rule covering the cell, or a
        /// consolidated element.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellWriteStatusCubeNoWriteAccess")]
        private static extern UInt64 TM1ErrorCubeCellWriteStatusCubeNoWriteAccess();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellWriteStatusCubeReserved")]
        private static extern UInt64 TM1ErrorCubeCellWriteStatusCubeReserved();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellWriteStatusCubeLocked")]
        private static extern UInt64 TM1ErrorCubeCellWriteStatusCubeLocked();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellWriteStatusRuleApplies")]
        private static extern UInt64 TM1ErrorCubeCellWriteStatusRuleApplies();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellWriteStatusElementIsConsolidated")]
        private static extern UInt64 TM1ErrorCubeCellWriteStatusElementIsConsolidated();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellWriteStatusElementNoWriteAccess")]
        private static extern UInt64 TM1ErrorCubeCellWriteStatusElementNoWriteAccess();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellWriteStatusElementReserved")]
        private static extern UInt64 TM1ErrorCubeCellWriteStatusElementReserved();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellWriteStatusElementLocked")]
        private static extern UInt64 TM1ErrorCubeCellWriteStatusElementLocked();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryPublishUrl")]
        private static extern IntPtr _dllTM1EntryPublishUrl();

        /// <summary>
        /// Adds an entry under hParent; hEntryName, hValue and hURL are value handles built in
        /// hPool.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1FolderEntryAdd")]
        private static extern IntPtr _dllTM1FolderEntryAdd(IntPtr hPool, IntPtr hParent, IntPtr hEntryName, IntPtr hValue, IntPtr hURL);

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerFolder")]
        private static extern IntPtr TM1ServerFolder();

        [DllImport("tm1api.dll", EntryPoint = "TM1FolderEntries")]
        private static extern IntPtr TM1FolderEntries();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryReference")]
        public static extern IntPtr TM1EntryReference();

        /// <summary>
        /// Returns a value handle holding the number of items in the list property hPropertyList of
        /// hTM1Object, read with _dllTM1ValIndexGet; with that count,
        /// _dllTM1ObjectListHandleByIndexGet can walk the list.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectListCountGet")]
        private static extern IntPtr _dllTM1ObjectListCountGet(IntPtr hPool, IntPtr hTM1Object, IntPtr hPropertyList);

        /// <summary>
        /// Looks up a list member by the string value hName; a miss comes back as a returned handle
        /// to check, not as a managed exception.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectListHandleByNameGet")]
        private static extern IntPtr _dllTM1ObjectListHandleByNameGet(IntPtr hPool, IntPtr hTM1Object,
                                                                        IntPtr hPropertyList, IntPtr hName);

        /// <summary>
        /// hIndex is an index value, built with _dllTM1ValIndex, that stays within the count
        /// reported by _dllTM1ObjectListCountGet.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectListHandleByIndexGet")]
        private static extern IntPtr _dllTM1ObjectListHandleByIndexGet(IntPtr hPool, IntPtr hTM1Object,
                                                                        IntPtr hPropertyList, IntPtr hIndex);

        /// <summary>
        /// Private-list counterparts of the lookups above: same arguments, but they search the
        /// connected user's private objects instead of the registered public ones.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectPrivateListHandleByNameGet")]
        private static extern IntPtr _dllTM1ObjectPrivateListHandleByNameGet(IntPtr hPool, IntPtr hTM1Object, IntPtr hPropertyList, IntPtr hName);

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectPrivateListHandleByIndexGet")]
        private static extern IntPtr _dllTM1ObjectPrivateListHandleByIndexGet(IntPtr hPool, IntPtr hTM1Object,
                                                                        IntPtr hPropertyList, IntPtr hIndex);

        /// <summary>
        /// Reads one property of hTM1Object, given as a value-wrapped property code; the result's
        /// type depends on the property and is found with _dllTM1ValType.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectPropertyGet")]
        private static extern IntPtr _dllTM1ObjectPropertyGet(IntPtr hPool, IntPtr hTM1Object, IntPtr hPropertyList);

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectPropertySet")]
        private static extern IntPtr _dllTM1ObjectPropertySet(IntPtr hPool, IntPtr hTM1Object, IntPtr hProperty, IntPtr hValue);

        [DllImport("tm1api.dll", EntryPoint = "TM1ODBOPropertySet")]
        private static extern IntPtr _dllTM1ODBOPropertySet(IntPtr hPool, IntPtr hTM1Object, IntPtr hProperty, IntPtr hValue);

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectAttributeValueGet")]
        private static extern IntPtr _dllTM1ObjectAttributeValueGet(IntPtr hPool, IntPtr hTM1Object, IntPtr hTM1Attribute);

        /// <summary>
        /// Registers hObject under hParent with the name value hName as a private object;
        /// _dllTM1ObjectRegister is the public counterpart.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectPrivateRegister")]
        private static extern IntPtr _dllTM1ObjectPrivateRegister(IntPtr hPool, IntPtr hParent, IntPtr hObject, IntPtr hName);

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectPrivateDelete")]
        private static extern IntPtr _dllTM1ObjectPrivateDelete(IntPtr hPool, IntPtr hObject);

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectRegister")]
        private static extern IntPtr _dllTM1ObjectRegister(IntPtr hPool, IntPtr hParent, IntPtr hObject, IntPtr hName);

        /// <summary>
        /// Deletes a registered object from the server, whereas _dllTM1ObjectDestroy below discards
        /// an object that was never registered.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectDelete")]
        private static extern IntPtr _dllTM1ObjectDelete(IntPtr hPool, IntPtr hObject);

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectDestroy")]
        private static extern IntPtr _dllTM1ObjectDestroy(IntPtr hPool, IntPtr hObject);

        /// <summary>
        /// Produces an editable copy of hObject in hPool; edits go to the copy and reach the server
        /// through the matching Update call, such as _dllTM1DimensionUpdate or _dllTM1SubsetUpdate.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectDuplicate")]
        private static extern IntPtr _dllTM1ObjectDuplicate(IntPtr hPool, IntPtr hObject);

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectPrivateListCountGet")]
        private static extern IntPtr _dllTM1ObjectPrivateListCountGet(IntPtr hPool, IntPtr hTM1Object, IntPtr hPropertyList);

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectSecurityRightGet")]
        private static extern IntPtr _dllTM1ObjectSecurityRightGet(IntPtr hPool, IntPtr hTM1Object, IntPtr hUser);


        /// <summary>
        /// The Boolean return is marshaled as a 4-byte Win32 BOOL, so any non-zero native result
        /// becomes true.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValObjectCanRead")]
        private static extern Boolean _dllTM1ValObjectCanRead(IntPtr hUser, IntPtr hTM1Object);

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectName")]
        private static extern IntPtr TM1ObjectName();

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectAttributes")]
        private static extern IntPtr TM1ObjectAttributes();

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectParent")]
        private static extern IntPtr TM1ObjectParent();

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectType")]
        private static extern IntPtr _dllTM1ObjectType();

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectSecurityStatus")]
        private static extern IntPtr TM1ObjectSecurityStatus();

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectSecurityClientRight")]
        private static extern IntPtr TM1ObjectSecurityClientRight();

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectRegistration")]
        private static extern IntPtr TM1ObjectRegistration();

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectPrivate")]
        private static extern IntPtr _dllTM1ObjectPrivate();

        /// <summary>
        /// Creates a value pool tied to the user handle; value handles built or returned in calls
        /// that take this pool live in it until the pool is destroyed. Parameter and result are
        /// void*, so IntPtr holders convert with ToPointer() and new IntPtr(...) in unsafe code.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValPoolCreate")]
        private static unsafe extern void* _dllTM1ValPoolCreate(void* hUser);

        /// <summary>
        /// Frees the pool and all values in it at once; no handle taken from this pool may be used
        /// afterwards.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValPoolDestroy")]
        private static unsafe extern void _dllTM1ValPoolDestroy(void* hUser);

        /// <summary>
        /// Returns the value at position uiIndex among those allocated in hPool;
        /// _dllTM1ValPoolCount gives how many there are.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValPoolGet")]
        private static extern IntPtr _dllTM1ValPoolGet(IntPtr hPool, uint uiIndex);

        [DllImport("tm1api.dll", EntryPoint = "TM1ValPoolCount")]
        private static extern int _dllTM1ValPoolCount(IntPtr hPool);

        /// <summary>
        /// hParamList is an array value with one value per process parameter; the result reports
        /// success or an error value.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessExecute")]
        private static extern IntPtr _dllTM1ProcessExecute(IntPtr hPool, IntPtr hProcess, IntPtr hParamList);

        /// <summary>
        /// Takes the same arguments as _dllTM1ProcessExecute; its result is a value handle to
        /// classify with _dllTM1ValType before reading.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessExecuteEx")]
        private static extern IntPtr _dllTM1ProcessExecuteEx(IntPtr hPool, IntPtr hProcess, IntPtr hParamList);

        /// <summary>
        /// Creates a process named by the hProcessName value; its properties are then set through
        /// _dllTM1ObjectPropertySet, and TM1ProcessCheck validates it before registration or
        /// TM1ProcessUpdate.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessCreateEmpty")]
        private static extern IntPtr _dllTM1ProcessCreateEmpty(IntPtr hPool, IntPtr hServer, IntPtr hProcessName);

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessCheck")]
        private static extern IntPtr TM1ProcessCheck(IntPtr hPool, IntPtr hProcess);

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessUpdate")]
        private static extern IntPtr TM1ProcessUpdate(IntPtr hPool, IntPtr hOldProcess, IntPtr hNewProcess);

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessLogOpen")]
        private static extern IntPtr _dllTM1ProcessLogOpen(IntPtr hPool, IntPtr hProcess);

        /// <summary>
        /// Process property codes; like the other parameterless functions, they are wrapped in a
        /// value before use with _dllTM1ObjectPropertyGet or _dllTM1ObjectPropertySet.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessComplete")]
        private static extern IntPtr TM1ProcessComplete();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessParametersDefaultValues")]
        private static extern IntPtr TM1ProcessParametersDefaultValues();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessParametersPromptStrings")]
        private static extern IntPtr TM1ProcessParametersPromptStrings();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceType")]
        private static extern IntPtr TM1ProcessDataSourceType();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessPrologProcedure")]
        private static extern IntPtr TM1ProcessPrologProcedure();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessEpilogProcedure")]
        private static extern IntPtr TM1ProcessEpilogProcedure();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessMetaDataProcedure")]
        private static extern IntPtr TM1ProcessMetaDataProcedure();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataProcedure")]
        private static extern IntPtr TM1ProcessDataProcedure();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceASCIIDelimiter")]
        private static extern IntPtr TM1ProcessDataSourceASCIIDelimiter();


        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceASCIIQuoteCharacter")]
        private static extern IntPtr TM1ProcessDataSourceASCIIQuoteCharacter();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceASCIIDecimalSeparator")]
        private static extern IntPtr TM1ProcessDataSourceASCIIDecimalSeparator();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceASCIIThousandSeparator")]
        private static extern IntPtr TM1ProcessDataSourceASCIIThousandSeparator();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceNameForClient")]
        private static extern IntPtr TM1ProcessDataSourceNameForClient();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceNameForServer")]
        private static extern IntPtr TM1ProcessDataSourceNameForServer();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessParametersNames")]
        private static extern IntPtr TM1ProcessParametersNames();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessParametersTypes")]
        private static extern IntPtr TM1ProcessParametersTypes();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessVariablesNames")]
        private static extern IntPtr TM1ProcessVariablesNames();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessVariablesTypes")]
        private static extern IntPtr TM1ProcessVariablesTypes();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessVariablesPositions")]
        private static extern IntPtr TM1ProcessVariablesPositions();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessVariablesStartingBytes")]
        private static extern IntPtr TM1ProcessVariablesStartingBytes();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessVariablesEndingBytes")]
        private static extern IntPtr TM1ProcessVariablesEndingBytes();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessVariablesUIData")]
        private static extern IntPtr TM1ProcessVariablesUIData();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessUIData")]
        private static extern IntPtr TM1ProcessUIData();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceASCIIHeaderRecords")]
        private static extern IntPtr TM1ProcessDataSourceASCIIHeaderRecords();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceUserName")]
        private static extern IntPtr TM1ProcessDataSourceUserName();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourcePassword")]
        private static extern IntPtr TM1ProcessDataSourcePassword();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceQuery")]
        private static extern IntPtr TM1ProcessDataSourceQuery();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessODBCInterfaceUsesUnicode")]
        private static extern IntPtr TM1ProcessODBCInterfaceUsesUnicode();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessExecuteSQLQuery")]
        private static extern IntPtr TM1ProcessExecuteSQLQuery();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceCubeView")]
        private static extern IntPtr TM1ProcessDataSourceCubeView();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceDimensionSubset")]
        private static extern IntPtr TM1ProcessDataSourceDimensionSubset();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceODBOProvider")]
        private static extern IntPtr TM1ProcessDataSourceODBOProvider();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceODBOLocation")]
        private static extern IntPtr TM1ProcessDataSourceODBOLocation();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceODBOCatalog")]
        private static extern IntPtr TM1ProcessDataSourceODBOCatalog();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceODBOSAPClientID")]
        private static extern IntPtr TM1ProcessDataSourceODBOSAPClientID();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceODBOSAPClientLanguage")]
        private static extern IntPtr TM1ProcessDataSourceODBOSAPClientLanguage();

        [DllImport("tm1api.dll", EntryPoint = "TM1CubeIsVirtual")]
        private static extern IntPtr TM1CubeIsVirtual();

        [DllImport("tm1api.dll", EntryPoint = "TM1ODBOCubeName")]
        private static extern IntPtr TM1ODBOCubeName();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessChoresUsing")]
        private static extern IntPtr TM1ProcessChoresUsing();

        /// <summary>
        /// Attaches a checked rule to its cube; _dllTM1RuleDetach reverses it.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1RuleAttach")]
        private static extern IntPtr _dllTM1RuleAttach(IntPtr hPool, IntPtr hRule);

        /// <summary>
        /// Validates the rule text; on failure, TM1RuleErrorLine and TM1RuleErrorString are the
        /// property codes for locating the problem.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1RuleCheck")]
        private static extern IntPtr _dllTM1RuleCheck(IntPtr hPool, IntPtr hRule);

        /// <summary>
        /// hType selects the rule kind, matching the _dllTM1TypeRuleCalculation or
        /// _dllTM1TypeRuleDrill codes; lines are then added with _dllTM1RuleLineInsert.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1RuleCreateEmpty")]
        private static extern IntPtr _dllTM1RuleCreateEmpty(IntPtr hPool, IntPtr hCube, IntPtr hType);

        [DllImport("tm1api.dll", EntryPoint = "TM1RuleDetach")]
        private static extern IntPtr _dllTM1RuleDetach(IntPtr hPool, IntPtr hRule);

        /// <summary>
        /// hPosition is an index value selecting a line; TM1RuleNofLines is the property code for
        /// the line count.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1RuleLineGet")]
        private static extern IntPtr _dllTM1RuleLineGet(IntPtr hPool, IntPtr hRule, IntPtr hPosition);

        [DllImport("tm1api.dll", EntryPoint = "TM1RuleLineInsert")]
        private static extern IntPtr _dllTM1RuleLineInsert(IntPtr hPool, IntPtr hRule, IntPtr hPosition, IntPtr hLine);

        [DllImport("tm1api.dll", EntryPoint = "TM1CubeRule")]
        private static extern IntPtr TM1CubeRule();

        [DllImport("tm1api.dll", EntryPoint = "TM1RuleNofLines")]
        private static extern IntPtr TM1RuleNofLines();

        [DllImport("tm1api.dll", EntryPoint = "TM1RuleErrorLine")]
        private static extern IntPtr TM1RuleErrorLine();

        [DllImport("tm1api.dll", EntryPoint = "TM1RuleErrorString")]
        private static extern IntPtr TM1RuleErrorString();

        /// <summary>
        /// The sandbox declarations are protected rather than private, so classes derived from
        /// TM1APINetManager can call them directly; _dllTM1ServerSandboxes is the exception and
        /// stays private.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ServerActiveSandboxSet")]
        protected static extern IntPtr _dllTM1ServerActiveSandboxSet(IntPtr hPool, IntPtr hServer, IntPtr hSandbox);

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerSandboxCreate")]
        protected static extern IntPtr _dllTM1ServerSandboxCreate(IntPtr hPool, IntPtr hServer, IntPtr hSandboxName);

        /// <summary>
        /// hBasedOn is the sandbox being copied and hSandboxName the name value for the copy.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ServerSandboxClone")]
        protected static extern IntPtr _dllTM1ServerSandboxClone(IntPtr hPool, IntPtr hBasedOn, IntPtr hSandboxName);

        /// <summary>
        /// hMergeOption is a value controlling how changes from hFromSandbox are applied to
        /// hIntoSandbox.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ServerSandboxMerge")]
        protected static extern IntPtr _dllTM1ServerSandboxMerge(IntPtr hPool, IntPtr hFromSandbox, IntPtr hIntoSandbox, IntPtr hMergeOption);

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerSandboxes")]
        private static extern IntPtr _dllTM1ServerSandboxes(IntPtr hPool, IntPtr hServer);

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerActiveSandboxGet")]
        protected static extern IntPtr _dllTM1ServerActiveSandboxGet(IntPtr hPool, IntPtr hServer);

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerSandboxDiscardAllChanges")]
        protected static extern IntPtr _dllTM1ServerSandboxDiscardAllChanges(IntPtr hPool, IntPtr hSandbox);

        [DllImport("tm1api.dll", EntryPoint = "TM1BaseModel")]
        private static extern IntPtr TM1BaseModel();

        /// <summary>
        /// Public, so usable outside the class; hServerName is a string value handle.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemGetServerConfig")]
        public static extern IntPtr TM1SystemGetServerConfig(IntPtr hPool, IntPtr hServerName);

        /// <summary>
        /// URLString is passed as an ANSI null-terminated copy under the default charset, whereas
        /// most tm1api strings here travel as value handles.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerURLHandleGet")]
        public static extern IntPtr TM1SystemServerURLHandleGet(IntPtr hPool, IntPtr hServer, string URLString);

        [DllImport("tm1api.dll", EntryPoint = "TM1SystemURLHandleGet")]
        public static extern IntPtr TM1SystemURLHandleGet(IntPtr hPool, string sURL);

        /// <summary>
        /// The reverse lookup of TM1SystemURLHandleGet: it goes from an object handle to a value
        /// holding its URL.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemHandleURLGet")]
        public static extern IntPtr TM1SystemHandleURLGet(IntPtr hPool, IntPtr hObjectHandle);

        /// <summary>
        /// The LPStr override makes the marshaler convert szAdminHost with the system ANSI code
        /// page, whatever CharSet says.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemAdminHostSetUTF8", CharSet = CharSet.Auto)]
        private static extern void _dllTM1SystemAdminHostSetUTF8(IntPtr hUser,
                                                            [MarshalAs(UnmanagedType.LPStr)] string szAdminHost);

        /// <summary>
        /// Sets the admin host on the user handle, which has to happen before server lookups such
        /// as _dllTM1SystemServerNof or connecting. With CharSet.Auto and ExactSpelling false,
        /// Windows lookup tries an export named TM1SystemAdminHostSetW before
        /// TM1SystemAdminHostSet, while the LPStr override keeps the argument ANSI.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemAdminHostSet", CharSet = CharSet.Auto)]
        private static extern void _dllTM1SystemAdminHostSet(IntPtr hUser,
                                                            [MarshalAs(UnmanagedType.LPStr)] string szAdminHost);

        /// <summary>
        /// The string argument is sent as an ANSI null-terminated copy, and the result is a handle
        /// rather than a managed object.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerHandle")]
        private static extern IntPtr _dllTM1SystemServerHandle(IntPtr hUser, [MarshalAs(UnmanagedType.LPStr)] string szAdminHost);

        /// <summary>
        /// Refreshes the server list held for the user handle; it returns nothing to check.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerReload")]
        private static extern void _dllTM1SystemServerReload(IntPtr hUser);

        /// <summary>
        /// Needs no handle, so it can be called right after _dllTM1APIInitialize; the version comes
        /// back as a plain int.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemVersionGet")]
        private static extern int _dllTM1SystemVersionGet();

        /// <summary>
        /// Counts the servers known through the admin host set on hUser, so the admin host has to
        /// be set first; the count is a plain int, not a value handle.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerNof")]
        private static extern int _dllTM1SystemServerNof(IntPtr hUser);

        /// <summary>
        /// Server name, user name and password are string value handles in hPool. The result is
        /// either a server object value or an error value: compare _dllTM1ValType's result with
        /// TM1ValTypeError and, on a match, read the code with _dllTM1ValErrorCode, for example
        /// against TM1ErrorSystemServerClientAlreadyConnected.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerConnect")]
        private static extern IntPtr _dllTM1SystemServerConnect(IntPtr hPool, IntPtr hServerName,
                                                                    IntPtr hUserName, IntPtr hPassword);

        /// <summary>
        /// Connection variant that adds a master server name, a namespace and a value saying
        /// whether integrated security is used; each argument is a value handle in hPool.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ConnectionCreateEx")]
        private static extern IntPtr _dllTM1ConnectionCreateEx(IntPtr hPool, IntPtr hServer, 
                                                               IntPtr hMasterServerName, 
                                                               IntPtr hUsername, IntPtr hPassword, 
                                                               IntPtr hNamespace, 
                                                               IntPtr hUseIntegratedSecurity);

        [DllImport("tm1api.dll", EntryPoint = "TM1ConnectionCheck")]
        private static extern IntPtr _dllTM1ConnectionCheck(IntPtr hPool, IntPtr hConnection);

        /// <summary>
        /// Connects with the Windows login identity instead of a user name and password value.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerConnectIntegratedLogin")]
        private static extern IntPtr _dllTM1SystemServerConnectIntegratedLogin(IntPtr hPool, IntPtr hServerName);

        /// <summary>
        /// Ends the session for hServer; value handles in pools stay allocated until their pools
        /// are destroyed.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerDisconnect")]
        private static extern IntPtr _dllTM1SystemServerDisconnect(IntPtr hPool, IntPtr hServer);

        /// <summary>
        /// Like the admin host, the SSL certificate settings are applied to the user handle, and
        /// the string goes over as ANSI.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemSetAdminSSLCertAuthority")]
        private static extern void _dllTM1SystemSetAdminSSLCertAuthority(IntPtr hUser,
                                                [MarshalAs(UnmanagedType.LPStr)] string szAdminSSLCertAuthority);

        [DllImport("tm1api.dll", EntryPoint = "TM1SystemSetAdminSSLCertID")]
        private static extern void _dllTM1SystemSetAdminSSLCertID(IntPtr hUser, [MarshalAs(UnmanagedType.LPStr)] string szAdminSSLCertID);

        /// <summary>
        /// hCAMArgAry is an array value of CAM authentication arguments; the namespace and passport
        /// variants differ only in what that array carries.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerConnectWithCAMNamespace")]
        private static extern IntPtr _dllTM1SystemServerConnectWithCAMNamespace(IntPtr hPool,
                                                                                IntPtr hServerName,
                                                                                IntPtr hCAMArgAry);

        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerConnectWithCAMPassport")]
        private static extern IntPtr _dllTM1SystemServerConnectWithCAMPassport(IntPtr hPool,
                                                                               IntPtr hServerName,
                                                                               IntPtr hCAMArgAry);

        /// <summary>
        /// Yields a value saying whether client hClient belongs to group hGroup.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ClientGroupIsAssigned")]
        private static extern IntPtr _dllTM1ClientGroupIsAssigned(IntPtr hPool, IntPtr hClient, IntPtr hGroup);

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerClientName")]
        private static extern IntPtr TM1ServerClientName();

        [DllImport("tm1api.dll", EntryPoint = "TM1ClientGroups")]
        private static extern IntPtr TM1ClientGroups();

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerClients")]
        private static extern IntPtr TM1ServerClients();

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerGroups")]
        private static extern IntPtr TM1ServerGroups();

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerProcesses")]
        private static extern IntPtr TM1ServerProcesses();

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerChores")]
        private static extern IntPtr TM1ServerChores();

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerConnections")]
        private static extern IntPtr TM1ServerConnections();

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerDirectories")]
        private static extern IntPtr TM1ServerDirectories();

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerLogDirectory")]
        private static extern IntPtr TM1ServerLogDirectory();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorSystemServerClientAlreadyConnected")]
        private static extern UInt64 TM1ErrorSystemServerClientAlreadyConnected();

        [DllImport("tm1api.dll", EntryPoint = "TM1ConnectionUsername")]
        private static extern IntPtr TM1ConnectionUsername();

        /// <summary>
        /// hElemNames is an array of name values, matched against the elements of hSubset; the
        /// result comes back as a value handle.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetElementListByNamesGet")]
        private static extern IntPtr _dllTM1SubsetElementListByNamesGet(IntPtr hWorkPool, IntPtr hSubset, IntPtr hElemNames);

        /// <summary>
        /// A new subset starts empty on hDim and is filled with _dllTM1SubsetInsertElement or the
        /// selection functions further down.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetCreateEmpty")]
        private static extern IntPtr _dllTM1SubsetCreateEmpty(IntPtr hPool, IntPtr hDim);

        /// <summary>
        /// hPosition is an index value giving where hElement goes in the subset's element list.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetInsertElement")]
        private static extern IntPtr _dllTM1SubsetInsertElement(IntPtr hPool, IntPtr hSubset, IntPtr hElement, IntPtr hPosition);

        /// <summary>
        /// hMDX is a string value holding an MDX set expression evaluated against hServer.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetCreateByExpression")]
        private static extern IntPtr _dllTM1SubsetCreateByExpression(IntPtr hPool, IntPtr hServer, IntPtr hMDX);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetCompileExpression")]
        private static extern IntPtr _dllTM1SubsetCompileExpression(IntPtr hPool, IntPtr hServer, IntPtr hMDX);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetTestCompileExpression_NR")]
        private static extern IntPtr _dllTM1SubsetTestCompileExpression_NR(IntPtr hPool, IntPtr exists, IntPtr hMDX);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSelectByQuery")]
        private static extern IntPtr _dllTM1SubsetSelectByQuery(IntPtr hPool, IntPtr hServer, IntPtr hMDX);

        /// <summary>
        /// Returns the display level as a plain int, so no pool value is needed to read it.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetElementDisplayLevel")]
        private static extern int _dllTM1SubsetElementDisplayLevel(IntPtr hUser, IntPtr hElement);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetElementDisplay")]
        private static extern IntPtr _dllTM1SubsetElementDisplay(IntPtr hPool, IntPtr hSubset, IntPtr hPosition);

        /// <summary>
        /// Public; unlike the handle arguments, iDimensionIndexInQuery is a plain 32-bit int passed
        /// by value.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSelectQuery")]
        public static extern IntPtr TM1SubsetSelectQuery(IntPtr hPool, IntPtr hSubset, IntPtr hDimension, IntPtr hQuery, int iDimensionIndexInQuery);


        /// <summary>
        /// Validates hSubset before registration or before _dllTM1SubsetUpdate puts it in place of
        /// hOldSubset.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetCheck")]
        private static extern IntPtr _dllTM1SubsetCheck(IntPtr hPool, IntPtr hSubset);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetUpdate")]
        private static extern IntPtr _dllTM1SubsetUpdate(IntPtr hPool, IntPtr hOldSubset, IntPtr hNewSubset);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetAll")]
        private static extern IntPtr _dllTM1SubsetAll(IntPtr hPool, IntPtr hSubset);

        /// <summary>
        /// The selection functions mark elements of hSubset; _dllTM1SubsetSelectionDelete,
        /// _dllTM1SubsetSelectionKeep and _dllTM1SubsetSelectionInsertChildren then act on whatever
        /// is currently marked, and _dllTM1SubsetSelectNone clears the marks.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSelectByLevel")]
        private static extern IntPtr _dllTM1SubsetSelectByLevel(IntPtr hPool, IntPtr hSubset, IntPtr hLevel, IntPtr hSelection);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSelectionInsertChildren")]
        private static extern IntPtr _dllTM1SubsetSelectionInsertChildren(IntPtr hPool, IntPtr hSubset);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSelectNone")]
        private static extern IntPtr _dllTM1SubsetSelectNone(IntPtr hPool, IntPtr hSubset);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSelectionDelete")]
        private static extern IntPtr _dllTM1SubsetSelectionDelete(IntPtr hPool, IntPtr hSubset);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSelectionKeep")]
        private static extern IntPtr _dllTM1SubsetSelectionKeep(IntPtr hPool, IntPtr hSubset);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSortByHierarchy")]
        private static extern IntPtr _dllTM1SubsetSortByHierarchy(IntPtr hPool, IntPtr hSubset);

        /// <summary>
        /// hPattern is a string value, and hSelection a bool value from _dllTM1ValBool.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSelectByPattern")]
        private static extern IntPtr _dllTM1SubsetSelectByPattern(IntPtr hPool, IntPtr hSubset, IntPtr hPattern, IntPtr hSelection);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetElements")]
        private static extern IntPtr TM1SubsetElements();

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetExpression")]
        private static extern IntPtr TM1SubsetExpression();

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetAlias")]
        private static extern IntPtr TM1SubsetAlias();


        /// <summary>
        /// Returns the type code of a value as a pointer-sized void*, so it has to be converted to
        /// an integer before comparison with the UInt32 TM1ValType* codes.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValType")]
        private static extern unsafe void* _dllTM1ValType(void* hUser, void* hTM1Val);


        /// <summary>
        /// Bound to the same TM1ValType export as _dllTM1ValType, with an identical signature, so
        /// both names give the same result.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValType")]
        private static extern unsafe void* _dllTM1ValObjectType(void* hUser, void* hTM1Val);

        [DllImport("tm1api.dll", EntryPoint = "TM1ValObjectGet")]
        private static extern unsafe void* _dllTM1ValObjectGet(void* hUser, void* hTM1Val, void* hDestObj);

        /// <summary>
        /// InitBool is passed as a 16-bit integer, so a managed bool has to be converted first, for
        /// example 1 for true and 0 for false.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValBool")]
        private static extern IntPtr _dllTM1ValBool(IntPtr hPool, UInt16 InitBool);

        /// <summary>
        /// The C boolean comes back widened into a void*, so zero means false and any other value
        /// true.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValBoolGet")]
        private static extern unsafe void* _dllTM1ValBoolGet(void* hUser, void* hTM1Val);

        /// <summary>
        /// Wraps a 32-bit index, such as a list position, into a value in the pool passed as the
        /// first argument, whatever that parameter is named.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValIndex")]
        private static extern unsafe void* _dllTM1ValIndex(void* hUser, Int32 iIndex);

        /// <summary>
        /// Unwraps an index value to a UInt32, for example the count returned by
        /// _dllTM1ObjectListCountGet.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValIndexGet")]
        private static extern unsafe UInt32 _dllTM1ValIndexGet(void* hUser, void* hTM1Val);

        /// <summary>
        /// Creates a real value in hPool from a 64-bit double; this is the form that cell values
        /// and consolidation weights take.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValReal")]
        private static extern IntPtr _dllTM1ValReal(IntPtr hPool, Double dValue);

        [DllImport("tm1api.dll", EntryPoint = "TM1ValRealGet")]
        private static extern Double _dllTM1ValRealGet(IntPtr hUser, IntPtr hValue);

        /// <summary>
        /// CharSet.Auto is Unicode on Windows, and with ExactSpelling false the runtime looks for
        /// an export named TM1ValStringW before TM1ValString, so the string is sent as UTF-16 and
        /// may bind the same function as _dllTM1ValStringW.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValString", CharSet = CharSet.Auto)]
        private static extern unsafe void* _dllTM1ValString(void* hPool, string szString, UInt32 uiMaxSize);


        //used when encoding string passed to library to UTF-16
        [DllImport("tm1api.dll", EntryPoint = "TM1ValStringW", CharSet = CharSet.Unicode)]
        private static extern unsafe void* _dllTM1ValStringW(void* hPool, string szString, UInt32 uiMaxSize);

        /// <summary>
        /// A Unicode charset with ExactSpelling false makes the runtime try TM1ValStringEncryptWW
        /// before the exact name; the string travels as UTF-16 into a value created in hPool.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValStringEncryptW", CharSet = CharSet.Unicode)]
        private static extern unsafe void* _dllTM1ValStringEncryptW(void* hPool, string szString, UInt32 uiMaxSize);

        /// <summary>
        /// The charset has no effect because no string is passed; the 64-bit code has the same
        /// width as the TM1Error* functions' results.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValErrorCode", CharSet = CharSet.Ansi)]
        private static extern unsafe UInt64 _dllTM1ValErrorCode(void* hUser, void* hTM1Val);

        /// <summary>
        /// Returns a raw pointer to native text that the marshaler does not decode, so the caller
        /// converts it, for instance with Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValErrorString", CharSet = CharSet.Ansi)]
        private static extern unsafe IntPtr _dllTM1ValErrorString(void* hPool, void* hTMemp1Val);

        /// <summary>
        /// With CharSet.Auto the Windows lookup tries TM1ValStringGetW first; the IntPtr result is
        /// not decoded, so the caller chooses Marshal.PtrToStringAnsi or PtrToStringUni to match
        /// the export actually bound.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValStringGet", CharSet = CharSet.Auto)]
        private static extern unsafe IntPtr _dllTM1ValStringGet(void* hPool, void* hTM1Val);

        //used when char_t data is UTF-16
        [DllImport("tm1api.dll", EntryPoint = "TM1ValStringGetW", CharSet = CharSet.Ansi)]
        private static extern unsafe IntPtr _dllTM1ValStringGetW(void* hPool, void* hTM1Val);

        /// <summary>
        /// hValArray is pinned and passed as a pointer to its first handle, and iMaxSize is a
        /// 64-bit capacity. Example: the address of one cell in a three-dimension cube is built
        /// from three element handles with iMaxSize 3.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValArray")]
        private static extern IntPtr _dllTM1ValArray(IntPtr hPool, IntPtr[] hValArray, UInt64 iMaxSize);

        /// <summary>
        /// Returns the element handle stored at position uiIndex of hArray; _dllTM1ValArraySize
        /// gives how many positions are in use.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValArrayGet")]
        private static extern IntPtr _dllTM1ValArrayGet(IntPtr hUser, IntPtr hArray, UInt32 uiIndex);

        /// <summary>
        /// Stores hValue at position uiIndex, which has to lie within the capacity reported by
        /// _dllTM1ValArrayMaxSize.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValArraySet")]
        private static extern IntPtr _dllTM1ValArraySet(IntPtr hUser, IntPtr hArray, IntPtr hValue, UInt32 uiIndex);

        [DllImport("tm1api.dll", EntryPoint = "TM1ValArrayMaxSize")]
        private static extern Int32 _dllTM1ValArrayMaxSize(IntPtr hUser, IntPtr hArray);

        [DllImport("tm1api.dll", EntryPoint = "TM1ValArraySize")]
        private static extern Int32 _dllTM1ValArraySize(IntPtr hUser, IntPtr hArray);

        /// <summary>
        /// Integer flags, not marshaled as bool, so the result is tested against zero.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValIsUpdatable")]
        private static extern Int32 _dllTM1ValIsUpdatable(IntPtr hUser, IntPtr hValue);

        [DllImport("tm1api.dll", EntryPoint = "TM1ValIsChanged")]
        private static extern Int32 _dllTM1ValIsChanged(IntPtr hUser, IntPtr hValue);

        /// <summary>
        /// Parameterless constants for a null array, and below, an undefined cell value and a null
        /// object; they are passed where an argument must be supplied but carries nothing.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ArrayNull")]
        private static extern IntPtr TM1ArrayNull();

        [DllImport("tm1api.dll", EntryPoint = "TM1AttributeType")]
        private static extern IntPtr TM1AttributeType();

        [DllImport("tm1api.dll", EntryPoint = "TM1CubeCellValueUndefined")]
        private static extern IntPtr _dllTM1CubeCellValueUndefined();

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectNull")]
        private static extern IntPtr TM1ObjectNull();

        /// <summary>
        /// The _dllTM1Type* functions return the object type codes that type checks and the hType
        /// arguments of the create and insert calls expect.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1TypeAttribute")]
        private static extern IntPtr _dllTM1TypeAttribute();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeAttributeAlias")]
        private static extern IntPtr _dllTM1TypeAttributeAlias();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeAttributeNumeric")]
        private static extern IntPtr _dllTM1TypeAttributeNumeric();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeAttributeString")]
        private static extern IntPtr _dllTM1TypeAttributeString();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeBlob")]
        private static extern IntPtr _dllTM1TypeBlob();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeChore")]
        private static extern IntPtr _dllTM1TypeChore();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeClient")]
        private static extern IntPtr _dllTM1TypeClient();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeConnection")]
        private static extern IntPtr _dllTM1TypeConnection();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeCube")]
        private static extern IntPtr _dllTM1TypeCube();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeDimension")]
        private static extern IntPtr _dllTM1TypeDimension();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeElement")]
        private static extern IntPtr _dllTM1TypeElement();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeElementConsolidated")]
        private static extern IntPtr _dllTM1TypeElementConsolidated();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeElementSimple")]
        private static extern IntPtr _dllTM1TypeElementSimple();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeElementString")]
        private static extern IntPtr _dllTM1TypeElementString();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeGroup")]
        private static extern IntPtr _dllTM1TypeGroup();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeODBO")]
        private static extern IntPtr _dllTM1TypeODBO();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeODBORowset")]
        private static extern IntPtr _dllTM1TypeODBORowset();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypePerspective")]
        private static extern IntPtr _dllTM1TypePerspective();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeProcess")]
        private static extern IntPtr _dllTM1TypeProcess();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeQuery")]
        private static extern IntPtr _dllTM1TypeQuery();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeReplication")]
        private static extern IntPtr _dllTM1TypeReplication();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeRule")]
        private static extern IntPtr _dllTM1TypeRule();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeRuleCalculation")]
        private static extern IntPtr _dllTM1TypeRuleCalculation();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeRuleDrill")]
        private static extern IntPtr _dllTM1TypeRuleDrill();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeSQLNotSupported")]
        private static extern IntPtr _dllTM1TypeSQLNotSupported();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeSQLNumericColumn")]
        private static extern IntPtr _dllTM1TypeSQLNumericColumn();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeSQLStringColumn")]
        private static extern IntPtr _dllTM1TypeSQLStringColumn();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeSQLTable")]
        private static extern IntPtr _dllTM1TypeSQLTable();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeServer")]
        private static extern IntPtr _dllTM1TypeServer();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeSubset")]
        private static extern IntPtr _dllTM1TypeSubset();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeSystem")]
        private static extern IntPtr _dllTM1TypeSystem();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeText")]
        private static extern IntPtr _dllTM1TypeText();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeVariableNumeric")]
        private static extern IntPtr _dllTM1TypeVariableNumeric();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeVariableString")]
        private static extern IntPtr _dllTM1TypeVariableString();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeView")]
        private static extern IntPtr _dllTM1TypeView();

        /// <summary>
        /// Entry type codes for folder entries, used with _dllTM1FolderEntryAdd and when reading
        /// TM1FolderEntries.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1EntryType")]
        private static extern IntPtr _dllTM1EntryType();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeBlob")]
        private static extern IntPtr _dllTM1EntryTypeBlob();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeChore")]
        private static extern IntPtr _dllTM1EntryTypeChore();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeCube")]
        private static extern IntPtr _dllTM1EntryTypeCube();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeDimension")]
        private static extern IntPtr _dllTM1EntryTypeDimension();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeExternal")]
        private static extern IntPtr _dllTM1EntryTypeExternal();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeFolder")]
        private static extern IntPtr _dllTM1EntryTypeFolder();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeFolderReference")]
        private static extern IntPtr _dllTM1EntryTypeFolderReference();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeProcess")]
        private static extern IntPtr _dllTM1EntryTypeProcess();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeSubset")]
        private static extern IntPtr _dllTM1EntryTypeSubset();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeView")]
        private static extern IntPtr _dllTM1EntryTypeView();

        /// <summary>
        /// UInt32 type codes for comparison with the result of _dllTM1ValType; for example, a match
        /// with TM1ValTypeError means the call failed and _dllTM1ValErrorCode holds the reason.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValTypeArray")]
        private static extern UInt32 TM1ValTypeArray();

        [DllImport("tm1api.dll", EntryPoint = "TM1ValTypeBool")]
        private static extern UInt32 TM1ValTypeBool();

        [DllImport("tm1api.dll", EntryPoint = "TM1ValTypeError")]
        private static extern UInt32 TM1ValTypeError();


        [DllImport("tm1api.dll", EntryPoint = "TM1ValTypeIndex")]
        private static extern UInt32 TM1ValTypeIndex();

        [DllImport("tm1api.dll", EntryPoint = "TM1ValTypeObject")]
        private static extern UInt32 TM1ValTypeObject();

        [DllImport("tm1api.dll", EntryPoint = "TM1ValTypeReal")]
        private static extern UInt32 TM1ValTypeReal();

        [DllImport("tm1api.dll", EntryPoint = "TM1ValTypeString")]
        private static extern UInt32 TM1ValTypeString();

        /// <summary>
        /// Builds a view on hCube from three arrays of subset handles, for the title, column and
        /// row dimensions.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewCreate")]
        private static extern IntPtr _dllTM1ViewCreate(IntPtr hPool, IntPtr hCube, IntPtr hTitleSubsetArray, IntPtr hColumnSubsetArray, IntPtr hRowSubsetArray);

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewCreateByExpression")]
        private static extern IntPtr _dllTM1ViewCreateByExpression(IntPtr hPool, IntPtr hServer, IntPtr hMDX);

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayAxisIndexGet")]
        private static extern IntPtr _dllTM1ViewArrayAxisIndexGet(IntPtr hPool, IntPtr hView, IntPtr hIndex);

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayAxesNof")]
        private static extern IntPtr _dllTM1ViewArrayAxesNof(IntPtr hPool, IntPtr hView);

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayColumnsNof")]
        private static extern IntPtr _dllTM1ViewArrayColumnsNof(IntPtr hPool, IntPtr hView);

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayRowsNof")]
        private static extern IntPtr _dllTM1ViewArrayRowsNof(IntPtr hPool, IntPtr hView);

        /// <summary>
        /// Builds the view's cell array so that the ViewArray getters can read it;
        /// _dllTM1ViewArrayDestroy releases that array when reading is done.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayConstruct")]
        private static extern IntPtr _dllTM1ViewArrayConstruct(IntPtr hPool, IntPtr hView);

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayDestroy")]
        private static extern IntPtr _dllTM1ViewArrayDestroy(IntPtr hPool, IntPtr hView);

        /// <summary>
        /// hColumn and hRow are index values addressing one cell of the array built by
        /// _dllTM1ViewArrayConstruct.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayValueGet")]
        private static extern IntPtr _dllTM1ViewArrayValueGet(IntPtr hPool, IntPtr hView, IntPtr hColumn, IntPtr hRow);

        /// <summary>
        /// Unlike _dllTM1ViewArrayValueGet, the result is marshaled as a Double rather than as a
        /// handle.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayFormattedValueGet")]
        private static extern Double _dllTM1ViewArrayFormattedValueGet(IntPtr hPool, IntPtr hView, IntPtr hColumn, IntPtr hRow);

        /// <summary>
        /// Returns a plain UInt32 size, with no pool value to decode.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayMaxSize")]
        private static extern UInt32 _dllTM1ViewArrayMaxSize(IntPtr hPool, IntPtr hView);

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayAxisTupleNof")]
        private static extern IntPtr _dllTM1ViewArrayAxisTupleNof(IntPtr hPool, IntPtr hView, IntPtr hAxis);

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayAxisTupleGet")]
        private static extern IntPtr _dllTM1ViewArrayAxisTupleGet(IntPtr hPool, IntPtr hView, IntPtr hAxis, IntPtr hTuple);

        /// <summary>
        /// Returns the next cell of an extract started by _dllTM1ViewExtractCreate on the same
        /// view; repeated calls walk through the extract.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewExtractGetNext")]
        private static extern IntPtr _dllTM1ViewExtractGetNext(IntPtr hPool, IntPtr hView);

        /// <summary>
        /// Starts an extract over hView, which _dllTM1ViewExtractGetNext then reads cell by cell.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewExtractCreate")]
        private static extern IntPtr _dllTM1ViewExtractCreate(IntPtr hPool, IntPtr hView);

        /// <summary>
        /// hRowsetType and hRestrictionsArray are value handles; the rowset handle returned is read
        /// with _dllTM1OLEDBRowsetGetData.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1OLEDBRowsetGet")]
        private static extern IntPtr _dllTM1OLEDBRowsetGet(IntPtr hPool, IntPtr hParent, IntPtr hRowsetType, IntPtr hRestrictionsArray);

        /// <summary>
        /// hStartRow and hEndRow bound the rows returned, and hColsArray selects the columns.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1OLEDBRowsetGetData")]
        private static extern IntPtr _dllTM1OLEDBRowsetGetData(IntPtr hPool, IntPtr hRowset, IntPtr hStartRow, IntPtr hEndRow, IntPtr hColsArray);

        [DllImport("tm1api.dll", EntryPoint = "TM1OLEDBMDDatasetGetAxisInfo")]
        private static extern IntPtr _dllTM1OLEDBMDDatasetGetAxisInfo(IntPtr hPool, IntPtr hRowset);

        [DllImport("tm1api.dll", EntryPoint = "TM1OLEDBDatasetGetAxisInfo")]
        private static extern IntPtr _dllTM1OLEDBDatasetGetAxisInfo(IntPtr hPool, IntPtr hRowset);

        /// <summary>
        /// View property codes for its subsets, title elements, axes and zero suppression, read
        /// with the property and list getters like the other parameterless codes.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewRowSubsets")]
        private static extern IntPtr TM1ViewRowSubsets();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewColumnSubsets")]
        private static extern IntPtr TM1ViewColumnSubsets();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewTitleSubsets")]
        private static extern IntPtr TM1ViewTitleSubsets();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewTitleElements")]
        private static extern IntPtr TM1ViewTitleElements();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewSuppressZeroes")]
        private static extern IntPtr TM1ViewSuppressZeroes();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayTitleElements")]
        private static extern IntPtr TM1ViewArrayTitleElements();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewRowAxis")]
        private static extern IntPtr TM1ViewRowAxis();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewColumnAxis")]
        private static extern IntPtr TM1ViewColumnAxis();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewRowSuppressZeroes")]
        private static extern IntPtr TM1ViewRowSuppressZeroes();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewColumnSuppressZeroes")]
        private static extern IntPtr TM1ViewColumnSuppressZeroes();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewExtractSkipZeroes")]
        private static extern IntPtr TM1ViewExtractSkipZeroes();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewExtractSkipRuleValues")]
        private static extern IntPtr TM1ViewExtractSkipRuleValues();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewExtractSkipConsolidatedValues")]
        private static extern IntPtr TM1ViewExtractSkipConsolidatedValues();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewFormat")]
        private static extern IntPtr TM1ViewFormat();

        [DllImport("tm1api.dll", EntryPoint = "TM1RowsetMembers")]
        private static extern IntPtr TM1RowsetMembers();

    }
}
