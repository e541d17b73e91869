using System;
using System.Collections.Generic;
using System.Linq;
using ESObjects;
using Newtonsoft.Json.Linq;
using RenneNia;

namespace EvviTix.ES
{
    public partial class TM1ODataNet
    {
        /// <summary>
        /// The server's CAM URI and product version, such as 11.8.01300.1 giving 11 and 8.
        /// </summary>
        public TM1ServerInformation GetServerInformation()
        {
            JToken configuration = Get("Configuration");
            string[] version = ((string)configuration["ProductVersion"] ?? "").Split('.');
            int major, minor;
            return new TM1ServerInformation
            {
                ClientCAMURI = (string)configuration["ClientCAMURI"] ?? "",
                VersionMajor = version.Length > 0 && int.TryParse(version[0], out major) ? major : -1,
                VersionMinor = version.Length > 1 && int.TryParse(version[1], out minor) ? minor : -1
            };
        }

        public string TM1ServerName()
        {
            return (string)Get("Configuration/ServerName")["value"];
        }

        /// <summary>
        /// Asks the server for the session; false (or the failure thrown, when asked to) when there is no
        /// connection or the server refuses it.
        /// </summary>
        public bool IsConnected(bool throwOnFailure)
        {
            try
            {
                Get("ActiveSession");
                return true;
            }
            catch (Exception)
            {
                if (throwOnFailure)
                    throw;
                return false;
            }
        }

        /// <summary>
        /// Closes the server session, if any, and forgets its cookie and the connection, so that calls fail as
        /// not connected until the next log in.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // While the program unloads (a finalizer's call) no request is sent: it would not finish.
                if (_connection != null && _cookies.Count > 0 && !AppDomain.CurrentDomain.IsFinalizingForUnload())
                    Post("ActiveSession/tm1.Close", null);
            }
            catch (Exception ex)
            {
                WriteLog(LogLevel.Warning, AppSection.Connections, "Closing the session failed", ex.Message, 0, "TM1ODataNet.Session.cs", "Disconnect");
            }
            _cookies = new System.Net.CookieContainer();
            _connection = null;
        }

        public User ActiveUser()
        {
            JToken user = Get("ActiveUser?$expand=Groups($select=Name)");
            List<string> groups = user["Groups"].Select(g => (string)g["Name"]).ToList();
            return new User
            {
                Name = (string)user["Name"],
                FriendlyName = (string)user["FriendlyName"],
                Type = (string)user["Type"],
                Enabled = (bool?)user["Enabled"] ?? true,
                IsActive = (bool?)user["IsActive"] ?? true,
                IsAdmin = (string)user["Type"] == "Admin" || groups.Any(g => string.Equals(g, "ADMIN", StringComparison.OrdinalIgnoreCase)),
                Groups = groups
            };
        }

        public List<string> UserGroups()
        {
            return ActiveUser().Groups;
        }

        public bool IsAdmin()
        {
            return ActiveUser().IsAdmin;
        }
    }
}
