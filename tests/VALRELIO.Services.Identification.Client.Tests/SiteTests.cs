/*
 * End-to-end tests against the two running sites from SiteFixture; each test follows the redirect
 * chain by hand with clients that do not follow redirects. The tests cover sign-in with in-process
 * and HTTP ticket validation, bad and reused tickets, passing on ReturnUrl and admin, debug
 * sign-in, sign-out, refresh and handshakes, outgoing SSO, a lost session and trust login. The
 * sites are shared, so each test uses new clients and restores any file it edits. The expected
 * user IDs depend on the example's user list.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;
using static VALRELIO.Services.Identification.Client.Tests.Site;

namespace VALRELIO.Services.Identification.Client.Tests
{
    /// <summary>
    /// 经运行中的示例站点的各项工作
    /// </summary>
    [Collection("site")]
    public class SiteTests
    {
        private const string LOGIN = "/Services/Identification/login.ashx";
        /// <summary>
        /// An absolute, URL-encoded ReturnUrl to another host. The tests expect the site to replace
        /// it with "/".
        /// </summary>
        private const string FOREIGN = "?ReturnUrl=http%3a%2f%2fevil.example%2fx";
        private readonly SiteFixture _sites;

        public SiteTests(SiteFixture sites)
        {
            _sites = sites;
        }

        [Fact]
        public void SignInReachesTheLandingPageWithCredentialAndUserID()
        {
            var client = _sites.InProc.NewClient();
            // An anonymous request for a page is redirected to the login handler, with ReturnUrl
            // carrying the page.
            Assert.Equal(LOGIN + "?ReturnUrl=%2fDefault.aspx", Location(Get(client, "/Default.aspx")));
            string idServerLogin = Location(Get(client, LOGIN + "?ReturnUrl=%2fDefault.aspx"));
            // The ID server is told, through the encoded service parameter, to send the user back
            // to the absolute login handler URL.
            Assert.Equal("/Services/Identification/Server/login.ashx?service=" + HttpUtility.UrlEncode(_sites.InProc.Root + LOGIN), idServerLogin);
            string ticketUrl = Location(Get(client, idServerLogin + "&userCode=zhangsan"));
            Assert.StartsWith(_sites.InProc.Root + LOGIN + "?ticket=", ticketUrl);
            // Redeeming the ticket signs the client in and lands on the original ReturnUrl.
            Assert.Equal("/Default.aspx", Location(Get(client, ticketUrl)));

            string page = Body(Get(client, "/"));
            Assert.Contains("<span id=\"userCode\">zhangsan</span>", page);
            // 32 lowercase hex digits is the form Guid.ToString("N") gives in
            // IdServerStore.NewCredential.
            Assert.Matches("<span id=\"tempCredential\">[0-9a-f]{32}</span>", page);
            Assert.Contains("<span id=\"userID\">2</span>", page);

            // 已登录：直接到 ReturnUrl 或默认地址
            Assert.Equal("/Other.aspx", Location(Get(client, LOGIN + "?ReturnUrl=/Other.aspx")));
            Assert.Equal("/", Location(Get(client, LOGIN)));
            // A foreign ReturnUrl is treated as if no ReturnUrl were given.
            Assert.Equal("/", Location(Get(client, LOGIN + FOREIGN)));
        }

        [Fact]
        public void SignInValidatesTheTicketOverHttpWithValidateUrl()
        {
            var client = _sites.HttpValidation.NewClient();
            // SignIn's default loginQuery is ReturnUrl=%2f, hence "/". On this site the ticket
            // goes through serviceValidate.ashx, whose answer carries ValrelioUserID.
            Assert.Equal("/", _sites.HttpValidation.SignIn(client, "lisi"));
            string page = Body(Get(client, "/"));
            Assert.Contains("<span id=\"userCode\">lisi</span>", page);
            Assert.Contains("<span id=\"userID\">3</span>", page);
        }

        [Fact]
        public void BadOrReusedTicketSignsNobodyIn()
        {
            foreach (var site in new[] { _sites.InProc, _sites.HttpValidation })
            {
                // With an empty loginQuery, no ReturnUrl is sent.
                string ticketUrl = site.TicketUrl(site.NewClient(), "", "admin");
                // A fresh client redeems the ticket. TakeTicket removes it, so the ticket cannot
                // be used a second time.
                Assert.Equal("/", Location(Get(site.NewClient(), ticketUrl)));

                var other = site.NewClient();
                // The other client tries an unknown ticket and then the used one. Neither may sign
                // it in, so "/" still sends it to login.
                Get(other, LOGIN + "?ticket=ST-unknown");
                Get(other, ticketUrl);
                Assert.StartsWith(LOGIN, Location(Get(other, "/")));
            }
        }

        [Fact]
        public void ReturnUrlQueryAndAdminArePassedOnAndForeignReturnUrlIsNotFollowed()
        {
            var client = _sites.InProc.NewClient();
            // admin=1 is passed on to the ID server login URL.
            Assert.EndsWith("&admin=1", Location(Get(client, LOGIN + "?admin=1")));
            string foreign = WebUtility.UrlEncode("http://evil.example/x?a=1");
            // The query a=1 from the foreign ReturnUrl is still passed on after admin=1.
            Assert.EndsWith("&a=1", Location(Get(client, LOGIN + "?admin=1&ReturnUrl=" + foreign)));
            // After sign-in the foreign host is not followed, and the user lands on "/".
            Assert.Equal("/", _sites.InProc.SignIn(client, "admin", "?ReturnUrl=" + foreign));
        }

        [Fact]
        public void DebugSignInUsesTheDebugUser()
        {
            string bizConfig = Path.Combine(_sites.InProc.Dir, "biz.config");
            string original = File.ReadAllText(bizConfig);
            var client = _sites.InProc.NewClient();
            try
            {
                // SystemConfigSection reads biz.config each time one is constructed, so this edit
                // takes effect without a restart. If the exact text is missing, Replace changes
                // nothing.
                File.WriteAllText(bizConfig, original.Replace("\"debug\" value=\"false\"", "\"debug\" value=\"true\""));
                // With debug on, the login handler signs the user in at once, and the foreign
                // ReturnUrl still gives "/".
                Assert.Equal("/", Location(Get(client, LOGIN + FOREIGN)));
            }
            finally
            {
                // The restore runs in finally, so later tests on the shared InProc site see debug
                // off.
                File.WriteAllText(bizConfig, original);
            }
            // This is checked after the restore, so the session from the debug sign-in outlives
            // the config change.
            Assert.Contains("<span id=\"userCode\">admin</span> (用户_admin[debug登录])", Body(Get(client, "/")));
        }

        [Fact]
        public void SignOutEndsTheSession()
        {
            var client = _sites.InProc.NewClient();
            _sites.InProc.SignIn(client, "admin");
            // ajax=1 gets a JSON answer instead of a redirect.
            Assert.Equal("{\"success\":\"true\"}", Body(Get(client, "/Services/Identification/logout.ashx?ajax=1")));
            Assert.StartsWith(LOGIN, Location(Get(client, "/")));

            _sites.InProc.SignIn(client, "admin");
            // Without ajax the default target is "/?logout=1". A local ReturnUrl is followed, and
            // a foreign one is replaced by that default.
            Assert.Equal("/?logout=1", Location(Get(client, "/Services/Identification/logout.ashx")));
            Assert.StartsWith(LOGIN, Location(Get(client, "/")));
            Assert.Equal("/bye.html", Location(Get(client, "/Services/Identification/logout.ashx?ReturnUrl=/bye.html")));
            Assert.Equal("/?logout=1", Location(Get(client, "/Services/Identification/logout.ashx" + FOREIGN)));
        }

        [Fact]
        public void RefreshAnswersAndShakesHandsWhenDue()
        {
            const string REFRESH = "/Services/Identification/refreshSession.ashx";
            var client = _sites.InProc.NewClient();
            // Anonymous gets 1; once signed in, 0.
            Assert.Equal("{\"result\":\"1\"}", Body(Get(client, REFRESH + "?ajax=1")));
            _sites.InProc.SignIn(client, "admin");
            Assert.Equal("{\"result\":\"0\"}", Body(Get(client, REFRESH + "?ajax=1")));
            // Without ajax the answer carries a refresh header of 600 instead of JSON.
            Assert.Equal("600", string.Join(",", Get(client, REFRESH).Headers.GetValues("refresh")));
            Assert.DoesNotContain("Shakehands", _sites.InProc.TraceLog);

            var due = _sites.HttpValidation.NewClient();
            _sites.HttpValidation.SignIn(due, "zhangsan");
            Assert.Equal("{\"result\":\"0\"}", Body(Get(due, REFRESH + "?ajax=1")));
            // The captured token ID comes from a trace line whose result begins with
            // "TokenTimeOut=", the prefix ServerManager.ProcessUpdateTokenTimeOut returns for a
            // live token. An empty group means the site wrote no such line.
            string tokenID = Regex.Match(_sites.HttpValidation.TraceLog, "Shakehands: TokenID=(\\w+),result=TokenTimeOut=").Groups[1].Value;
            Assert.NotEqual("", tokenID);
        }

        [Fact]
        public void SsoOutRedirectsToTheIdServerWhichSignsIntoTheTarget()
        {
            var client = _sites.InProc.NewClient();
            const string SSO = "/Services/Identification/ssoOut.ashx";
            // Without rootUrl, and when not signed in, the handler answers with a text body rather
            // than a redirect.
            Assert.Equal("未设置 rootUrl 参数", Body(Get(client, SSO)));
            Assert.Equal("无法获取单点登录 URL，原因：<br>尚未登录", Body(Get(client, SSO + "?rootUrl=http://other.example")));

            _sites.InProc.SignIn(client, "admin");
            // x=1 reaches the handler as its own parameter, outside rootUrl. The next assertion
            // shows it added to the target page URL.
            string ssoUrl = Location(Get(client, SSO + "?rootUrl=http://other.example/app&x=1"));
            // The 32-hex-digit credential has the form IdServerStore.NewCredential makes.
            Assert.Matches("^/Services/Identification/Server/login.ashx\\?sso=1&ssoProvider=TokenSSO&ssoSourceApp=VALRELIO6&tempCredential=[0-9a-f]{32}&service=", ssoUrl);
            Assert.EndsWith("&service=" + HttpUtility.UrlEncode("http://other.example/app/SsoFromVALRELIO6.aspx?x=1"), ssoUrl);
            // With sso=1 the ID server login page finds the user from tempCredential and redirects
            // to service with a new ticket.
            Assert.StartsWith("http://other.example/app/SsoFromVALRELIO6.aspx?x=1&ticket=ST-", Location(Get(client, ssoUrl)));
        }

        [Fact]
        public void LostSessionIsSentToTheLoginUrlButNotOnIdServicePaths()
        {
            // Signs in, then keeps every cookie except ASP.NET_SessionId. The forms cookie
            // survives but loses its server session.
            var cookies = new CookieContainer();
            _sites.InProc.SignIn(_sites.InProc.NewClient(cookies), "admin");
            var formsOnly = new CookieContainer();
            foreach (Cookie cookie in cookies.GetCookies(new Uri(_sites.InProc.Root)))
            {
                if (cookie.Name != "ASP.NET_SessionId")
                {
                    formsOnly.Add(cookie);
                }
            }
            var client = _sites.InProc.NewClient(formsOnly);
            // Without a GIM header the lost session goes to the bare login URL. With GIM "1" the
            // Location still starts with it.
            Assert.Equal(LOGIN, Location(Get(client, "/")));
            Assert.StartsWith(LOGIN, Location(Get(client, "/", "1")));
            // refreshSession is an identification path, so it answers result 1 rather than
            // redirecting.
            Assert.Equal("{\"result\":\"1\"}", Body(Get(client, "/Services/Identification/refreshSession.ashx?ajax=1")));
        }

        [Fact]
        public void TrustLoginSignsInWithATempCredential()
        {
            var first = _sites.InProc.NewClient();
            _sites.InProc.SignIn(first, "lisi");
            // The first client's page exposes its temp credential.
            string credential = Regex.Match(Body(Get(first, "/")), "<span id=\"tempCredential\">(\\w+)</span>").Groups[1].Value;

            var second = _sites.InProc.NewClient();
            // An unknown credential signs nobody in.
            Get(second, LOGIN + "?TrustLogin=1&tempCredential=unknown");
            Assert.StartsWith(LOGIN, Location(Get(second, "/")));
            // TrustLogin=1 routes to the trust login provider, which redirects to
            // WebSiteDefaultUrl on a valid credential; here that is "/".
            Assert.Equal("/", Location(Get(second, LOGIN + "?TrustLogin=1&tempCredential=" + credential)));
            // The second client now has lisi's session without going through the ID server.
            Assert.Contains("<span id=\"userCode\">lisi</span>", Body(Get(second, "/")));
        }
    }
}
