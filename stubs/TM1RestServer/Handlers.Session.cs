// Stand-in for the TM1 server's REST API: server configuration, the active session and the active user with its groups.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TM1RestServer
{
    public partial class RestServer
    {
        private JObject ConfigurationJson()
        {
            return new JObject
            {
                ["ServerName"] = Model.ServerName,
                ["ProductVersion"] = Model.ProductVersion,
                ["AdminHost"] = Model.AdminHost,
                ["HTTPPortNumber"] = Port,
                ["SecurityMode"] = Model.SecurityMode,
                ["ClientCAMURI"] = Model.ClientCAMURI
            };
        }

        [Route("GET", "Configuration")]
        private JToken GetConfiguration(Request r) => Shape(r.Options, ConfigurationJson());

        /// <summary>
        /// Only ServerName is routed here, while the TM1 server answers its other Configuration
        /// properties this way too.
        /// </summary>
        [Route("GET", "Configuration/ServerName")]
        private JToken GetConfigurationValue(Request r) => new JObject { ["value"] = ConfigurationJson()[r.Pattern.Substring(r.Pattern.IndexOf('/') + 1)] };

        private static JObject UserJson(Account u, QueryOptions o)
        {
            var json = new JObject
            {
                ["Name"] = u.Name,
                ["FriendlyName"] = u.FriendlyName ?? u.Name,
                ["Type"] = u.IsAdmin ? "Admin" : "User",
                ["IsActive"] = true,
                ["Enabled"] = true
            };
            return Shape(o, json, ("Groups", Many(u.Groups, GroupJson)));
        }

        private static JObject GroupJson(string g, QueryOptions o) => Shape(o, new JObject { ["Name"] = g });

        [Route("GET", "ActiveUser")]
        private JToken GetActiveUser(Request r) => UserJson(r.User, r.Options);

        [Route("GET", "ActiveSession")]
        private JToken GetActiveSession(Request r)
        {
            var json = new JObject { ["ID"] = r.SessionId, ["Context"] = "", ["Active"] = true };
            return Shape(r.Options, json, ("User", One(r.User, UserJson)));
        }
    }
}
