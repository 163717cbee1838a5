/*
 * Runs a private copy of the site for the tests and gives them HTTP clients to drive it. Site
 * copies src/FilesExplorer to a new temp folder, rewrites chosen Web.config settings, starts
 * serve.sh on a free loopback port and polls until a page answers. Dispose stops the server and
 * deletes the copy. Browser wraps an HttpClient with its own cookies and no automatic redirects,
 * so each instance is one session and tests read 302s and their Location themselves. Tests in the
 * "site" collection share one Site, with its database and files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace FilesNet.Tests
{
    /// <summary>A copy of the built site, served by ../serve.sh on a free loopback port.</summary>
    public class Site : IDisposable
    {
        public static readonly string Repo = FindRepo();
        public readonly string Root;
        public readonly string BaseUrl;
        readonly Process server;

        public Site() : this(new Dictionary<string, string> { ["UserManagePageSize"] = "2" }) { }

        /// <summary>
        /// Each key replaces the value of a matching key="..." value="..." pair in Web.config; a
        /// key that isn't there leaves the file unchanged.
        /// </summary>
        protected Site(Dictionary<string, string> settings)
        {
            Root = Path.Combine(Path.GetTempPath(), "filesnet-" + Guid.NewGuid().ToString("N"));
            CopyDir(Path.Combine(Repo, "src/FilesExplorer"), Root);
            string config = File.ReadAllText(Path.Combine(Root, "Web.config"));
            foreach (var s in settings)
                config = System.Text.RegularExpressions.Regex.Replace(config, "key=\"" + s.Key + "\" value=\"[^\"]*\"", "key=\"" + s.Key + "\" value=\"" + s.Value + "\"");
            File.WriteAllText(Path.Combine(Root, "Web.config"), config);
            int port = FreePort();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            server = Process.Start(new ProcessStartInfo(Path.Combine(Repo, "serve.sh"), "\"" + Root + "\" " + port)
                { RedirectStandardOutput = true, RedirectStandardError = true });
            // Empty handlers plus the asynchronous reads keep draining the redirected output and
            // error streams, so the server never blocks on a full pipe.
            server.OutputDataReceived += (o, e) => { };
            server.ErrorDataReceived += (o, e) => { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            var client = new Browser(this);
            // Polls every 300 ms for up to 60 s. Connection errors before the server listens are
            // swallowed, and it gives up early if serve.sh has exited.
            for (var until = DateTime.Now.AddSeconds(60); ; Thread.Sleep(300))
            {
                try { if (client.Get("FilesErrInfo.aspx").StatusCode == HttpStatusCode.OK) break; }
                catch (HttpRequestException) { }
                if (DateTime.Now > until || server.HasExited) throw new Exception("the site did not start");
            }
        }

        /// <summary>
        /// Leading slashes are trimmed, so "/up/" and "up/" both land under Root; a rooted second
        /// argument would make Path.Combine drop Root.
        /// </summary>
        public string PathOf(string relative) { return Path.Combine(Root, relative.TrimStart('/')); }

        /// <summary>Runs SQL on the site's copy of the database.</summary>
        public void Sql(string sql)
        {
            // The SQL goes in on sqlite3's standard input, and closing it ends the session. A
            // nonzero exit fails the calling test.
            var p = Process.Start(new ProcessStartInfo("sqlite3", "\"" + PathOf("database/FilesNet.db") + "\"") { RedirectStandardInput = true });
            p.StandardInput.Write(sql);
            p.StandardInput.Close();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        /// <summary>Adds a normal user, "secret1" its password, and returns a browser signed in as it.</summary>
        public Browser AddUser(string id, string root, string fileType = "txt|htm", int maxSize = 100)
        {
            Directory.CreateDirectory(PathOf(root));
            // The password is stored as MD5 in uppercase hex, which is the form
            // Convert.ToHexString gives. The root is created on disk first and written into two
            // columns. Values are spliced into the SQL text, so ids and roots must hold no quotes.
            Sql("insert into FilesUser values ('" + id + "','" + Md5("secret1") + "',0,'" + fileType + "','" + root + "','" + root + "'," + maxSize + ",20,3);");
            var browser = new Browser(this);
            browser.SignIn(id, "secret1");
            return browser;
        }

        public static string Md5(string s)
        {
            return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(s)));
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Checks the condition every 200 ms and fails the test through Assert once 20 s have
            // passed.
            for (var until = DateTime.Now.AddSeconds(20); !condition(); Thread.Sleep(200))
                Assert.True(DateTime.Now < until, "timed out");
        }

        static int FreePort()
        {
            // Returns a port the system handed out whose next port could also be bound at that
            // moment. Both listeners are stopped before returning, so the pair was free when
            // checked but is not held.
            for (;;)
            {
                var a = new TcpListener(IPAddress.Loopback, 0);
                a.Start();
                int port = ((IPEndPoint)a.LocalEndpoint).Port;
                try
                {
                    var b = new TcpListener(IPAddress.Loopback, port + 1);
                    b.Start();
                    b.Stop();
                    return port;
                }
                catch (SocketException) { }
                finally { a.Stop(); }
            }
        }

        static string FindRepo()
        {
            var d = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(d.FullName, "serve.sh"))) d = d.Parent;
            return d.FullName;
        }

        static void CopyDir(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (var d in Directory.GetDirectories(from)) CopyDir(d, Path.Combine(to, Path.GetFileName(d)));
        }

        public void Dispose()
        {
            Process.Start("kill", "-TERM " + server.Id).WaitForExit();    // serve.sh stops both servers and cleans up
            // If serve.sh is still running after 10 s, it is killed along with its child
            // processes; the folder is deleted only after that.
            if (!server.WaitForExit(10000)) server.Kill(true);
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// xUnit collection fixture: one Site is built for all classes marked [Collection("site")] and
    /// disposed after the last of them, so they share one server and database.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site> { }

    /// <summary>One visitor: its own cookies, redirects not followed.</summary>
    public class Browser
    {
        readonly HttpClient http;

        public Browser(Site site)
        {
            // Redirects are not followed, so tests can assert 302s and their Location; each
            // CookieContainer keeps one session.
            http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
                { BaseAddress = new Uri(site.BaseUrl) };
        }

        public HttpResponseMessage Get(string url, string host = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            // Overriding Host makes the request name another host while it still connects to
            // loopback.
            if (host != null) request.Headers.Host = host;
            return http.Send(request);
        }

        public HttpResponseMessage Post(string url, params string[] fields)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            // Fields alternate name and value. A repeated name is sent as a repeated field, which
            // is how several checked items go in one post.
            for (int i = 0; i < fields.Length; i += 2) pairs.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            return http.Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(pairs) });
        }

        public HttpResponseMessage Post(string url, HttpContent content)
        {
            return http.Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = content });
        }

        public static Browser Admin(Site site)
        {
            var browser = new Browser(site);
            browser.SignIn();
            return browser;
        }

        public HttpResponseMessage SignIn(string user = "admin", string password = "admin888")
        {
            return Post("FilesLogin.aspx", "UserName", user, "UserPwd", password);
        }

        /// <summary>Follows redirects to the page they end at; returns its URL and text.</summary>
        public (string Url, string Text) Follow(HttpResponseMessage response)
        {
            string url = response.RequestMessage.RequestUri.PathAndQuery;
            while ((int)response.StatusCode == 302)
            {
                // A relative Location is resolved against the request that got the redirect; the
                // loop stops at the first status other than 302.
                url = new Uri(response.RequestMessage.RequestUri, response.Headers.Location).PathAndQuery;
                response = Get(url);
            }
            return (url, Text(response));
        }

        public static string Location(HttpResponseMessage response)
        {
            // Returns an empty string when there is no Location, so StartsWith assertions fail
            // plainly instead of throwing.
            return response.Headers.Location == null ? "" : response.Headers.Location.OriginalString;
        }

        public static string Text(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }
    }
}
