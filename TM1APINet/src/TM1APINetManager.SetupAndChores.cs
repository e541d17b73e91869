using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.Text;
using EvviTix.ES;
using EvviTix.ES.Managed;
using RenneNia;

namespace TM1APINet
{
  public partial class TM1APINetManager
  {
    private bool _use_OData = false;

    public bool Use_OData
    {
      get { return _use_OData; }
      set { _use_OData = value; }
    }

    private int _API_Major_Version = -1;
    private int _API_Minor_Version = -1;
    private int _API_Build = -1;
    private string _CAM_Dispatch_Uri = "";
    private double _ES_Compatibility_Version = -1;
    private string _objectPrefix = "";
    private string _dllPath = "";
    private int _subsetChunkSize = 10000;

    public int API_Major_Version
    {
      get { return _API_Major_Version; }
      set { _API_Major_Version = value; }
    }

    public int API_Minor_Version
    {
      get { return _API_Minor_Version; }
      set { _API_Minor_Version = value; }
    }

    public int API_Build
    {
      get { return _API_Build; }
      set { _API_Build = value; }
    }

    public string CAM_Dispatch_Uri
    {
      get { return _CAM_Dispatch_Uri; }
    }

    public double ES_Compatibility_Version
    {
      get { return _ES_Compatibility_Version; }
      set { _ES_Compatibility_Version = value; }
    }

    public string ObjectPrefix
    {
      get { return _objectPrefix; }
      set { _objectPrefix = value; }
    }

    public string DLLPath
    {
      get { return _dllPath; }
    }

    public void SetLogInfo(LogInfo info)
    {
      _oDataNet.SetLogInfo(info);
    }
    public String GetConnectionName()
    {
      if (_oDataNet != null)
        return _oDataNet.GetConnectionName();
      return string.Empty;
    }

    #region TM1 Private Methods
    private void TM1APIInitialize()
    {

      // SetDllDirectory runs before LoadLibrary, so tm1api.dll and the libraries it depends on are
      // resolved from the adjusted folder.
      SetDllDirectory(_dllPath);
      IntPtr result = LoadLibrary(Path.Combine("tm1api.dll"));
      try
      {
        _dllTM1APIInitialize();

      }
      catch (Exception ex)
      {
        throw new Exception("Unable to initialize TM1 API.  Check DLLs.   [" + ex.Message + "]", ex.InnerException);
      }
    }
    private void TM1APIFinalize()
    {
      try
      {

        _dllTM1APIFinalize();
      }
      catch (Exception ex)
      {
        throw new Exception("Unable to unload TM1 API.   [" + ex.Message + "]", ex.InnerException);
      }
    }
    private void TM1SystemOpen()
    {
      hConnectUser = System.IntPtr.Zero;
      try
      {
        hConnectUser = _dllTM1SystemOpen();
      }
      catch (Exception ex)
      {
        throw new Exception("Unable to open TM1 API.   [" + ex.Message + "]", ex.InnerException);
      }
    }
    private unsafe void TM1SystemClose(System.IntPtr hUser)
    {
      try
      {
        if (hUser != System.IntPtr.Zero)
        {
          // The native close is skipped when the handle is an error value, so no error handle is
          // ever passed to the close routine.
          if (TM1IsError(hUser) == false)
          {
            _dllTM1SystemClose(hUser.ToPointer());
            // This clears only the local copy of the handle. The caller's variable, including
            // hConnectUser, still holds the old value.
            hUser = System.IntPtr.Zero;
          }
        }
      }
      catch (Exception ex)
      {
        throw new Exception("Unable to close the system connection.   [" + ex.Message + "]", ex.InnerException);
      }
    }
    private void TM1ApiDLLVersionGet(string dllPath)
    {
      if (File.Exists(Path.Combine(dllPath, "tm1api.dll")))
      {
        FileVersionInfo fi = FileVersionInfo.GetVersionInfo(Path.Combine(dllPath, "tm1api.dll"));
        if (fi != null)
        {
          _API_Major_Version = fi.FileMajorPart;
          _API_Minor_Version = fi.FileMinorPart;
          _API_Build = fi.ProductBuildPart;
        }
      }
      else if (Environment.OSVersion.Platform == PlatformID.Unix)
      {
        // A Unix shared library has no file version, so the library is asked for its own.
        int version = TM1SystemServerVersionGet();
        _API_Major_Version = version / 100;
        _API_Minor_Version = version % 100;
      }
    }

    public Boolean IsTraceEnabled(AppSection section, LogLevel level)
    {
      if (_oDataNet == null)
        return false;
      return _oDataNet.IsTraceEnabled(section, level);
    }

