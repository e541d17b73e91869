// Stand-in for the TM1 server's REST API: the in-memory model it answers from, loaded from a JSON file.
// Property names here are the names in the model file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TM1RestServer
{
    /// <summary>
    /// Anything found by name; TM1 names compare without case and without spaces.
    /// </summary>
    public interface INamed
    {
        string Name { get; }
    }

    /// <summary>
    /// The whole server: its settings, users, objects and the record of executions.
    /// </summary>
    public class Model
    {
        public string ServerName { get; set; } = "TM1";
        public string ProductVersion { get; set; } = "11.8.01300.1";
        public string AdminHost { get; set; } = "";
        public string SecurityMode { get; set; } = "Basic";
        public string ClientCAMURI { get; set; } = "";
        public List<Account> Users { get; set; } = new List<Account>();
        /// <summary>
        /// CAM passports the server accepts, each mapped to a user name.
        /// </summary>
        public Dictionary<string, string> Passports { get; set; } = new Dictionary<string, string>();
        public List<Dimension> Dimensions { get; set; } = new List<Dimension>();
        public List<Cube> Cubes { get; set; } = new List<Cube>();
        public List<Process> Processes { get; set; } = new List<Process>();
        public List<Chore> Chores { get; set; } = new List<Chore>();
        /// <summary>
        /// The entries of the root application folder.
        /// </summary>
        public List<AppEntry> Applications { get; set; } = new List<AppEntry>();
        public List<Execution> Executions { get; set; } = new List<Execution>();

        public static Model Load(string path)
        {
            return JsonConvert.DeserializeObject<Model>(File.ReadAllText(path));
        }

        public static bool Same(string a, string b)
        {
            return string.Equals(a?.Replace(" ", ""), b?.Replace(" ", ""), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A name as an MDX identifier: "a]b" gives "[a]]b]".
        /// </summary>
        public static string Bracket(string name) => "[" + name.Replace("]", "]]") + "]";

        public static T Find<T>(IEnumerable<T> items, string name) where T : class, INamed
        {
            return items.FirstOrDefault(x => Same(x.Name, name));
        }

        /// <summary>
        /// Finds by name or answers 404 with the server's wording.
        /// </summary>
        public static T Get<T>(IEnumerable<T> items, string name, string what) where T : class, INamed
        {
            return Find(items, name) ?? throw new RestException(404, what + " '" + name + "' not found");
        }

        public Dimension GetDimension(string name) => Get(Dimensions, name, "Dimension");

        public Cube GetCube(string name) => Get(Cubes, name, "Cube");

        public Hierarchy GetHierarchy(string dimName, string hierName) => Get(GetDimension(dimName).Hierarchies, hierName, "Hierarchy");
    }

    public class Account : INamed
    {
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public string Password { get; set; } = "";
        /// <summary>
        /// The CAM namespace of a CAM user; empty for a user of the server's own security.
        /// </summary>
        public string Namespace { get; set; } = "";
        public List<string> Groups { get; set; } = new List<string>();
        public bool Admin { get; set; }

        [JsonIgnore]
        public bool IsAdmin => Admin || Groups.Any(g => Model.Same(g, "ADMIN"));
    }

    public class Cube : INamed
    {
        public string Name { get; set; }
        public List<string> Dimensions { get; set; } = new List<string>();
        public string Rules { get; set; } = "";
        /// <summary>
        /// Stored cell values keyed by the element names of the cube's dimensions joined with "|".
        /// </summary>
        public Dictionary<string, JToken> Cells { get; set; } = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
        public List<View> Views { get; set; } = new List<View>();
        public DateTime LastSchemaUpdate { get; set; } = DateTime.UtcNow;
        public DateTime LastDataUpdate { get; set; } = DateTime.UtcNow;
    }

    public class Dimension : INamed
    {
        public string Name { get; set; }
        public List<Hierarchy> Hierarchies { get; set; } = new List<Hierarchy>();

        /// <summary>
        /// The hierarchy named as the dimension, else the first.
        /// </summary>
        [JsonIgnore]
        public Hierarchy Default => Model.Find(Hierarchies, Name) ?? Hierarchies.FirstOrDefault();
    }

    public class Hierarchy : INamed
    {
        public string Name { get; set; }
        public List<Element> Elements { get; set; } = new List<Element>();
        public List<ElementAttribute> Attributes { get; set; } = new List<ElementAttribute>();
        public List<Subset> Subsets { get; set; } = new List<Subset>();

        public Element Element(string name) => Model.Find(Elements, name);

        public Element GetElement(string name) => Model.Get(Elements, name, "Element");

        public List<Element> Children(Element e) => e.Components.Select(c => Element(c.Name)).Where(c => c != null).ToList();

        public List<Element> Parents(Element e) => Elements.Where(p => p.Components.Any(c => Model.Same(c.Name, e.Name))).ToList();

        /// <summary>
        /// 0 for a leaf, else one more than the highest level of its children.
        /// </summary>
        public int Level(Element e, int guard = 0)
        {
            var children = Children(e);
            return children.Count == 0 || guard > 100 ? 0 : 1 + children.Max(c => Level(c, guard + 1));
        }

        public int Index(Element e) => Elements.IndexOf(e) + 1;

        /// <summary>
        /// Every element once, parents before their children, roots in index order.
        /// </summary>
        public List<Element> Ordered()
        {
            var order = new List<Element>();
            var seen = new HashSet<Element>();
            void Walk(Element e)
            {
                if (!seen.Add(e))
                    return;
                order.Add(e);
                foreach (var c in Children(e))
                    Walk(c);
            }
            foreach (var root in Elements.Where(e => Parents(e).Count == 0))
                Walk(root);
            foreach (var rest in Elements)
                Walk(rest);
            return order;
        }

        /// <summary>
        /// The attribute's value on an element: the stored one, else "" (0 for a numeric attribute).
        /// </summary>
        public JToken AttributeValue(Element e, ElementAttribute a)
        {
            if (e.Attributes.TryGetValue(a.Name, out var v))
                return v;
            return a.Type == "Numeric" ? (JToken)0 : "";
        }

        public void RemoveElement(Element e)
        {
            Elements.Remove(e);
            foreach (var p in Elements)
                p.Components.RemoveAll(c => Model.Same(c.Name, e.Name));
        }
    }

    public class Element : INamed
    {
        public string Name { get; set; }
        /// <summary>
        /// Numeric, String or Consolidated.
        /// </summary>
        public string Type { get; set; } = "Numeric";
        public List<Component> Components { get; set; } = new List<Component>();
        public Dictionary<string, JToken> Attributes { get; set; } = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
    }

    public class Component
    {
        public string Name { get; set; }
        public double Weight { get; set; } = 1;
    }

    public class ElementAttribute : INamed
    {
        public string Name { get; set; }
        /// <summary>
        /// String, Numeric or Alias.
        /// </summary>
        public string Type { get; set; } = "String";
    }

    public class Subset : INamed
    {
        public string Name { get; set; }
        public bool Private { get; set; }
        /// <summary>
        /// The user a private subset belongs to.
        /// </summary>
        public string Owner { get; set; }
        /// <summary>
        /// The MDX of a dynamic subset; empty for a static one, which lists Elements.
        /// </summary>
        public string Expression { get; set; } = "";
        public List<string> Elements { get; set; } = new List<string>();
        public string Alias { get; set; } = "";
    }

    public class View : INamed
    {
        public string Name { get; set; }
        public bool Private { get; set; }
        public string Owner { get; set; }
        /// <summary>
        /// The query of an MDX view; empty for a native view, which has titles, rows and columns.
        /// </summary>
        public string MDX { get; set; } = "";
        public List<ViewAxis> Titles { get; set; } = new List<ViewAxis>();
        public List<ViewAxis> Rows { get; set; } = new List<ViewAxis>();
        public List<ViewAxis> Columns { get; set; } = new List<ViewAxis>();
        public bool SuppressEmptyRows { get; set; }
        public bool SuppressEmptyColumns { get; set; }
    }

    /// <summary>
    /// One dimension of a native view: a named subset, or an expression, or a list of elements.
    /// </summary>
    public class ViewAxis
    {
        public string Dimension { get; set; }
        public string Hierarchy { get; set; }
        public string Subset { get; set; }
        public string Expression { get; set; }
        public List<string> Elements { get; set; } = new List<string>();
        /// <summary>
        /// The selected element of a title.
        /// </summary>
        public string Selected { get; set; }
    }

    public class Process : INamed
    {
        public string Name { get; set; }
        public List<ProcessParameter> Parameters { get; set; } = new List<ProcessParameter>();
        public string PrologProcedure { get; set; } = "";
        public string MetadataProcedure { get; set; } = "";
        public string DataProcedure { get; set; } = "";
        public string EpilogProcedure { get; set; } = "";
        public JObject DataSource { get; set; } = new JObject { ["Type"] = "None" };
        public JArray Variables { get; set; } = new JArray();
    }

    public class ProcessParameter : INamed
    {
        public string Name { get; set; }
        public string Prompt { get; set; } = "";
        public JToken Value { get; set; } = "";
        /// <summary>
        /// String or Numeric.
        /// </summary>
        public string Type { get; set; } = "String";
    }

    public class Chore : INamed
    {
        public string Name { get; set; }
        public string StartTime { get; set; } = "";
        /// <summary>
        /// As the REST API writes it, e.g. P0DT01H00M00S.
        /// </summary>
        public string Frequency { get; set; } = "P1DT00H00M00S";
        public bool Active { get; set; }
        public string ExecutionMode { get; set; } = "SingleCommit";
        public List<ChoreTask> Tasks { get; set; } = new List<ChoreTask>();
    }

    public class ChoreTask
    {
        public string Process { get; set; }
        public List<ProcessParameter> Parameters { get; set; } = new List<ProcessParameter>();
    }

    /// <summary>
    /// An application entry: a Folder with Contents, a reference to a server object (Cube, Dimension, View,
    /// Subset, Process, Chore) through Reference, a Link with a URL, or a Document with its text.
    /// </summary>
    public class AppEntry : INamed
    {
        public string Name { get; set; }
        public string Type { get; set; } = "Folder";
        public bool Private { get; set; }
        /// <summary>
        /// The REST path of the referenced object, e.g. Cubes('Sales') or Cubes('Sales')/Views('Q1').
        /// </summary>
        public string Reference { get; set; }
        public string URL { get; set; }
        public string Document { get; set; }
        public List<AppEntry> Contents { get; set; } = new List<AppEntry>();
    }

    /// <summary>
    /// One run of a process or chore as the server recorded it.
    /// </summary>
    public class Execution
    {
        public string Kind { get; set; }
        public string Name { get; set; }
        public Dictionary<string, JToken> Parameters { get; set; } = new Dictionary<string, JToken>();
        public string User { get; set; }
        public DateTime Time { get; set; } = DateTime.UtcNow;
    }
}
