// Stand-in for the TM1 server's REST API: dimensions, hierarchies, elements, edges, element attributes and
// their values.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TM1RestServer
{
    public partial class RestServer
    {
        private JObject DimensionJson(Dimension d, QueryOptions o)
        {
            var json = new JObject { ["Name"] = d.Name, ["UniqueName"] = Model.Bracket(d.Name) };
            return Shape(o, json,
                ("Hierarchies", Many(d.Hierarchies, (h, so) => HierarchyJson(d, h, so))),
                ("DefaultHierarchy", One(d.Default, (h, so) => HierarchyJson(d, h, so))));
        }

        private JObject HierarchyJson(Dimension d, Hierarchy h, QueryOptions o)
        {
            var json = new JObject
            {
                ["Name"] = h.Name,
                ["UniqueName"] = Model.Bracket(d.Name) + "." + Model.Bracket(h.Name),
                ["Cardinality"] = h.Elements.Count,
                ["Visible"] = true
            };
            return Shape(o, json,
                ("Elements", Many(h.Elements, (e, so) => ElementJson(d, h, e, so))),
                ("Edges", Many(Edges(h), (e, so) => Shape(so, e))),
                ("ElementAttributes", Many(h.Attributes, AttributeJson)),
                ("Levels", Many(Levels(d, h), (l, so) => Shape(so, l))),
                ("Dimension", One(d, DimensionJson)));
        }

        private JObject ElementJson(Dimension d, Hierarchy h, Element e, QueryOptions o)
        {
            var json = new JObject
            {
                ["Name"] = e.Name,
                ["UniqueName"] = Model.Bracket(d.Name) + "." + Model.Bracket(h.Name) + "." + Model.Bracket(e.Name),
                ["Type"] = e.Type,
                ["Level"] = h.Level(e),
                ["Index"] = h.Index(e),
                ["Attributes"] = new JObject(h.Attributes.Select(a => new JProperty(a.Name, h.AttributeValue(e, a))))
            };
            return Shape(o, json,
                ("Components", Many(h.Children(e), (c, so) => ElementJson(d, h, c, so))),
                ("Parents", Many(h.Parents(e), (p, so) => ElementJson(d, h, p, so))));
        }

        private static JObject AttributeJson(ElementAttribute a, QueryOptions o) => Shape(o, new JObject { ["Name"] = a.Name, ["Type"] = a.Type });

        private static IEnumerable<JObject> Edges(Hierarchy h)
        {
            return h.Elements.SelectMany(p => p.Components.Select(c => new JObject { ["ParentName"] = p.Name, ["ComponentName"] = c.Name, ["Weight"] = c.Weight }));
        }

        private static IEnumerable<JObject> Levels(Dimension d, Hierarchy h)
        {
            int depth = h.Elements.Count == 0 ? 0 : h.Elements.Max(e => h.Level(e)) + 1;
            return Enumerable.Range(0, depth).Select(n => new JObject
            {
                ["Number"] = n,
                ["Name"] = "level" + n.ToString("000"),
                ["UniqueName"] = Model.Bracket(d.Name) + "." + Model.Bracket(h.Name) + ".[level" + n.ToString("000") + "]",
                ["Cardinality"] = h.Elements.Count(e => h.Level(e) == n)
            });
        }

        /// <summary>
        /// Applies a hierarchy body: ElementAttributes are added; Elements (with Type and optional Attributes)
        /// become the hierarchy's elements, others being removed; Edges become its edges. A parent of an edge
        /// turns Consolidated.
        /// </summary>
        private static void ApplyHierarchy(Hierarchy h, JToken body)
        {
            foreach (var a in body?["ElementAttributes"] ?? new JArray())
                if (Model.Find(h.Attributes, (string)a["Name"]) == null)
                    h.Attributes.Add(new ElementAttribute { Name = (string)a["Name"], Type = (string)a["Type"] ?? "String" });
            if (body?["Elements"] is JArray elements)
            {
                var listed = new List<Element>();
                foreach (var item in elements)
                    listed.Add(PutElement(h, item));
                foreach (var gone in h.Elements.Except(listed).ToList())
                    h.RemoveElement(gone);
            }
            if (body?["Edges"] is JArray edges)
            {
                foreach (var e in h.Elements)
                    e.Components.Clear();
                foreach (var edge in edges)
                    AddEdge(h, edge);
            }
        }

        /// <summary>
        /// Adds or updates an element from a body {"Name", "Type", "Attributes": {...}}.
        /// </summary>
        private static Element PutElement(Hierarchy h, JToken item)
        {
            string name = (string)item["Name"];
            if (string.IsNullOrEmpty(name))
                throw new RestException(400, "An element needs a name");
            var e = h.Element(name);
            if (e == null)
                h.Elements.Add(e = new Element { Name = name });
            if (item["Type"] != null)
                e.Type = (string)item["Type"];
            if (e.Type != "Numeric" && e.Type != "String" && e.Type != "Consolidated")
                throw new RestException(400, "Invalid element type '" + e.Type + "'");
            SetAttributes(h, e, item["Attributes"] as JObject);
            return e;
        }

        private static void SetAttributes(Hierarchy h, Element e, JObject values)
        {
            foreach (var v in values?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                var a = Model.Get(h.Attributes, v.Name, "Attribute");
                if (a.Type == "Alias" && (string)v.Value != "" && h.Elements.Any(x => x != e && (Model.Same(x.Name, (string)v.Value)
                    || x.Attributes.TryGetValue(a.Name, out var other) && Model.Same((string)other, (string)v.Value))))
                    throw new RestException(400, "Alias '" + v.Value + "' is not unique in " + h.Name);
                e.Attributes[a.Name] = a.Type == "Numeric" ? (JToken)(double)v.Value : (string)v.Value;
            }
        }

        private static void AddEdge(Hierarchy h, JToken edge)
        {
            var parent = h.GetElement((string)edge["ParentName"]);
            var child = h.GetElement((string)edge["ComponentName"]);
            if (parent == child || Descends(h, parent, child))
                throw new RestException(400, "Circular reference: " + parent.Name + " / " + child.Name);
            parent.Type = "Consolidated";
            parent.Components.RemoveAll(c => Model.Same(c.Name, child.Name));
            parent.Components.Add(new Component { Name = child.Name, Weight = (double?)edge["Weight"] ?? 1 });
        }

        /// <summary>
        /// True when ancestor is among the descendants of e.
        /// </summary>
        private static bool Descends(Hierarchy h, Element ancestor, Element e)
        {
            return h.Children(e).Any(c => c == ancestor || Descends(h, ancestor, c));
        }

        private Hierarchy NewHierarchy(JToken body, string name)
        {
            var h = new Hierarchy { Name = name };
            ApplyHierarchy(h, body);
            return h;
        }

        [Route("GET", "Dimensions")]
        private JToken GetDimensions(Request r) => List(r.Options, Model.Dimensions.Select(d => DimensionJson(d, r.Options)));

        [Route("GET", "Dimensions()")]
        private JToken GetDimension(Request r) => DimensionJson(Model.GetDimension(r[0]), r.Options);

        /// <summary>
        /// Body {"Name": "d", "Hierarchies": [hierarchy bodies]}; without hierarchies the one named as the
        /// dimension is made.
        /// </summary>
        [Route("POST", "Dimensions")]
        private JToken CreateDimension(Request r)
        {
            string name = Required(r, "Name");
            CheckNew(Model.Dimensions, name, "Dimension");
            var d = new Dimension { Name = name };
            foreach (var body in r.Body["Hierarchies"] ?? new JArray())
                d.Hierarchies.Add(NewHierarchy(body, (string)body["Name"] ?? name));
            if (Model.Find(d.Hierarchies, name) == null)
                d.Hierarchies.Insert(0, new Hierarchy { Name = name });
            Model.Dimensions.Add(d);
            r.Status = 201;
            return DimensionJson(d, r.Options);
        }

        [Route("DELETE", "Dimensions()")]
        private JToken DeleteDimension(Request r)
        {
            var d = Model.GetDimension(r[0]);
            var user = Model.Cubes.FirstOrDefault(c => c.Dimensions.Any(x => Model.Same(x, d.Name)));
            if (user != null)
                throw new RestException(400, "Dimension '" + d.Name + "' is used by cube '" + user.Name + "'");
            Model.Dimensions.Remove(d);
            return null;
        }

        [Route("GET", "Dimensions()/Hierarchies()")]
        private JToken GetHierarchy(Request r) => HierarchyJson(Model.GetDimension(r[0]), Model.GetHierarchy(r[0], r[1]), r.Options);

        [Route("POST", "Dimensions()/Hierarchies")]
        private JToken CreateHierarchy(Request r)
        {
            var d = Model.GetDimension(r[0]);
            string name = Required(r, "Name");
            CheckNew(d.Hierarchies, name, "Hierarchy");
            var h = NewHierarchy(r.Body, name);
            d.Hierarchies.Add(h);
            r.Status = 201;
            return HierarchyJson(d, h, r.Options);
        }

        [Route("PATCH", "Dimensions()/Hierarchies()")]
        private JToken PatchHierarchy(Request r)
        {
            ApplyHierarchy(Model.GetHierarchy(r[0], r[1]), r.Body);
            return null;
        }

        [Route("DELETE", "Dimensions()/Hierarchies()")]
        private JToken DeleteHierarchy(Request r)
        {
            var d = Model.GetDimension(r[0]);
            var h = Model.GetHierarchy(r[0], r[1]);
            if (h == d.Default)
                throw new RestException(400, "The default hierarchy of '" + d.Name + "' cannot be deleted");
            d.Hierarchies.Remove(h);
            return null;
        }

        [Route("GET", "Dimensions()/Hierarchies()/Elements")]
        private JToken GetElements(Request r)
        {
            var d = Model.GetDimension(r[0]);
            var h = Model.GetHierarchy(r[0], r[1]);
            return List(r.Options, h.Elements.Select(e => ElementJson(d, h, e, r.Options)));
        }

        [Route("GET", "Dimensions()/Hierarchies()/Elements()")]
        private JToken GetElement(Request r)
        {
            var h = Model.GetHierarchy(r[0], r[1]);
            return ElementJson(Model.GetDimension(r[0]), h, h.GetElement(r[2]), r.Options);
        }

        [Route("POST", "Dimensions()/Hierarchies()/Elements")]
        private JToken CreateElement(Request r)
        {
            var h = Model.GetHierarchy(r[0], r[1]);
            CheckNew(h.Elements, Required(r, "Name"), "Element");
            var e = PutElement(h, r.Body);
            r.Status = 201;
            return ElementJson(Model.GetDimension(r[0]), h, e, r.Options);
        }

        /// <summary>
        /// Body {"Type": ..., "Attributes": {"attr": value, ...}}: writes the element's attribute values.
        /// </summary>
        [Route("PATCH", "Dimensions()/Hierarchies()/Elements()")]
        private JToken PatchElement(Request r)
        {
            var h = Model.GetHierarchy(r[0], r[1]);
            var e = h.GetElement(r[2]);
            // The type is stored as any text, without the check PutElement makes. The TM1 server
            // accepts only its element types (Numeric, String, Consolidated) and rejects other
            // values.
            if (r.Body?["Type"] != null)
                e.Type = (string)r.Body["Type"];
            SetAttributes(h, e, r.Body?["Attributes"] as JObject);
            return null;
        }

        [Route("DELETE", "Dimensions()/Hierarchies()/Elements()")]
        private JToken DeleteElement(Request r)
        {
            var h = Model.GetHierarchy(r[0], r[1]);
            h.RemoveElement(h.GetElement(r[2]));
            return null;
        }

        [Route("POST", "Dimensions()/Hierarchies()/Edges")]
        private JToken CreateEdge(Request r)
        {
            AddEdge(Model.GetHierarchy(r[0], r[1]), r.Body);
            r.Status = 201;
            return r.Body;
        }

        [Route("GET", "Dimensions()/Hierarchies()/ElementAttributes")]
        private JToken GetElementAttributes(Request r) => List(r.Options, Model.GetHierarchy(r[0], r[1]).Attributes.Select(a => AttributeJson(a, r.Options)));

        [Route("GET", "Dimensions()/Hierarchies()/Levels")]
        private JToken GetLevels(Request r) => List(r.Options, Levels(Model.GetDimension(r[0]), Model.GetHierarchy(r[0], r[1])).Select(l => Shape(r.Options, l)));

        /// <summary>
        /// Body {"Name": "a", "Type": "String" | "Numeric" | "Alias"}.
        /// </summary>
        [Route("POST", "Dimensions()/Hierarchies()/ElementAttributes")]
        private JToken CreateElementAttribute(Request r)
        {
            var h = Model.GetHierarchy(r[0], r[1]);
            string name = Required(r, "Name");
            CheckNew(h.Attributes, name, "Attribute");
            var a = new ElementAttribute { Name = name, Type = r.BodyString("Type") ?? "String" };
            if (a.Type != "String" && a.Type != "Numeric" && a.Type != "Alias")
                throw new RestException(400, "Invalid attribute type '" + a.Type + "'");
            h.Attributes.Add(a);
            r.Status = 201;
            return AttributeJson(a, r.Options);
        }

        [Route("DELETE", "Dimensions()/Hierarchies()/ElementAttributes()")]
        private JToken DeleteElementAttribute(Request r)
        {
            var h = Model.GetHierarchy(r[0], r[1]);
            var a = Model.Get(h.Attributes, r[2], "Attribute");
            h.Attributes.Remove(a);
            foreach (var e in h.Elements)
                e.Attributes.Remove(a.Name);
            return null;
        }
    }
}
