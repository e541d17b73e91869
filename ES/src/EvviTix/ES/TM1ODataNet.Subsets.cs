using System.Linq;
using ESObjects;
using Newtonsoft.Json.Linq;

namespace EvviTix.ES
{
    public partial class TM1ODataNet
    {
        /// <summary>
        /// Dimensions('d')/Hierarchies('h')/Subsets('s'), or PrivateSubsets('s') for the user's own subset.
        /// </summary>
        private static string SubsetPath(string dimName, string hierarchyName, string subsetName, bool privateSubset)
        {
            return HierarchyPath(dimName, hierarchyName) + (privateSubset ? "/PrivateSubsets" : "/Subsets") + Key(subsetName);
        }

        /// <summary>
        /// An element as a body binds it: Dimensions('d')/Hierarchies('h')/Elements('e').
        /// </summary>
        private static string ElementBind(string dimName, string hierarchyName, string elementName)
        {
            string hierarchy = string.IsNullOrEmpty(hierarchyName) ? dimName : hierarchyName;
            return "Dimensions('" + dimName.Replace("'", "''") + "')/Hierarchies('" + hierarchy.Replace("'", "''") + "')/Elements('" + elementName.Replace("'", "''") + "')";
        }

        /// <summary>
        /// The content of a subset body: its alias, and its MDX (or Library) as Expression, else its Members
        /// as elements.
        /// </summary>
        private static JObject SubsetBody(ESSubsetDefn defn)
        {
            JObject body = new JObject();
            if (!string.IsNullOrEmpty(defn.Alias))
                body["Alias"] = defn.Alias;
            string mdx = defn.LibraryToMDX();
            if (!string.IsNullOrEmpty(mdx))
                body["Expression"] = mdx;
            else
                body["Elements@odata.bind"] = new JArray((defn.Members ?? new ESDimensionMemberList()).Select(m => ElementBind(defn.DimName, defn.HierarchyName, m)));
            return body;
        }

        /// <summary>
        /// The subset a definition names: Subset, else Name.
        /// </summary>
        private static string SubsetName(ESSubsetDefn defn)
        {
            return string.IsNullOrEmpty(defn.Subset) ? defn.Name : defn.Subset;
        }

        /// <summary>
        /// The public subsets of a hierarchy and, when asked for, then the user's private ones.
        /// </summary>
        public ESSubsetList TM1DimensionSubsets(string dimName, string hierarchyName, bool includePrivateSubsets)
        {
            ESSubsetList list = new ESSubsetList { Type = ESListType.Tree };
            foreach (string collection in includePrivateSubsets ? new[] { "/Subsets", "/PrivateSubsets" } : new[] { "/Subsets" })
            {
                foreach (JToken subset in Get(HierarchyPath(dimName, hierarchyName) + collection + "?$select=Name")["value"])
                    list.Items.Add(new ESSubsetItem { ID = (string)subset["Name"], Name = (string)subset["Name"], Type = ESObjectType.Subset });
            }
            return list;
        }

        /// <summary>
        /// A subset's definition: Name and Subset are its name, MDX its expression ("" for a static subset,
        /// whose elements are in Members), Alias and Caption its alias.
        /// </summary>
        public ESSubsetDefn GetSubsetDefn(string dimName, string hierarchyName, string subsetName, bool privateSubset)
        {
            JToken subset = Get(SubsetPath(dimName, hierarchyName, subsetName, privateSubset) + "?$select=Name,Expression,Alias&$expand=Elements($select=Name)");
            ESSubsetDefn defn = new ESSubsetDefn
            {
                DimName = dimName,
                HierarchyName = string.IsNullOrEmpty(hierarchyName) ? dimName : hierarchyName,
                Name = (string)subset["Name"],
                Subset = (string)subset["Name"],
                Private = privateSubset,
                MDX = (string)subset["Expression"] ?? ""
            };
            string alias = (string)subset["Alias"];
            if (!string.IsNullOrEmpty(alias))
            {
                defn.Alias = alias;
                defn.Caption = alias;
            }
            if (defn.MDX.Length == 0)
                defn.Members.AddRange(subset["Elements"].Select(e => (string)e["Name"]));
            return defn;
        }

        public string TM1SubsetAliasGet(string dimName, string hierarchyName, string subsetName, bool privateSubset)
        {
            return (string)Get(SubsetPath(dimName, hierarchyName, subsetName, privateSubset) + "?$select=Alias")["Alias"] ?? "";
        }

        /// <summary>
        /// The MDX of a dynamic subset; "" for a static one.
        /// </summary>
        public string TM1SubsetExpressionGet(string dimName, string hierarchyName, string subsetName, bool privateSubset)
        {
            return (string)Get(SubsetPath(dimName, hierarchyName, subsetName, privateSubset) + "?$select=Expression")["Expression"] ?? "";
        }

        /// <summary>
        /// How many elements the public subset holds (a dynamic one evaluated now).
        /// </summary>
        public int TM1SubsetSizeGet(string dimName, string hierarchyName, string subsetName)
        {
            return int.Parse(Get(SubsetPath(dimName, hierarchyName, subsetName, false) + "/Elements/$count").ToString());
        }

        /// <summary>
        /// True when the user has a private subset of that name.
        /// </summary>
        public bool TM1SubsetExistsPrivate(string dimName, string hierarchyName, string subsetName)
        {
            try
            {
                Get(SubsetPath(dimName, hierarchyName, subsetName, true) + "?$select=Name");
                return true;
            }
            catch (ODataException ex) when (ex.Status == 404)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the subset the definition describes (DimName, HierarchyName, Subset or Name, Private), dynamic
        /// when it has MDX or a Library, else static with its Members.
        /// </summary>
        public void TM1SubsetCreateByDefn(ESSubsetDefn subsetDefn)
        {
            JObject body = SubsetBody(subsetDefn);
            body.AddFirst(new JProperty("Name", SubsetName(subsetDefn)));
            Post(HierarchyPath(subsetDefn.DimName, subsetDefn.HierarchyName) + (subsetDefn.Private ? "/PrivateSubsets" : "/Subsets"), body);
        }

        /// <summary>
        /// Writes the definition's expression, or adds its Members, and its alias to the existing subset; empty
        /// a static subset first (TM1SubsetEmpty) to replace its elements.
        /// </summary>
        public void TM1SubsetPatchByDefn(ESSubsetDefn subsetDefn)
        {
            Patch(SubsetPath(subsetDefn.DimName, subsetDefn.HierarchyName, SubsetName(subsetDefn), subsetDefn.Private), SubsetBody(subsetDefn));
        }

        /// <summary>
        /// Removes every element of the subset.
        /// </summary>
        public void TM1SubsetEmpty(string dimName, string hierarchyName, string subsetName, bool privateSubset)
        {
            Delete(SubsetPath(dimName, hierarchyName, subsetName, privateSubset) + "/Elements/$ref");
        }

        /// <summary>
        /// Copies the public subset under another name, replacing a public subset of that name.
        /// </summary>
        public void TM1SubsetSaveAs(string dimName, string hierarchyName, string srcSubsetName, string dstSubsetName)
        {
            JObject body = new JObject { ["Name"] = dstSubsetName, ["MakePrivate"] = false, ["MakeStatic"] = false };
            Post(SubsetPath(dimName, hierarchyName, srcSubsetName, false) + "/tm1.SaveAs", body);
        }

        public void TM1SubsetDelete(string dimName, string hierarchyName, string subsetName, bool privateSubset)
        {
            Delete(SubsetPath(dimName, hierarchyName, subsetName, privateSubset));
        }
    }
}
