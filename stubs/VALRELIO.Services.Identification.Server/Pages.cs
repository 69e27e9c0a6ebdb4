// 替身（stand-in）：身份认证服务器的页面 Server/login.ashx 与 Server/serviceValidate.ashx，与其进程内 API 共用内存状态。
using System.Security;
using System.Web;
using VALRELIO.Services.Identification.Server.Manager;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Server
{
    /// <summary>
    /// 登录页：为 service 与列表中的用户签发票据并带 ticket 跳回 service；sso=1 时用 tempCredential 所属令牌的用户
    /// </summary>
    public class LoginPageHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string service = context.Request["service"] ?? string.Empty;
            string userCode = context.Request["userCode"];
            if (context.Request["sso"] == "1")
            {
                UserToken token = IdServerStore.TokenOfCredential(context.Request["tempCredential"]);
                userCode = token == null ? null : token.UserCode;
            }

            string message = string.Empty;
            if (service.Length > 0 && !string.IsNullOrEmpty(userCode))
            {
                string ticket = IdServerStore.IssueTicket(userCode);
                if (ticket != null)
                {
                    context.Response.Redirect(service + (service.Contains("?") ? "&" : "?") + "ticket=" + ticket);
                    return;
                }
                message = "<p>未知用户：" + HttpUtility.HtmlEncode(userCode) + "</p>";
            }

            context.Response.ContentType = "text/html";
            context.Response.Write("<!DOCTYPE html><html><body><form method=\"post\">" + message
                + "<input type=\"hidden\" name=\"service\" value=\"" + HttpUtility.HtmlAttributeEncode(service) + "\">"
                + "登录名 <input name=\"userCode\"> <button type=\"submit\">登录</button></form></body></html>");
        }
    }

    /// <summary>
    /// CAS 2.0 票据验证（带 Valrelio 字段），无 XML 声明
    /// </summary>
    public class ServiceValidateHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            // The service parameter is never read, so a ticket is accepted for any service. A CAS
            // 2.0 server checks the service and answers INVALID_SERVICE on a mismatch.
            IUserToken token = RequestProcessor.ValidateTicket(context.Request["ticket"]);
            context.Response.ContentType = "text/xml";
            context.Response.Write("<cas:serviceResponse xmlns:cas=\"http://www.yale.edu/tp/cas\">");
            if (token == null)
            {
                context.Response.Write("<cas:authenticationFailure code=\"INVALID_TICKET\">ticket not recognized</cas:authenticationFailure>");
            }
            else
            {
                context.Response.Write("<cas:authenticationSuccess><cas:user>" + SecurityElement.Escape(token.UserCode) + "</cas:user>"
                    + "<cas:ValrelioUserID>" + SecurityElement.Escape(token.UserID) + "</cas:ValrelioUserID>"
                    + "<cas:ValrelioUserName>" + SecurityElement.Escape(token.UserName) + "</cas:ValrelioUserName>"
                    + "<cas:ValrelioTokenString>" + token.TokenID + "</cas:ValrelioTokenString>"
                    + "<cas:ValrelioUserLangID>" + token.LangID + "</cas:ValrelioUserLangID></cas:authenticationSuccess>");
            }
            context.Response.Write("</cas:serviceResponse>");
        }
    }
}
