using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using ESObjects;
using Newtonsoft.Json.Linq;

namespace EvviTix.ES
{
    public partial class TM1ODataNet
    {
        /// <summary>
        /// The ESApplicationType of each REST type of application entry.
        /// </summary>
        private static readonly Dictionary<string, ESApplicationType> EntryTypes = new Dictionary<string, ESApplicationType>
        {
            ["Folder"] = ESApplicationType.Folder,
            ["CubeReference"] = ESApplicationType.Cube,
            ["DimensionReference"] = ESApplicationType.Dimension,
            ["ViewReference"] = ESApplicationType.View,
            ["SubsetReference"] = ESApplicationType.Subset,
            ["ProcessReference"] = ESApplicationType.Process,
            ["ChoreReference"] = ESApplicationType.Chore,
            ["Link"] = ESApplicationType.URL,
            ["Document"] = ESApplicationType.Blob
        };

        /// <summary>
        /// Expands the object each kind of reference names, with the cube of a view and the hierarchy and
        /// dimension of a subset.
        /// </summary>
        private const string ExpandReferences = "?$expand=tm1.CubeReference/Cube($select=Name),tm1.DimensionReference/Dimension($select=Name),"
            + "tm1.ProcessReference/Process($select=Name),tm1.ChoreReference/Chore($select=Name),tm1.ViewReference/View($select=Name;$expand=Cube($select=Name)),"
            + "tm1.SubsetReference/Subset($select=Name;$expand=Hierarchy($select=Name;$expand=Dimension($select=Name)))";

        /// <summary>
        /// Every entry under Applications; a folder has its entries as Children. ID is the entry's ID (Sales.cube),
        /// Name its name and TM1Path the path of its folder (Finance/Plans; empty at the top).
        /// </summary>
        public List<ESApplication> TM1ServerApplications()
        {
            return ApplicationEntries("Contents('Applications')", "");
        }

        private List<ESApplication> ApplicationEntries(string folder, string tm1Path)
        {
            List<ESApplication> entries = new List<ESApplication>();
            foreach (JToken entry in Get(folder + "/Contents")["value"])
            {
                ESApplication application = Application<ESApplication>(entry, tm1Path);
                if (application.ApplicationTypeEnum == ESApplicationType.Folder)
                    application.Children = ApplicationEntries(folder + "/Contents" + Key(application.ID), tm1Path.Length == 0 ? application.Name : tm1Path + "/" + application.Name);
                entries.Add(application);
            }
            return entries;
        }

        private static T Application<T>(JToken entry, string tm1Path) where T : ESApplication, new()
        {
            ESApplicationType type;
            EntryTypes.TryGetValue(((string)entry["@odata.type"] ?? "").Split('.').Last(), out type);
            return new T
            {
                ID = (string)entry["ID"],
                Name = (string)entry["Name"],
                TM1Path = tm1Path,
                URL = (string)entry["URL"],
                ApplicationTypeEnum = type,
                ApplicationType = type.ToString()
            };
        }

        /// <summary>
        /// The entry whose ID, else name, is appName in the folder folderPath names (such as
        /// Applications/Finance/Plans or Blobs); an empty definition when there is none. Reference is the object
        /// a reference names, as bound (Cubes('Sales')/Views('Q1')); with includeContent, Data is a document's
        /// content in Base64 and FileSize its length.
        /// </summary>
        public ESApplicationDefn TM1ApplicationDefnGet(string appName, string folderPath, bool includeContent)
        {
            List<string> segments = ContentSegments(folderPath);
            string folder = ContentPath(segments);
            JToken entry = FindEntry(folder, appName, ExpandReferences);
            if (entry == null)
                return new ESApplicationDefn();
            ESApplicationDefn defn = Application<ESApplicationDefn>(entry, string.Join("/", segments.Skip(1)));
            string property = defn.ApplicationTypeEnum.ToString();
            if (entry[property] is JObject target)
                defn.Reference = EntryBind(property, target);
            if (includeContent && defn.ApplicationTypeEnum == ESApplicationType.Blob)
            {
                byte[] content = DocumentContent("GET", folder, defn.ID, null);
                defn.FileSize = content.Length;
                defn.Data = Convert.ToBase64String(content);
            }
            return defn;
        }

        /// <summary>
        /// The path that binds the object an expanded reference names, e.g. Cubes('Sales')/Views('Q1') for
        /// {"Name": "Q1", "Cube": {"Name": "Sales"}}.
        /// </summary>
        private static string EntryBind(string property, JToken target)
        {
            string set = property == "Hierarchy" ? "Hierarchies" : property == "Process" ? "Processes" : property + "s";
            string parent = new[] { "Cube", "Hierarchy", "Dimension" }.FirstOrDefault(p => target[p] is JObject);
            return (parent == null ? "" : EntryBind(parent, target[parent]) + "/") + set + "('" + ((string)target["Name"]).Replace("'", "''") + "')";
        }