    public void WriteLog(LogLevel level, AppSection section, String message, [CallerLineNumber]int sourceLineNumber = 0, [CallerMemberName]string function = "", [CallerFilePath]string filePath = "")
    {
      // Only the file name after the last backslash is passed on. The arguments are forwarded by
      // position, so the trimmed file path lands in the slot the other overload calls
      // sourceLineNumber's neighbour, function.
      WriteLog(level, section, message, "", sourceLineNumber, filePath.Substring(filePath.LastIndexOf("\\") + 1), function);
    }

    public void WriteLog(LogLevel level, AppSection section, String message, String details, [CallerLineNumber]int sourceLineNumber = 0, [CallerMemberName]string function = "", [CallerFilePath]string filePath = "")
    {
      if (_oDataNet == null)
        return;
      _oDataNet.WriteLog(level,section,message, details,sourceLineNumber, filePath.Substring(filePath.LastIndexOf("\\") + 1), function);
    }

    public void ResetLogTimer()
    {
      if (_oDataNet == null)
        return;
      _oDataNet.ResetLogTimer();
    }

    #endregion

    public TM1APINetManager(LanguageNet Lang, LoggerNet Logger)
    {
      _oDataNet = new TM1ODataNet(Lang, Logger);
    }

    public void Initialize(ConfigNet Config, DataCacheNet Cache, string ConnectionName)
    {
      _config = Config.GetESConfig();
      // The connection type is fixed when Initialize runs. Every later branch on _use_OData
      // follows this value, and UpdateSettings does not change it.
      _use_OData = _config.TM1Connection.ConnectionType == "TM1OData";
      if (_use_OData == false)
      {
        // Get TM1 API DLL version to determine whether we need to forcefully move to the bin64 directory instead of bin
        string tm1ApiPath;
        string cert = _config.TM1Connection.CertFile;
        if (string.IsNullOrEmpty(cert))
          throw new Exception("Missing TM1 certificate file in the configuration.");
        // The native library folder is taken as the parent of the folder that holds the
        // certificate file, so the configured certificate path decides where tm1api.dll is looked
        // for.
        tm1ApiPath = Directory.GetParent(Path.GetDirectoryName(cert)).FullName;
        // FixDLLPath reads the file version first, so API_Major_Version is set for the native path
        // before any library is loaded.
        _dllPath = FixDLLPath(tm1ApiPath);
      }

      if (_config != null)
        _oDataNet.SetConnection(_config.TM1Connection);
      _oDataNet.Initialize(Config, Cache, ConnectionName);

      if (_use_OData)
      {
        try
        {
          // On the OData path the version numbers come from the server rather than the DLL file.
          // Any failure here is ignored, so the versions stay at -1 and the CAM URI stays empty.
          ESObjects.TM1ServerInformation configInfo = _oDataNet.GetServerInformation();
          if (configInfo != null)
          {
            _CAM_Dispatch_Uri = configInfo.ClientCAMURI;
            _API_Major_Version = configInfo.VersionMajor;
            _API_Minor_Version = configInfo.VersionMinor;
          }
        }
        catch { }
      }

    }
    /// <summary>
    /// Returns the CAM dispatch URI that the server gives its clients in its configuration.
    /// </summary>
    public string TM1CAMDispatchUriGet(TM1Connection connection)
    {
      if (!String.IsNullOrEmpty(connection.ODATAUrl))
        _oDataNet.SetConnection(connection);
      ESObjects.TM1ServerInformation configInfo = _oDataNet.GetServerInformation();
      return configInfo != null ? configInfo.ClientCAMURI : "";
    }

    public void UpdateSettings(ConfigNet Config)
    {
      _config = Config.GetESConfig();
      if (_use_OData == true)
        _oDataNet.ReadConfig(Config);
    }

    public void Abort()
    {
      if (_oDataNet == null)
        return;
      _oDataNet.Abort();

    }


    ~TM1APINetManager()
    {
      if (_use_OData == false)
      {
        // On the native path, Disconnect is only called if tm1api.dll is loaded in the process. A
        // finalizer running before any load then never calls into the native library. On Unix,
        // which has no GetModuleHandle, Disconnect is always called.
        if (Environment.OSVersion.Platform == PlatformID.Unix || GetModuleHandle("tm1api.dll") != System.IntPtr.Zero)
          Disconnect();
      }
      else
        Disconnect();
    }


