/*
 * Checks the CAM passport and namespace lookups in MiscUtils against a local HttpListener. The
 * constructor finds a free loopback port, starts the listener and runs Serve on a background task;
 * each test sets _cookies or _page before calling MiscUtils and then reads _requests. xUnit makes
 * a new instance for each test, so each test has its own port, listener and request list. Dispose
 * closes the listener, which makes the blocked GetContext throw and ends Serve.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RenneNia;
using Xunit;

namespace Backend.Tests.RenneNia
{
    public class CamSignOnTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Serve adds to it under a lock; tests read it only after the MiscUtils call has returned.
        /// </summary>
        private readonly List<string> _requests = new List<string>();
        private readonly string _uri;

        /// <summary>
        /// The sign-on server answers every request with these Set-Cookie values and this page.
        /// </summary>
        private string[] _cookies = new string[0];
        private string _page = "";

        public CamSignOnTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Binding to port 0 makes the system choose a free port, which is read before the
            // probe is stopped and then reused for the listener.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The sign-on path is what the code under test calls; the listener prefix covers every
            // path on the port.
            _uri = "http://127.0.0.1:" + port + "/cognos/cgi-bin/cognos.cgi";
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(() => Serve());
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// Records each request as its method, content type and body.
        /// </summary>
        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // Blocks until a request arrives; closing the listener makes it throw, which
                    // ends the loop.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                // The body is read fully before the answer is sent.
                using (var reader = new StreamReader(context.Request.InputStream))
                    lock (_requests)
                        _requests.Add(context.Request.HttpMethod + " " + context.Request.ContentType + " " + reader.ReadToEnd());

                // Each cookie becomes its own Set-Cookie header.
                foreach (string cookie in _cookies)
                    context.Response.AppendHeader("Set-Cookie", cookie);
                byte[] page = Encoding.UTF8.GetBytes(_page);
                context.Response.OutputStream.Write(page, 0, page.Length);
                // Closing the response sends it.
                context.Response.Close();
            }
        }

        [Fact]
        public void PassportIsReadFromTheSignOnResponse()
        {
            _cookies = new[] { "cam_passport=AB12; path=/" };
            var connection = new TM1Connection { VersionMajor = 10, CamUri = _uri, CamNamespace = "LDAP", UserName = "admin", Password = "a&b" };

            // Only the value before ";" is taken, so "AB12" comes back without the path attribute.
            Assert.Equal("AB12", MiscUtils.CAMPassportGet(connection));
            // The form is URL-encoded, so the "&" in the password "a&b" is sent as %26.
            Assert.Equal("POST application/x-www-form-urlencoded CAMNamespace=LDAP&CAMUsername=admin&CAMPassword=a%26b", _requests[0]);
        }

        [Fact]
        public void EmptyPassportThrows()
        {
            // An empty cam_passport value makes the call throw, even when other cookies are
            // present.
            _cookies = new[] { "usersessionid=S1; path=/", "cam_passport=; path=/" };
            var connection = new TM1Connection { VersionMajor = 10, CamUri = _uri, UserName = "admin", Password = "apple" };

            Exception error = Assert.Throws<Exception>(() => MiscUtils.CAMPassportGet(connection));
            Assert.Contains("Unable to connect to Cognos Gateway URI", error.Message);
        }

        [Fact]
        public void Version11SignOnNeedsItsScript()
        {
            var connection = new TM1Connection { VersionMajor = 11, CamUri = _uri, UserName = "admin", Password = "apple" };

            // With VersionMajor 11 and no script file, the error names the script, and no HTTP
            // request is made.
            Exception error = Assert.Throws<Exception>(() => MiscUtils.CAMPassportGet(connection));
            Assert.Contains(Resource.DefaultHeadlessBrowserScriptName, error.Message);
            Assert.Empty(_requests);
        }

        /// <summary>
        /// The script writes many lines before its passport line, so that line is still being read when it exits.
        /// </summary>
        [Fact]
        public void Version11PassportIsReadFromTheScriptsLastLine()
        {
            string script = Path.Combine(MiscUtils.GetCurrentDirectory(), Resource.DefaultHeadlessBrowserScriptName);
            // Prints 100000 lines of "x" before the passport line, so the passport is on the last
            // line of a long output.
            File.WriteAllText(script, "yes x | head -n 100000; echo cam_passport=AB12\n");
            var connection = new TM1Connection { VersionMajor = 11, CamUri = _uri, UserName = "admin", Password = "apple", HeadlessBrowserPath = "/bin/sh", AuthScriptTimeout = 60000 };

            try
            {
                Assert.Equal("AB12", MiscUtils.CAMPassportGet(connection));
            }
            finally
            {
                // Deleting the script keeps Version11SignOnNeedsItsScript finding no script.
                File.Delete(script);
            }
        }

        [Fact]
        public void NamespacesAreReadFromTheLogonPage()
        {
            _page = "<form><select name=\"CAMNamespace\">\n<option value=\"LDAP\">LDAP</option>\n<option value=\"AD\">Active Directory</option>\n</select></form>";

            // The option texts are returned, not their values, so "AD" comes back as "Active
            // Directory".
            Assert.Equal(new[] { "LDAP", "Active Directory" }, MiscUtils.CAMNamespacesGet(new TM1Connection { CamUri = _uri }));
            // The logon page is fetched with GET, unlike the POST of the passport request.
            Assert.StartsWith("GET", _requests[0]);
        }

        [Fact]
        public void NamespacesNeedCamUri()
        {
            Exception error = Assert.Throws<Exception>(() => MiscUtils.CAMNamespacesGet(new TM1Connection()));
            // Without CamUri the call throws before any request, with this exact message.
            Assert.Equal("CAM Uri is not specified", error.Message);
        }
    }
}