        /// <summary>
        /// Creates an application entry in the folder TM1Path names: a folder, a document (the Blob kinds, or any
        /// entry with Data; its content is Data in Base64), a reference to the object Reference binds (the cube,
        /// dimension, view, subset, process and chore kinds), or else a link to URL. The entry is named by Name,
        /// else by ID less its REST extension, else (a folder given by its path) by TM1Path's last folder.
        /// </summary>
        public void TM1AplicationCreate(ESApplicationDefn defn)
        {
            string folder = EntryFolder(defn, out string name);
            string kind = EntryKind(defn);
            JObject body = new JObject
            {
                ["@odata.type"] = "#ibm.tm1.api.v1." + kind,
                ["Name"] = Regex.Replace(name, @"\.(blob|extr|cube|dimension|view|subset|pro|chore)$", "", RegexOptions.IgnoreCase)
            };
            if (kind == "Link")
                body["URL"] = defn.URL;
            if (kind.EndsWith("Reference"))
                body[kind.Replace("Reference", "") + "@odata.bind"] = defn.Reference;
            JToken created = Post(folder + "/Contents", body);
            if (kind == "Document" && !string.IsNullOrEmpty(defn.Data))
                DocumentContent("PUT", folder, (string)created["ID"], Convert.FromBase64String(defn.Data));
        }

        /// <summary>
        /// Changes an existing entry: a document's content, a link's URL or the object of a reference.
        /// </summary>
        public void TM1AplicationPatch(ESApplicationDefn defn)
        {
            string folder = EntryFolder(defn, out string name);
            string kind = EntryKind(defn);
            string id = (string)FindEntry(folder, name, "")?["ID"] ?? name;
            if (kind == "Document")
                DocumentContent("PUT", folder, id, Convert.FromBase64String(defn.Data ?? ""));
            else if (kind == "Link")
                Patch(folder + "/Contents" + Key(id), new JObject { ["URL"] = defn.URL });
            else if (kind.EndsWith("Reference"))
                Patch(folder + "/Contents" + Key(id), new JObject { [kind.Replace("Reference", "") + "@odata.bind"] = defn.Reference });
        }

        /// <summary>
        /// Deletes the entry (ID, else name) of the folder TM1Path names, or, with neither, that folder itself.
        /// </summary>
        public void TM1AplicationDelete(ESApplicationDefn defn)
        {
            string folder = EntryFolder(defn, out string name);
            Delete(folder + "/Contents" + Key((string)FindEntry(folder, name, "")?["ID"] ?? name));
        }

        /// <summary>
        /// The REST type of entry a definition makes.
        /// </summary>
        private static string EntryKind(ESApplicationDefn defn)
        {
            string type = defn.ApplicationTypeEnum.ToString().Replace("TM1", "");
            if (new[] { "Cube", "Dimension", "View", "Subset", "Process", "Chore" }.Contains(type))
                return type + "Reference";
            if (type == "Folder" || type == "FolderExternal")
                return "Folder";
            return type.StartsWith("Blob") || type == "BinaryDocument" || !string.IsNullOrEmpty(defn.Data) ? "Document" : "Link";
        }

        /// <summary>
        /// The REST path of the folder of a definition's entry, and the entry's name or ID; a definition with
        /// neither names the last folder of its TM1Path. Blobs go to the blob store.
        /// </summary>
        private static string EntryFolder(ESApplicationDefn defn, out string name)
        {
            List<string> segments = ContentSegments(defn.ApplicationTypeEnum == ESApplicationType.Blobs ? "Blobs" : defn.TM1Path);
            name = !string.IsNullOrEmpty(defn.Name) ? defn.Name : defn.ID ?? "";
            if (name.Length == 0 && segments.Count > 1)
            {
                name = segments.Last();
                segments.RemoveAt(segments.Count - 1);
            }
            return ContentPath(segments);
        }

        /// <summary>
        /// A folder path's root content (Applications, unless the path starts with Applications or Blobs) and folders.
        /// </summary>
        private static List<string> ContentSegments(string folderPath)
        {
            List<string> segments = (folderPath ?? "").Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (segments.Count == 0 || !new[] { "Applications", "Blobs" }.Contains(segments[0], StringComparer.OrdinalIgnoreCase))
                segments.Insert(0, "Applications");
            return segments;
        }

        private static string ContentPath(List<string> segments)
        {
            return "Contents" + string.Join("/Contents", segments.Select(Key));
        }

        /// <summary>
        /// The entry of a folder whose ID, else name, is the name given; null when there is none.
        /// </summary>
        private JToken FindEntry(string folder, string name, string query)
        {
            JToken entries = Get(folder + "/Contents" + query)["value"];
            return entries.FirstOrDefault(e => string.Equals((string)e["ID"], name, StringComparison.OrdinalIgnoreCase))
                ?? entries.FirstOrDefault(e => string.Equals((string)e["Name"], name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads (GET) or replaces (PUT) a document's content, sent as it is rather than as JSON; returns what was
        /// read. A blob's content is under Contents('Blobs')/Contents('id')/Content.
        /// </summary>
        private byte[] DocumentContent(string method, string folder, string id, byte[] content)
        {
            string path = folder + "/Contents" + Key(id) + (folder.StartsWith("Contents('Blobs')", StringComparison.OrdinalIgnoreCase) ? "/Content" : "/Document/Content");
            HttpWebRequest request = CreateRequest(method, _connection.ODATAUrl.TrimEnd('/') + "/" + path);
            try
            {
                if (content != null)
                {
                    request.ContentType = "application/octet-stream";
                    request.ContentLength = content.Length;
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(content, 0, content.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (MemoryStream read = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(read);
                    return read.ToArray();
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                throw new ODataException((int)response.StatusCode, method + " " + path + ": " + response.StatusDescription);
            }
        }
    }
}
