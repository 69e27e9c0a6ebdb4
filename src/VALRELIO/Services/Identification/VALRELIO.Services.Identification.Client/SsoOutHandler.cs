/*
 * Sends the current user to another system through single sign-on. It builds a target URL from the
 * rootUrl and page parameters plus every other query parameter. It then asks
 * Authentication.Instance.GetSSOUrl to turn that into a sign-on URL and redirects there. On
 * failure the text returned in place of the URL is shown instead.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using VALRELIO.Services.Identification.User;
using VALRELIO.Services.Identification.Server.Manager;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Services.Identification.Client
{
    public class SsoOutHandler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string rootUrl = context.Request["rootUrl"];
            if (string.IsNullOrEmpty(rootUrl))
            {
                context.Response.Write("未设置 rootUrl 参数");
                return;
            }

            string page = context.Request["page"];
            if (string.IsNullOrEmpty(page))
            {
                // Without a page parameter the target defaults to this fixed page name.
                page = "SsoFromVALRELIO6.aspx";
            }

            string paramString = string.Empty;
            // rootUrl and page are consumed above and dropped here in any letter case; the rest
            // are joined as key=value with &. For rootUrl R, page P.aspx and extra a=1 and b=2,
            // the target becomes R/P.aspx?a=1&b=2.
            foreach (string key in context.Request.QueryString.AllKeys)
            {
                if (key.ToLower() == "rootUrl".ToLower() || key.ToLower() == "page".ToLower())
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(paramString))
                {
                    paramString += "&";
                }
                paramString += key + "=" + context.Request.QueryString[key];
            }

            string url = string.Format("{0}/{1}", rootUrl, page);
            if (!string.IsNullOrEmpty(paramString))
            {
                // If page already carries a query string, the extra parameters are added with &
                // instead of ?.
                string split = url.Contains("?") ? "&" : "?";
                url += split + paramString;
            }

            string ssoUrl;
            // On failure ssoUrl holds the reason rather than a URL, which is why it is written out
            // below.
            bool success = Authentication.Instance.GetSSOUrl(url, out ssoUrl, true, "VALRELIO6", "TokenSSO");
            if (success)
            {
                context.Response.Redirect(ssoUrl);
            }
            else
            {
                context.Response.Write("无法获取单点登录 URL，原因：<br>" + ssoUrl);
            }

        }
    }
}
