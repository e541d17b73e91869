using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ESObjects;
using Newtonsoft.Json.Linq;

namespace EvviTix.ES
{
    public partial class TM1ODataNet
    {
        /// <summary>
        /// Dimensions('d')/Hierarchies('h'); an empty hierarchy name means the one named as the dimension.
        /// </summary>
        private static string HierarchyPath(string dimName, string hierarchyName)
        {
            return "Dimensions" + Key(dimName) + "/Hierarchies" + Key(string.IsNullOrEmpty(hierarchyName) ? dimName : hierarchyName);
        }

        /// <summary>
        /// The REST element type for an ESMemberType or a type text such as "Consolidated", "C", "String" or "S".
        /// </summary>
        private static string ElementType(string type)
        {
            type = (type ?? "").Trim().ToUpperInvariant();
            return type.StartsWith("C") ? "Consolidated" : type.StartsWith("S") ? "String" : "Numeric";
        }

        private static ESMemberType MemberType(string type)
        {
            return type == "Consolidated" ? ESMemberType.Consolidated : type == "String" ? ESMemberType.String : ESMemberType.Numeric;
        }

        /// <summary>
        /// The REST attribute type for an ESAttributeType name or a type text: Alias, Numeric (also Int or N)
        /// or String.
        /// </summary>
        private static string AttributeTypeName(string type)
        {
            type = (type ?? "").Trim().ToUpperInvariant();
            return type.StartsWith("A") ? "Alias" : type.StartsWith("N") || type == "INT" ? "Numeric" : "String";
        }

        private static ESAttributeType AttributeType(string type)
        {
            return type == "Alias" ? ESAttributeType.Alias : type == "Numeric" ? ESAttributeType.Numeric : ESAttributeType.String;
        }

        /// <summary>
        /// The elements and edges of the given members and, at any depth, their Children. Edges come from
        /// Children, DimensionChildren, DimensionParents and ParentId, weighted by the child's Weight; with
        /// closed set, only edges between the members are kept.
        /// </summary>
        private static void Structure(IEnumerable<ESMember> members, bool closed, JArray elements, JArray edges)
        {
            Dictionary<string, ESMember> all = new Dictionary<string, ESMember>(StringComparer.OrdinalIgnoreCase);
            void Add(IEnumerable<ESMember> list)
            {
                foreach (ESMember m in list ?? Enumerable.Empty<ESMember>())
                {
                    if (string.IsNullOrEmpty(m?.ID) || all.ContainsKey(m.ID))
                        continue;
                    all.Add(m.ID, m);
                    Add(m.Children);
                }
            }
            Add(members);

            Dictionary<string, JObject> found = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
            void Edge(string parent, string child, double weight)
            {
                if (string.IsNullOrEmpty(parent) || string.IsNullOrEmpty(child) || closed && (!all.ContainsKey(parent) || !all.ContainsKey(child)))
                    return;
                found[parent + "\t" + child] = new JObject { ["ParentName"] = parent, ["ComponentName"] = child, ["Weight"] = weight };
            }
            foreach (ESMember m in all.Values)
            {
                elements.Add(new JObject { ["Name"] = m.ID, ["Type"] = m.Type == ESMemberType.Consolidated ? "Consolidated" : m.Type == ESMemberType.String ? "String" : "Numeric" });
                foreach (ESMember child in m.Children ?? new List<ESMember>())
                    Edge(m.ID, child.ID, child.Weight);
                foreach (string child in m.DimensionChildren ?? new List<string>())
                    Edge(m.ID, child, all.TryGetValue(child, out ESMember c) ? c.Weight : 1);
                foreach (string parent in (m.DimensionParents ?? new List<string>()).Concat(new[] { m.ParentId }))
                    Edge(parent, m.ID, m.Weight);
            }
            foreach (JObject edge in found.Values)
                edges.Add(edge);
        }

        /// <summary>
        /// A hierarchy body from a member lookup (ID to ESMember), in the members' Index order; none gives a
        /// hierarchy without elements.
        /// </summary>
        private static JObject HierarchyBody(string name, Hashtable members)
        {
            JArray elements = new JArray();
            JArray edges = new JArray();
            if (members != null)
                Structure(members.Values.OfType<ESMember>().OrderBy(m => m.Index), true, elements, edges);
            return new JObject { ["Name"] = name, ["Elements"] = elements, ["Edges"] = edges };
        }

