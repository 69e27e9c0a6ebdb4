/*
 * Routes authentication work to one of two providers through a single shared object. The Instance
 * property creates that object on first read, and it keeps its providers for later calls. A
 * request whose "TrustLogin" value is "1" goes to a provider type loaded by name at run time;
 * every other call goes to a DefaultAuthenticationProvider made on first use. The temp-credential
 * helpers turn the current session's user token into a credential, or a credential back into a
 * numeric user ID, with negative return codes for failure.
 */
using System;
using System.Web;
using System.Web.Caching;
using VALRELIO.Runtime.Common;
using VALRELIO.Services.Identification.Authentication;
using VALRELIO.Services.Identification.User;
using VALRELIO.Services.Identification.Context;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Services.Identification.Client
{
    public class Authentication
    {
        private static Authentication _instance;
        private IGTPLog _log;
        private IAuthenticationProvider _authenticationProvider;
        private IAuthenticationProvider _trustLoginAuthenticationProvider;

        /// <summary>
        /// Every caller gets the same object, so the providers cached in its fields are shared
        /// across all calls.
        /// </summary>
        public static Authentication Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Authentication();
                }

                return _instance;
            }
        }

        /// <summary>
        /// The constructor is private, so instances come only from Instance; it only sets up the
        /// logger.
        /// </summary>
        private Authentication()
        {
            this._log = VALRELIOLogManager.GetLogger(typeof(Authentication));
		}

        /// <summary>
        /// Created once and then reused by Authenticate for non-trust requests and by every other
        /// public method.
        /// </summary>
        private IAuthenticationProvider AuthenticationProvider
        {
            get
            {
                if (this._authenticationProvider == null)
                {
                    this._authenticationProvider = new DefaultAuthenticationProvider();
                }
                return this._authenticationProvider;
            }
        }

        private IAuthenticationProvider TrustLoginAuthenticationProvider
        {
            get
            {
                if (this._trustLoginAuthenticationProvider == null)
                {
                    // The type is resolved from its assembly-qualified name and needs a
                    // parameterless constructor; "as" yields null if the created object does not
                    // implement IAuthenticationProvider, leaving the field null so the next read
                    // tries again.
                    this._trustLoginAuthenticationProvider = Activator.CreateInstance(Type.GetType("VALRELIO.Services.TrustLogin.TrustLoginAuthentication,VALRELIO.Services.TrustLogin")) as IAuthenticationProvider;

                }
                return this._trustLoginAuthenticationProvider;
            }
        }
     

      

        public AuthenticateResult Authenticate(HttpRequest request, HttpResponse response)
        {
            // The request indexer looks across query string, form, cookies and server variables; a
            // missing value becomes empty, and only the exact text "1" picks the trust provider,
            // so "true" or "01" go to the default one.
            var isTrustLogin = (request["TrustLogin"] ?? string.Empty) == "1" ;
            if (isTrustLogin)
            {
                return this.TrustLoginAuthenticationProvider.Authenticate(request, response);
            }

            return AuthenticationProvider.Authenticate(request, response);
        }

        public int Shakehands(IUserToken token)
        {
            return AuthenticationProvider.Shakehands(token);
        }

        public IUserToken GetAuthenticationToken(string ticket, string service)
        {
            return AuthenticationProvider.GetAuthenticationToken(ticket, service);
        }


        public string GetTempCredentialByToken(IUserToken token)
        {
            return AuthenticationProvider.GetTempCredentialByToken(token);
        }

        public string GetCurrentUserTempCredential()
        {
            // Without a current SessionContext there is no user to issue a credential for, so null
            // is returned.
            SessionContext context = SessionContext.Current;
            if (context != null)
            {
                return GetTempCredentialByToken(new ContextUserToken(context.UserToken));
            }

            return null;
        }

        public IUserToken GetTokenByTempCredential(string tempCredential)
        {
            return AuthenticationProvider.GetTokenByTempCredential(tempCredential);
        }
       /// <summary>
       /// 通过临时登录票证获得用户ID
       /// </summary>
       /// <param name="tempCredential">临时登录票证</param>
       /// <returns>返回大于等于1的数值，表示用户ID，其它为异常</returns>
        public long GetUserIDByTempCredential(string tempCredential)
        {
            try
            {
                IUserToken token = GetTokenByTempCredential(tempCredential);
                // Returns -1 when no token is found, the token has no UserCode, or there is
                // neither a UserID nor an org context loader.
                if (token != null && !string.IsNullOrEmpty(token.UserCode))
                {
                    if (!string.IsNullOrEmpty(token.UserID))
                    {
                        // A stored UserID such as "42" returns 42; a non-numeric or too large
                        // value makes long.Parse throw, which the catch below maps to -2.
                        return long.Parse(token.UserID);
                    }
                    IOrgContextLoader orgContextLoader = OrgContext.OrgContextLoader;
                    if (orgContextLoader != null)
                    {
                        // The loader's result is returned as is, without checking that it is at
                        // least 1.
                        return orgContextLoader.GetUserIdByUserCode(token.UserCode);
                    }
                }

                return -1;
            }
            catch (Exception ex)
            {
                _log.WriteExceptionLog(ex,"Authentication.GetUserIDByTempCredential exception");
                // Any exception from the provider, the parse or the loader is logged and becomes
                // -2, so callers can tell failure (-2) from not found (-1).
                return -2;
            }
        }
        /// <summary>
        /// 得到SSO URL
        /// </summary>
        /// <param name="targetAppUrl">目标应用URL</param>
        /// <param name="ssoUrlOrFailMessage">返回SSO URL或失败消息</param>
        /// <param name="redirectToIdServer">是否让ID Server跳转（不通过Client页面转一次）</param>
        /// <param name="ssoSourceAppID">SSO源系统ID</param>
        /// <param name="ssoProvider">SSO提供认证方式（默认为"TokenSSO"）</param>
        /// <returns>成功（true）或失败（false）</returns>
        public bool GetSSOUrl(string targetAppUrl, out string ssoUrlOrFailMessage, bool redirectToIdServer = true, string ssoSourceAppID="VALRELIO6", string ssoProvider="TokenSSO")
        {
            // The default arguments are passed through unchanged; the bool result tells whether
            // the out string holds a URL or a failure message.
            return AuthenticationProvider.GetSSOUrl(targetAppUrl, out ssoUrlOrFailMessage, redirectToIdServer, ssoSourceAppID, ssoProvider);
        }
    }
}
