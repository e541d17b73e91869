/*
 * Reads and changes cubes on the server over its REST API. It lists cubes, reads a cube's
 * dimensions, lays a cube out as a default view, creates and deletes cubes, and reads, sets and
 * clears their rules. Each method builds a request path from Cubes and Key of the cube's name,
 * then hands it to the class's Get, Post, Patch or Delete. TM1ServerCubes keeps names through
 * PassesFilters, which hides control objects unless the filters ask for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESObjects;
using Newtonsoft.Json.Linq;

namespace EvviTix.ES
{
    public partial class TM1ODataNet
    {
        /// <summary>
        /// True for a control object, whose name starts with "}".
        /// </summary>
        private static bool IsControlObject(string name)
        {
            return name.StartsWith("}");
        }

        /// <summary>
        /// Keeps a name when the filters allow it: control objects only when asked for, and only the
        /// NameFilters names when there are any.
        /// </summary>
        private static bool PassesFilters(QueryFilters filters, string name)
        {
            // With no filters, control objects are hidden and every other name is kept.
            if (filters == null)
                return !IsControlObject(name);
            if (IsControlObject(name) && !filters.IncludeControlObjects)
                return false;
            // An empty or missing NameFilters list keeps every name. Otherwise the match ignores
            // case, so "sales" keeps Sales.
            return filters.NameFilters == null || filters.NameFilters.Count == 0
                || filters.NameFilters.Any(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
        }

        public ESCubeList TM1ServerCubes(QueryFilters filters)
        {
            ESCubeList list = new ESCubeList { Type = ESListType.NameSpace };
            // Only names are selected, so each item carries the cube name as both ID and Name.
            foreach (JToken cube in Get("Cubes?$select=Name")["value"])
            {
                string name = (string)cube["Name"];
                if (PassesFilters(filters, name))
                    list.Items.Add(new ESCubeItem { ID = name, Name = name, Type = ESObjectType.TM1 });
            }
            return list;
        }

        public List<ESDimension> TM1CubeDimensions(string cubeName)
        {
            return Get("Cubes" + Key(cubeName) + "/Dimensions?$select=Name")["value"]
                .Select(d => new ESDimension { Name = (string)d["Name"] }).ToList();
        }

        /// <summary>
        /// The cube as its default view: every dimension in CubeDimensions, the last on columns, the one
        /// before on rows and the others as titles.
        /// </summary>
        public TM1CubeDefn TM1CubeDefnGet(string cubeName)
        {
            JToken cube = Get("Cubes" + Key(cubeName) + "?$select=Name&$expand=Dimensions($select=Name)");
            TM1CubeDefn defn = new TM1CubeDefn { CubeName = (string)cube["Name"] };
            List<string> dims = cube["Dimensions"].Select(d => (string)d["Name"]).ToList();
            // With dimensions Year, Region and Account, Year becomes a title, Region goes on rows
            // and Account on columns. A single dimension goes on columns and leaves no rows or
            // titles.
            for (int i = 0; i < dims.Count; i++)
            {
                // The hierarchy name is set to the dimension's own name, so each dimension uses
                // the hierarchy named like it.
                defn.CubeDimensions.Add(new TM1DimensionDefn { Name = dims[i], HierarchyName = dims[i] });
                if (i == dims.Count - 1)
                    defn.ColumnDims.Add(new TM1ColumnDefn { Name = dims[i], HierarchyName = dims[i] });
                else if (i == dims.Count - 2)
                    defn.RowDims.Add(new TM1RowDefn { Name = dims[i], HierarchyName = dims[i] });
                else
                    defn.TitleDims.Add(new TM1TitleDefn { Name = dims[i], HierarchyName = dims[i] });
            }
            return defn;
        }

        public void TM1CubeCreate(string cubeName, List<string> dimensions)
        {
            JObject body = new JObject
            {
                ["Name"] = cubeName,
                ["Dimensions@odata.bind"] = new JArray(dimensions.Select(d => "Dimensions('" + d.Replace("'", "''") + "')"))
            };
            Post("Cubes", body);
        }

        public void TM1CubeDelete(string cubeName)
        {
            Delete("Cubes" + Key(cubeName));
        }

        public void TM1CubeRuleCreate(string cubeName, string rule)
        {
            // A null rule is sent as empty text, the same value TM1CubeRuleDelete sends to clear
            // the rules.
            Patch("Cubes" + Key(cubeName), new JObject { ["Rules"] = rule ?? "" });
        }

        public void TM1CubeRuleDelete(string cubeName)
        {
            Patch("Cubes" + Key(cubeName), new JObject { ["Rules"] = "" });
        }

        public ESRuleDefn TM1RuleDefnGet(string cubeName)
        {
            JToken cube = Get("Cubes" + Key(cubeName) + "?$select=Name,Rules");
            // A cube without rules gives an empty Rule rather than null.
            return new TM1RuleDefn { CubeName = (string)cube["Name"], Rule = (string)cube["Rules"] ?? "" };
        }
    }
}