        public ESDimensionList TM1ServerDimensions(QueryFilters filters)
        {
            ESDimensionList list = new ESDimensionList { Type = ESListType.NameSpace };
            foreach (JToken dim in Get("Dimensions?$select=Name&$expand=Hierarchies($select=Name,Cardinality)")["value"])
            {
                string name = (string)dim["Name"];
                JToken hierarchy = dim["Hierarchies"].FirstOrDefault(h => string.Equals((string)h["Name"], name, StringComparison.OrdinalIgnoreCase));
                if (PassesFilters(filters, name))
                    list.Items.Add(new ESDimensionItem(name, (int?)hierarchy?["Cardinality"] ?? 0) { Type = ESObjectType.TM1, Hierarchies = new ESHierarchyList { Items = dim["Hierarchies"].Select(h => new ESHierarchyItem { ID = (string)h["Name"], Name = (string)h["Name"] }).ToList() } });
            }
            return list;
        }

        public bool TM1DimensionExists(string dimName)
        {
            try
            {
                Get("Dimensions" + Key(dimName) + "?$select=Name");
                return true;
            }
            catch (ODataException ex) when (ex.Status == 404)
            {
                return false;
            }
        }

        /// <summary>
        /// The number of elements in the hierarchy.
        /// </summary>
        public int TM1DimensionSizeGet(string dimName, string hierarchyName)
        {
            return (int)Get(HierarchyPath(dimName, hierarchyName) + "?$select=Cardinality")["Cardinality"];
        }

        /// <summary>
        /// The number of levels in the hierarchy: 1 when all elements are leaves.
        /// </summary>
        public int TM1DimensionDepthGet(string dimName, string hierarchyName)
        {
            return Get(HierarchyPath(dimName, hierarchyName) + "/Levels?$select=Number")["value"].Count();
        }

        /// <summary>
        /// Creates the dimension with its same-named hierarchy holding the members of the lookup (ID to
        /// ESMember), or none.
        /// </summary>
        public void TM1DimensionCreate(string dimName, Hashtable memberLookup)
        {
            Post("Dimensions", new JObject { ["Name"] = dimName, ["Hierarchies"] = new JArray(HierarchyBody(dimName, memberLookup)) });
        }

        public void TM1DimensionDelete(string dimName)
        {
            Delete("Dimensions" + Key(dimName));
        }

        /// <summary>
        /// Adds the element unless it is there, then puts it under the parent, if one is named, with the
        /// weight. The position is not used: new elements go last.
        /// </summary>
        public void TM1DimensionElementInsert(string dimName, string hierarchyName, string memberId, string parentId, string memberType, int position, double weight)
        {
            string path = HierarchyPath(dimName, hierarchyName);
            try
            {
                Get(path + "/Elements" + Key(memberId) + "?$select=Name");
            }
            catch (ODataException ex) when (ex.Status == 404)
            {
                Post(path + "/Elements", new JObject { ["Name"] = memberId, ["Type"] = ElementType(memberType) });
            }
            if (!string.IsNullOrEmpty(parentId))
                Post(path + "/Edges", new JObject { ["ParentName"] = parentId, ["ComponentName"] = memberId, ["Weight"] = weight });
        }

        /// <summary>
        /// Adds the members (and their Children) that the hierarchy lacks, then their edges.
        /// </summary>
        public void TM1DimensionElementsInsert(string dimName, string hierarchyName, List<ESMember> members)
        {
            string path = HierarchyPath(dimName, hierarchyName);
            HashSet<string> existing = new HashSet<string>(Get(path + "/Elements?$select=Name")["value"].Select(e => (string)e["Name"]), StringComparer.OrdinalIgnoreCase);
            JArray elements = new JArray();
            JArray edges = new JArray();
            Structure(members, false, elements, edges);
            foreach (JToken element in elements.Where(e => !existing.Contains((string)e["Name"])))
                Post(path + "/Elements", element);
            foreach (JToken edge in edges)
                Post(path + "/Edges", edge);
        }

        public void TM1HierarchyCreate(string dimName, string hierarchyName, Hashtable members)
        {
            Post("Dimensions" + Key(dimName) + "/Hierarchies", HierarchyBody(hierarchyName, members));
        }

        /// <summary>
        /// Makes the hierarchy's elements and edges those of the member lookup; none removes them all.
        /// </summary>
        public void TM1HierarchyPatch(string dimName, string hierarchyName, Hashtable members)
        {
            Patch(HierarchyPath(dimName, hierarchyName), HierarchyBody(hierarchyName, members));
        }

        public void TM1HierarchyDelete(string dimName, string hierarchyName)
        {
            Delete(HierarchyPath(dimName, hierarchyName));
        }