    private string FixDLLPath(string TM1DLLPath)
    {
      string _dllPath = TM1DLLPath;

      // Get the version of the TM1 DLL.
      WriteLog(LogLevel.Trace, AppSection.Core, "Getting TM1 API Version ");

      TM1ApiDLLVersionGet(TM1DLLPath);
      WriteLog(LogLevel.Trace, AppSection.Core, "TM1 Bin Path " + TM1DLLPath);

      // Version 9 installs keep the same folder layout and switch between the two Program Files
      // roots. Later versions switch between the bin and bin64 folders under one parent.
      if (API_Major_Version == 9)
      {
        // This is a 64 bit process. A 64 bit DLL must be in a Program Files folder
        if (Environment.Is64BitProcess == true && Environment.Is64BitOperatingSystem == true)
          _dllPath = TM1DLLPath.Replace("\\Program Files (x86)\\", "\\Program Files\\");

        // This is a 32 bit process. A 32 bit DLL must be in a Program Files (x86) folder
        else if (Environment.Is64BitProcess == false && Environment.Is64BitOperatingSystem == true)
          _dllPath = TM1DLLPath.Replace("\\Program Files\\", "\\Program Files (x86)\\");

      }
      else  // TM1 10 or higher
      {
        // Now, check to see if we need to move to the other path
        string _finalPath = Path.GetFileName(TM1DLLPath);
        string _parentDir = Directory.GetParent(TM1DLLPath).FullName;

        // This is a 64 bit process. A 64 bit DLL must be in a Program Files folder
        if (Environment.Is64BitProcess == true && Environment.Is64BitOperatingSystem == true)
        {
          // Only a final folder named exactly bin (case-insensitive) is redirected, so a path
          // already ending in bin64 stays as it is for a 64-bit process.
          if (_finalPath.ToLower() == "bin")
            _dllPath = Path.Combine(_parentDir, "bin64");
        }
        // This is a 32 bit process. A 32 bit DLL must be in a Program Files (x86) folder
        else if (Environment.Is64BitProcess == false && Environment.Is64BitOperatingSystem == true)
        {
          if (_finalPath.ToLower() == "bin64")
            _dllPath = Path.Combine(_parentDir, "bin");
        }
      }
      WriteLog(LogLevel.Trace, AppSection.Core, "TM1 DLL path (adjusted) " + _dllPath);

      return _dllPath;
    }
    private string CleanName(string Name)
    {
      if (string.IsNullOrEmpty(Name))
        return Name;
      string _name = Name;
      int idx;

      // Spaces and punctuation are removed one character at a time until none are left. A leading
      // digit then gets an underscore prefix, so "1 Sales-Q" becomes "_1SalesQ".
      char[] signs = (@" `~!@#$%^&*()+-=[]{}\|;:" + "\"" + @"'<>?,/").ToCharArray();
      do
      {
        idx = _name.IndexOfAny(signs);
        if (idx != -1)
          _name = _name.Remove(idx, 1);
      } while (idx != -1);

      if (_name.Length > 0 && _name[0] >= '0' && _name[0] <= '9')
        _name = "_" + _name;
      return _name;
    }

    #region TM1 Methods
    public String TM1SystemDirectoryPathGet()
    {
      IntPtr pool = IntPtr.Zero;

      try
      {
        pool = TM1ValPoolCreate();
        IntPtr object_ = TM1ObjectPropertyGet(pool, hServer, TM1ServerDirectories());

        return TM1ValStringGet(object_);
      }
      finally
      {
        TM1ValPoolDestroy(pool);
      }
    }
    public void TM1ObjectAttributeValueSet(IntPtr hPool, IntPtr hObject, IntPtr hAttribute, IntPtr hValue)
    {
      IntPtr result = IntPtr.Zero;

      try
      {
        result = _dllTM1ObjectAttributeValueSet(hPool, hObject, hAttribute, hValue);

      }
      catch (Exception)
      {
        throw new Exception("Unable to write the attribute value");
      }
    }
    public void TM1ObjectAttributeInsert(IntPtr hPool, IntPtr hObject, IntPtr hAttributeBefore, IntPtr hName, IntPtr hType)
    {
      IntPtr result = IntPtr.Zero;

      try
      {
        result = _dllTM1ObjectAttributeInsert(hPool, hObject, hAttributeBefore, hName, hType);

      }
      catch (Exception)
      {
        throw new Exception("Unable to insert the attribute");
      }
    }
    public void TM1ObjectAttributeDelete(IntPtr hPool, IntPtr hObject, IntPtr hAttribute)
    {
      IntPtr result = IntPtr.Zero;

      try
      {
        result = _dllTM1ObjectAttributeDelete(hPool, hObject, hAttribute);

      }
      catch (Exception)
      {
        throw new Exception("Unable to delete the attribute");
      }
    }


