/*
 * Resolves a dimension definition to a list of ESMember objects in two server round trips.
 * GetSubset first builds an MDX set expression, either given or derived from a subset name, a
 * member list or all members, and has the server evaluate it. It then reads the whole hierarchy
 * once: elements, edges and attribute types. Its local functions Depth, Member and Property build
 * every member from that single read. UniqueNameParts and Bracket handle the bracketed,
 * "]]"-escaped names used in MDX.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESObjects;
using Newtonsoft.Json.Linq;

namespace EvviTix.ES
{
    public partial class TM1ODataNet
    {
        /// <summary>
        /// The parts of a unique name: "[Region].[Region].[France]" gives Region, Region, France.
        /// </summary>
        private static List<string> UniqueNameParts(string uniqueName)
        {
            List<string> parts = new List<string>();
            StringBuilder part = null;
            for (int i = 0; i < uniqueName.Length; i++)
            {
                char c = uniqueName[i];
                // Text outside brackets, such as the dots, is skipped because part is null there.
                // A final part with no closing bracket is dropped.
                if (part == null && c == '[')
                    part = new StringBuilder();
                else if (part != null && c == ']' && i + 1 < uniqueName.Length && uniqueName[i + 1] == ']')
                    part.Append(uniqueName[i++]);
                else if (part != null && c == ']')
                {
                    parts.Add(part.ToString());
                    part = null;
                }
                else
                    part?.Append(c);
            }
            return parts;
        }

        private static string Bracket(string name)
        {
            // Doubling "]" makes the result round-trip through UniqueNameParts: "A]B" becomes
            // "[A]]B]".
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// The members a definition selects, from its MDX, Library, named Subset or Members list (else all
        /// members), evaluated by the server. Each member has its type, level, index, depth, weight under its
        /// first parent, parents and children in the dimension, and the attributes the definition asks for
        /// (MemberLevel, MemberIndex, MemberDepth, MemberType and MemberWeight are member properties); Caption
        /// or Alias names the members, SortDirection sorts them by name, and IncludeHierarchy gives each its
        /// ancestors, root first (with IncludeMemberInHierarchy, itself last). No member gives Members null.
        /// </summary>
        public ESSubset GetSubset(ESDimensionDefn defn)
        {
            ESSubsetDefn subsetDefn = defn as ESSubsetDefn;
            // For an ESSubsetDefn with a DimName, Name is the subset's name and DimName the
            // dimension; otherwise Name is the dimension.
            string dimName = !string.IsNullOrEmpty(subsetDefn?.DimName) ? subsetDefn.DimName : defn.Name;
            string hierarchyName = string.IsNullOrEmpty(defn.HierarchyName) ? dimName : defn.HierarchyName;
            string subsetName = !string.IsNullOrEmpty(defn.Subset) ? defn.Subset : !string.IsNullOrEmpty(subsetDefn?.DimName) ? subsetDefn.Name : null;
            // Precedence is explicit MDX, then the library's MDX, then subset name, then member
            // list, then all members of the hierarchy.
            string mdx = !string.IsNullOrEmpty(defn.MDX) ? defn.MDX : defn.LibraryToMDX();
            if (string.IsNullOrEmpty(mdx))
            {
                string hierarchy = Bracket(dimName) + "." + Bracket(hierarchyName);
                if (!string.IsNullOrEmpty(subsetName))
                    mdx = "{TM1SubsetToSet(" + hierarchy + ", \"" + subsetName.Replace("\"", "\"\"") + "\"" + (subsetDefn != null && subsetDefn.Private ? ", \"private\"" : "") + ")}";
                else if (defn.Members != null && defn.Members.Count > 0)
                    mdx = "{" + string.Join(", ", defn.Members.Select(m => hierarchy + "." + Bracket(m))) + "}";
                else
                    mdx = "{" + hierarchy + ".Members}";
            }

            JToken set = Post("ExecuteMDXSetExpression?$expand=Tuples($expand=Members($select=Name,UniqueName))", new JObject { ["MDX"] = mdx });
            // Only the first member of each tuple is kept, so multi-hierarchy tuples are reduced
            // to one hierarchy.
            List<JToken> found = set["Tuples"].Select(t => t["Members"].First).ToList();
            ESSubset subset = new ESSubset { DimName = dimName, HierarchyName = hierarchyName };
            // An empty set returns here before any hierarchy read, keeping the requested dimension
            // and hierarchy names.
            if (found.Count == 0)
                return subset;
            List<string> unique = UniqueNameParts((string)found[0]["UniqueName"]);
            subset.DimName = unique[0];
            // The names actually read come from the first member's unique name, not the request.
            // "[D].[E]" gives hierarchy D, and "[D].[H].[E]" gives H.
            subset.HierarchyName = unique.Count > 2 ? unique[1] : unique[0];

            JToken hierarchyJson = Get(HierarchyPath(subset.DimName, subset.HierarchyName) + "?$select=Name&$expand=Elements($select=Name,Type,Level,Index,Attributes),Edges,ElementAttributes");
            Dictionary<string, JToken> elements = hierarchyJson["Elements"].ToDictionary(e => (string)e["Name"], StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> attributeTypes = hierarchyJson["ElementAttributes"].ToDictionary(a => (string)a["Name"], a => (string)a["Type"], StringComparer.OrdinalIgnoreCase);
            // parents is keyed by child and children by parent; a lookup gives an empty sequence
            // for a name with no edges.
            ILookup<string, JToken> parents = hierarchyJson["Edges"].ToLookup(e => (string)e["ComponentName"], StringComparer.OrdinalIgnoreCase);
            ILookup<string, JToken> children = hierarchyJson["Edges"].ToLookup(e => (string)e["ParentName"], StringComparer.OrdinalIgnoreCase);
            List<string> wanted = (defn.Attributes ?? new List<ESAttributeDefn>()).Where(a => !string.IsNullOrEmpty(a?.Name)).Select(a => a.Name).ToList();
            string caption = !string.IsNullOrEmpty(defn.Caption) ? defn.Caption : defn.Alias;

            // Follows only the first parent. A root is 0 and its child is 1; the guard ends the
            // walk after about 100 steps if edges form a cycle.
            int Depth(string name, int guard) => !parents[name].Any() || guard > 100 ? 0 : 1 + Depth((string)parents[name].First()["ParentName"], guard + 1);

            ESMember Member(string name, bool withAttributes)
            {
                // A name not among the hierarchy's elements throws here.
                JToken element = elements[name];
                JObject values = element["Attributes"] as JObject;
                JToken firstParent = parents[name].FirstOrDefault();
                ESMember member = new ESMember
                {
                    ID = (string)element["Name"],
                    Name = (string)element["Name"],
                    Type = MemberType((string)element["Type"]),
                    Level = (int)element["Level"],
                    Index = (int)element["Index"],
                    Depth = Depth(name, 0),
                    IsRoot = firstParent == null,
                    ParentId = (string)firstParent?["ParentName"],
                    Weight = (double?)firstParent?["Weight"] ?? 1,
                    DimensionParents = parents[name].Select(e => (string)e["ParentName"]).ToList(),
                    DimensionChildren = children[name].Select(e => (string)e["ComponentName"]).ToList()
                };
                // Ancestors built for IncludeHierarchy pass IncludeAttributesInHierarchy here, so
                // they may carry no attributes.
                foreach (string attr in withAttributes ? wanted : new List<string>())
                    member.Attributes.Add(Property(member, attr, values));
                // The caption replaces Name only when it is non-empty; ID stays the element name,
                // which every lookup uses.
                JToken captionValue = caption == null ? null : values?.GetValue(caption, StringComparison.OrdinalIgnoreCase);
                if (captionValue != null && !string.IsNullOrEmpty((string)captionValue))
                    member.Name = (string)captionValue;
                return member;
            }

            ESAttribute Property(ESMember member, string attr, JObject values)
            {
                // These property names are matched case-insensitively before real attributes, so a
                // real attribute with one of these names is never read.
                switch (attr.ToLowerInvariant())
                {
                    case "memberlevel":
                        return new ESAttribute { Name = attr, Value = member.Level, DataType = ESAttributeType.Int };
                    case "memberindex":
                        return new ESAttribute { Name = attr, Value = member.Index, DataType = ESAttributeType.Int };
                    case "memberdepth":
                        return new ESAttribute { Name = attr, Value = member.Depth, DataType = ESAttributeType.Int };
                    case "memberweight":
                        return new ESAttribute { Name = attr, Value = member.Weight, DataType = ESAttributeType.Numeric };
                    case "membertype":
                        string type = member.Type == ESMemberType.Consolidated ? "C" : member.Type == ESMemberType.String ? "S" : "N";
                        return new ESAttribute { Name = attr, Value = type, DataType = ESAttributeType.String };
                }
                // One unknown attribute name fails the whole GetSubset call.
                if (!attributeTypes.TryGetValue(attr, out string attrType))
                    throw new InvalidOperationException("Attribute [" + attr + "] not found in [" + subset.DimName + "].[" + subset.HierarchyName + "]");
                JToken value = values?.GetValue(attr, StringComparison.OrdinalIgnoreCase);
                // A missing value becomes 0 for a Numeric attribute and "" otherwise.
                object data = attrType == "Numeric" ? (object)((double?)value ?? 0) : (string)value ?? "";
                return new ESAttribute { Name = attr, Value = data, DataType = AttributeType(attrType), IsCustom = true };
            }

            // Members keep the server's set order unless sorted below.
            subset.Members = found.Select(m => Member((string)m["Name"], true)).ToList();
            if (subsetDefn != null && subsetDefn.SortDirection != ESSubsetSortDirection.None)
            {
                // The sort uses Name, which may be the caption. For DESC the ascending list is
                // reversed, so members with equal names also come out reversed.
                subset.Members = subset.Members.OrderBy(m => m.Name, StringComparer.OrdinalIgnoreCase).ToList();
                if (subsetDefn.SortDirection == ESSubsetSortDirection.DESC)
                    subset.Members.Reverse();
            }
            if (defn.IncludeHierarchy)
            {
                foreach (ESMember member in subset.Members)
                {
                    member.Hierarchy = new List<ESMember>();
                    // Walks the first-parent chain, inserting each ancestor at the front so the
                    // root ends first. For France under Europe under World, this gives World,
                    // Europe. The count limit stops a cyclic chain.
                    for (string parent = member.ParentId; parent != null && member.Hierarchy.Count < 100; parent = (string)parents[parent].FirstOrDefault()?["ParentName"])
                        member.Hierarchy.Insert(0, Member(parent, defn.IncludeAttributesInHierarchy));
                    if (defn.IncludeMemberInHierarchy)
                        member.Hierarchy.Add(Member(member.ID, defn.IncludeAttributesInHierarchy));
                }
            }
            return subset;
        }
    }
}
