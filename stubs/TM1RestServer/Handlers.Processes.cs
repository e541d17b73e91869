// Stand-in for the TM1 server's REST API: processes (list, entity, create, update, delete) and their execution.
// It runs no TurboIntegrator code: an execution checks the process and the parameters given, records the run and
// answers as the server does.
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TM1RestServer
{
    public partial class RestServer
    {
        private static JObject ProcessJson(Process p, QueryOptions o)
        {
            var json = new JObject
            {
                ["Name"] = p.Name,
                ["PrologProcedure"] = p.PrologProcedure,
                ["MetadataProcedure"] = p.MetadataProcedure,
                ["DataProcedure"] = p.DataProcedure,
                ["EpilogProcedure"] = p.EpilogProcedure,
                ["DataSource"] = p.DataSource.DeepClone(),
                ["Parameters"] = new JArray(p.Parameters.Select(x => new JObject { ["Name"] = x.Name, ["Prompt"] = x.Prompt, ["Value"] = x.Value, ["Type"] = x.Type })),
                ["Variables"] = p.Variables.DeepClone()
            };
            return Shape(o, json);
        }

        /// <summary>
        /// Sets the properties the body has: the four procedures, DataSource, Variables and Parameters.
        /// </summary>
        private static void ApplyProcess(Process p, JToken body)
        {
            p.PrologProcedure = (string)body["PrologProcedure"] ?? p.PrologProcedure;
            p.MetadataProcedure = (string)body["MetadataProcedure"] ?? p.MetadataProcedure;
            p.DataProcedure = (string)body["DataProcedure"] ?? p.DataProcedure;
            p.EpilogProcedure = (string)body["EpilogProcedure"] ?? p.EpilogProcedure;
            if (body["DataSource"] is JObject source)
                p.DataSource = source;
            if (body["Variables"] is JArray variables)
                p.Variables = variables;
            if (body["Parameters"] is JArray parameters)
                p.Parameters = parameters.Select(x => new ProcessParameter
                {
                    Name = (string)x["Name"],
                    Prompt = (string)x["Prompt"] ?? "",
                    Value = x["Value"] ?? "",
                    Type = (string)x["Type"] ?? "String"
                }).ToList();
        }

        [Route("GET", "Processes")]
        private JToken GetProcesses(Request r) => List(r.Options, Model.Processes.Select(p => ProcessJson(p, r.Options)));

        [Route("GET", "Processes()")]
        private JToken GetProcess(Request r) => ProcessJson(Model.Get(Model.Processes, r[0], "Process"), r.Options);

        [Route("POST", "Processes")]
        private JToken CreateProcess(Request r)
        {
            string name = Required(r, "Name");
            CheckNew(Model.Processes, name, "Process");
            var process = new Process { Name = name };
            ApplyProcess(process, r.Body);
            Model.Processes.Add(process);
            r.Status = 201;
            return ProcessJson(process, r.Options);
        }

        [Route("PATCH", "Processes()")]
        private JToken PatchProcess(Request r)
        {
            ApplyProcess(Model.Get(Model.Processes, r[0], "Process"), r.Body ?? new JObject());
            return null;
        }

        [Route("DELETE", "Processes()")]
        private JToken DeleteProcess(Request r)
        {
            Model.Processes.Remove(Model.Get(Model.Processes, r[0], "Process"));
            return null;
        }

        /// <summary>
        /// Body {"Parameters": [{"Name": "p", "Value": v}]}, optional: each name must be a parameter of the process and a
        /// numeric parameter takes a number. The run is recorded with the defaults for the parameters not given.
        /// </summary>
        [Route("POST", "Processes()/tm1.ExecuteWithReturn")]
        private JToken ExecuteProcess(Request r)
        {
            var process = Model.Get(Model.Processes, r[0], "Process");
            var run = new Execution { Kind = "Process", Name = process.Name, User = r.User.Name };
            foreach (var p in process.Parameters)
                run.Parameters[p.Name] = p.Value;
            foreach (var given in r.Body?["Parameters"] ?? new JArray())
            {
                var p = Model.Get(process.Parameters, (string)given["Name"], "Parameter");
                var value = given["Value"];
                if (p.Type == "Numeric" && !double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                    throw new RestException(400, "Parameter '" + p.Name + "' takes a number");
                run.Parameters[p.Name] = value;
            }
            Model.Executions.Add(run);
            return new JObject { ["ProcessExecuteStatusCode"] = "CompletedSuccessfully", ["ErrorLogFile"] = null };
        }
    }
}