    /// <summary>
    /// Gets attribute value of a dimension element
    /// </summary>
    /// <param name="dimName">dimension name</param>
    /// <param name="hierarchyName">hierarchy name</param>
    /// <param name="elemName">element name</param>
    /// <param name="attrName">attribute name</param>
    public string TM1AttributeValueGet(string dimName, string hierarchyName, string elemName, string attrName)
    {
      return _oDataNet.TM1AttributeValueGet(dimName, hierarchyName, elemName, attrName);
    }


    public void TM1AttributeValueSet(string value,
                                     string dimName,
                                     string hierarchyName,
                                     string elemName,
                                     string attrName)
    {
      Error errorInfo = null;
      TM1AttributeValueSet(value, dimName, hierarchyName, elemName, attrName, ref errorInfo);
    }

    protected void TM1AttributeValueSet(string value,
                                       string dimName,
                                       string hierarchyName,
                                       string elemName,
                                       string attrName,
                                       ref Error errorInfo)
    {
      _oDataNet.TM1AttributeValueSet(dimName, hierarchyName, elemName, attrName, value);
    }


    protected void TM1AttributeValuesSet(string dimName, string hierarchyName, Hashtable memberLookup)
    {
      _oDataNet.TM1AttributeValuesSet(dimName, hierarchyName, memberLookup);
    }

    protected void TM1AttributeInsert(string dimName, string hierarchyName, string attrName, string type, ref Error errorInfo)
    {

      try
      {
        _oDataNet.TM1DimensionAttributeInsert(dimName, hierarchyName, attrName, type);
      }
      catch (Exception ex)
      {
        // The error is only recorded when the caller passed a non-null Error. With a null one, the
        // failure is raised through TM1ErrorException.
        if (errorInfo != null)
          errorInfo = new Error("W-ESAPI-DIM-0001", ex.Message, ex);
        else
          TM1ErrorException(ex.Message, true, ex);
      }

    }

    protected void TM1AttributesInsert(string dimName, string hierarchyName, List<ESObjects.TM1AttributeDefn> attributes)
    {
      _oDataNet.TM1DimensionAttributesInsert(dimName, hierarchyName, attributes);
    }

    protected void TM1AttributeDelete(string dimName, string hierarchyName, string attrName)
    {

      Error errorInfo = null;
      TM1AttributeDelete(dimName, hierarchyName, attrName, ref errorInfo);

    }

    protected void TM1AttributeDelete(string dimName, string hierarchyName, string attrName, ref Error errorInfo)
    {

      try
      {
        _oDataNet.TM1AttributeDelete(dimName, hierarchyName, attrName);
      }
      catch (Exception ex)
      {
        // As with attribute insert, a caller without an Error object gets the failure raised
        // through TM1ErrorException.
        if (errorInfo != null)
          errorInfo = new Error("", ex.Message, ex);
        else
          TM1ErrorException(ex.Message, true, ex);
      }

    }
    protected String TM1AttributeValueGet(IntPtr hAttrVal)
    {
      string value = "";

      if (TM1ValType(hAttrVal) == TM1ValTypeReal())
        value = TM1ValRealGet(hAttrVal).ToString();
      else
        value = TM1ValStringGet(hAttrVal);

      return value;
    }
    protected void TM1AttributeValueGet(ESObjects.ESAttribute esAttr, String attrName, IntPtr hAttrValPool, int poolIdx)
    {
      esAttr.Name = attrName;
      IntPtr value = TM1ValPoolGet(hAttrValPool, poolIdx);
      // Member level and index are read as native index values and typed Int. Member depth is
      // always reported as 0.
      if (attrName.ToLower() == "memberlevel" || attrName.ToLower() == "memberindex")
      {
        esAttr.Value = TM1ValIndexGet(value);
        esAttr.DataType = ESObjects.ESAttributeType.Int;
      }
      else if (attrName.ToLower() == "memberdepth")
      {
        esAttr.Value = 0;
        esAttr.DataType = ESObjects.ESAttributeType.Int;
      }
      else if (attrName.ToLower() == "membertype")
      {
        int aType = TM1ValIndexGet(value);
        // A type code outside the three known element types leaves Value unchanged, while DataType
        // is still set to String.
        if (aType == TM1TypeElementConsolidated())
          esAttr.Value = "C";
        else if (aType == TM1TypeElementSimple())
          esAttr.Value = "N";
        else if (aType == TM1TypeElementString())
          esAttr.Value = "S";
        esAttr.DataType = ESObjects.ESAttributeType.String;
      }
      else
      {
        if (TM1ValType(value) == TM1ValTypeReal())
        {
          esAttr.Value = TM1ValRealGet(value);
          // Real attribute values are tagged Int even though the stored value is a double.
          esAttr.DataType = ESObjects.ESAttributeType.Int;
        }
        else
        {
          esAttr.Value = TM1ValStringGet(value);
          esAttr.DataType = ESObjects.ESAttributeType.String;
        }
      }
    }
    #endregion

