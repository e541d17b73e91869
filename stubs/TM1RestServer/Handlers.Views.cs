// Stand-in for the TM1 server's REST API: cube views (native and MDX, public and private), cellsets from
// ExecuteMDX with cell values computed from the cube's stored cells and the element weights, and cell writes
// through a cellset (a write to a consolidated cell spreads proportionally to its leaves).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace TM1RestServer
{
    public partial class RestServer
    {
        /// <summary>
        /// A query's result kept for writes: column and row tuples (a query without rows has one empty row
        /// tuple) and the WHERE members.
        /// </summary>
        private class Cellset
        {
            public string ID = Guid.NewGuid().ToString("N");
            public Cube Cube;
            public List<List<MdxMember>> Columns;
            public List<List<MdxMember>> Rows = new List<List<MdxMember>> { new List<MdxMember>() };
            public bool HasRows;
            public List<MdxMember> Slicer;
        }

        private readonly Dictionary<string, Cellset> _cellsets = new Dictionary<string, Cellset>();

        /// <summary>
        /// The views a request's collection holds: the public ones, or for PrivateViews the user's own.
        /// </summary>
        private static IEnumerable<View> ViewsOf(Cube c, Request r)
        {
            bool own = r.Pattern.Contains("PrivateViews");
            return c.Views.Where(v => v.Private == own && (!own || Model.Same(v.Owner, r.User.Name)));
        }

        /// <summary>
        /// The members of a native view's axis: its named subset, else its expression, else its elements.
        /// </summary>
        private (Dimension d, Hierarchy h, List<MdxMember> members) AxisMembers(ViewAxis a, Account user)
        {
            var d = Model.GetDimension(a.Dimension);
            var h = string.IsNullOrEmpty(a.Hierarchy) ? d.Default : Model.GetHierarchy(d.Name, a.Hierarchy);
            if (!string.IsNullOrEmpty(a.Subset))
                return (d, h, SubsetMembers(d, h, SubsetByName(h, a.Subset, user), user));
            if (!string.IsNullOrEmpty(a.Expression))
                return (d, h, new Mdx(Model, user).Set(a.Expression));
            return (d, h, a.Elements.Select(h.GetElement).Select(e => new MdxMember(d, h, e)).ToList());
        }

        private JObject AxisJson(ViewAxis a, Account user, bool title)
        {
            var (d, h, members) = AxisMembers(a, user);
            var named = string.IsNullOrEmpty(a.Subset) ? null : SubsetByName(h, a.Subset, user);
            var json = new JObject
            {
                ["Subset"] = new JObject
                {
                    ["Name"] = named?.Name ?? "",
                    ["Expression"] = named != null ? named.Expression : a.Expression,
                    ["Alias"] = named?.Alias ?? "",
                    ["Hierarchy"] = new JObject { ["Name"] = h.Name, ["Dimension"] = new JObject { ["Name"] = d.Name } },
                    ["Elements"] = new JArray(members.Select(m => new JObject { ["Name"] = m.Element.Name }))
                }
            };
            if (title)
                json["Selected"] = new JObject { ["Name"] = a.Selected ?? members.FirstOrDefault()?.Element.Name };
            return json;
        }

        private JObject ViewJson(View v, Account user, QueryOptions o)
        {
            if (!string.IsNullOrEmpty(v.MDX))
                return Shape(o, new JObject { ["@odata.type"] = "#ibm.tm1.api.v1.MDXView", ["Name"] = v.Name, ["MDX"] = v.MDX });
            var json = new JObject
            {
                ["@odata.type"] = "#ibm.tm1.api.v1.NativeView",
                ["Name"] = v.Name,
                ["Columns"] = new JArray(v.Columns.Select(a => AxisJson(a, user, false))),
                ["Rows"] = new JArray(v.Rows.Select(a => AxisJson(a, user, false))),
                ["Titles"] = new JArray(v.Titles.Select(a => AxisJson(a, user, true))),
                ["SuppressEmptyColumns"] = v.SuppressEmptyColumns,
                ["SuppressEmptyRows"] = v.SuppressEmptyRows
            };
            return Shape(o, json);
        }

        /// <summary>
        /// An axis of a view body: {"Subset@odata.bind": "Dimensions('d')/Hierarchies('h')/Subsets('s')"} or
        /// {"Subset": {"Hierarchy@odata.bind", "Expression" | "Elements@odata.bind"}}, and for a title
        /// "Selected@odata.bind" (else its first element).
        /// </summary>
        private ViewAxis ParseAxis(Cube cube, JToken item, Account user, bool title)
        {
            string bind = (string)item["Subset@odata.bind"];
            var subset = item["Subset"] as JObject;
            var keys = BindKeys(bind ?? (string)subset?["Hierarchy@odata.bind"]);
            if (keys.Count == 0)
                throw new RestException(400, "A view axis needs a subset");
            var d = Model.GetDimension(keys[0]);
            if (!cube.Dimensions.Any(x => Model.Same(x, d.Name)))
                throw new RestException(400, "Dimension '" + d.Name + "' is not in cube '" + cube.Name + "'");
            var h = Model.GetHierarchy(d.Name, keys.Count > 1 ? keys[1] : d.Name);
            var axis = new ViewAxis { Dimension = d.Name, Hierarchy = h.Name };
            if (bind != null)
                axis.Subset = SubsetByName(h, keys.Count > 2 ? keys[2] : "", user).Name;
            else
            {
                axis.Expression = (string)subset["Expression"];
                axis.Elements = (subset["Elements@odata.bind"] ?? new JArray()).Select(e => h.GetElement(BindKeys((string)e).LastOrDefault()).Name).ToList();
            }
            var members = AxisMembers(axis, user).members;
            if (title)
                axis.Selected = item["Selected@odata.bind"] != null ? h.GetElement(BindKeys((string)item["Selected@odata.bind"]).LastOrDefault()).Name : members.FirstOrDefault()?.Element.Name;
            return axis;
        }

        [Route("GET", "Cubes()/Views")]
        [Route("GET", "Cubes()/PrivateViews")]
        private JToken GetViews(Request r) => List(r.Options, ViewsOf(Model.GetCube(r[0]), r).Select(v => ViewJson(v, r.User, r.Options)));

        [Route("GET", "Cubes()/Views()")]
        [Route("GET", "Cubes()/PrivateViews()")]
        private JToken GetView(Request r) => ViewJson(Model.Get(ViewsOf(Model.GetCube(r[0]), r), r[1], "View"), r.User, r.Options);

        /// <summary>
        /// Body {"@odata.type": "ibm.tm1.api.v1.MDXView", "Name", "MDX"} or {"@odata.type":
        /// "ibm.tm1.api.v1.NativeView", "Name", "Columns", "Rows", "Titles" (axes as ParseAxis reads them),
        /// "SuppressEmptyColumns", "SuppressEmptyRows"}.
        /// </summary>
        [Route("POST", "Cubes()/Views")]
        [Route("POST", "Cubes()/PrivateViews")]
        private JToken CreateView(Request r)
        {
            var cube = Model.GetCube(r[0]);
            string name = Required(r, "Name");
            CheckNew(ViewsOf(cube, r), name, "View");
            bool own = r.Pattern.EndsWith("PrivateViews");
            var v = new View { Name = name, Private = own, Owner = own ? r.User.Name : null };
            if ((r.BodyString("@odata.type") ?? "").EndsWith("MDXView"))
            {
                v.MDX = Required(r, "MDX");
                ParseSelect(v.MDX, r.User);
            }
            else
            {
                List<ViewAxis> Axes(string property, bool title) => (r.Body[property] ?? new JArray()).Select(a => ParseAxis(cube, a, r.User, title)).ToList();
                v.Columns = Axes("Columns", false);
                v.Rows = Axes("Rows", false);
                v.Titles = Axes("Titles", true);
                v.SuppressEmptyColumns = (bool?)r.Body["SuppressEmptyColumns"] ?? false;
                v.SuppressEmptyRows = (bool?)r.Body["SuppressEmptyRows"] ?? false;
            }
            cube.Views.Add(v);
            r.Status = 201;
            return ViewJson(v, r.User, r.Options);
        }

        [Route("DELETE", "Cubes()/Views()")]
        [Route("DELETE", "Cubes()/PrivateViews()")]
        private JToken DeleteView(Request r)
        {
            var cube = Model.GetCube(r[0]);
            cube.Views.Remove(Model.Get(ViewsOf(cube, r), r[1], "View"));
            return null;
        }

        /// <summary>
        /// The text with everything inside brackets, quotes, parentheses and braces blanked out (the outermost
        /// parentheses and braces and every bracket kept), so that keywords and separators found in it are the
        /// top-level ones of the original at the same positions.
        /// </summary>
        private static string Mask(string s)
        {
            var chars = s.ToCharArray();
            int depth = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                char close = c == '[' ? ']' : c == '"' || c == '\'' ? c : '\0';
                if (close != '\0')
                {
                    int j = i + 1;
                    while (j < s.Length && !(s[j] == close && (j + 1 >= s.Length || s[j + 1] != close)))
                        j += s[j] == close ? 2 : 1;
                    for (int k = i + 1; k < j && k < s.Length; k++)
                        chars[k] = '_';
                    if (depth > 0)
                    {
                        chars[i] = '_';
                        if (j < s.Length)
                            chars[j] = '_';
                    }
                    i = j;
                }
                else if (c == '(' || c == '{')
                {
                    if (depth++ > 0)
                        chars[i] = '_';
                }
                else if (c == ')' || c == '}')
                {
                    if (--depth > 0)
                        chars[i] = '_';
                }
                else if (depth > 0)
                    chars[i] = '_';
            }
            return new string(chars);
        }

        /// <summary>
        /// The parts of the text between its top-level separators.
        /// </summary>
        private static List<string> SplitTop(string s, char separator)
        {
            var parts = new List<string>();
            string masked = Mask(s);
            int start = 0;
            for (int i = 0; i <= s.Length; i++)
            {
                if (i == s.Length || masked[i] == separator)
                {
                    parts.Add(s.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            return parts;
        }

        /// <summary>
        /// Reads SELECT [NON EMPTY] set ON 0|COLUMNS [, [NON EMPTY] set ON 1|ROWS] FROM [cube] [WHERE (member,
        /// ...)], where an axis set may cross join sets with *, and evaluates it into a cellset.
        /// </summary>
        private Cellset ParseSelect(string mdx, Account user)
        {
            var select = Regex.Match(Mask(mdx), @"^\s*SELECT\s+(.*?)\s+FROM\s+(\S+)\s*(?:WHERE\s+(.*?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!select.Success)
                throw new RestException(400, "MDX: SELECT ... FROM ... expected");
            string Part(int group) => mdx.Substring(select.Groups[group].Index, select.Groups[group].Length);
            var cs = new Cellset { Cube = Model.GetCube(Part(2).Trim().TrimStart('[').TrimEnd(']').Replace("]]", "]")) };
            bool suppressColumns = false, suppressRows = false;
            foreach (string axisText in SplitTop(Part(1), ','))
            {
                var axis = Regex.Match(Mask(axisText), @"^(NON\s+EMPTY\s+)?(.*?)\s+ON\s+(\w+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (!axis.Success)
                    throw new RestException(400, "MDX: axis '" + axisText + "' needs ON 0 or ON 1");
                var sets = SplitTop(axisText.Substring(axis.Groups[2].Index, axis.Groups[2].Length), '*').Select(p => new Mdx(Model, user).Set(p));
                var tuples = new List<List<MdxMember>> { new List<MdxMember>() };
                foreach (var set in sets)
                    tuples = tuples.SelectMany(t => set.Select(m => t.Concat(new[] { m }).ToList())).ToList();
                string on = axis.Groups[3].Value.ToUpperInvariant();
                if (on == "0" || on == "COLUMNS")
                {
                    cs.Columns = tuples;
                    suppressColumns = axis.Groups[1].Success;
                }
                else if (on == "1" || on == "ROWS")
                {
                    cs.Rows = tuples;
                    cs.HasRows = true;
                    suppressRows = axis.Groups[1].Success;
                }
                else
                    throw new RestException(400, "MDX: only axes 0 and 1 are supported");
            }
            if (cs.Columns == null)
                throw new RestException(400, "MDX: axis 0 is missing");
            if (select.Groups[3].Success)
            {
                string where = Part(3).Trim();
                if (where.StartsWith("(") && where.EndsWith(")"))
                    where = where.Substring(1, where.Length - 2);
                cs.Slicer = SplitTop(where, ',').Select(p => new Mdx(Model, user).Set(p).First()).ToList();
            }
            if (suppressRows)
                cs.Rows = cs.Rows.Where((t, r) => Enumerable.Range(0, cs.Columns.Count).Any(c => !IsEmpty(CellValue(cs.Cube, CellTuple(cs, c, r))))).ToList();
            if (suppressColumns)
                cs.Columns = cs.Columns.Where((t, c) => Enumerable.Range(0, cs.Rows.Count).Any(r => !IsEmpty(CellValue(cs.Cube, CellTuple(cs, c, r))))).ToList();
            return cs;
        }

        private static bool IsEmpty(JToken value) => value.Type == JTokenType.String ? (string)value == "" : (double)value == 0;

        /// <summary>
        /// The element of each cube dimension, in cube order, for one cell: from the column tuple, the row
        /// tuple or the WHERE members, else the first element of the dimension.
        /// </summary>
        private List<(Hierarchy h, Element e)> CellTuple(Cellset cs, int column, int row)
        {
            var members = cs.Columns[column].Concat(cs.Rows[row]).Concat(cs.Slicer ?? new List<MdxMember>()).ToList();
            return cs.Cube.Dimensions.Select(name =>
            {
                var m = members.FirstOrDefault(x => Model.Same(x.Dimension.Name, name));
                var h = m?.Hierarchy ?? Model.GetDimension(name).Default;
                return (h, m?.Element ?? h.Elements.First());
            }).ToList();
        }

        private static string CellKey(List<(Hierarchy h, Element e)> tuple) => string.Join("|", tuple.Select(t => t.e.Name));

        /// <summary>
        /// The leaves under an element (itself for a leaf) with their weights multiplied down the hierarchy.
        /// </summary>
        private static Dictionary<string, double> Leaves(Hierarchy h, Element e, int guard = 0)
        {
            var leaves = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            if (e.Components.Count == 0 || guard > 100)
            {
                leaves[e.Name] = 1;
                return leaves;
            }
            foreach (var c in e.Components)
            {
                var child = h.Element(c.Name);
                if (child == null)
                    continue;
                foreach (var leaf in Leaves(h, child, guard + 1))
                    leaves[leaf.Key] = (leaves.TryGetValue(leaf.Key, out double w) ? w : 0) + c.Weight * leaf.Value;
            }
            return leaves;
        }

        /// <summary>
        /// The stored numeric cells under a cell with the weight each one counts with.
        /// </summary>
        private static List<(string key, double weight)> Contributions(Cube cube, List<(Hierarchy h, Element e)> tuple)
        {
            var leaves = tuple.Select(t => Leaves(t.h, t.e)).ToList();
            var found = new List<(string, double)>();
            foreach (var cell in cube.Cells)
            {
                if (cell.Value.Type != JTokenType.Integer && cell.Value.Type != JTokenType.Float)
                    continue;
                string[] names = cell.Key.Split('|');
                double weight = names.Length == leaves.Count ? 1 : 0;
                for (int i = 0; i < names.Length && weight != 0; i++)
                    weight *= leaves[i].TryGetValue(names[i], out double w) ? w : 0;
                if (weight != 0)
                    found.Add((cell.Key, weight));
            }
            return found;
        }

        /// <summary>
        /// A cell's value: the stored text of a string cell (one with a string element), else the weighted sum
        /// of the stored numbers under it (0 when there are none).
        /// </summary>
        private static JToken CellValue(Cube cube, List<(Hierarchy h, Element e)> tuple)
        {
            if (tuple.Any(t => t.e.Type == "String"))
                return cube.Cells.TryGetValue(CellKey(tuple), out var text) ? (string)text : "";
            return Contributions(cube, tuple).Sum(c => c.weight * (double)cube.Cells[c.key]);
        }

        /// <summary>
        /// Writes a cell: text to a string cell, a number to a leaf cell (0 or "" clears it), and to a
        /// consolidated cell by scaling the stored cells under it so that they add up to the new value.
        /// </summary>
        private static void WriteCell(Cube cube, List<(Hierarchy h, Element e)> tuple, JToken value)
        {
            string key = CellKey(tuple);
            if (tuple.Any(t => t.e.Type == "String"))
            {
                string text = value?.Type == JTokenType.Null ? "" : (string)value ?? "";
                if (text.Length == 0)
                    cube.Cells.Remove(key);
                else
                    cube.Cells[key] = text;
            }
            else if (tuple.All(t => t.e.Components.Count == 0))
            {
                double number = value == null || value.Type == JTokenType.Null ? 0 : (double)value;
                if (number == 0)
                    cube.Cells.Remove(key);
                else
                    cube.Cells[key] = number;
            }
            else
            {
                double old = (double)CellValue(cube, tuple), number = value == null || value.Type == JTokenType.Null ? 0 : (double)value;
                if (old == 0 && number != 0)
                    throw new RestException(400, "Cannot spread " + number.ToString(CultureInfo.InvariantCulture) + " to the empty consolidated cell " + key);
                foreach (var (leaf, _) in Contributions(cube, tuple))
                {
                    double scaled = (double)cube.Cells[leaf] * (old == 0 ? 0 : number / old);
                    if (scaled == 0)
                        cube.Cells.Remove(leaf);
                    else
                        cube.Cells[leaf] = scaled;
                }
            }
            cube.LastDataUpdate = DateTime.UtcNow;
        }

        private JObject CellsetJson(Cellset cs, QueryOptions o)
        {
            var axes = new List<List<List<MdxMember>>> { cs.Columns };
            if (cs.HasRows)
                axes.Add(cs.Rows);
            if (cs.Slicer != null)
                axes.Add(new List<List<MdxMember>> { cs.Slicer });
            JObject CellJson(int ordinal, QueryOptions so)
            {
                var tuple = CellTuple(cs, ordinal % cs.Columns.Count, ordinal / cs.Columns.Count);
                var value = CellValue(cs.Cube, tuple);
                return Shape(so, new JObject
                {
                    ["Ordinal"] = ordinal,
                    ["Value"] = value,
                    ["FormattedValue"] = value.Type == JTokenType.String ? (string)value : ((double)value).ToString("#,0.########", CultureInfo.InvariantCulture),
                    ["Consolidated"] = tuple.Any(t => t.e.Type == "Consolidated"),
                    ["RuleDerived"] = false
                });
            }
            var json = new JObject { ["ID"] = cs.ID, ["Cube"] = new JObject { ["Name"] = cs.Cube.Name } };
            return Shape(o, json,
                ("Axes", Many(axes.Select((tuples, i) => (tuples, i)), (axis, so) => Shape(so, new JObject { ["Ordinal"] = axis.i, ["Cardinality"] = axis.tuples.Count },
                    ("Tuples", Many(axis.tuples.Select((members, i) => (members, i)), (tuple, to) => Shape(to, new JObject { ["Ordinal"] = tuple.i },
                        ("Members", Many(tuple.members, (m, mo) => MemberJson(m, 0, mo))))))))),
                ("Cells", Many(Enumerable.Range(0, cs.Columns.Count * cs.Rows.Count), CellJson)));
        }

        private Cellset GetCellset(string id) => _cellsets.TryGetValue(id, out var cs) ? cs : throw new RestException(404, "Cellset '" + id + "' not found");

        /// <summary>
        /// Body {"MDX": "SELECT ..."}; answers the cellset, which is kept for writes until it is deleted.
        /// </summary>
        [Route("POST", "ExecuteMDX")]
        private JToken ExecuteMdxCellset(Request r)
        {
            var cs = ParseSelect(Required(r, "MDX"), r.User);
            _cellsets[cs.ID] = cs;
            r.Status = 201;
            return CellsetJson(cs, r.Options);
        }

        /// <summary>
        /// Body [{"Ordinal": n, "Value": v}, ...] (or one such object): writes each cell.
        /// </summary>
        [Route("PATCH", "Cellsets()/Cells")]
        private JToken UpdateCells(Request r)
        {
            var cs = GetCellset(r[0]);
            foreach (var item in r.Body is JArray items ? (IEnumerable<JToken>)items : new[] { r.Body })
            {
                int ordinal = (int)item["Ordinal"];
                if (ordinal < 0 || ordinal >= cs.Columns.Count * cs.Rows.Count)
                    throw new RestException(400, "Cell ordinal " + ordinal + " is outside the cellset");
                WriteCell(cs.Cube, CellTuple(cs, ordinal % cs.Columns.Count, ordinal / cs.Columns.Count), item["Value"]);
            }
            return null;
        }

        [Route("DELETE", "Cellsets()")]
        private JToken DeleteCellset(Request r)
        {
            _cellsets.Remove(GetCellset(r[0]).ID);
            return null;
        }
    }
}
