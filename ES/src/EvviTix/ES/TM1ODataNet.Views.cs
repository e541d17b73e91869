using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ESObjects;
using EvviTix.ES.Managed;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvviTix.ES
{
    public partial class TM1ODataNet
    {
        /// <summary>
        /// What a view definition request expands: each axis's subset (name, expression, alias, hierarchy and
        /// dimension, elements) and each title's selected element.
        /// </summary>
        private const string AxisSubsetExpand = "$select=Name,Expression,Alias;$expand=Hierarchy($select=Name;$expand=Dimension($select=Name)),Elements($select=Name)";
        private const string ViewAxesExpand = "tm1.NativeView/Columns/Subset(" + AxisSubsetExpand + "),tm1.NativeView/Rows/Subset(" + AxisSubsetExpand
            + "),tm1.NativeView/Titles/Subset(" + AxisSubsetExpand + "),tm1.NativeView/Titles/Selected($select=Name)";

        /// <summary>
        /// What a cellset request expands: the members of each axis tuple, with their attributes and parent, and
        /// the cells.
        /// </summary>
        private const string CellsetExpand = "Axes($expand=Tuples($expand=Members($select=Name,UniqueName,Type,Attributes;$expand=Parent($select=Name))))"
            + ",Cells($select=Ordinal,Value,FormattedValue,Consolidated)";

        /// <summary>
        /// A cellset as read: the members of each column and row tuple, and the cells by ordinal (column + row *
        /// number of columns).
        /// </summary>
        private class Cellset
        {
            public string ID;
            public List<JToken[]> Columns;
            public List<JToken[]> Rows;
            public JToken[] Cells;

            public JToken Cell(int column, int row) => Cells[column + row * Columns.Count];
        }

        /// <summary>
        /// Cubes('c')/Views('v'), or PrivateViews('v') for the user's own view.
        /// </summary>
        private static string ViewPath(string cubeName, string viewName, bool privateView)
        {
            return "Cubes" + Key(cubeName) + (privateView ? "/PrivateViews" : "/Views") + Key(viewName);
        }

        private static string DimensionOf(JToken member)
        {
            return UniqueNameParts((string)member["UniqueName"])[0];
        }

        /// <summary>
        /// Runs the MDX as a cellset. Axis 0 holds the columns and, when the query has an axis 1, the next axis
        /// the rows; without one there is a single row of no members. The cellset stays on the server, for
        /// writes, until DeleteCellset.
        /// </summary>
        private Cellset ExecuteCellset(string mdx)
        {
            JToken json = Post("ExecuteMDX?$expand=" + CellsetExpand, new JObject { ["MDX"] = mdx });
            List<JToken[]> Tuples(int axis) => json["Axes"][axis]["Tuples"].Select(t => t["Members"].ToArray()).ToList();
            Cellset cellset = new Cellset { ID = (string)json["ID"], Columns = Tuples(0) };
            bool hasRows = Regex.IsMatch(Regex.Replace(mdx, @"\[(?:[^\]]|\]\])*\]", "[]"), @"\bON\s+(1|ROWS)\b", RegexOptions.IgnoreCase);
            cellset.Rows = hasRows ? Tuples(1) : new List<JToken[]> { new JToken[0] };
            cellset.Cells = new JToken[cellset.Columns.Count * cellset.Rows.Count];
            foreach (JToken cell in json["Cells"])
                cellset.Cells[(int)cell["Ordinal"]] = cell;
            return cellset;
        }

        private void DeleteCellset(string id)
        {
            Delete("Cellsets" + Key(id));
        }

        /// <summary>
        /// The members of a view dimension as an MDX set: its named subset, else its MDX (or Library), else its
        /// Members, else every member of the hierarchy.
        /// </summary>
        private static string AxisSet(ESDimensionDefn dim)
        {
            string hierarchy = Bracket(dim.Name) + "." + Bracket(string.IsNullOrEmpty(dim.HierarchyName) ? dim.Name : dim.HierarchyName);
            if (!string.IsNullOrEmpty(dim.Subset))
                return "{TM1SubsetToSet(" + hierarchy + ", \"" + dim.Subset.Replace("\"", "\"\"") + "\")}";
            string mdx = dim.LibraryToMDX();
            if (!string.IsNullOrEmpty(mdx))
                return "{" + mdx + "}";
            if (dim.Members != null && dim.Members.Count > 0)
                return "{" + string.Join(", ", dim.Members.Select(m => hierarchy + "." + Bracket(m))) + "}";
            return "{" + hierarchy + ".Members}";
        }

        /// <summary>
        /// A title's member: the first of its Members, else the first member of its set.
        /// </summary>
        private string TitleMember(ESDimensionDefn title)
        {
            string member = title.Members != null && title.Members.Count > 0 ? title.Members[0]
                : (string)Post("ExecuteMDXSetExpression?$expand=Tuples($top=1;$expand=Members($select=Name))", new JObject { ["MDX"] = AxisSet(title) })["Tuples"].FirstOrDefault()?["Members"][0]["Name"];
            if (member == null)
                throw new InvalidOperationException("The title dimension [" + title.Name + "] has no members");
            return Bracket(title.Name) + "." + Bracket(string.IsNullOrEmpty(title.HierarchyName) ? title.Name : title.HierarchyName) + "." + Bracket(member);
        }

        /// <summary>
        /// The MDX that reads a view definition: its own MDX, else the columns and the rows as cross joins of
        /// their dimensions' sets (NON EMPTY where zeros are suppressed), sliced by each title's member; with
        /// titlesOnRows the titles' whole sets come before the rows instead.
        /// </summary>
        private string ViewMdx(ESViewDefn defn, bool suppressRows, bool suppressColumns, bool titlesOnRows)
        {
            if (!string.IsNullOrEmpty(defn.MDX))
                return defn.MDX;
            List<ESDimensionDefn> rows = (titlesOnRows ? defn.TitleDims : new List<ESTitleDefn>()).Cast<ESDimensionDefn>().Concat(defn.RowDims).ToList();
            StringBuilder mdx = new StringBuilder("SELECT ");
            mdx.Append(suppressColumns ? "NON EMPTY " : "").Append(string.Join(" * ", defn.ColumnDims.Select(AxisSet))).Append(" ON 0");
            if (rows.Count > 0)
                mdx.Append(", ").Append(suppressRows ? "NON EMPTY " : "").Append(string.Join(" * ", rows.Select(AxisSet))).Append(" ON 1");
            mdx.Append(" FROM ").Append(Bracket(defn.CubeName));
            if (!titlesOnRows && defn.TitleDims.Count > 0)
                mdx.Append(" WHERE (").Append(string.Join(", ", defn.TitleDims.Select(TitleMember))).Append(")");
            return mdx.ToString();
        }

        /// <summary>
        /// A member's name as shown: the value of its caption attribute (the dimension's Caption, else
        /// "Caption") when it has one, else its name.
        /// </summary>
        private static string MemberCaption(JToken member, ESDimensionDefn dim)
        {
            string attribute = string.IsNullOrEmpty(dim?.Caption) ? "Caption" : dim.Caption;
            string caption = (string)(member["Attributes"] as JObject)?.GetValue(attribute, StringComparison.OrdinalIgnoreCase);
            return string.IsNullOrEmpty(caption) ? (string)member["Name"] : caption;
        }

        /// <summary>
        /// The values of the attributes a row dimension asks for on one member.
        /// </summary>
        private static List<ESAttribute> RowAttributes(JToken member, ESDimensionDefn dim)
        {
            List<ESAttribute> attributes = new List<ESAttribute>();
            foreach (ESAttributeDefn defn in (dim?.Attributes ?? new List<ESAttributeDefn>()).Where(a => !string.IsNullOrEmpty(a?.Name)))
            {
                JToken value = (member["Attributes"] as JObject)?.GetValue(defn.Name, StringComparison.OrdinalIgnoreCase);
                bool number = value != null && (value.Type == JTokenType.Integer || value.Type == JTokenType.Float);
                attributes.Add(new ESAttribute { Name = defn.Name, Value = number ? (object)(decimal)value : (string)value ?? "", DataType = number ? ESAttributeType.Numeric : ESAttributeType.String, IsCustom = true });
            }
            return attributes;
        }

        /// <summary>
        /// A cell's value: text for a string cell, else a decimal (0 when empty).
        /// </summary>
        private static object CellValue(JToken cell)
        {
            JToken value = cell?["Value"];
            if (value == null || value.Type == JTokenType.Null)
                return 0m;
            return value.Type == JTokenType.String ? (object)(string)value : (decimal)(double)value;
        }

        /// <summary>
        /// The views of a cube: the public ones and, when asked for, then the user's private ones.
        /// </summary>
        public ESList TM1CubeViews(string cubeName, bool includePrivateViews)
        {
            ESList list = new ESList { Type = ESListType.CubeView };
            foreach (string collection in includePrivateViews ? new[] { "/Views", "/PrivateViews" } : new[] { "/Views" })
            {
                foreach (JToken view in Get("Cubes" + Key(cubeName) + collection + "?$select=Name")["value"])
                    list.Items.Add(new ESViewItem { ID = (string)view["Name"], Name = (string)view["Name"], Type = ESObjectType.TM1 });
            }
            return list;
        }

        /// <summary>
        /// A view's definition, or null when the server has no such view. An MDX view gives MDX; a native view
        /// gives its column, row and title dimensions, each with its named Subset, else its expression as MDX,
        /// and the subset's alias as Alias and Caption. Members holds a row or column subset's elements (left
        /// out for a named or dynamic subset larger than a threshold above 0) and a title's selected element
        /// (first, followed by the other elements of an unnamed subset without expression).
        /// CubeDimensions lists the cube's dimensions in cube order.
        /// </summary>
        public ESViewDefn GetViewDefn(string cubeName, string viewName, int largeSubsetThreshold, bool privateView)
        {
            JToken view;
            try
            {
                view = Get(ViewPath(cubeName, viewName, privateView) + "?$expand=" + ViewAxesExpand);
            }
            catch (ODataException ex) when (ex.Status == 404)
            {
                return null;
            }
            ESViewDefn defn = new ESViewDefn
            {
                CubeName = cubeName,
                ViewName = (string)view["Name"],
                MDX = (string)view["MDX"],
                SuppressZerosOnColumns = (bool?)view["SuppressEmptyColumns"] ?? false,
                SuppressZerosOnRows = (bool?)view["SuppressEmptyRows"] ?? false
            };
            T Axis<T>(JToken axis) where T : ESDimensionDefn, new()
            {
                JToken subset = axis["Subset"];
                T dim = new T { Name = (string)subset["Hierarchy"]["Dimension"]["Name"], HierarchyName = (string)subset["Hierarchy"]["Name"] };
                string expression = (string)subset["Expression"], alias = (string)subset["Alias"];
                if (!string.IsNullOrEmpty((string)subset["Name"]))
                    dim.Subset = (string)subset["Name"];
                else if (!string.IsNullOrEmpty(expression))
                    dim.MDX = expression;
                if (!string.IsNullOrEmpty(alias))
                {
                    dim.Alias = alias;
                    dim.Caption = alias;
                }
                JArray elements = (JArray)subset["Elements"];
                if (axis["Selected"] is JObject selected)
                {
                    dim.Members.Add((string)selected["Name"]);
                    // A title's unnamed subset without expression is kept whole: its other elements follow the selected one.
                    if (dim.Subset == null && dim.MDX == null)
                        dim.Members.AddRange(elements.Select(e => (string)e["Name"]).Where(e => e != dim.Members[0]));
                }
                else if (largeSubsetThreshold <= 0 || elements.Count <= largeSubsetThreshold || dim.Subset == null && dim.MDX == null)
                    dim.Members.AddRange(elements.Select(e => (string)e["Name"]));
                return dim;
            }
            defn.ColumnDims.AddRange((view["Columns"] ?? new JArray()).Select(Axis<ESColumnDefn>));
            defn.RowDims.AddRange((view["Rows"] ?? new JArray()).Select(Axis<ESRowDefn>));
            defn.TitleDims.AddRange((view["Titles"] ?? new JArray()).Select(Axis<ESTitleDefn>));
            List<ESDimensionDefn> axes = defn.ColumnDims.Cast<ESDimensionDefn>().Concat(defn.RowDims).Concat(defn.TitleDims).ToList();
            foreach (ESDimension dim in TM1CubeDimensions(cubeName))
                defn.CubeDimensions.Add(axes.FirstOrDefault(a => string.Equals(a.Name, dim.Name, StringComparison.OrdinalIgnoreCase)) ?? new ESDimensionDefn { Name = dim.Name });
            return defn;
        }

        /// <summary>
        /// Reads the data of a view definition (its MDX, or its columns, rows and titles with the zero
        /// suppression it asks for) into an ESView: one row per row tuple, up to RowLimit, holding the row
        /// members with the row dimensions' attributes and a cell per column tuple, whose ID joins the column
        /// members with "|". Rows go to onObjectCreated when it is given, else into RowSet.
        /// </summary>
        public ESView GetView(ESViewDefn viewDefn, Action<ESBase> onObjectCreated)
        {
            // A definition that only names a stored view is filled in from that view.
            if (viewDefn.RowDims.Count == 0 && viewDefn.ColumnDims.Count == 0 && string.IsNullOrEmpty(viewDefn.MDX))
                viewDefn = GetViewDefn(viewDefn.CubeName, viewDefn.ViewName, 0, false) ?? throw new ODataException(404, "View '" + viewDefn.ViewName + "' not found in cube '" + viewDefn.CubeName + "'");
            Cellset cellset = ExecuteCellset(ViewMdx(viewDefn, viewDefn.SuppressZerosOnRows, viewDefn.SuppressZerosOnColumns, false));
            DeleteCellset(cellset.ID);
            ESView view = new ESView { CubeName = viewDefn.CubeName, ViewName = viewDefn.ViewName, SandboxName = viewDefn.SandboxName };
            List<ESDimensionDefn> rowDims = viewDefn.RowDims.Cast<ESDimensionDefn>().ToList();
            List<ESDimensionDefn> columnDims = viewDefn.ColumnDims.Cast<ESDimensionDefn>().ToList();
            ESDimensionDefn At(List<ESDimensionDefn> dims, int i) => i < dims.Count ? dims[i] : null;

            List<ESColumn> columns = new List<ESColumn>();
            for (int c = 0; c < cellset.Columns.Count; c++)
            {
                bool text = cellset.Rows.Count > 0 && CellValue(cellset.Cell(c, 0)) is string;
                columns.Add(new ESColumn
                {
                    ID = string.Join("|", cellset.Columns[c].Select(m => (string)m["Name"])),
                    Name = string.Join("|", cellset.Columns[c].Select((m, i) => MemberCaption(m, At(columnDims, i)))),
                    DataType = text ? FormattedType.String : FormattedType.Numeric,
                    SourceDataType = text ? ESDataType.String : ESDataType.Number
                });
            }
            view.RowSet.ColDims = string.Join("|", cellset.Columns.Count > 0 ? cellset.Columns[0].Select(DimensionOf) : columnDims.Select(d => d.Name));

            int rowCount = viewDefn.RowLimit > 0 ? Math.Min(viewDefn.RowLimit, cellset.Rows.Count) : cellset.Rows.Count;
            for (int r = 0; r < rowCount; r++)
            {
                ESRow row = new ESRow { RefParent = view };
                JToken[] tuple = cellset.Rows[r];
                for (int i = 0; i < tuple.Length; i++)
                {
                    row.RowDimensions.Add(new ESRowDimension
                    {
                        DimName = DimensionOf(tuple[i]),
                        ID = (string)tuple[i]["Name"],
                        Name = MemberCaption(tuple[i], At(rowDims, i)),
                        ParentID = (string)(tuple[i]["Parent"] as JObject)?["Name"],
                        Attributes = RowAttributes(tuple[i], At(rowDims, i))
                    });
                }
                for (int c = 0; c < columns.Count; c++)
                {
                    JToken cell = cellset.Cell(c, r);
                    object value = CellValue(cell);
                    row.Columns.Add(new ESColumn
                    {
                        ID = columns[c].ID,
                        Name = columns[c].Name,
                        Value = value,
                        FormattedValue = (string)cell?["FormattedValue"],
                        DataType = value is string ? FormattedType.String : FormattedType.Numeric,
                        SourceDataType = value is string ? ESDataType.String : ESDataType.Number
                    });
                }
                if (onObjectCreated != null)
                    onObjectCreated(row);
                else
                    view.RowSet.Rows.Add(row);
            }

            List<string> rowDimNames = cellset.Rows.Count > 0 && cellset.Rows[0].Length > 0 ? cellset.Rows[0].Select(DimensionOf).ToList() : rowDims.Select(d => d.Name).ToList();
            view.RowTemplate = new ESRow
            {
                RowDimensions = rowDimNames.Select((name, i) => new ESRowDimension
                {
                    DimName = name,
                    Attributes = (At(rowDims, i)?.Attributes ?? new List<ESAttributeDefn>()).Where(a => !string.IsNullOrEmpty(a?.Name)).Select(a => new ESAttribute { Name = a.Name, Value = "" }).ToList()
                }).ToList(),
                Columns = columns.Select(c => new ESColumn { ID = c.ID, Name = c.Name, Value = c.SourceDataType == ESDataType.String ? (object)"" : 0.00, DataType = c.DataType, SourceDataType = c.SourceDataType }).ToList()
            };
            return view;
        }

        /// <summary>
        /// The data of a stored view, as GetView reads its definition; a view the server does not have throws
        /// ODataException 404.
        /// </summary>
        public ESView GetNativeView(string cubeName, string viewName, bool privateView)
        {
            ESViewDefn defn = GetViewDefn(cubeName, viewName, 0, privateView) ?? throw new ODataException(404, "View '" + viewName + "' not found in cube '" + cubeName + "'");
            return GetView(defn, null);
        }

        /// <summary>
        /// Stores a view: an MDX view for a definition with MDX, else a native view whose dimensions are bound
        /// to their named subsets or given as anonymous subsets (an expression from MDX or Library, else their
        /// Members); a title selects the first of its Members.
        /// </summary>
        public void CreateView(ESViewDefn viewDefn, bool isPrivate)
        {
            JObject body;
            if (!string.IsNullOrEmpty(viewDefn.MDX))
                body = new JObject { ["@odata.type"] = "ibm.tm1.api.v1.MDXView", ["Name"] = viewDefn.ViewName, ["MDX"] = viewDefn.MDX };
            else
            {
                JObject Axis(ESDimensionDefn dim, bool title)
                {
                    string hierarchyName = string.IsNullOrEmpty(dim.HierarchyName) ? dim.Name : dim.HierarchyName;
                    string hierarchy = "Dimensions('" + dim.Name.Replace("'", "''") + "')/Hierarchies('" + hierarchyName.Replace("'", "''") + "')";
                    JObject axis = new JObject();
                    if (!string.IsNullOrEmpty(dim.Subset))
                        axis["Subset@odata.bind"] = hierarchy + "/Subsets('" + dim.Subset.Replace("'", "''") + "')";
                    else
                    {
                        JObject subset = new JObject { ["Hierarchy@odata.bind"] = hierarchy };
                        string mdx = dim.LibraryToMDX();
                        if (!string.IsNullOrEmpty(mdx) || dim.Members == null || dim.Members.Count == 0)
                            subset["Expression"] = !string.IsNullOrEmpty(mdx) ? mdx : AxisSet(dim);
                        else
                            subset["Elements@odata.bind"] = new JArray(dim.Members.Select(m => ElementBind(dim.Name, hierarchyName, m)));
                        if (!string.IsNullOrEmpty(dim.Alias))
                            subset["Alias"] = dim.Alias;
                        axis["Subset"] = subset;
                    }
                    if (title && dim.Members != null && dim.Members.Count > 0)
                        axis["Selected@odata.bind"] = ElementBind(dim.Name, hierarchyName, dim.Members[0]);
                    return axis;
                }
                body = new JObject
                {
                    ["@odata.type"] = "ibm.tm1.api.v1.NativeView",
                    ["Name"] = viewDefn.ViewName,
                    ["Columns"] = new JArray(viewDefn.ColumnDims.Select(d => Axis(d, false))),
                    ["Rows"] = new JArray(viewDefn.RowDims.Select(d => Axis(d, false))),
                    ["Titles"] = new JArray(viewDefn.TitleDims.Select(d => Axis(d, true))),
                    ["SuppressEmptyColumns"] = viewDefn.SuppressZerosOnColumns,
                    ["SuppressEmptyRows"] = viewDefn.SuppressZerosOnRows
                };
            }
            Post("Cubes" + Key(viewDefn.CubeName) + (isPrivate ? "/PrivateViews" : "/Views"), body);
        }

        public void DeleteView(string cubeName, string viewName, bool privateView)
        {
            Delete(ViewPath(cubeName, viewName, privateView));
        }

        /// <summary>
        /// Writes the cells of an ESView back to the cube through the view definition: its cells are read as a
        /// cellset, each row and column of the ESView is matched to its tuple by member IDs, and the values go
        /// to the leaf cells in one cellset update. Consolidated cells are left alone, and cells the view no
        /// longer has are left out and logged.
        /// </summary>
        public void WriteView(ESView esView, ESViewDefn viewDefn)
        {
            string mdx = string.IsNullOrEmpty(viewDefn.MDX) ? ViewMdx(viewDefn, false, false, false) : Regex.Replace(viewDefn.MDX, @"\bNON\s+EMPTY\b", "", RegexOptions.IgnoreCase);
            Cellset cellset = ExecuteCellset(mdx);
            try
            {
                Dictionary<string, int> Index(List<JToken[]> tuples)
                {
                    Dictionary<string, int> index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < tuples.Count; i++)
                    {
                        string key = string.Join("|", tuples[i].Select(m => (string)m["Name"]));
                        if (!index.ContainsKey(key))
                            index[key] = i;
                    }
                    return index;
                }
                Dictionary<string, int> rows = Index(cellset.Rows), columns = Index(cellset.Columns);
                JArray updates = new JArray();
                int missing = 0;
                foreach (ESRow row in esView.RowSet.Rows)
                {
                    if (!rows.TryGetValue(string.Join("|", row.RowDimensions.Select(d => d.ID)), out int r))
                    {
                        missing += row.Columns.Count;
                        continue;
                    }
                    foreach (ESColumn column in row.Columns)
                    {
                        JToken cell = column.ID != null && columns.TryGetValue(column.ID, out int c) ? cellset.Cell(c, r) : null;
                        if (cell == null)
                            missing++;
                        else if (column.Value != null && (bool?)cell["Consolidated"] != true)
                            updates.Add(new JObject
                            {
                                ["Ordinal"] = cell["Ordinal"],
                                ["Value"] = cell["Value"]?.Type == JTokenType.String ? (JToken)Convert.ToString(column.Value, CultureInfo.InvariantCulture) : Convert.ToDouble(column.Value, CultureInfo.InvariantCulture)
                            });
                    }
                }
                if (updates.Count > 0)
                    Patch("Cellsets" + Key(cellset.ID) + "/Cells", updates);
                if (missing > 0)
                    WriteLog(LogLevel.Warning, AppSection.Views, missing + " cells of view [" + viewDefn.CubeName + "].[" + viewDefn.ViewName + "] are not in the cube view and were not written", "", 0, "TM1ODataNet.Views.cs", "WriteView");
            }
            finally
            {
                DeleteCellset(cellset.ID);
            }
        }

        /// <summary>
        /// Sets every numeric cell of a view to zero over all members of its title dimensions' subsets: the view's
        /// non-empty cells, with the titles' sets on the rows, are read as a cellset and 0 is written to each;
        /// the server spreads a zero on a consolidated cell down to its leaves.
        /// </summary>
        public void ZeroOutView(string cubeName, string viewName, bool privateView)
        {
            ESViewDefn defn = GetViewDefn(cubeName, viewName, 0, privateView) ?? throw new ODataException(404, "View '" + viewName + "' not found in cube '" + cubeName + "'");
            Cellset cellset = ExecuteCellset(ViewMdx(defn, true, true, true));
            try
            {
                JArray updates = new JArray(cellset.Cells
                    .Where(c => c != null && (c["Value"].Type == JTokenType.Integer || c["Value"].Type == JTokenType.Float) && (double)c["Value"] != 0)
                    .Select(c => new JObject { ["Ordinal"] = c["Ordinal"], ["Value"] = 0 }));
                if (updates.Count > 0)
                    Patch("Cellsets" + Key(cellset.ID) + "/Cells", updates);
            }
            finally
            {
                DeleteCellset(cellset.ID);
            }
        }

        /// <summary>
        /// Answers a query over a published view, SELECT [TOP n] * | column, ... FROM view: the view named is
        /// found through getPublishedView and read through getViewDefn's definition, each row is mapped to its
        /// column values by getMappedValues, and the rows go to the stream as a JSON array of objects (every
        /// mapped column for *).
        /// </summary>
        public void ESViewBySql(string sql, Stream outputStream, Func<string, ESPublishedView> getPublishedView,
            Func<ESPublishedView, List<ESDataColumnInfo>> getViewColumns,
            Func<ESPublishedView, ESRow, Hashtable> getMappedValues,
            Func<ESPublishedView, ESViewDefn> getViewDefn,
            RequestContextNet context)
        {
            Match query = Regex.Match(sql ?? "", @"^\s*SELECT\s+(?:TOP\s+(\d+)\s+)?(.+?)\s+FROM\s+(\[[^\]]+\]|""[^""]+""|\S+)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!query.Success)
                throw new NotSupportedException("Only SELECT [TOP n] columns FROM view is supported: " + sql);
            string viewName = query.Groups[3].Value.Trim('[', ']', '"');
            ESPublishedView published = getPublishedView(viewName) ?? throw new ArgumentException("No published view [" + viewName + "]");
            List<string> names = query.Groups[2].Value.Trim() == "*" ? null : query.Groups[2].Value.Split(',').Select(n => n.Trim().Trim('[', ']', '"')).ToList();
            int top = query.Groups[1].Success ? int.Parse(query.Groups[1].Value) : int.MaxValue;
            using (JsonTextWriter writer = new JsonTextWriter(new StreamWriter(outputStream, new UTF8Encoding(false), 4096, true)))
            {
                writer.WriteStartArray();
                int count = 0;
                GetView(getViewDefn(published), row =>
                {
                    if (count++ >= top)
                        return;
                    Hashtable values = getMappedValues(published, (ESRow)row);
                    writer.WriteStartObject();
                    foreach (string name in names ?? values.Keys.Cast<object>().Select(k => k.ToString()).ToList())
                    {
                        writer.WritePropertyName(name);
                        (values[name] == null ? JValue.CreateNull() : JToken.FromObject(values[name])).WriteTo(writer);
                    }
                    writer.WriteEndObject();
                });
                writer.WriteEndArray();
            }
        }
    }
}
