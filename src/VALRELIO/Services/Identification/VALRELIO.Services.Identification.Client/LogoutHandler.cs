/*
 * Logs the user out and then answers in one of three ways. It signs out through the SessionContext
 * when one exists, or through Forms authentication alone when it does not, and abandons the
 * ASP.NET session either way. An ajax=1 request gets a JSON success body. Otherwise the user is
 * redirected to a local ReturnUrl or to the default site URL marked with logout=1.
 */
using System;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Services.Identification.Context;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

namespace VALRELIO.Services.Identification.Client
{
    /// <summary>
    /// 注销页面，ajax请求会返回JSON结果
    /// </summary>
    public class LogoutHandler : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// 可重用
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        /// <summary>
        /// 处理注销请求
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            context.Response.Cache.SetNoStore();

            IGTPLog log = VALRELIOLogManager.GetLogger(typeof(SessionContext));
            // 关闭会话
            SessionContext sessionCtx = SessionContext.Current;
            // Without a context only the Forms cookie is cleared, since there is no session
            // context to sign out.
            if (sessionCtx != null)
            {
                log.WriteTraceLog(LogLevel.Debug, m => m("用户会话上下文，注销: UserCode={0},ContextKey={1}, request url = {2}", sessionCtx.UserCode, sessionCtx.ContextKey, context.Request.RawUrl));
                sessionCtx.SignOut();
            }
            else
            {
                log.WriteTraceLog(LogLevel.Debug, m => m("用户会话上下文，注销: SessionContext.Current is null, request url = {0}", context.Request.RawUrl));
                if (FormsAuthentication.IsEnabled)
                {
                    FormsAuthentication.SignOut();
                }
            }
            // Abandon runs after sign-out on both branches so the session's stored state goes away
            // along with the login.
            HttpContext.Current.Session.Abandon();


            if (!FormsAuthentication.IsEnabled)
            {
                // This link is written before the ajax check, so with Forms authentication off an
                // ajax caller gets the link followed by the JSON text.
                context.Response.Write("<a href=\"/\">已注销Windows 身份，点此重新登录</a>");
            }

            string returnUrl = context.Request["ReturnUrl"];
            string ajax = context.Request["ajax"];
            // Only the exact value 1 selects the JSON reply, and no redirect follows it.
            if (!string.IsNullOrEmpty(ajax) && ajax == "1")
            {
                context.Response.Write("{\"success\":\"true\"}");
                return;
            }

            if (!string.IsNullOrEmpty(returnUrl) && DefaultAuthenticationProvider.IsLocalRedirectUrl(returnUrl, context.Request))
            {
                context.Response.Redirect(returnUrl);
                return;
            }
            var url = Configuration.WebSiteDefaultUrl;
            // Picks the separator for the flag: a default of /Home.aspx becomes
            // /Home.aspx?logout=1, while /Home.aspx?a=b becomes /Home.aspx?a=b&logout=1.
            if (url.IndexOf("?") < 0)
            {
                url += "?";
            }
            else
            {
                url += "&";
            }
            url += "logout=1";
            context.Response.Redirect(url);
        }
    }
}
