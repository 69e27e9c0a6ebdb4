/*
 * Declares what an authentication provider offers: authenticating an HTTP request and response,
 * handshaking with a user token, getting a token from a ticket and service, and swapping a token
 * for a temporary credential and back.
 */
using System.Web;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Authentication
{
    /// <summary>
    /// 身份认证提供者
    /// </summary>
    public interface IAuthenticationProvider
    {
        AuthenticateResult Authenticate(HttpRequest request, HttpResponse response);

        int Shakehands(IUserToken token);

        IUserToken GetAuthenticationToken(string ticket, string service);

        string GetTempCredentialByToken(IUserToken token);

        IUserToken GetTokenByTempCredential(string tempCredential);

        /// <summary>
        /// The bool reports success, and the out string carries either the SSO URL or a failure
        /// message.
        /// </summary>
        bool GetSSOUrl(string targetAppUrl, out string ssoUrlOrFailMessage, bool redirectToIdServer = true, string ssoSourceAppID = "VALRELIO6", string ssoProvider = "TokenSSO");
    }
}
