using System;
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
        /// The server's processes, as items of type TM1. Names starting with } are control processes, left out
        /// unless asked for. The REST API has no private processes, so includePrivate changes nothing.
        /// </summary>
        public ESList TM1ServerProcesses(bool includeControlObjects, bool includePrivate)
        {
            return NamedItems(Get("Processes?$select=Name"), includeControlObjects, ESObjectType.TM1);
        }

        /// <summary>
        /// A list item for each entity of a collection answer, by its Name; control objects (}name) only when asked for.
        /// </summary>
        private static ESList NamedItems(JToken answer, bool includeControlObjects, ESObjectType type)
        {
            ESList list = new ESList { Type = ESListType.NameSpace };
            foreach (string name in answer["value"].Select(x => (string)x["Name"]))
                if (includeControlObjects || !name.StartsWith("}"))
                    list.Items.Add(new ESListItem { ID = name, Name = name, Type = type });
            return list;
        }

        public ESProcessDefn TM1ProcessDefnGet(string processName)
        {
            return TM1ProcessDefnGet(processName, null);
        }

        /// <summary>
        /// A process with its parameters, procedures, data source and variables (as the data source's columns);
        /// no data source when its type is None. The filters have nothing to choose: the whole definition is read.
        /// </summary>
        public ESProcessDefn TM1ProcessDefnGet(string processName, ProcessDefnQueryFilters filters)
        {
            JToken process = Get("Processes" + Key(processName));
            ESProcessDefn defn = new ESProcessDefn
            {
                Name = (string)process["Name"],
                Prolog = (string)process["PrologProcedure"],
                MetaData = (string)process["MetadataProcedure"],
                Data = (string)process["DataProcedure"],
                Epilog = (string)process["EpilogProcedure"],
                Parameters = process["Parameters"].Select(p => new ESProcessParameter
                {
                    Name = (string)p["Name"],
                    // A numeric default is read as a double, whether the server writes 1 or 1.0.
                    Default = (string)p["Type"] == "Numeric" ? (double?)p["Value"] : ((JValue)p["Value"])?.Value,
                    Type = (string)p["Type"] == "Numeric" ? ESProcessParameterType.ESPPT_NUMERIC : ESProcessParameterType.ESProcessParameterString
                }).ToList()
            };
            JToken source = process["DataSource"];
            string type = (string)source?["Type"];
            if (!string.IsNullOrEmpty(type) && type != "None")
                defn.Datasource = new ESProcessDatasource
                {
                    Name = (string)source["dataSourceNameForServer"],
                    Cube = type == "TM1CubeView" ? (string)source["dataSourceNameForServer"] : null,
                    View = (string)source["view"],
                    Query = (string)source["query"],
                    Password = (string)source["password"],
                    Unicode = (bool?)source["usesUnicode"] ?? false,
                    Delimiter = (string)source["asciiDelimiterChar"],
                    HeaderRecords = (int?)source["asciiHeaderRecords"] ?? 0,
                    Columns = (process["Variables"] ?? new JArray()).Select(v => new ESProcessColumn { Name = (string)v["Name"], VarPosition = (int?)v["Position"] ?? 0 }).ToList()
                };
            return defn;
        }

        /// <summary>
        /// A process definition as the REST API takes it. The data source's type follows from what it holds: a cube
        /// (TM1CubeView), else a query (ODBC), else a file (ASCII); None when there is no data source. Parameters
        /// without a name are left out.
        /// </summary>
        private static JObject ProcessBody(ESProcessDefn defn)
        {
            ESProcessDatasource source = defn.Datasource;
            JObject dataSource = new JObject { ["Type"] = "None" };
            if (source != null)
            {
                string type = !string.IsNullOrEmpty(source.Cube) ? "TM1CubeView" : !string.IsNullOrEmpty(source.Query) ? "ODBC" : "ASCII";
                string name = type == "TM1CubeView" ? source.Cube : source.Name;
                dataSource = new JObject
                {
                    ["Type"] = type,
                    ["dataSourceNameForServer"] = name,
                    ["dataSourceNameForClient"] = name,
                    ["view"] = source.View,
                    ["query"] = source.Query,
                    ["password"] = source.Password,
                    ["usesUnicode"] = source.Unicode,
                    ["asciiDelimiterChar"] = source.Delimiter,
                    ["asciiHeaderRecords"] = source.HeaderRecords
                };
                foreach (JProperty unset in dataSource.Properties().Where(p => p.Value.Type == JTokenType.Null).ToList())
                    unset.Remove();
            }
            return new JObject
            {
                ["Name"] = defn.Name,
                ["PrologProcedure"] = defn.Prolog ?? "",
                ["MetadataProcedure"] = defn.MetaData ?? "",
                ["DataProcedure"] = defn.Data ?? "",
                ["EpilogProcedure"] = defn.Epilog ?? "",
                ["DataSource"] = dataSource,
                ["Parameters"] = new JArray(defn.Parameters.Where(p => !string.IsNullOrEmpty(p.Name)).Select(p => new JObject
                {
                    ["Name"] = p.Name,
                    ["Value"] = p.Type == ESProcessParameterType.ESPPT_NUMERIC ? (JToken)Convert.ToDouble(p.Default ?? 0, CultureInfo.InvariantCulture) : Convert.ToString(p.Default, CultureInfo.InvariantCulture),
                    ["Type"] = p.Type == ESProcessParameterType.ESPPT_NUMERIC ? "Numeric" : "String"
                })),
                ["Variables"] = new JArray((source?.Columns ?? new List<ESProcessColumn>()).Select(c => new JObject
                {
                    ["Name"] = c.Name,
                    ["Type"] = "String",
                    ["Position"] = c.VarPosition,
                    ["StartByte"] = 0,
                    ["EndByte"] = 0
                }))
            };
        }

        public void TM1ProcessCreateByDefn(ESProcessDefn defn)
        {
            Post("Processes", ProcessBody(defn));
        }

        /// <summary>
        /// Replaces the procedures, parameters, data source and variables of the process the definition names.
        /// </summary>
        public void TM1ProcessPatchByDefn(ESProcessDefn defn)
        {
            JObject body = ProcessBody(defn);
            body.Remove("Name");
            Patch("Processes" + Key(defn.Name), body);
        }

        public void TM1ProcessDelete(string processName)
        {
            Delete("Processes" + Key(processName));
        }

        /// <summary>
        /// Runs a process with the given parameter values (its defaults for the others) and waits for it; a run
        /// that does not complete successfully throws with the server's status.
        /// </summary>
        public void TM1ExecuteProcessByName(string processName, List<ESProcessParameter> parameters)
        {
            JToken result = Post("Processes" + Key(processName) + "/tm1.ExecuteWithReturn", new JObject { ["Parameters"] = new JArray(parameters.Select(p => new JObject
            {
                ["Name"] = p.Name,
                ["Value"] = p.Type == ESProcessParameterType.ESPPT_NUMERIC ? (JToken)Convert.ToDouble(p.Default ?? 0, CultureInfo.InvariantCulture) : Convert.ToString(p.Default, CultureInfo.InvariantCulture)
            })) });
            string status = (string)result?["ProcessExecuteStatusCode"];
            if (status != null && status != "CompletedSuccessfully")
                throw new Exception("Process '" + processName + "' ended with status " + status);
        }
    }
}
