using System;
using System.IO;
using System.Net;
using System.Text;
using ESObjects;
using EvviTix.ES.Managed;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenneNia;

namespace EvviTix.ES
{
    /// <summary>
    /// The engine's client for the TM1 server's REST API (OData v4 under TM1Connection.ODATAUrl, such as
    /// http://host:8010/api/v1/). Each call is one or a few HTTP requests; the answers are mapped into
    /// ESObjects. Signs in as the connection's AuthType says (Basic, CAMNamespace, CAMPassport or Integrated)
    /// and keeps the server's session cookie. This file: set-up, settings, logging and the HTTP helper; the
    /// calls for each kind of object are in TM1ODataNet.*.cs.
    /// </summary>
    public partial class TM1ODataNet
    {
        private readonly LoggerNet _logger;
        private ConfigNet _config;
        private string _connectionName = "";
        private TM1Connection _connection;
        private CookieContainer _cookies = new CookieContainer();
        private string _proxy;
        private HttpWebRequest _current;

        public TM1ODataNet(LanguageNet language, LoggerNet logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Binds the client to its configuration, cache and connection name, and reads the settings.
        /// </summary>
        public void Initialize(ConfigNet config, DataCacheNet cache, string connectionName)
        {
            _connectionName = connectionName ?? "";
            ReadConfig(config);
        }

        /// <summary>
        /// Reads the settings: the logger's switches and files, and the proxy (the connection's, else the
        /// configuration's).
        /// </summary>
        public void ReadConfig(ConfigNet config)
        {
            _config = config;
            ESConfig esConfig = config?.GetESConfig();
            if (esConfig == null)
                return;
            _logger?.Initialize(config);
            _proxy = !string.IsNullOrEmpty(_connection?.Proxy) ? _connection.Proxy : esConfig.Proxy;
        }

        public string GetConnectionName()
        {
            return _connectionName;
        }

        /// <summary>
        /// Uses this connection from now on; the session of the one before is dropped. A connection without a
        /// REST root URL (one given by admin host and server name) gets the configured connection's.
        /// </summary>
        public void SetConnection(TM1Connection connection)
        {
            if (connection != null && string.IsNullOrEmpty(connection.ODATAUrl))
                connection.ODATAUrl = _config?.GetESConfig()?.TM1Connection?.ODATAUrl;
            _connection = connection;
            _cookies = new CookieContainer();
            if (!string.IsNullOrEmpty(connection?.Proxy))
                _proxy = connection.Proxy;
        }

        /// <summary>
        /// A connection given as text: a TM1Connection in JSON, or else the REST root URL for the current
        /// connection.
        /// </summary>
        public void SetConnection(string connection)
        {
            if (connection != null && connection.TrimStart().StartsWith("{"))
            {
                SetConnection(JsonConvert.DeserializeObject<TM1Connection>(connection));
                return;
            }
            TM1Connection current = _connection ?? new TM1Connection();
            current.ODATAUrl = connection;
            SetConnection(current);
        }

        /// <summary>
        /// Changes the credentials of the current connection and signs in afresh with the next request.
        /// </summary>
        public void UpdateConnection(string userName, string password, string camNamespace, string camPassport)
        {
            TM1Connection connection = _connection ?? new TM1Connection();
            connection.UserName = userName ?? "";
            connection.Password = password ?? "";
            connection.CamNamespace = camNamespace ?? "";
            connection.CamPassport = camPassport ?? "";
            SetConnection(connection);
        }

        public void WriteLog(LogLevel level, AppSection section, string message, string details, int sourceLineNumber, string fileName, string function)
        {
            _logger?.WriteLog(level, section, message, details, sourceLineNumber, fileName, function);
        }

        public void SetLogInfo(LogInfo info)
        {
            _logger?.SetLogInfo(info);
        }

        public bool IsTraceEnabled(AppSection section, LogLevel level)
        {
            return _logger != null && _logger.IsTraceEnabled(section, level);
        }

        public void ResetLogTimer()
        {
            _logger?.ResetLogTimer();
        }

        /// <summary>
        /// Cancels the request under way, which then fails with a WebException.
        /// </summary>
        public void Abort()
        {
            _current?.Abort();
        }

        /// <summary>
        /// A name as an OData key: Cubes + Key("Q'1") gives Cubes('Q''1'), escaped for the URL.
        /// </summary>
        internal static string Key(string name)
        {
            return "('" + Uri.EscapeDataString((name ?? "").Replace("'", "''")) + "')";
        }

        /// <summary>
        /// The Authorization header value for the connection's AuthType; null for Integrated.
        /// </summary>
        private string Authorization()
        {
            string authType = (_connection.AuthType ?? "").ToLowerInvariant();
            if (authType == "integrated")
                return null;
            if (authType == "campassport")
                return "CAMPassport " + _connection.CamPassport;
            if (authType == "camnamespace")
                return "CAMNamespace " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_connection.UserName + ":" + _connection.Password + ":" + _connection.CamNamespace));
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_connection.UserName + ":" + _connection.Password));
        }

        internal JToken Get(string path) => Send("GET", path, null);

        internal JToken Post(string path, JToken body) => Send("POST", path, body);

        internal JToken Patch(string path, JToken body) => Send("PATCH", path, body);

        internal JToken Delete(string path) => Send("DELETE", path, null);

        /// <summary>
        /// A request to the url with the session cookie, the sign-in header and the proxy.
        /// </summary>
        private HttpWebRequest CreateRequest(string method, string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.CookieContainer = _cookies;
            string authorization = Authorization();
            if (authorization == null)
                request.UseDefaultCredentials = true;
            else
                request.Headers["Authorization"] = authorization;
            if (!string.IsNullOrEmpty(_proxy))
                request.Proxy = new WebProxy(_proxy);
            return request;
        }

        /// <summary>
        /// Sends one request to ODATAUrl + path and returns the JSON answer (a JValue for a plain-text answer,
        /// null for none). A refused request throws ODataException with the server's status and message.
        /// </summary>
        internal JToken Send(string method, string path, JToken body)
        {
            if (_connection == null || string.IsNullOrEmpty(_connection.ODATAUrl))
                throw new InvalidOperationException("No TM1 REST connection has been set");
            string url = _connection.ODATAUrl.TrimEnd('/') + "/" + path;
            WriteLog(LogLevel.Trace, AppSection.ServerRequests, method + " " + url, "", 0, "TM1ODataNet.cs", "Send");
            HttpWebRequest request = CreateRequest(method, url);
            request.Accept = "application/json";
            _current = request;
            try
            {
                if (body != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                    request.ContentType = "application/json; charset=utf-8";
                    request.ContentLength = bytes.Length;
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(bytes, 0, bytes.Length);
                }
                else if (method != "GET")
                    request.ContentLength = 0;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    return Parse(response);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                string message;
                using (response)
                {
                    JToken error = Parse(response);
                    message = (string)(error as JObject)?["error"]?["message"] ?? error?.ToString() ?? response.StatusDescription;
                }
                WriteLog(LogLevel.Error, AppSection.ServerResponses, method + " " + url + " failed: " + (int)response.StatusCode, message, 0, "TM1ODataNet.cs", "Send");
                throw new ODataException((int)response.StatusCode, message);
            }
            finally
            {
                _current = null;
            }
        }

        private static JToken Parse(HttpWebResponse response)
        {
            string text;
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                text = reader.ReadToEnd();
            if (text.Trim().Length == 0)
                return null;
            if ((response.ContentType ?? "").Contains("json"))
                return JToken.Parse(text);
            return new JValue(text);
        }
    }

    /// <summary>
    /// A request the TM1 server refused: its HTTP status and the server's message.
    /// </summary>
    public class ODataException : Exception
    {
        public ODataException(int status, string message)
            : base(message)
        {
            Status = status;
        }

        public int Status { get; }
    }
}
