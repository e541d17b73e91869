// Stand-in for the TM1 server's REST API: cubes (list, entity, dimensions, create, rules, delete).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TM1RestServer
{
    public partial class RestServer
    {
        private JObject CubeJson(Cube c, QueryOptions o)
        {
            var json = new JObject
            {
                ["Name"] = c.Name,
                ["Rules"] = c.Rules ?? "",
                ["LastSchemaUpdate"] = c.LastSchemaUpdate,
                ["LastDataUpdate"] = c.LastDataUpdate
            };
            return Shape(o, json, ("Dimensions", Many(c.Dimensions.Select(Model.GetDimension), DimensionJson)));
        }

        [Route("GET", "Cubes")]
        private JToken GetCubes(Request r) => List(r.Options, Model.Cubes.Select(c => CubeJson(c, r.Options)));

        [Route("GET", "Cubes()")]
        private JToken GetCube(Request r) => CubeJson(Model.GetCube(r[0]), r.Options);

        [Route("GET", "Cubes()/Dimensions")]
        private JToken GetCubeDimensions(Request r) => List(r.Options, Model.GetCube(r[0]).Dimensions.Select(d => DimensionJson(Model.GetDimension(d), r.Options)));

        /// <summary>
        /// Body {"Name": "c", "Dimensions@odata.bind": ["Dimensions('d1')", ...], "Rules": "..."}; a cube takes
        /// at least two existing dimensions.
        /// </summary>
        [Route("POST", "Cubes")]
        private JToken CreateCube(Request r)
        {
            string name = Required(r, "Name");
            CheckNew(Model.Cubes, name, "Cube");
            var binds = (r.Body["Dimensions@odata.bind"] as JArray)?.Select(b => (string)b).ToList();
            if (binds == null || binds.Count < 2)
                throw new RestException(400, "A cube needs at least two dimensions");
            var cube = new Cube { Name = name, Rules = r.BodyString("Rules") ?? "" };
            foreach (string bind in binds)
            {
                int p = bind.IndexOf("('");
                string dim = p < 0 ? bind : bind.Substring(p + 2, bind.LastIndexOf("')") - p - 2).Replace("''", "'");
                cube.Dimensions.Add(Model.GetDimension(dim).Name);
            }
            Model.Cubes.Add(cube);
            r.Status = 201;
            return CubeJson(cube, r.Options);
        }

        /// <summary>
        /// Body {"Rules": "..."}; an empty text removes the rules.
        /// </summary>
        [Route("PATCH", "Cubes()")]
        private JToken PatchCube(Request r)
        {
            var cube = Model.GetCube(r[0]);
            if (r.Body?["Rules"] != null)
            {
                // The rule text is stored unchecked here, unlike on the TM1 server, which compiles
                // the rules and rejects text with errors.
                cube.Rules = (string)r.Body["Rules"] ?? "";
                cube.LastSchemaUpdate = DateTime.UtcNow;
            }
            return null;
        }

        [Route("DELETE", "Cubes()")]
        private JToken DeleteCube(Request r)
        {
            Model.Cubes.Remove(Model.GetCube(r[0]));
            return null;
        }
    }
}
