/*
 * On every request's AuthenticateRequest event, checks that a user with an authenticated identity
 * still has a SessionContext. Requests to the Forms login URL, the configured logout URL or any
 * URL containing the identification service path are skipped. This keeps those entry points
 * reachable and stops the redirect below from looping. When the identity exists but the context
 * does not, the module logs the user and session id and sends the request to the login page, where
 * LoginHandler clears the stale Forms cookie and logs in again.
 */
using System;
using System.Web;
using System.Web.Security;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Services.Identification.Context;

namespace VALRELIO.Services.Identification.Client
{
    /// <summary>
    /// 登录模块
    /// </summary>
    public class LoginHttpModule : IHttpModule
    {
        /// <summary>
        /// 身份服务地址段
        /// </summary>
        private const string ID_SERVICE_PATH = "Services/Identification/";

        /// <summary>
        /// 回收对象资源
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init(HttpApplication context)
        {
            context.AuthenticateRequest += new EventHandler(context_AuthenticateRequest);
        }

        /// <summary>
        /// 认证请求
        /// </summary>
        private void context_AuthenticateRequest(object sender, EventArgs e)
        {
            // Both values are lowercased so the matches below ignore letter case; RawUrl also
            // includes the query string.
            string rawUrl = HttpContext.Current.Request.RawUrl.ToLower();
            string path = HttpContext.Current.Request.Path.ToLower();

            // 如果登录 Url（单点登录或其他登录入口），或者登出 Url，或者发生其他身份验证
            if (path.EndsWith(FormsAuthentication.LoginUrl.ToLower()) || path.EndsWith(Configuration.WebSitetLogoutUrl.ToLower()) || rawUrl.IndexOf(ID_SERVICE_PATH.ToLower()) >= 0)
            {
                return;
            }

            // Anonymous requests pass through untouched; only an authenticated identity with no
            // context is acted on.
            if (HttpContext.Current.User != null && HttpContext.Current.User.Identity.IsAuthenticated)
            {
                //检查SessionContext是否存在，防止Session State Server出问题后SessionContext丢失
                SessionContext context = SessionContext.Current;
                if (context == null)
                {
                    IGTPLog log = VALRELIOLogManager.GetLogger(typeof(LoginHttpModule));

                    // The session id is read only for the log line and is empty when the cookie is
                    // missing or blank.
                    var cookie = HttpContext.Current.Request.Cookies["ASP.NET_SessionId"];
                    string sessionId;
                    if (cookie == null || string.IsNullOrEmpty(cookie.Value))
                    {
                        sessionId = "";
                    }
                    else
                    {
                        sessionId = cookie.Value;
                    }

                    log.WriteTraceLog(LogLevel.Status, m => m("用户会话上下文会话丢失，LoginHttpModule.AuthenticateRequest fail: User={0},sessionId={1}, SessionContext.Current=null, redirect to Forms login url", HttpContext.Current.User.Identity.Name, sessionId));
                    log.WriteTraceLog(LogLevel.Status, m => m("request url={0}", HttpContext.Current.Request.RawUrl));

                    // A non-empty GIM header or fromIM parameter picks RedirectToLoginPage, which
                    // adds the current URL as ReturnUrl.
                    if (!string.IsNullOrEmpty(HttpContext.Current.Request.Headers["GIM"]) || !string.IsNullOrEmpty(HttpContext.Current.Request["fromIM"]))
                    {
                        // 如果是GIM调用的, 不能直接跳转到登录页面, 会导致GIM获得整个登陆页面的源代码.
                        FormsAuthentication.RedirectToLoginPage();
                        return;
                    }

                    // This redirect carries no ReturnUrl, so after login LoginHandler sends the
                    // user to the site's default URL.
                    HttpContext.Current.Response.Redirect(FormsAuthentication.LoginUrl);
                }
            }
        }
    }
}