        /// <summary>
        /// Copies a hierarchy's elements, edges, attributes and attribute values to another hierarchy of the
        /// dimension. An existing target is replaced only with overwrite, and then keeps its own attribute
        /// values when keepExistingAttributes is set.
        /// </summary>
        public void TM1HierarchySaveAs(string dimName, string srcHierarchyName, string dstHierarchyName, bool overwrite, bool keepExistingAttributes)
        {
            JToken source = Get(HierarchyPath(dimName, srcHierarchyName) + "?$select=Name&$expand=Elements($select=Name,Type,Attributes),Edges,ElementAttributes");
            bool exists;
            try
            {
                Get(HierarchyPath(dimName, dstHierarchyName) + "?$select=Name");
                exists = true;
            }
            catch (ODataException ex) when (ex.Status == 404)
            {
                exists = false;
            }
            if (exists && !overwrite)
                throw new InvalidOperationException("Hierarchy [" + dimName + "].[" + dstHierarchyName + "] already exists");
            JArray elements = new JArray(source["Elements"].Select(e => exists && keepExistingAttributes
                ? new JObject { ["Name"] = e["Name"], ["Type"] = e["Type"] } : e));
            JObject body = new JObject
            {
                ["Name"] = dstHierarchyName,
                ["ElementAttributes"] = new JArray(source["ElementAttributes"].Select(a => new JObject { ["Name"] = a["Name"], ["Type"] = a["Type"] })),
                ["Elements"] = elements,
                ["Edges"] = source["Edges"]
            };
            if (exists)
                Patch(HierarchyPath(dimName, dstHierarchyName), body);
            else
                Post("Dimensions" + Key(dimName) + "/Hierarchies", body);
        }

        public List<ESAttribute> TM1DimensionAttributes(string dimName, string hierarchyName)
        {
            return Get(HierarchyPath(dimName, hierarchyName) + "/ElementAttributes")["value"]
                .Select(a => new ESAttribute { Name = (string)a["Name"], DataType = AttributeType((string)a["Type"]), IsCustom = true }).ToList();
        }

        /// <summary>
        /// Adds an attribute; type is String, Numeric or Alias (or an ESAttributeType name).
        /// </summary>
        public void TM1DimensionAttributeInsert(string dimName, string hierarchyName, string attrName, string type)
        {
            Post(HierarchyPath(dimName, hierarchyName) + "/ElementAttributes", new JObject { ["Name"] = attrName, ["Type"] = AttributeTypeName(type) });
        }

        public void TM1DimensionAttributesInsert(string dimName, string hierarchyName, List<TM1AttributeDefn> attributes)
        {
            foreach (TM1AttributeDefn attribute in attributes)
                TM1DimensionAttributeInsert(dimName, hierarchyName, attribute.Name, (attribute.AttributeType ?? ESAttributeType.String).ToString());
        }

        public void TM1AttributeDelete(string dimName, string hierarchyName, string attrName)
        {
            Delete(HierarchyPath(dimName, hierarchyName) + "/ElementAttributes" + Key(attrName));
        }

        /// <summary>
        /// The attribute's value on the element as text; a number as .NET writes a double.
        /// </summary>
        public string TM1AttributeValueGet(string dimName, string hierarchyName, string elemName, string attrName)
        {
            JToken element = Get(HierarchyPath(dimName, hierarchyName) + "/Elements" + Key(elemName) + "?$select=Attributes/" + Uri.EscapeDataString(attrName));
            JToken value = (element["Attributes"] as JObject)?.GetValue(attrName, StringComparison.OrdinalIgnoreCase);
            if (value == null)
                throw new InvalidOperationException("Attribute [" + attrName + "] not found in [" + dimName + "]");
            return value.Type == JTokenType.Float || value.Type == JTokenType.Integer ? ((double)value).ToString() : (string)value;
        }

        public void TM1AttributeValueSet(string dimName, string hierarchyName, string elemName, string attrName, string value)
        {
            Patch(HierarchyPath(dimName, hierarchyName) + "/Elements" + Key(elemName), new JObject { ["Attributes"] = new JObject { [attrName] = value } });
        }

        /// <summary>
        /// Writes, for each ESMember of the lookup, the values of its Attributes that the hierarchy has.
        /// </summary>
        public void TM1AttributeValuesSet(string dimName, string hierarchyName, Hashtable memberLookup)
        {
            HashSet<string> names = new HashSet<string>(TM1DimensionAttributes(dimName, hierarchyName).Select(a => a.Name), StringComparer.OrdinalIgnoreCase);
            foreach (ESMember member in memberLookup.Values.OfType<ESMember>())
            {
                JObject values = new JObject();
                foreach (ESAttribute attribute in member.Attributes ?? new List<ESAttribute>())
                    if (attribute.Value != null && names.Contains(attribute.Name))
                        values[attribute.Name] = Convert.ToString(attribute.Value, CultureInfo.InvariantCulture);
                if (values.Count > 0)
                    Patch(HierarchyPath(dimName, hierarchyName) + "/Elements" + Key(member.ID), new JObject { ["Attributes"] = values });
            }
        }
    }
}