    #region TM1 Blob Methods
    public void TM1BlobDelete(string Name)
    {
      if (_use_OData == true)
      {
        ESObjects.ESApplicationDefn blobObj = new ESObjects.ESApplicationDefn();
        blobObj.ID = Name;
        blobObj.ApplicationTypeEnum = ESObjects.ESApplicationType.Blobs;
        _oDataNet.TM1AplicationDelete(blobObj);
      }
      else
      {
        IntPtr pool = IntPtr.Zero;
        try
        {
          pool = TM1ValPoolCreate();
          IntPtr blobObj = TM1ObjectListHandleByNameGet(pool, hServer, TM1ServerBlobs(), Name);

          // A blob that is missing or returns an error handle is skipped, so deleting an absent
          // blob does nothing.
          if (blobObj != System.IntPtr.Zero && TM1IsError(blobObj) == false)
            TM1ObjectDelete(pool, blobObj);
        }
        finally
        {
          TM1ValPoolDestroy(pool);
        }
      }
    }

    public IntPtr TM1BlobCreate(string Name)
    {
      if (_use_OData == true)
      {
        ESObjects.ESApplicationDefn blobObj = new ESObjects.ESApplicationDefn();
        blobObj.Name = Name;
        blobObj.ApplicationTypeEnum = ESObjects.ESApplicationType.Blobs;
        _oDataNet.TM1AplicationCreate(blobObj);
        // The OData path never yields a native handle, so callers get IntPtr.Zero.
        return IntPtr.Zero;
      }
      else
      {
        IntPtr pool = TM1ValPoolCreate();
        IntPtr returnValue = IntPtr.Zero;
        try
        {
          IntPtr nameVal = TM1ValString(Name);
          returnValue = _dllTM1BlobCreate(pool, hServer, nameVal);
          if (TM1IsError(returnValue))
            throw new Exception("Unable to create blob.  [" + Name + "] - " + TM1ValErrorString(returnValue));
        }
        catch (Exception ex)
        {
          throw new Exception("Unable to create blob.  [" + ex.Message + "]", ex.InnerException);
        }

        return returnValue;
      }
    }
    public byte[] TM1BlobContentGet(string blobName, int bufferSize = 8192)
    {
      if (_use_OData )
      {
        ESObjects.ESApplicationDefn blobObj = _oDataNet.TM1ApplicationDefnGet(blobName, "Blobs", true);
        if (string.IsNullOrEmpty(blobObj.Data) == false)
          return Convert.FromBase64String(blobObj.Data);
        return null;
      }
      else
      {
        IntPtr pool = System.IntPtr.Zero;
        IntPtr blobObj = System.IntPtr.Zero;
        IntPtr blobHnd = System.IntPtr.Zero;
        byte[] buffer = new byte[bufferSize];
        byte[] returnBuffer = null;

        pool = TM1ValPoolCreate();
        blobObj = TM1ObjectListHandleByNameGet(pool, hServer, TM1ServerBlobs(), blobName);

        if (blobObj != System.IntPtr.Zero)
        {
          blobHnd = TM1BlobOpen(pool, blobObj);
          if (blobHnd != System.IntPtr.Zero)
          {
            IntPtr sizeVal = TM1ObjectPropertyGet(pool, blobObj, TM1BlobSize());
            int blobSize = TM1ValIndexGet(sizeVal);
            int readSize = 0; // Amount to be read from blob.
            int loopSum = 0; // Total read from blob.
            int count = 0; // Actual read from blob on _dllTM1BlobGet method.
            int offset = 0; // Starting position on the returnbuffer where data copied from buffer.
            // The result is sized from the size property the server reports for the blob. If no
            // handle is found or the blob cannot be opened, null is returned instead.
            returnBuffer = new byte[blobSize];

            // loopSum grows by a full buffer each pass, not by the bytes actually read, so the
            // loop runs ceil(blobSize / bufferSize) times. For example, 20000 bytes with 8192 per
            // read takes three reads, and the last copies only the count returned.
            while (loopSum < blobSize) //Loop a while loop to read all blob content by small pieces.
            {
              readSize = bufferSize;
              loopSum += readSize;
              count = TM1BlobGet(hConnectUser, blobObj, offset, readSize, buffer);
              Buffer.BlockCopy(buffer, 0, returnBuffer, offset, count);
              offset += count;
            }
            TM1BlobClose(pool, blobObj);
          }
        }
        TM1ValPoolDestroy(pool);
        return returnBuffer;
      }
    }
    /// <summary>
    /// Writes blob contents to file
    /// </summary>
    /// <param name="blobName">blob name</param>
    /// <param name="bufferSize">buffer size read from blob</param>
    /// <param name="fileName">output file name</param>
    public void TM1BlobContentWriteToFile(string blobName, string fileName, int bufferSize = 8192)
    {
      byte[] buffer = TM1BlobContentGet(blobName, bufferSize);
      FileInfo fileInfo = new FileInfo(fileName);
      if (!fileInfo.Directory.Exists)
        fileInfo.Directory.Create();
      // Natively null means the blob is missing or could not be opened. Over OData an empty blob
      // comes back as null too, and is written as an empty file.
      if (buffer == null && !_use_OData)
        throw new Exception("Unable to read blob [" + blobName + "].");
      File.WriteAllBytes(fileName, buffer ?? new byte[0]);
    }
    #endregion

