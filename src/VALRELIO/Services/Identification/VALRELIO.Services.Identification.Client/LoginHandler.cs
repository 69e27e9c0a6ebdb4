/*
 * Serves the login entry point. ProcessRequest turns off caching and sends a user who already has
 * a SessionContext back to a local ReturnUrl or the site's default URL. Otherwise it clears any
 * Forms cookie, tries a configuration-driven debug login and, if that does not apply, hands the
 * request to Authentication.Instance.Authenticate. The debug path builds a ContextUserToken from
 * appSettings, issues a Forms cookie and calls SessionContext.Initial, so later requests find a
 * session context and LoginHttpModule lets them through.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using VALRELIO.Runtime.Common.Configuration.File;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Services.Identification.Context;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Client
{
    /// <summary>
    /// 登录入口
    /// </summary>
    public class LoginHandler : IHttpHandler, IRequiresSessionState
    {
        #region IHttpHandler 成员
        /// <summary>
        /// 可重用
        /// </summary>
        public bool IsReusable
        {
            // The handler keeps no per-request fields, so ASP.NET may reuse one instance across
            // requests.
            get { return true; }
        }

        /// <summary>
        /// 取得配置
        /// </summary>
        private string _getConfig(string key)
        {
            // The section is fetched on each call, and a missing key yields null, which callers
            // turn into defaults with ??.
            var config = VALRELIOConfigurationManager.GetSection<SystemConfigSection>();
            KeyValueCollection appSetting = config.AppSettings;
            if (appSetting.Contains(key))
            {
                return appSetting[key].Value;
            }

            return null;
        }

        /// <summary>
        /// 尝试处理无身份证验证的登录输入
        /// </summary>
        private bool _tryProcessDebugUserLogin(HttpContext context)
        {
            IGTPLog log = VALRELIOLogManager.GetLogger(typeof(LoginHandler));
            try
            {
                //在 appSettings 配置 debug 为 true，指示快捷登录的用户 debugUserCode
                string userCode = string.Empty;
                string userID = string.Empty;
                string userName = string.Empty;

                // Debug login happens only when the debug setting reads true in any letter case
                // and debugUserCode is non-empty; otherwise userCode stays empty and the method
                // returns false.
                string debugMode = _getConfig("debug") ?? string.Empty;
                if (debugMode.ToLower() == "true")
                {
                    userCode = _getConfig("debugUserCode") ?? string.Empty;
                    userID = _getConfig("debugUserID") ?? "0";
                    // Because + binds tighter than ??, the fallback is the whole concatenation:
                    // with debugUserCode u1 and no debugUserName the name becomes 用户_u1, and then
                    // 用户_u1[debug登录] after the next line.
                    userName = _getConfig("debugUserName") ?? "用户_" + userCode;

                    userName += "[debug登录]";
                }

                if (!string.IsNullOrEmpty(userCode))
                {
                    IContextUserToken user = new ContextUserToken
                    {
                        UserCode = userCode,
                        UserID = userID,
                        UserName = userName,
                        LangID = 2052,
                        TokenID = "debugUserTokenID",
                        DataSourceType = "VALRELIO"
                    };

                    // The cookie is set before the session context is initialised, and false makes
                    // it a session cookie rather than a persistent one.
                    FormsAuthentication.SetAuthCookie(user.UserCode, false);
                    SessionContext.Initial(user);
                    string returnUrl = context.Request["ReturnUrl"];

                    log.WriteTraceLog(LogLevel.Status, string.Format("debug mode user login success use biz.config: UserID={0},UserCode={1},UserName={2}, returnUrl:{3}", user.UserID, user.UserCode, user.UserName, returnUrl));

                    // ReturnUrl is followed only when IsLocalRedirectUrl accepts it; anything else
                    // goes to the configured default page.
                    if (!string.IsNullOrEmpty(returnUrl) && DefaultAuthenticationProvider.IsLocalRedirectUrl(returnUrl, context.Request))
                    {
                        context.Response.Redirect(returnUrl);
                    }
                    else
                    {
                        context.Response.Redirect(Configuration.WebSiteDefaultUrl);
                    }
                    return true;
                }
                return false;
            }
            catch (Exception exp)
            {
                // Any failure is logged and reported as false, which makes ProcessRequest fall
                // through to normal authentication.
                log.WriteExceptionLog(exp, "exception: VALRELIO.Services.Identification.Client.LoginHandler._tryProcessDebugUserLogin");
                return false;
            }
        }

        /// <summary>
        /// 当请求到达时，处理登录入口页面请求
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            context.Response.Cache.SetNoStore();
            // Sends a P3P compact privacy policy header, which some browsers consult before
            // accepting cookies in a framed page.
            context.Response.AddHeader("P3P", "CP=CAO PSA OUR");

            string returnUrl = context.Request["ReturnUrl"];
            // An existing session context means the user is already signed in, so no new login is
            // started.
            if (SessionContext.Current != null)
            {
                if (!string.IsNullOrEmpty(returnUrl) && DefaultAuthenticationProvider.IsLocalRedirectUrl(returnUrl, context.Request))
                {
                    context.Response.Redirect(returnUrl);
                    return;
                }
                context.Response.Redirect(Configuration.WebSiteDefaultUrl);
                return;
            }

            if (FormsAuthentication.IsEnabled)
            {
                // Removes a Forms cookie left over from a lost session, such as one
                // LoginHttpModule redirected here, before a fresh login sets a new one.
                FormsAuthentication.SignOut();
            }

            if (_tryProcessDebugUserLogin(context))
            {
                return;
            }

            Authentication.Instance.Authenticate(context.Request, context.Response);
        }

        #endregion
    }
}
