/*
 * Keeps the signed-in user's context in the ASP.NET session and mirrors it into the server cache
 * under the session ID, so it can still be found before session state is loaded. Initial builds a
 * context with a fresh key and the current time, then stores it through Refresh. Current reads it
 * from the session when there is one, and otherwise from the cache through the session cookie.
 * SignOut removes both copies. Refresh and SignOut need a current request that has session state.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.SessionState;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Context
{
    /// <summary>
    /// 用户会话上下文，保存在 ASP.NET 会话中
    /// </summary>
    [Serializable]
    public class SessionContext
    {
        private const string SESSION_KEY = "VALRELIO_Identification_SessionContext";

        /// <summary>
        /// 当前会话上下文，无会话或未登录时为 null；
        /// 会话尚未取得时（如 AuthenticateRequest 中）按会话 Cookie 取服务器缓存中的副本
        /// </summary>
        public static SessionContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null)
                {
                    return null;
                }
                if (http.Session != null)
                {
                    return http.Session[SESSION_KEY] as SessionContext;
                }
                // Without session state, the session ID comes from the default ASP.NET session
                // cookie, so the cache key matches the one Refresh inserted.
                HttpCookie cookie = http.Request.Cookies["ASP.NET_SessionId"];
                return cookie == null ? null : HttpRuntime.Cache[SESSION_KEY + cookie.Value] as SessionContext;
            }
        }

        /// <summary>
        /// 建立该用户的会话上下文并保存到会话中
        /// </summary>
        public static void Initial(IContextUserToken userToken)
        {
            var context = new SessionContext
            {
                UserToken = userToken,
                ContextKey = Guid.NewGuid().ToString("N"),
                LastTokenShakeHandsTime = DateTime.Now
            };
            context.Refresh();
        }

        /// <summary>
        /// 上下文用户标记
        /// </summary>
        public IContextUserToken UserToken { get; private set; }

        /// <summary>
        /// 登录名
        /// </summary>
        public string UserCode
        {
            get { return UserToken.UserCode; }
        }

        /// <summary>
        /// 区分会话上下文的键
        /// </summary>
        public string ContextKey { get; private set; }

        /// <summary>
        /// 最后一次与身份认证服务器握手的时间
        /// </summary>
        public DateTime LastTokenShakeHandsTime { get; set; }

        /// <summary>
        /// 重新保存到会话中，进程外会话也保存最新状态；服务器缓存的副本随会话超时
        /// </summary>
        public void Refresh()
        {
            // Throws a NullReferenceException if there is no current context or no session, so
            // call this only where session state is available.
            HttpSessionState session = HttpContext.Current.Session;
            session[SESSION_KEY] = this;
            // The sliding expiration equals the session timeout; for example, a 20-minute timeout
            // drops the cached copy after 20 idle minutes, in step with the session.
            HttpRuntime.Cache.Insert(SESSION_KEY + session.SessionID, this, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(session.Timeout));
        }

        /// <summary>
        /// 注销：移除会话上下文并注销 Forms 身份
        /// </summary>
        public void SignOut()
        {
            HttpContext.Current.Session.Remove(SESSION_KEY);
            // The cached copy is removed as well, or Current could still find it through the
            // cookie before the session loads.
            HttpRuntime.Cache.Remove(SESSION_KEY + HttpContext.Current.Session.SessionID);
            if (FormsAuthentication.IsEnabled)
            {
                FormsAuthentication.SignOut();
            }
        }
    }
}
