/*
 * Starts and drives copies of the example web site for the site tests. SiteFixture builds two Site
 * instances once for the "site" collection. Each Site copies the example files into a fresh temp
 * folder, splices extra appSettings and a file trace listener into Web.config, launches
 * example/run.sh with PORT and SITE set, and polls the ID server login page until it answers.
 * Tests then use NewClient, Get, Location and Body to walk each redirect hop by hand.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace VALRELIO.Services.Identification.Client.Tests
{
    /// <summary>
    /// 用 README 的命令（example/run.sh）启动的示例站点副本：进程内验证票据的一个，ValidateUrl 经 HTTP 验证的一个
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        /// <summary>
        /// No extra appSettings: its Web.config gets only the trace listener that Site adds.
        /// </summary>
        public readonly Site InProc = new Site(18080, "");
        /// <summary>
        /// Port 18090 adds a ValidateUrl given relative to the site root, plus
        /// TokenShakeHandsInterval. The shake-hands test expects this site, unlike InProc, to trace
        /// a Shakehands line.
        /// </summary>
        public readonly Site HttpValidation = new Site(18090,
            "<add key=\"VALRELIO.Services.Identification.Server.ValidateUrl\" value=\"Services/Identification/Server/serviceValidate.ashx\" />"
            + "<add key=\"TokenShakeHandsInterval\" value=\"600\" />");

        /// <summary>
        /// xUnit calls this once, after the last test in the collection, and it stops both site
        /// processes.
        /// </summary>
        public void Dispose()
        {
            InProc.Dispose();
            HttpValidation.Dispose();
        }
    }

    /// <summary>
    /// Names the collection "site". SiteTests joins it, so the two sites start once and are shared,
    /// and the tests in the collection run one after another, not in parallel.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }

    public sealed class Site : IDisposable
    {
        public readonly string Root;
        /// <summary>
        /// The site copy. Tests edit biz.config here, and TraceLog reads trace.log from here.
        /// </summary>
        public readonly string Dir;
        private readonly Process _process;

        public Site(int port, string appSettings)
        {
            // Looks five folders up from the test output folder for example, so the result depends
            // on the build output layout.
            string example = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../example"));
            Root = "http://127.0.0.1:" + port;
            Dir = Path.Combine(Path.GetTempPath(), "valrelio-site-" + port);
            // Removes a folder left by an earlier run so that an old biz.config or trace.log
            // cannot carry over.
            if (Directory.Exists(Dir))
            {
                Directory.Delete(Dir, true);
            }
            Directory.CreateDirectory(Dir);
            // Copies only top-level files; subfolders of example are not copied.
            foreach (string file in Directory.GetFiles(example))
            {
                File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)));
            }
            string webConfig = Path.Combine(Dir, "Web.config");
            // Each Replace only works if Web.config holds a literal <appSettings> tag and a
            // </configuration> tag; otherwise nothing is inserted. autoflush writes each trace
            // line to trace.log at once, so TraceLog sees lines from the request just made.
            File.WriteAllText(webConfig, File.ReadAllText(webConfig)
                .Replace("<appSettings>", "<appSettings>" + appSettings)
                .Replace("</configuration>", "<system.diagnostics><trace autoflush=\"true\"><listeners><add name=\"file\" type=\"System.Diagnostics.TextWriterTraceListener\" initializeData=\""
                    + Path.Combine(Dir, "trace.log") + "\" /></listeners></trace></system.diagnostics></configuration>"));

            // run.sh runs from the example folder, not from the copy. It gets the port and the
            // copied folder through the PORT and SITE environment variables.
            var start = new ProcessStartInfo("bash", "\"" + Path.Combine(example, "run.sh") + "\"") { UseShellExecute = false };
            start.EnvironmentVariables["PORT"] = port.ToString();
            start.EnvironmentVariables["SITE"] = Dir;
            _process = Process.Start(start);
            // Polls up to 240 times at 500 ms, about two minutes, for a 200 from the ID server
            // login page. Errors while the site is still starting are swallowed and retried.
            for (int i = 0; i < 240; i++)
            {
                try
                {
                    if (Get(NewClient(), "/Services/Identification/Server/login.ashx").StatusCode == HttpStatusCode.OK)
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                }
                Thread.Sleep(500);
            }
            throw new Exception("site did not start at " + Root);
        }

        /// <summary>
        /// Reread on each access, so it holds every line traced so far, including lines from
        /// earlier tests.
        /// </summary>
        public string TraceLog
        {
            get { return File.ReadAllText(Path.Combine(Dir, "trace.log")); }
        }

        public HttpClient NewClient(CookieContainer cookies = null)
        {
            // Redirects are not followed, so tests can assert each Location. Passing a container
            // lets clients share or split cookies.
            var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = cookies ?? new CookieContainer() };
            return new HttpClient(handler) { BaseAddress = new Uri(Root) };
        }

        /// <summary>
        /// When gimHeader is given, it is sent as a GIM request header. Waiting on Result keeps the
        /// tests synchronous.
        /// </summary>
        public static HttpResponseMessage Get(HttpClient client, string url, string gimHeader = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (gimHeader != null)
            {
                request.Headers.Add("GIM", gimHeader);
            }
            return client.SendAsync(request).Result;
        }

        public static string Location(HttpResponseMessage response)
        {
            // OriginalString gives the Location as sent, relative or absolute, without resolving
            // it against BaseAddress.
            return response.Headers.Location == null ? null : response.Headers.Location.OriginalString;
        }

        public static string Body(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// 从 login.ashx 到 ID 服务器登录页取得票据的地址
        /// </summary>
        public string TicketUrl(HttpClient client, string loginQuery, string userCode)
        {
            // In the first hop, the site's login handler redirects to the ID server login page.
            // The second hop appends userCode unencoded, which assumes that Location already has a
            // query, and gets back the ticket URL.
            string idServerLogin = Location(Get(client, "/Services/Identification/login.ashx" + loginQuery));
            return Location(Get(client, idServerLogin + "&userCode=" + userCode));
        }

        /// <summary>
        /// 经 ID 服务器登录，返回登录后到达的地址
        /// </summary>
        public string SignIn(HttpClient client, string userCode, string loginQuery = "?ReturnUrl=%2f")
        {
            // Following the ticket URL lets the site validate the ticket and store its cookies in
            // client. The Location it returns is where the signed-in user lands.
            return Location(Get(client, TicketUrl(client, loginQuery, userCode)));
        }

        public void Dispose()
        {
            // Sends SIGTERM through the kill command, then waits up to 20 seconds for the started
            // process to exit.
            Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
            _process.WaitForExit(20000);
        }
    }
}
