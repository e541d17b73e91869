// Stand-in for the TM1 server's REST API: chores (list, entity with its tasks, create, delete, activate).
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace TM1RestServer
{
    public partial class RestServer
    {
        private JObject ChoreJson(Chore c, QueryOptions o)
        {
            // DSTSensitive is always false in this stub, and CreateChore ignores it in the body,
            // whereas the TM1 server stores the value a chore is created with.
            var json = new JObject
            {
                ["Name"] = c.Name,
                ["StartTime"] = c.StartTime,
                ["DSTSensitive"] = false,
                ["Active"] = c.Active,
                ["ExecutionMode"] = c.ExecutionMode,
                ["Frequency"] = c.Frequency
            };
            return Shape(o, json, ("Tasks", Many(c.Tasks.Select((t, step) => (t, step)), (x, so) => TaskJson(x.t, x.step, so))));
        }

        private JObject TaskJson(ChoreTask t, int step, QueryOptions o)
        {
            var json = new JObject
            {
                ["Step"] = step,
                ["Parameters"] = new JArray(t.Parameters.Select(x => new JObject { ["Name"] = x.Name, ["Value"] = x.Value }))
            };
            return Shape(o, json, ("Process", One(Model.Find(Model.Processes, t.Process), ProcessJson)));
        }

        [Route("GET", "Chores")]
        private JToken GetChores(Request r) => List(r.Options, Model.Chores.Select(c => ChoreJson(c, r.Options)));

        [Route("GET", "Chores()")]
        private JToken GetChore(Request r) => ChoreJson(Model.Get(Model.Chores, r[0], "Chore"), r.Options);

        /// <summary>
        /// Body {"Name", "StartTime", "Frequency", "ExecutionMode", "Tasks": [{"Process@odata.bind":
        /// "Processes('p')", "Parameters": [{"Name", "Value"}]}]}: each task names an existing process and its
        /// parameters. A new chore is inactive.
        /// </summary>
        [Route("POST", "Chores")]
        private JToken CreateChore(Request r)
        {
            string name = Required(r, "Name");
            CheckNew(Model.Chores, name, "Chore");
            var start = r.Body["StartTime"];
            var chore = new Chore
            {
                Name = name,
                StartTime = start?.Type == JTokenType.Date ? ((DateTime)start).ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture) : (string)start ?? "",
                Frequency = r.BodyString("Frequency") ?? "P1DT00H00M00S",
                ExecutionMode = r.BodyString("ExecutionMode") ?? "SingleCommit"
            };
            foreach (var task in r.Body["Tasks"] ?? new JArray())
            {
                var bind = Regex.Match((string)task["Process@odata.bind"] ?? "", @"Processes\('((?:[^']|'')*)'\)");
                var process = Model.Get(Model.Processes, bind.Groups[1].Value.Replace("''", "'"), "Process");
                chore.Tasks.Add(new ChoreTask
                {
                    Process = process.Name,
                    Parameters = (task["Parameters"] ?? new JArray()).Select(x => new ProcessParameter
                    {
                        Name = Model.Get(process.Parameters, (string)x["Name"], "Parameter").Name,
                        Value = x["Value"]
                    }).ToList()
                });
            }
            Model.Chores.Add(chore);
            r.Status = 201;
            return ChoreJson(chore, r.Options);
        }

        [Route("DELETE", "Chores()")]
        private JToken DeleteChore(Request r)
        {
            Model.Chores.Remove(Model.Get(Model.Chores, r[0], "Chore"));
            return null;
        }

        [Route("POST", "Chores()/tm1.Activate")]
        private JToken ActivateChore(Request r)
        {
            Model.Get(Model.Chores, r[0], "Chore").Active = true;
            return null;
        }
    }
}
