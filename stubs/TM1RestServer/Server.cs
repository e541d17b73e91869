// Stand-in for the TM1 server's REST API (OData v4 at /api/v1): an HttpListener on 127.0.0.1 answering from
// the in-memory model. This file: start/stop, credentials and sessions, routing, query options, JSON helpers.
// Handlers live in Handlers.*.cs as methods marked [Route]; a new file of handlers needs no change here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TM1RestServer
{
    /// <summary>
    /// Marks a handler for a method and a path under /api/v1, where "()" stands for a keyed segment,
    /// e.g. [Route("GET", "Cubes()/Dimensions")]. A handler takes a Request and returns the JSON answer,
    /// or null for 204.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(string method, string pattern)
        {
            Method = method;
            Pattern = pattern;
        }

        public string Method { get; }
        public string Pattern { get; }
    }

    /// <summary>
    /// An error answered with its HTTP status and the server's error body.
    /// </summary>
    public class RestException : Exception
    {
        public RestException(int status, string message) : base(message)
        {
            Status = status;
        }

        public int Status { get; }
    }

    /// <summary>
    /// One request as a handler sees it: the keys of the keyed segments in order, the query options, the body
    /// and the signed-in user. A handler sets Status for an answer other than 200.
    /// </summary>
    public class Request
    {
        public string Method;
        /// <summary>
        /// The path pattern, e.g. Cubes()/Dimensions.
        /// </summary>
        public string Pattern;
        public List<string> Keys = new List<string>();
        public QueryOptions Options;
        public JToken Body;
        public Account User;
        public int SessionId;
        public int Status = 200;

        public string this[int i] => Keys[i];

        public string BodyString(string name) => (string)Body?[name];
    }

    /// <summary>
    /// The OData query options $select, $expand (nested), $top and $skip.
    /// </summary>
    public class QueryOptions
    {
        public List<string> Select;
        public Dictionary<string, QueryOptions> Expand = new Dictionary<string, QueryOptions>(StringComparer.OrdinalIgnoreCase);
        public int Top = -1;
        public int Skip;

        public static QueryOptions Parse(string text, char separator)
        {
            var o = new QueryOptions();
            foreach (string raw in Split(text, separator))
            {
                string part = separator == '&' ? Uri.UnescapeDataString(raw) : raw;
                int eq = part.IndexOf('=');
                // Only $select, $expand, $top and $skip are honoured in this stub; any other
                // option, such as $filter or $orderby, is skipped here, unlike the TM1 server,
                // which applies $filter and $orderby to collections.
                if (eq < 0)
                    continue;
                string name = part.Substring(0, eq).Trim().ToLowerInvariant();
                string value = part.Substring(eq + 1).Trim();
                if (name == "$select")
                    o.Select = Split(value, ',').Select(s => s.Trim()).ToList();
                else if (name == "$top")
                    o.Top = int.Parse(value);
                else if (name == "$skip")
                    o.Skip = int.Parse(value);
                else if (name == "$expand")
                {
                    foreach (string item in Split(value, ','))
                    {
                        int p = item.IndexOf('(');
                        string nav = (p < 0 ? item : item.Substring(0, p)).Trim();
                        o.Expand[nav] = p < 0 ? new QueryOptions() : Parse(item.Substring(p + 1, item.LastIndexOf(')') - p - 1), ';');
                    }
                }
            }
            return o;
        }

        /// <summary>
        /// Splits at the separator outside parentheses and quotes.
        /// </summary>
        public static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\'')
                    quoted = !quoted;
                else if (!quoted && c == '(')
                    depth++;
                else if (!quoted && c == ')')
                    depth--;
                else if (!quoted && depth == 0 && c == separator)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            if (start < text.Length)
                parts.Add(text.Substring(start));
            return parts.Where(p => p.Trim().Length > 0).ToList();
        }
    }

    public partial class RestServer
    {
        private readonly Dictionary<string, MethodInfo> _routes = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, (Account User, int Id)> _sessions = new Dictionary<string, (Account, int)>();
        private HttpListener _listener;
        private int _lastSessionId;

        public RestServer(Model model)
        {
            Model = model;
            foreach (var m in typeof(RestServer).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                foreach (var route in m.GetCustomAttributes<RouteAttribute>())
                    _routes[route.Method + " " + route.Pattern] = m;
        }

        public RestServer(string modelFile) : this(Model.Load(modelFile))
        {
        }

        public Model Model { get; }

        public int Port { get; private set; }

        /// <summary>
        /// The OData root the clients use, e.g. http://127.0.0.1:8010/api/v1/.
        /// </summary>
        public string BaseUrl => "http://127.0.0.1:" + Port + "/api/v1/";

        /// <summary>
        /// Usage: TM1RestServer.exe &lt;port&gt; &lt;model.json&gt;. Serves until stdin closes or a line is read.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: TM1RestServer.exe <port> <model.json>");
                return 2;
            }
            var server = new RestServer(args[1]);
            server.Start(int.Parse(args[0]));
            Console.WriteLine("TM1 REST stand-in '" + server.Model.ServerName + "' at " + server.BaseUrl);
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            server.Stop();
            return 0;
        }

        /// <summary>
        /// Starts listening on 127.0.0.1; port 0 takes a free port. Returns the port.
        /// </summary>
        public int Start(int port = 0)
        {
            for (int attempt = 0; ; attempt++)
            {
                Port = port != 0 ? port : FreePort();
                _listener = new HttpListener();
                _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                try
                {
                    _listener.Start();
                    break;
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    _listener.Close();
                }
            }
            var listener = _listener;
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var ctx = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            return Port;
        }

        public void Stop()
        {
            _listener?.Stop();
            _listener?.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve(HttpListenerContext ctx)
        {
            int status = 200;
            string text;
            string contentType = "application/json; charset=utf-8";
            try
            {
                string raw = ctx.Request.RawUrl;
                int q = raw.IndexOf('?');
                string path = q < 0 ? raw : raw.Substring(0, q);
                var r = new Request
                {
                    Method = ctx.Request.HttpMethod.ToUpperInvariant(),
                    Options = QueryOptions.Parse(q < 0 ? "" : raw.Substring(q + 1), '&')
                };
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    string body = reader.ReadToEnd();
                    r.Body = body.Trim().Length == 0 ? null : (ctx.Request.ContentType ?? "json").Contains("json") ? JToken.Parse(body) : new JValue(body);
                }
                JToken result;
                lock (Model)
                {
                    SignIn(ctx, r);
                    result = path.Equals("/api/logout", StringComparison.OrdinalIgnoreCase) ? Logout(r) : Route(r, path);
                }
                status = result == null ? 204 : r.Status;
                text = result == null ? "" : result.ToString(Formatting.None);
                if (path.EndsWith("/$count"))
                    contentType = "text/plain; charset=utf-8";
            }
            catch (Exception ex)
            {
                status = ex is RestException re ? re.Status : ex is JsonException || ex is FormatException ? 400 : 500;
                text = new JObject { ["error"] = new JObject { ["code"] = status.ToString(), ["message"] = ex.Message } }.ToString(Formatting.None);
                if (status == 401)
                    ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"TM1\", CAMPassport, CAMNamespace");
            }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = contentType;
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checks the Authorization header (Basic user:password, CAMNamespace base64(user:password:namespace),
        /// CAMPassport passport) against the model's users, or else the TM1SessionId cookie. A good header opens
        /// a session and sets its cookie; anything else is 401.
        /// </summary>
        private void SignIn(HttpListenerContext ctx, Request r)
        {
            string auth = ctx.Request.Headers["Authorization"];
            if (string.IsNullOrEmpty(auth))
            {
                var cookie = ctx.Request.Cookies["TM1SessionId"];
                if (cookie != null && _sessions.TryGetValue(cookie.Value, out var session))
                {
                    r.User = session.User;
                    r.SessionId = session.Id;
                    return;
                }
                throw new RestException(401, "No credentials, or the session has ended");
            }
            int space = auth.IndexOf(' ');
            string scheme = space < 0 ? auth : auth.Substring(0, space);
            string value = space < 0 ? "" : auth.Substring(space + 1).Trim();
            Account user = null;
            if (scheme.Equals("CAMPassport", StringComparison.OrdinalIgnoreCase))
            {
                if (Model.Passports.TryGetValue(value, out string name))
                    user = Model.Find(Model.Users, name);
            }
            else if (scheme.Equals("Basic", StringComparison.OrdinalIgnoreCase) || scheme.Equals("CAMNamespace", StringComparison.OrdinalIgnoreCase))
            {
                string[] parts = Encoding.UTF8.GetString(Convert.FromBase64String(value)).Split(':');
                bool cam = scheme.Equals("CAMNamespace", StringComparison.OrdinalIgnoreCase);
                var found = Model.Find(Model.Users, parts[0]);
                if (found != null && parts.Length == (cam ? 3 : 2) && found.Password == parts[1]
                    && (cam ? Model.Same(found.Namespace, parts[2]) : string.IsNullOrEmpty(found.Namespace)))
                    user = found;
            }
            r.User = user ?? throw new RestException(401, "Invalid user name, password or CAM credentials");
            var old = ctx.Request.Cookies["TM1SessionId"];
            if (old != null && _sessions.TryGetValue(old.Value, out var current) && current.User == user)
            {
                r.SessionId = current.Id;
                return;
            }
            string id = Guid.NewGuid().ToString("N");
            r.SessionId = ++_lastSessionId;
            // Sessions in this stub last until logout or until the process ends, unlike the TM1
            // server, which ends a session that stays idle longer than its configured HTTP session
            // timeout.
            _sessions[id] = (user, r.SessionId);
            ctx.Response.AppendHeader("Set-Cookie", "TM1SessionId=" + id + "; Path=/api/; HttpOnly");
        }

        /// <summary>
        /// Ends the caller's session.
        /// </summary>
        [Route("POST", "ActiveSession/tm1.Close")]
        private JToken Logout(Request r)
        {
            foreach (var key in _sessions.Where(s => s.Value.Id == r.SessionId).Select(s => s.Key).ToList())
                _sessions.Remove(key);
            return null;
        }

        /// <summary>
        /// Turns /api/v1/Cubes('a')/Dimensions into the pattern Cubes()/Dimensions with key "a" and calls its
        /// handler; a trailing $count answers the size of the collection.
        /// </summary>
        private JToken Route(Request r, string path)
        {
            const string root = "/api/v1/";
            if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new RestException(404, "Resource not found: " + path);
            var pattern = new List<string>();
            bool count = false;
            foreach (string raw in path.Substring(root.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string segment = Uri.UnescapeDataString(raw);
                int p = segment.IndexOf('(');
                if (segment == "$count")
                    count = true;
                else if (p < 0 || segment.EndsWith("()"))
                    pattern.Add(segment);
                else
                {
                    string key = segment.Substring(p + 1, segment.LastIndexOf(')') - p - 1);
                    if (key.StartsWith("'") && key.EndsWith("'"))
                        key = key.Substring(1, key.Length - 2).Replace("''", "'");
                    r.Keys.Add(key);
                    pattern.Add(segment.Substring(0, p) + "()");
                }
            }
            r.Pattern = string.Join("/", pattern);
            string name = r.Method + " " + r.Pattern;
            if (!_routes.TryGetValue(name, out var handler))
                throw new RestException(_routes.Keys.Any(k => k.Substring(k.IndexOf(' ') + 1).Equals(r.Pattern, StringComparison.OrdinalIgnoreCase)) ? 405 : 404,
                    "No resource for " + name);
            try
            {
                var result = (JToken)handler.Invoke(this, new object[] { r });
                return count ? (JToken)(result?["value"] as JArray)?.Count ?? 0 : result;
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Keeps the $select'ed properties of an entity ("A/B" keeps B of the object A) and adds each expanded
        /// navigation property from its builder.
        /// </summary>
        protected static JObject Shape(QueryOptions o, JObject entity, params (string Name, Func<QueryOptions, JToken> Get)[] navs)
        {
            if (o.Select != null && !o.Select.Contains("*"))
            {
                foreach (var prop in entity.Properties().ToList())
                {
                    var picked = o.Select.Where(s => s.Split('/')[0].Equals(prop.Name, StringComparison.OrdinalIgnoreCase)).ToList();
                    if (picked.Count == 0)
                        prop.Remove();
                    else if (prop.Value is JObject inner && picked.All(s => s.Contains("/")))
                    {
                        var keep = picked.Select(s => s.Substring(s.IndexOf('/') + 1)).ToList();
                        foreach (var sub in inner.Properties().ToList())
                            if (!keep.Any(k => Model.Same(k, sub.Name)))
                                sub.Remove();
                    }
                }
            }
            foreach (var nav in navs)
                if (o.Expand.TryGetValue(nav.Name, out var sub))
                    entity[nav.Name] = nav.Get(sub);
            return entity;
        }

        /// <summary>
        /// A collection answer {"value": [...]} after $skip and $top.
        /// </summary>
        protected static JObject List(QueryOptions o, IEnumerable<JToken> items)
        {
            items = items.Skip(o.Skip);
            if (o.Top >= 0)
                items = items.Take(o.Top);
            return new JObject { ["value"] = new JArray(items) };
        }

        /// <summary>
        /// The builder of a collection navigation property, for Shape.
        /// </summary>
        protected static Func<QueryOptions, JToken> Many<T>(IEnumerable<T> items, Func<T, QueryOptions, JObject> build)
        {
            return o => new JArray(items.Skip(o.Skip).Take(o.Top >= 0 ? o.Top : int.MaxValue).Select(x => build(x, o)));
        }

        /// <summary>
        /// A required string property of the request body, else 400.
        /// </summary>
        protected static string Required(Request r, string name)
        {
            string value = r.BodyString(name);
            if (string.IsNullOrEmpty(value))
                throw new RestException(400, "Property '" + name + "' is required");
            return value;
        }

        protected static void CheckNew<T>(IEnumerable<T> items, string name, string what) where T : class, INamed
        {
            if (Model.Find(items, name) != null)
                throw new RestException(400, what + " '" + name + "' already exists");
        }

        protected static Func<QueryOptions, JToken> One<T>(T item, Func<T, QueryOptions, JObject> build)
        {
            return o => item == null ? null : build(item, o);
        }
    }
}