    #region TM1 Chore Methods
    protected IntPtr TM1ChoreCreateEmpty(IntPtr hPool, String sChoreName)
    {
      IntPtr result = System.IntPtr.Zero;

      try
      {
        result = _dllTM1ChoreCreateEmpty(hPool, hServer, TM1ValString(sChoreName));
      }
      catch (Exception ex)
      {
        throw new Exception("Unable to create empty chore.  [" + ex.Message + "]", ex.InnerException);
      }
      return result;
    }
    public void TM1ChoreExecute(string ChoreName)
    {
      ChoreExecute(ChoreName, null);
    }
    public void TM1ChoreExecuteBackground(string Email, string ChoreName)
    {
      ChoreExecute(ChoreName, null);
    }
    protected void TM1ChoreExecute(
        String ChoreName,
        EmailInfo emailInfo)
    {
      ChoreExecute(ChoreName, emailInfo);
    }
    private void ChoreExecute(String sChoreName, EmailInfo emailInfo)
    {
      IntPtr pool = IntPtr.Zero;
      IntPtr hBlob = IntPtr.Zero;
      IntPtr returnVal = IntPtr.Zero;

      // The "%Name%" placeholders are replaced in place, so the caller's EmailInfo is changed.
      // Default subjects are only filled in when the caller left them empty.
      if (emailInfo != null)
      {
        if (emailInfo.NotifyOnSuccess)
        {
          if (!string.IsNullOrEmpty(emailInfo.SuccessSubject))
            emailInfo.SuccessSubject = emailInfo.SuccessSubject.Replace("%Name%", sChoreName);
          else
            emailInfo.SuccessSubject = "Chore [" + sChoreName + "] executed successfully.";

          if (!string.IsNullOrEmpty(emailInfo.SuccessBody))
            emailInfo.SuccessBody = emailInfo.SuccessBody.Replace("%Name%", sChoreName);
        }

        if (emailInfo.NotifyOnFailure)
        {
          if (!string.IsNullOrEmpty(emailInfo.ErrorSubject))
            emailInfo.ErrorSubject = emailInfo.ErrorSubject.Replace("%Name%", sChoreName);
          else
            emailInfo.ErrorSubject = "Error occured while executing chore [" + sChoreName + "]";

          if (!string.IsNullOrEmpty(emailInfo.ErrorBody))
            emailInfo.ErrorBody = emailInfo.ErrorBody.Replace("%Name%", sChoreName);
        }
      }
      try
      {
        pool = TM1ValPoolCreate();

        IntPtr hChore = TM1ObjectListHandleByNameGet(pool, hServer, TM1ServerChores(), sChoreName);

        if (hChore == IntPtr.Zero)
          throw new Exception("Chore [" + sChoreName + "] was not found or could not be accessed.");

        if (TM1IsError(hChore))
          throw new Exception("Error occurred while accessing chore [" + sChoreName + "]. " + TM1ValErrorString(hChore));

        returnVal = _dllTM1ChoreExecute(pool, hChore);

        // Only a false result from the native execute triggers the error email. The success
        // settings prepared above are not sent from this method.
        if (!TM1ValBoolGet(returnVal))
        {
          if (emailInfo != null)
            emailInfo.SendErrorEmail();
        }
      }
      finally
      {
        TM1ValPoolDestroy(pool);
      }
    }

