// 替身（stand-in）：信任登录提供者（程序集 VALRELIO.Services.TrustLogin），由 Authentication 在 TrustLogin=1 时加载；
// 以请求中 tempCredential 的临时凭证登录，其余成员转交 DefaultAuthenticationProvider。
using System.Web;
using System.Web.Security;
using VALRELIO.Services.Identification.Authentication;
using VALRELIO.Services.Identification.Client;
using VALRELIO.Services.Identification.Context;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.TrustLogin
{
    /// <summary>
    /// 信任登录
    /// </summary>
    public class TrustLoginAuthentication : IAuthenticationProvider
    {
        private readonly DefaultAuthenticationProvider _defaultProvider = new DefaultAuthenticationProvider();

        /// <summary>
        /// 临时凭证有效时设置 Forms 身份与会话上下文并跳到默认地址；缺少、未知或过期的凭证不登录任何人
        /// </summary>
        public AuthenticateResult Authenticate(HttpRequest request, HttpResponse response)
        {
            var rt = new AuthenticateResult()
            {
                Status = AuthenticateStatus.UnAuthorized
            };

            IUserToken token = Authentication.Instance.GetTokenByTempCredential(request["tempCredential"]);
            if (token != null)
            {
                FormsAuthentication.SetAuthCookie(token.UserCode, false);
                SessionContext.Initial(new ContextUserToken(token));
                response.Redirect(Configuration.WebSiteDefaultUrl);
            }

            return rt;
        }

        public int Shakehands(IUserToken token)
        {
            return _defaultProvider.Shakehands(token);
        }

        public IUserToken GetAuthenticationToken(string ticket, string service)
        {
            return _defaultProvider.GetAuthenticationToken(ticket, service);
        }

        public string GetTempCredentialByToken(IUserToken token)
        {
            return _defaultProvider.GetTempCredentialByToken(token);
        }

        public IUserToken GetTokenByTempCredential(string tempCredential)
        {
            return _defaultProvider.GetTokenByTempCredential(tempCredential);
        }

        public bool GetSSOUrl(string targetAppUrl, out string ssoUrlOrFailMessage, bool redirectToIdServer = true, string ssoSourceAppID = "VALRELIO6", string ssoProvider = "TokenSSO")
        {
            return _defaultProvider.GetSSOUrl(targetAppUrl, out ssoUrlOrFailMessage, redirectToIdServer, ssoSourceAppID, ssoProvider);
        }
    }
}
