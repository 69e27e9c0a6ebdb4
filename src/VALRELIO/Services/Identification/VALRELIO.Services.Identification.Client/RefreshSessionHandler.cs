/*
 * Keeps a user's session alive by being requested periodically. Each hit with a live
 * SessionContext calls Refresh on it; when the handshake interval is due, it first sends a
 * handshake for the user's token through Authentication.Instance. Ajax callers get a result code,
 * and other callers get a refresh header so the browser requests the page again after
 * RefreshSessionInterval.
 */
using System;
using System.Web;
using System.Web.SessionState;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Services.Identification.Context;

namespace VALRELIO.Services.Identification.Client
{
    /// <summary>
    /// 刷新会话上下文
    /// </summary>
    public class RefreshSessionHandler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable
        {
            get { return true; }
        }


        private void refreshSessionContext(SessionContext context)
        {
            // Both settings are parsed on every call; a non-numeric value throws FormatException,
            // which the ajax branch reports as result 2.
            int refreshInterval = int.Parse(Configuration.RefreshSessionInterval);
            int shakeHandsInterval = int.Parse(Configuration.TokenShakeHandsInterval);
            // Subtracting the refresh interval makes the handshake fire one refresh early, so the
            // gap never exceeds the shake interval. With refresh 60 and shake 300 it fires once
            // 240 seconds have passed, on every fourth refresh. If refresh is at least shake,
            // every refresh handshakes.
            if (refreshInterval >= shakeHandsInterval || context.LastTokenShakeHandsTime.AddSeconds(shakeHandsInterval - refreshInterval) <= DateTime.Now)
            {
                // The time is stamped before the handshake, so a handshake that throws still waits
                // a full interval before the next try.
                context.LastTokenShakeHandsTime = DateTime.Now;
                Authentication.Instance.Shakehands(new ContextUserToken(context.UserToken));
            }

            context.Refresh();
        }

        public void ProcessRequest(HttpContext context)
        {
            SessionContext session = SessionContext.Current;

            IGTPLog log = VALRELIOLogManager.GetLogger(typeof(RefreshSessionHandler));
            if (session != null)
            {
                log.WriteTraceLog(LogLevel.Debug, m => m("用户会话上下文 RefreshSession,User Code={0}", session.UserCode));
            }
            else
            {
                log.WriteTraceLog(LogLevel.Debug, "用户会话上下文 RefreshSession:SessionContext.Current is null");
            }

            string ajax = context.Request["ajax"] ?? string.Empty;

            //ajax模式
            if (ajax == "1")
            {
                // Result 0 means refreshed, 1 means no session context, and 2 means the refresh
                // threw, with the HTML-encoded message added.
                try
                {
                    if (session != null)
                    {
                        refreshSessionContext(session);
                        context.Response.Write("{\"result\":\"0\"}");
                    }
                    else
                    {
                        context.Response.Write("{\"result\":\"1\"}");
                    }
                }
                catch (Exception ex)
                {
                    context.Response.Write("{\"result\":\"2\",\"message\":\"" + HttpUtility.HtmlEncode(ex.Message) + "\"}");
                }
            }
            else if (session != null)
            {
                // The refresh header value is a number of seconds, and the browser reloads this
                // handler after it, repeating the cycle. With no session the non-ajax reply is
                // empty.
                context.Response.AppendHeader("refresh", Configuration.RefreshSessionInterval);
                refreshSessionContext(session);
            }
        }
    }
}
