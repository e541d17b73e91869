#region Namespaces

using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using ESObjects;

#endregion

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        #region API Wrappers

        /// <summary>
        /// This function gets a definition for an application.
        /// </summary>
        /// <returns>An application object. Some attributes will only have values for certain application types</returns>
        protected ESApplicationDefn TM1ApplicationDefnGet(nint hWorkPool, string sAppName, string sFolderPath, Boolean IncludeContent)
        {
            // Leading and trailing slashes are dropped so that "/Applications/Plans/" and
            // "Applications/Plans" yield the same folder list.
            if (!String.IsNullOrEmpty(sFolderPath))
                sFolderPath = sFolderPath.Trim('/');

            // for ODATA, we just use our own routine
            if (_use_OData)
                return _oDataNet.TM1ApplicationDefnGet(sAppName, sFolderPath, IncludeContent);

            // Get a pointer to the folder under which we'll start our search
            // We could get a pointer to THE folder (/Applications) but just in
            // case that code changes or this wants to be used from another folder
            // path, let's do it this way.
            if (!String.IsNullOrEmpty(sFolderPath) && sFolderPath.ToLower().StartsWith("applications/"))
                sFolderPath = sFolderPath.Substring(13);

            // A bare "applications" path means the root itself, so it becomes empty and the walk
            // below is skipped.
            if (!String.IsNullOrEmpty(sFolderPath))
            {
                if (sFolderPath.ToLower() == "applications")
                    sFolderPath = "";
            }

            ESApplicationDefn esApp = new ESApplicationDefn();

            nint hFolder = IntPtr.Zero;
            nint hEntry = IntPtr.Zero;
            nint hValEntry = IntPtr.Zero;
            nint hPropRef = IntPtr.Zero;
            nint hSysName = IntPtr.Zero; // handle for the System name

            nint hBlob = IntPtr.Zero;
            nint hProp = IntPtr.Zero;

            int iAppType = 0;

            String sID = "";
            int iSize = 0;
            string creationDate = "";
            string modDate = "";
            string sData = "";
            ESApplicationType esAppType = 0;

            // The finally block always destroys hWorkPool, so the caller's pool and every handle
            // taken from it are unusable after this returns.
            try
            {
                // Convert App Name into Handle
                hValEntry = TM1ValString(hWorkPool, sAppName);

                // Traverse folders to get to proper one
                string[] aFolders = (sFolderPath ?? "").Split('/');

                // Get our server folder + dil pointer to entry prop
                // And we need to find this guy -- it's list of folders on this server
                nint hPropServerFolder = TM1ObjectPropertyGet(hWorkPool, hServer, TM1ServerFolder());
                // If the path is empty, hFolder stays on the server folder and the search runs
                // over its entries.
                hFolder = hPropServerFolder;

                foreach (string folderName in aFolders)
                {
                    // Empty segments come from doubled slashes, or from splitting an empty path,
                    // which gives one empty string.
                    if (String.IsNullOrEmpty(folderName))
                    {
                        continue; // Probably just a pounetuation issue, on the front or back of the path (/Applications/....)
                    }

                    // Every lookup searches hPropServerFolder, which moves down only when a match
                    // is a folder. A missing segment leaves hFolder at zero or an error, so the
                    // search below finds nothing and an empty definition is returned.
                    hFolder = TM1ObjectListHandleByNameGet(hWorkPool, hPropServerFolder, TM1FolderEntries(), folderName);
                    if (hFolder != IntPtr.Zero && !TM1IsError(hFolder))
                    {
                        // A name that matches a non-folder entry does not descend. Later segments
                        // are still looked up in the last real folder.
                        if (TM1EntryType(hWorkPool, hFolder) == TM1EntryTypeFolder())
                            hPropServerFolder = hFolder;
                    }
                }

                // Now, search through this folder for our application
                if (hFolder != IntPtr.Zero && !TM1IsError(hFolder))
                {
                    int iCount = TM1ObjectListCountGet(hWorkPool, hFolder, TM1FolderEntries());

                    // The list index is 1-based, so the loop runs from 1 to iCount inclusive.
                    for (int i = 1; i <= iCount; i++)
                    {
                        hEntry = TM1ObjectListHandleByIndexGet(hWorkPool, hFolder, TM1FolderEntries(), i);

                        if (hEntry != IntPtr.Zero && !TM1IsError(hEntry))
                        {
                            // we have a valid entry -- determine the name and whether the name
                            // matches the app name being passed in
                            iAppType = TM1EntryType(hWorkPool, hEntry);
                            string sThisEntryName = TM1ObjectNameGet(hWorkPool, hEntry);

                            if (!String.IsNullOrEmpty(sThisEntryName))
                            {
                                // Matching ignores case and also accepts the name without its
                                // extension, so "Budget" finds "Budget.xlsx". The first match in
                                // folder order wins.
                                if (sThisEntryName.ToLower().Equals(sAppName.ToLower()) || Path.GetFileNameWithoutExtension(sThisEntryName).ToLower().Equals(sAppName.ToLower()))
                                {
                                    // We have our Entry, now get some basic/common info on it
                                    hPropRef = TM1ObjectPropertyGet(hWorkPool, hEntry, TM1EntryReference());

                                    String sEntryRef = TM1ValStringGet(hPropRef);

                                    // Now, based on type, see if we can access anything else
                                    if (iAppType == TM1EntryTypeBlob())
                                    {
                                        esAppType = ESApplicationType.Blob;
                                        // A blob entry's reference is a system URL. Its handle's
                                        // name is the key used to find the blob in the server's
                                        // blob list.
                                        hSysName = TM1SystemURLHandleGet(hWorkPool, sEntryRef);
                                        String sSysName = TM1ObjectNameGet(hWorkPool, hSysName);

                                        esApp.SystemName = sSysName;

                                        // Get Blob Object
                                        hBlob = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerBlobs(), sSysName);

                                        if (hBlob != IntPtr.Zero && !TM1IsError(hBlob))
                                        {
                                            // we have a valid blob - we can now get some other info
                                            hValEntry = TM1BlobOpen(hWorkPool, hBlob);

                                            // The blob is read only if it opens. Otherwise size
                                            // and content stay at zero and empty.
                                            if (hValEntry != IntPtr.Zero && !TM1IsError(hValEntry))
                                            {
                                                hProp = TM1ObjectPropertyGet(hWorkPool, hBlob, TM1BlobSize());

                                                int iBytes = TM1ValIndexGet(hProp);

                                                iSize = iBytes;

                                                if (IncludeContent)
                                                {
                                                    // iTotal advances a full 1024 per pass while
                                                    // iDestLoc advances by the bytes actually written.
                                                    // For a 2500-byte blob this gives three passes:
                                                    // iTotal goes 1024, 2048, 3072 and the loop stops.
                                                    int iTotal = 0;
                                                    int iWritten = 0;
                                                    int iBufLen = 0;
                                                    int iDestLoc = 0;

                                                    byte[] buf = new byte[1024];
                                                    // line is sized to the reported blob size, so each
                                                    // copy must stay within iBytes. A short read leaves
                                                    // the trailing bytes zero.
                                                    byte[] line = new byte[iBytes];

                                                    while (iTotal < iBytes)
                                                    {
                                                        iBufLen = 1024;
                                                        iTotal += iBufLen;
                                                        iWritten = TM1BlobGet(hConnectUser, hBlob, iDestLoc, iBufLen, buf);

                                                        //get bytes from source array (buf) into destination array (line)
                                                        System.Buffer.BlockCopy(buf, 0, line, iDestLoc, iWritten);

                                                        //shift destination array location for the next packet
                                                        iDestLoc += iWritten;
                                                    }

                                                    // The content is returned as Base64 text. 3 bytes
                                                    // become 4 characters, so a 3000-byte blob gives
                                                    // 4000 characters.
                                                    sData = System.Convert.ToBase64String(line); // save base64 encoding of data into string
                                                }

                                                TM1BlobClose(hWorkPool, hBlob);
                                            }
                                        }
                                    }
                                    else if (iAppType == TM1EntryTypeExternal())
                                    {
                                        if (!String.IsNullOrEmpty(sEntryRef))
                                        {
                                            sID = sEntryRef; // save our path in ID
                                            // Only http and https references count as web links.
                                            // Any other reference, including a UNC or drive path,
                                            // is treated as a file on the machine running this
                                            // code.
                                            if (!sID.ToLower().StartsWith("http://") && !sID.ToLower().StartsWith("https://"))
                                            {
                                                esAppType = ESApplicationType.Document;
                                                // We have a link, now get info about the file
                                                try
                                                {
                                                    // The file is read from this process's file system
                                                    // with its permissions, not from the server.
                                                    FileInfo fi = new FileInfo(sEntryRef);

                                                    // A missing file leaves size, dates and content
                                                    // empty, and the entry is still returned as a
                                                    // Document.
                                                    if (fi.Exists)
                                                    {
                                                        // do all the gets
                                                        iSize = (Int32)fi.Length;
                                                        creationDate = fi.CreationTime.ToString();
                                                        // Modified is filled from the last write time.
                                                        modDate = fi.LastWriteTime.ToString();

                                                        // If IncludeContent, then get the data
                                                        if (IncludeContent)
                                                        {
                                                            FileStream fs = null;
                                                            try
                                                            {
                                                                fs = System.IO.File.OpenRead(sEntryRef);
                                                                int size = (int)fs.Length;
                                                                byte[] line = new byte[size];

                                                                int numRead;
                                                                int curPos = 0;
                                                                // Read may return fewer bytes than asked, so it
                                                                // loops until it returns 0. The offset and remaining
                                                                // count keep each read inside the buffer.
                                                                while ((numRead = fs.Read(line, curPos, size - curPos)) > 0)
                                                                {
                                                                    // read more...
                                                                    curPos += numRead;
                                                                }

                                                                sData = System.Convert.ToBase64String(line); // save base64 encoding of data into string

                                                            }
                                                            finally
                                                            {
                                                                if (fs != null)
                                                                {
                                                                    fs.Flush();
                                                                    fs.Close();
                                                                    fs.Dispose();
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    // this is OK, just means the file doesn't exist
                                                }
                                            }
                                            else
                                            {
                                                esAppType = ESApplicationType.URL;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // we have some sort of other object type --- just store the reference
                                        sID = sEntryRef;

                                        // An entry type not in this list keeps esAppType at 0, and
                                        // its ApplicationType name is whatever enum member has
                                        // value 0.
                                        if (iAppType == TM1EntryTypeChore())
                                            esAppType = ESApplicationType.Chore;
                                        else if (iAppType == TM1EntryTypeCube())
                                            esAppType = ESApplicationType.Cube;
                                        else if (iAppType == TM1EntryTypeDimension())
                                            esAppType = ESApplicationType.Dimension;
                                        else if (iAppType == TM1EntryTypeFolder())
                                            esAppType = ESApplicationType.Folder;
                                        else if (iAppType == TM1EntryTypeFolderReference())
                                            esAppType = ESApplicationType.Link;
                                        else if (iAppType == TM1EntryTypeProcess())
                                            esAppType = ESApplicationType.Process;
                                        else if (iAppType == TM1EntryTypeSubset())
                                            esAppType = ESApplicationType.Subset;
                                        else if (iAppType == TM1EntryTypeView())
                                            esAppType = ESApplicationType.View;
                                    }

                                    // We'll set some overall/general info and leave so
                                    // we don't have to loop any more
                                    esApp.Name = sAppName;
                                    // ID holds the name as stored on the server, extension
                                    // included, while Name echoes the caller's text.
                                    esApp.ID = sThisEntryName;
                                    esApp.Reference = sID;
                                    esApp.FileSize = iSize;
                                    esApp.Created = creationDate;
                                    esApp.Modified = modDate;
                                    esApp.ApplicationTypeEnum = esAppType;
                                    esApp.ApplicationType = Enum.GetName(typeof(ESApplicationType), esAppType);
                                    esApp.Data = sData;

                                    if ((esAppType == ESApplicationType.View || esAppType == ESApplicationType.Subset) )
                                    {
                                            // Try and build the URL - should be TM1://<server>/<Application Path>/<Cube>/<Subset|View>
                                            // Reference is of form:   "TM1://server/path/cube/type"
                                            if (!String.IsNullOrEmpty(sID))
                                                if (sID.StartsWith("TM1://"))
                                                {
                                                    String[] sVals = sID.Split('/');
                                                    if (sVals.Length > 2)
                                                        esApp.URL = String.Format("{0}/{1}", sVals[sVals.Length - 2], sVals[sVals.Length - 1]);
                                                }
                                    }

                                    // The first match ends the search. Any other entries with the
                                    // same name are ignored.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // This second close runs for any valid blob handle, even one already closed above
                // or never opened.
                if (hBlob != IntPtr.Zero && !TM1IsError(hBlob))
                    TM1BlobClose(hWorkPool, hBlob);

                // The caller's pool is destroyed here even though this method did not create it.
                TM1ValPoolDestroy(hWorkPool);
            }

            return esApp;
        }

        #endregion
    }
}