    protected ESObjects.ESList TM1ProcessChores(string processName, bool useLabels)
    {
      ESObjects.ESList chores = new ESObjects.ESList();

      {
        IntPtr pool;
        IntPtr result = System.IntPtr.Zero;
        IntPtr choreObj = System.IntPtr.Zero;
        String value = "";


        pool = TM1ValPoolCreate();
        result = TM1ObjectListHandleByNameGet(pool, hServer, TM1ServerProcesses(), processName);
        if (result == System.IntPtr.Zero || TM1IsError(result))
          throw new Exception("Process [" + processName + "] was not found or could not be accessed.");

        // The count and each handle below are both taken from the process's chore list.
        int count = TM1ObjectListCountGet(pool, result, TM1ServerChores());
        for (int i = 0; i < count; i++)
        {
          // Native object lists are 1-based, hence i + 1.
          choreObj = TM1ObjectListHandleByIndexGet(pool, result, TM1ServerChores(), i + 1);
          if (choreObj == System.IntPtr.Zero || TM1IsError(choreObj))
            throw new Exception("Chore [" + value + "] for process [" + processName + "] was not found or could not be accessed.");

          value = TM1ObjectNameGet(pool, choreObj);
          ESObjects.ESListItem chore = new ESObjects.ESListItem();
          chore.Name = value;
          chores.Items.Add(chore);
        }
      }

      return chores;

    }
    public ESObjects.ESList TM1ServerChores(bool IncludeControlObjects)
    {
      IntPtr pool = IntPtr.Zero;
      try
      {
        // A value pool is only created and destroyed on the native path. On the OData path
        // IntPtr.Zero is passed through and never used.
        if (_use_OData == false)
          pool = TM1ValPoolCreate();

        return TM1Chores(pool, IncludeControlObjects);
      }
      finally
      {
        if (_use_OData == false)
          TM1ValPoolDestroy(pool);
      }
    }
    protected ESObjects.ESList TM1Chores(IntPtr hWorkPool, bool IncludeControlObjects)
    {
      if (_use_OData)
        return _oDataNet.TM1ServerChores(IncludeControlObjects);

      ESObjects.ESList chores = new ESObjects.ESList();
      chores.Type = ESObjects.ESListType.NameSpace;
      chores.Items = new List<ESObjects.ESListItem>();

      IntPtr hChore;
      int objCount = TM1ObjectListCountGet(hWorkPool, hServer, TM1ServerChores());

      for (int i = 0; i < objCount; i++)
      {
        hChore = TM1ObjectListHandleByIndexGet(hWorkPool, hServer, TM1ServerChores(), i + 1);

        if (hChore == IntPtr.Zero || TM1IsError(hChore))
          continue;

        string chore = TM1ObjectNameGet(hWorkPool, hChore);
        // Names starting with "}" mark control objects and are left out unless requested.
        if (!IncludeControlObjects && chore.StartsWith("}"))
          continue;

        ESObjects.ESListItem item = new ESObjects.ESListItem();
        item.Name = chore;
        item.ID = chore;
        chores.Items.Add(item);
      }

      return chores;

    }
    public ESObjects.ESChoreDefn TM1ChoreDefnGet(string ChoreName)
    {
      IntPtr hPool = IntPtr.Zero;
      try
      {
        if (_use_OData == false)
          hPool = TM1ValPoolCreate();

        return TM1ChoreDefnGet(hPool, ChoreName);

      }
      finally
      {
        if (_use_OData == false)
          TM1ValPoolDestroy(hPool);
      }
    }

