using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ESObjects;
using Newtonsoft.Json.Linq;

namespace EvviTix.ES
{
    public partial class TM1ODataNet
    {
        /// <summary>
        /// The server's chores; names starting with } are control chores, left out unless asked for.
        /// </summary>
        public ESList TM1ServerChores(bool includeControlObjects)
        {
            return NamedItems(Get("Chores?$select=Name"), includeControlObjects, ESObjectType.NotSet);
        }

        /// <summary>
        /// The chores with a task that runs the process.
        /// </summary>
        public ESList TM1ProcessChores(string processName)
        {
            ESList list = new ESList { Type = ESListType.NameSpace };
            foreach (JToken chore in Get("Chores?$select=Name&$expand=Tasks($expand=Process($select=Name))")["value"])
                if (chore["Tasks"].Any(t => string.Equals((string)t["Process"]?["Name"], processName, StringComparison.OrdinalIgnoreCase)))
                    list.Items.Add(new ESListItem { ID = (string)chore["Name"], Name = (string)chore["Name"] });
            return list;
        }

        /// <summary>
        /// A chore with its schedule (StartTime in ISO 8601, Frequency such as P1DT02H00M00S and its parts) and
        /// its steps. A step lists a value for each parameter of its process in the process's order (Order 1, 2,
        /// ...): the step's own value, else the process's default.
        /// </summary>
        public ESChoreDefn TM1ChoreDefnGet(string choreName)
        {
            JToken chore = Get("Chores" + Key(choreName) + "?$expand=Tasks($expand=Process($select=Name,Parameters))");
            JToken start = chore["StartTime"];
            Match frequency = Regex.Match((string)chore["Frequency"] ?? "", @"P(\d+)DT(\d+)H(\d+)M(\d+)S");
            TM1ChoreDefn defn = new TM1ChoreDefn
            {
                Name = (string)chore["Name"],
                Active = (bool?)chore["Active"] ?? false,
                StartTime = start?.Type == JTokenType.Date ? ((DateTime)start).ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture) : (string)start,
                Frequency = (string)chore["Frequency"],
                Days = frequency.Success ? int.Parse(frequency.Groups[1].Value) : 0,
                Hours = frequency.Success ? int.Parse(frequency.Groups[2].Value) : 0,
                Minutes = frequency.Success ? int.Parse(frequency.Groups[3].Value) : 0,
                Seconds = frequency.Success ? int.Parse(frequency.Groups[4].Value) : 0
            };
            foreach (JToken task in chore["Tasks"])
            {
                ESChoreProcess step = new ESChoreProcess { Name = (string)task["Process"]?["Name"] };
                foreach (JToken parameter in task["Process"]?["Parameters"] ?? new JArray())
                {
                    JToken value = task["Parameters"]?.FirstOrDefault(p => string.Equals((string)p["Name"], (string)parameter["Name"], StringComparison.OrdinalIgnoreCase))?["Value"] ?? parameter["Value"];
                    step.Parameters.Add(new ESChoreProcessParam
                    {
                        Order = step.Parameters.Count + 1,
                        Type = (string)parameter["Type"] == "Numeric" ? ChoreParamType.Numeric : ChoreParamType.String,
                        Value = Convert.ToString(((JValue)value).Value, CultureInfo.InvariantCulture)
                    });
                }
                defn.Processes.Add(step);
            }
            return defn;
        }

        /// <summary>
        /// Creates a chore, inactive, from its definition: StartTime (else now), Frequency (else made of Days,
        /// Hours, Minutes and Seconds) and a task for each named step, whose values go by Order to the parameters
        /// of its process in their order.
        /// </summary>
        public void TM1ChoreCreateByDefn(ESChoreDefn defn)
        {
            JArray tasks = new JArray();
            foreach (ESChoreProcess step in defn.Processes.Where(p => !string.IsNullOrEmpty(p.Name)))
            {
                JArray names = (JArray)Get("Processes" + Key(step.Name) + "?$select=Parameters")["Parameters"];
                tasks.Add(new JObject
                {
                    ["Process@odata.bind"] = "Processes('" + step.Name.Replace("'", "''") + "')",
                    ["Parameters"] = new JArray(step.Parameters.Where(p => p.Order >= 1 && p.Order <= names.Count).Select(p => new JObject
                    {
                        ["Name"] = names[p.Order - 1]["Name"],
                        ["Value"] = p.Type == ChoreParamType.Numeric ? (JToken)double.Parse(p.Value, CultureInfo.InvariantCulture) : p.Value
                    }))
                });
            }
            Post("Chores", new JObject
            {
                ["Name"] = defn.Name,
                ["StartTime"] = !string.IsNullOrEmpty(defn.StartTime) ? defn.StartTime : DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
                ["DSTSensitive"] = false,
                ["ExecutionMode"] = "SingleCommit",
                ["Frequency"] = !string.IsNullOrEmpty(defn.Frequency) ? defn.Frequency : string.Format("P{0}DT{1:00}H{2:00}M{3:00}S", defn.Days, defn.Hours, defn.Minutes, defn.Seconds),
                ["Tasks"] = tasks
            });
        }

        public void TM1ChoreDelete(string choreName)
        {
            Delete("Chores" + Key(choreName));
        }

        public void TM1ChoreActivate(string choreName)
        {
            Post("Chores" + Key(choreName) + "/tm1.Activate", null);
        }
    }
}
