// Stand-in for the TM1 server's REST API: the application folders under Contents('Applications') and the blob
// store Contents('Blobs') (which starts empty): a folder's entries, creating folders, references, links and
// documents, changing and deleting entries, a document's content. Folders answer up to four levels below the root.
// An entry's ID is its name with the extension of its kind (Sales.cube); private entries are not listed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TM1RestServer
{
    public partial class RestServer
    {
        private const string F0 = "Contents()", F1 = F0 + "/Contents()", F2 = F1 + "/Contents()", F3 = F2 + "/Contents()", F4 = F3 + "/Contents()";

        /// <summary>
        /// Each kind of entry (the Type in the model) with its REST type and the extension of its ID.
        /// </summary>
        private static readonly Dictionary<string, (string ODataType, string Extension)> EntryKinds = new Dictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase)
        {
            ["Folder"] = ("Folder", ""),
            ["Cube"] = ("CubeReference", ".cube"),
            ["Dimension"] = ("DimensionReference", ".dimension"),
            ["View"] = ("ViewReference", ".view"),
            ["Subset"] = ("SubsetReference", ".subset"),
            ["Process"] = ("ProcessReference", ".pro"),
            ["Chore"] = ("ChoreReference", ".chore"),
            ["Link"] = ("Link", ".extr"),
            ["Document"] = ("Document", ".blob")
        };

        private readonly List<AppEntry> _blobs = new List<AppEntry>();

        private static string EntryId(AppEntry e) => e.Name + EntryKinds[e.Type].Extension;

        /// <summary>
        /// An entry as the REST API writes it; an expanded reference (tm1.CubeReference/Cube) adds the object it
        /// names, e.g. "View": {"Name": "Q1", "Cube": {"Name": "Sales"}}.
        /// </summary>
        private static JObject EntryJson(AppEntry e, QueryOptions o)
        {
            var kind = EntryKinds[e.Type];
            var json = new JObject { ["@odata.type"] = "#ibm.tm1.api.v1." + kind.ODataType, ["ID"] = EntryId(e), ["Name"] = e.Name };
            if (e.Type == "Link")
                json["URL"] = e.URL;
            if (e.Reference != null && o.Expand.ContainsKey("tm1." + kind.ODataType + "/" + e.Type))
            {
                JObject target = null;
                string parent = null;
                foreach (Match m in Regex.Matches(e.Reference, @"(\w+)\('((?:[^']|'')*)'\)"))
                {
                    var next = new JObject { ["Name"] = m.Groups[2].Value.Replace("''", "'") };
                    if (target != null)
                        next[parent] = target;
                    target = next;
                    parent = m.Groups[1].Value == "Hierarchies" ? "Hierarchy" : m.Groups[1].Value.TrimEnd('s');
                }
                json[e.Type] = target;
            }
            return json;
        }

        /// <summary>
        /// The entries of the folder the first count keys name: the root content, then folder IDs.
        /// </summary>
        private List<AppEntry> Folder(Request r, int count)
        {
            var entries = Model.Same(r[0], "Applications") ? Model.Applications : Model.Same(r[0], "Blobs") ? _blobs
                : throw new RestException(404, "Content '" + r[0] + "' not found");
            for (int i = 1; i < count; i++)
            {
                var folder = Entry(entries, r[i]);
                if (folder.Type != "Folder")
                    throw new RestException(404, "Folder '" + r[i] + "' not found");
                entries = folder.Contents;
            }
            return entries;
        }

        private static AppEntry Entry(List<AppEntry> entries, string id)
        {
            return entries.FirstOrDefault(e => !e.Private && Model.Same(EntryId(e), id)) ?? throw new RestException(404, "Entry '" + id + "' not found");
        }

        /// <summary>
        /// The entry the keys end with.
        /// </summary>
        private AppEntry Entry(Request r) => Entry(Folder(r, r.Keys.Count - 1), r[r.Keys.Count - 1]);

        /// <summary>
        /// A reference's bind, e.g. Cubes('Sales')/Views('Q1'), whose first object must exist.
        /// </summary>
        private string CheckReference(string bind)
        {
            var m = Regex.Match(bind ?? "", @"^(\w+)\('((?:[^']|'')*)'\)");
            string set = m.Groups[1].Value, name = m.Groups[2].Value.Replace("''", "'");
            IEnumerable<INamed> objects = set == "Cubes" ? Model.Cubes : set == "Dimensions" ? Model.Dimensions : set == "Processes" ? Model.Processes
                : set == "Chores" ? (IEnumerable<INamed>)Model.Chores : null;
            if (objects == null || Model.Find(objects, name) == null)
                throw new RestException(404, "Object '" + bind + "' not found");
            return bind;
        }

        [Route("GET", F0 + "/Contents"), Route("GET", F1 + "/Contents"), Route("GET", F2 + "/Contents"), Route("GET", F3 + "/Contents")]
        private JToken GetEntries(Request r) => List(r.Options, Folder(r, r.Keys.Count).Where(e => !e.Private).Select(e => EntryJson(e, r.Options)));

        /// <summary>
        /// Body {"@odata.type": "#ibm.tm1.api.v1.Folder|Document|Link|CubeReference|...", "Name", "URL" (a link),
        /// "Cube@odata.bind": "Cubes('c')" (a reference)}.
        /// </summary>
        [Route("POST", F0 + "/Contents"), Route("POST", F1 + "/Contents"), Route("POST", F2 + "/Contents"), Route("POST", F3 + "/Contents")]
        private JToken CreateEntry(Request r)
        {
            var entries = Folder(r, r.Keys.Count);
            string odataType = ((string)r.Body["@odata.type"] ?? "").Split('.').Last();
            string type = EntryKinds.FirstOrDefault(k => k.Value.ODataType == odataType).Key ?? throw new RestException(400, "Unknown entry type '" + odataType + "'");
            var entry = new AppEntry { Name = Required(r, "Name"), Type = type, URL = r.BodyString("URL"), Document = type == "Document" ? "" : null };
            if (entries.Any(e => Model.Same(EntryId(e), EntryId(entry))))
                throw new RestException(400, "Entry '" + EntryId(entry) + "' already exists");
            if (odataType.EndsWith("Reference"))
                entry.Reference = CheckReference(Required(r, type + "@odata.bind"));
            entries.Add(entry);
            r.Status = 201;
            return EntryJson(entry, r.Options);
        }

        /// <summary>
        /// Body {"URL"} for a link, {"Cube@odata.bind": ...} for a reference.
        /// </summary>
        [Route("PATCH", F1), Route("PATCH", F2), Route("PATCH", F3), Route("PATCH", F4)]
        private JToken PatchEntry(Request r)
        {
            var entry = Entry(r);
            entry.URL = r.BodyString("URL") ?? entry.URL;
            if (r.BodyString(entry.Type + "@odata.bind") != null)
                entry.Reference = CheckReference(r.BodyString(entry.Type + "@odata.bind"));
            return null;
        }

        /// <summary>
        /// Deletes an entry; a folder goes with everything in it.
        /// </summary>
        [Route("DELETE", F1), Route("DELETE", F2), Route("DELETE", F3), Route("DELETE", F4)]
        private JToken DeleteEntry(Request r)
        {
            Folder(r, r.Keys.Count - 1).Remove(Entry(r));
            return null;
        }

        /// <summary>
        /// A document's content, answered as it is (not as JSON).
        /// </summary>
        [Route("GET", F1 + "/Content"), Route("GET", F1 + "/Document/Content"), Route("GET", F2 + "/Document/Content"), Route("GET", F3 + "/Document/Content"), Route("GET", F4 + "/Document/Content")]
        private JToken GetDocument(Request r)
        {
            var entry = Entry(r);
            if (entry.Type != "Document")
                throw new RestException(404, "Entry '" + EntryId(entry) + "' is not a document");
            return new JRaw(entry.Document ?? "");
        }

        /// <summary>
        /// Replaces a document's content with the request body.
        /// </summary>
        [Route("PUT", F1 + "/Content"), Route("PUT", F1 + "/Document/Content"), Route("PUT", F2 + "/Document/Content"), Route("PUT", F3 + "/Document/Content"), Route("PUT", F4 + "/Document/Content")]
        private JToken PutDocument(Request r)
        {
            var entry = Entry(r);
            if (entry.Type != "Document")
                throw new RestException(404, "Entry '" + EntryId(entry) + "' is not a document");
            entry.Document = r.Body == null ? "" : r.Body.Type == JTokenType.String ? (string)r.Body : r.Body.ToString(Formatting.None);
            return null;
        }
    }
}