    protected ESObjects.ESChoreDefn TM1ChoreDefnGet(IntPtr hWorkPool, string choreName)
    {
      if (_use_OData == true)
        return _oDataNet.TM1ChoreDefnGet(choreName);

      ESObjects.ESChoreDefn choreDefn = null;

      IntPtr hChore = IntPtr.Zero;
      String value = "";
      int days = 0;
      int hours = 0;
      int mins = 0;
      int secs = 0;
      Boolean active = false;

      hChore = TM1ObjectListHandleByNameGet(hWorkPool, this.hServer, TM1ServerChores(), choreName);

      if (hChore != IntPtr.Zero && !TM1IsError(hChore))
      {
        choreDefn = new ESObjects.ESChoreDefn();
        choreDefn.Processes = new List<ESObjects.ESChoreProcess>();

        IntPtr startObj = TM1ObjectPropertyGet(hWorkPool, hChore, TM1ChoreStartTime());
        value = TM1ValStringGet(startObj);
        try
        {
          // The native start time is a compact timestamp; dashes, "T" and colons are inserted to
          // form an ISO 8601 UTC string. The positions count the characters already inserted, so a
          // 14-character value becomes 20 characters with the trailing "Z". A shorter value throws
          // and StartTime is left unset.
          value = value.Insert(4, "-");
          value = value.Insert(7, "-");
          value = value.Insert(10, "T");
          value = value.Insert(13, ":");
          value = value.Insert(16, ":");
          value += "Z";
          choreDefn.StartTime = value;
        }
        catch { }

        IntPtr frequencyObj = TM1ObjectPropertyGet(hWorkPool, hChore, TM1ChoreFrequency());
        String freqString = TM1ValStringGet(frequencyObj);

        if (!string.IsNullOrEmpty(freqString))
        {
          try
          {
            // The frequency string is read as three day digits followed by two digits each for
            // hours, minutes and seconds. A value shorter than nine characters throws, and the
            // catch below leaves Frequency unset and the counts at zero.
            string numberString = freqString.Substring(0, 3);
            // Only one leading zero is stripped, so "005" becomes "05" before parsing. After
            // parsing, the day text is rebuilt from the number, so the ISO duration carries no
            // leading zeros on days.
            if (numberString.StartsWith("0"))
              numberString = numberString.Remove(0, 1);
            short number = Convert.ToInt16(numberString);
            days = number;
            numberString = days.ToString();

            string hoursString = freqString.Substring(3, 2);
            number = Convert.ToInt16(hoursString);
            hours = number;
            string minutesString = freqString.Substring(5, 2);
            number = Convert.ToInt16(minutesString);
            mins = number;
            string secondsString = freqString.Substring(7, 2);
            number = Convert.ToInt16(secondsString);
            secs = number;
            // Hours, minutes and seconds keep their two-digit text, so "001020304" becomes
            // "P1DT02H03M04S".
            choreDefn.Frequency = string.Format("P{0}DT{1}H{2}M{3}S", numberString, hoursString, minutesString, secondsString);
          }
          catch
          {
          }
        }
        IntPtr activeObj = TM1ObjectPropertyGet(hWorkPool, hChore, TM1ChoreActive());
        active = TM1ValBoolGet(activeObj);

        IntPtr stepsObj = TM1ObjectPropertyGet(hWorkPool, hChore, TM1ChoreSteps());

        int numSteps = TM1ValArrayMaxSize(stepsObj);
        for (int i = 0; i < numSteps; i++)
        {
          // Each step is a native array whose second slot holds the process name and whose third
          // slot holds the parameter array.
          IntPtr stepElem = TM1ValArrayGet(stepsObj, i + 1 /* TM1 arrays use 1-based indexing */);
          ESObjects.ESChoreProcess proc = new ESObjects.ESChoreProcess();
          proc.Parameters = new List<ESObjects.ESChoreProcessParam>();
          proc.Name = TM1ValStringGet(TM1ValArrayGet(stepElem, 2 /* TM1 arrays use 1-based indexing */));
          choreDefn.Processes.Add(proc);

          IntPtr paramsVal = TM1ValArrayGet(stepElem, 3 /* TM1 arrays use 1-based indexing */);

          for (int j = 0; j < TM1ValArrayMaxSize(paramsVal); j++)
          {
            string parVal = "";
            ESObjects.ChoreParamType paramType = ESObjects.ChoreParamType.String;
            IntPtr paramVal = TM1ValArrayGet(paramsVal, j + 1 /* TM1 arrays use 1-based indexing */);
            if (TM1ValType(paramVal) == TM1ValTypeReal())
            {
              parVal = TM1ValRealGet(paramVal).ToString();
              paramType = ESObjects.ChoreParamType.Numeric;
            }
            else
              parVal = TM1ValStringGet(paramVal);
            ESObjects.ESChoreProcessParam beginParam = new ESObjects.ESChoreProcessParam();
            beginParam.Value = parVal;
            // Order is 1-based to match the position of the parameter in the native step array.
            beginParam.Order = j + 1;
            beginParam.Type = paramType;
            proc.Parameters.Add(beginParam);
          }
        }
        choreDefn.Name = choreName;
        choreDefn.Days = days;
        choreDefn.Hours = hours;
        choreDefn.Minutes = mins;
        choreDefn.Seconds = secs;
        choreDefn.Active = active;

      }
      return choreDefn;
    }
    #endregion

  }
}
