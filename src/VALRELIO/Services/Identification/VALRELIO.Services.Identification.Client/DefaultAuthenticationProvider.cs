/*
 * Authenticates web requests against a central identification server and exchanges tokens, tickets
 * and short-lived credentials with it. Authenticate runs in two phases: with no ticket it saves
 * the return URL in session state and redirects to the server's login page; when the server sends
 * the browser back with a ticket, it validates that ticket through GetAuthenticationToken, sets up
 * forms or Windows login state, and redirects on. Each method chooses between calling the server's
 * manager classes in process and calling it over HTTP, depending on whether an app setting holds a
 * URL. The HTTP paths encrypt the token before sending it and read plain text or XML replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Xml;
using System.IO;
using System.Web.Security;
using System.Configuration;


using VALRELIO.Services.Identification.Server.Manager;

using VALRELIO.Runtime.Common.Logging;

using VALRELIO.Services.Identification.Authentication;
using VALRELIO.Services.Identification.User;
using VALRELIO.Services.Identification.Context;
using VALRELIO.Services.Identification.IdException;
using VALRELIO.Services.Identification;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace VALRELIO.Services.Identification.Client
{
    /// <summary>
    /// default authentication provider
    /// </summary>
    public class DefaultAuthenticationProvider : IAuthenticationProvider
    {
        /// <summary>
        /// authenticate
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public AuthenticateResult Authenticate(HttpRequest request, HttpResponse response)
        {
            // The status starts as UnAuthorized and no path below changes it, so every return
            // reports UnAuthorized; a valid ticket shows instead in the cookie or session context
            // set up below and in the redirect.
            var rt = new AuthenticateResult()
            {
                Status = AuthenticateStatus.UnAuthorized
            };

            // The HttpRequest indexer looks in the query string, form, cookies and server
            // variables, so a ticket can arrive by any of these.
            string ticket = request["ticket"];

            string service = request.Url.GetLeftPart(UriPartial.Path);

            if (ticket != null)
            {
                // Returns null for an empty ticket or a negative server answer; a failed HTTP call
                // or malformed XML makes it throw, and nothing here catches that.
                IUserToken token = GetAuthenticationToken(ticket, service);

                if (token == null)
                {
                    return new AuthenticateResult()
                                {
                                    Status = AuthenticateStatus.UnAuthorized
                                };
                }

                // In forms mode the validated user code becomes the forms login name; in Windows
                // mode the user IIS already authenticated must be the same user as the ticket
                // names.
                if (FormsAuthentication.IsEnabled)
                {
                    // false asks for a session cookie rather than a persistent one.
                    FormsAuthentication.SetAuthCookie(token.UserCode, false);
                    SessionContext.Initial(new ContextUserToken(token));
                }
                else
                {
                    //check HttpContext.Current.User.Identity.Name
                    var userIdentityNameArray = HttpContext.Current.User.Identity.Name.Split(new[] { '\\' });

                    // The Windows name must split into exactly two parts on the backslash, for
                    // example "DOMAIN\Alice" gives ["DOMAIN","Alice"], and the second part must
                    // equal the ticket's user code ignoring case, so a name with no domain part is
                    // refused.
                    if (userIdentityNameArray.Length == 2
                        && HttpContext.Current.User.Identity.IsAuthenticated
                        && userIdentityNameArray[1].ToLower() == token.UserCode.ToLower()) //IIS 滴权认证中，userIdentityNameArray[1]为全小写
                    {
                        // The session context is built from the lowercased user code so that it
                        // agrees with the name IIS reports.
                        token.UserCode = token.UserCode.ToLower();
                        SessionContext.Initial(new ContextUserToken(token));
                    }
                    else
                    {
                        return new AuthenticateResult()
                        {
                            Status = AuthenticateStatus.UnAuthorized
                        };
                    }
                }

                string redirect_url = string.Empty;
                // This key is written by the no-ticket branch below on the earlier request, so the
                // return URL outlives the round trip to the login server.
                var returnUrlUsedBylogin = HttpContext.Current.Session["VALRELIO_Identification_idFormsReturnUrl"];
                if (returnUrlUsedBylogin != null)
                {
                    redirect_url = returnUrlUsedBylogin.ToString();
                }
                // Removed on every ticket visit so that a stale return URL cannot apply to a later
                // login.
                HttpContext.Current.Session.Remove("VALRELIO_Identification_idFormsReturnUrl");

                // An empty URL or one rejected by IsLocalRedirectUrl sends the user to the
                // configured default page instead of the stored address.
                if (string.IsNullOrEmpty(redirect_url) || !IsLocalRedirectUrl(redirect_url, request))
                {
                    // Redirect(url) ends the response in ASP.NET, so code after it in this branch
                    // does not normally run.
                    response.Redirect(Configuration.WebSiteDefaultUrl);
                }
                else
                {
                    response.Redirect(redirect_url);                
                }
            }
            else
            {
                // No ticket yet: remember where to come back to, then send the browser to the
                // login server with this page as service.
                string queryString = string.Empty;

                var returnUrl = request["ReturnUrl"];
                if (!string.IsNullOrEmpty(returnUrl))
                {
                    // In each of the first three cases the first stored ReturnUrl wins, because an
                    // existing value is never overwritten.
                    if ((request["fromIM"] ?? "") == "1")//工位URL附带fromIM=1，说明是从IM模块发起的本次操作
                    {
                        if (HttpContext.Current.Session["VALRELIO_Identification_idFormsReturnUrl"] == null)
                        {
                            HttpContext.Current.Session["VALRELIO_Identification_idFormsReturnUrl"] = returnUrl;
                        }
                    }
                    else if (!string.IsNullOrEmpty(request.Headers["GIM"]))
                    {
                        if (HttpContext.Current.Session["VALRELIO_Identification_idFormsReturnUrl"] == null)
                        {
                            HttpContext.Current.Session["VALRELIO_Identification_idFormsReturnUrl"] = returnUrl;
                        }
                    }
                    else if (!VALRELIO.Runtime.Config.VALRELIOConfigurationManager.IsIntegration)
                    {//单点通过Integration处理，无须在此处理
                        if (HttpContext.Current.Session["VALRELIO_Identification_idFormsReturnUrl"] == null)
                        {
                            HttpContext.Current.Session["VALRELIO_Identification_idFormsReturnUrl"] = returnUrl;
                        }
                    }
                    else
                    {
                        // In integration mode, without the fromIM or GIM markers, any stored
                        // return URL is cleared rather than kept.
                        HttpContext.Current.Session["VALRELIO_Identification_idFormsReturnUrl"] = null;
                    }
                }

                // Only the part after a single '?' is carried to the login page; "/p.aspx?a=1&b=2"
                // gives "a=1&b=2", while a URL holding two '?' splits into three parts and passes
                // nothing.
                if (!string.IsNullOrEmpty(returnUrl) && returnUrl.Contains('?'))
                {
                    var arr = returnUrl.Split(new[] { '?' });
                    if (arr.Length == 2)
                        queryString = arr[1];
                }

                // admin=1 is forwarded only when ReturnUrl supplied no query string of its own.
                var isAdmin = (request["admin"] ?? string.Empty) == "1";
                if (isAdmin)
                {
                    if (string.IsNullOrEmpty(queryString))
                        queryString = "admin=1";
                }

                var toUrl = Configuration.IdentificationServerLoginUrl;
                if (toUrl.IndexOf("?") >= 0)
                    toUrl = $"{toUrl}&service={HttpUtility.UrlEncode(service)}";
                else
                    toUrl = $"{toUrl}?service={HttpUtility.UrlEncode(service)}";
                // The return URL's query string, or admin=1, is appended after the service
                // parameter.
                if (!string.IsNullOrEmpty(queryString))
                    toUrl = $"{toUrl}&{queryString}";

                response.Redirect(toUrl); 
            }

            // Reached only if the redirect above did not end the request.
            return rt;
        }

        /// <summary>
        /// 和Webconfig中HttpRequestUrl指向的身份认证服务器握手，延长token有效期
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public int Shakehands(IUserToken token)
        {
            // Shakehands returns 0 when the call completes and 1 when it throws; only a missing
            // HTTP request URL setting escapes as an exception.
            var log = VALRELIOLogManager.GetLogger(typeof(DefaultAuthenticationProvider));
           
            // The setting is divided by 60 with integer division and floored at 1, then doubled
            // when sent; "600" gives 10 and a timeout of 20, "30" gives 0, then 1, then 2. A
            // missing or non-numeric setting makes int.Parse throw before any try block.
            int timeOutInterval = int.Parse(Configuration.TokenShakeHandsInterval) / 60;
            if (timeOutInterval <= 0) timeOutInterval = 1;

            //inProcess call
            bool bInProc = string.IsNullOrEmpty(ConfigurationManager.AppSettings["VALRELIO.Services.Identification.Server.HttpRequestUrl"] ?? string.Empty);
            // In-process mode is chosen when the HttpRequestUrl app setting is empty or absent;
            // the HTTP path reads its address from Configuration.HttpRequestUrl instead.
            if (bInProc)
            {
                try
                {
                    // The result is only logged; a null result still counts as success and returns
                    // 0.
                    var result = Server.Manager.ServerManager.ProcessUpdateTokenTimeOut(token.TokenID, timeOutInterval * 2);
                    if (result == null)
                    {
                        log.WriteTraceLog(LogLevel.Debug, m => m("身份认证客户端 inProc DefaultAuthenticationProvider.Shakehands: TokenID={0},result is null", token.TokenID));
                    }
                    else
                    {
                        log.WriteTraceLog(LogLevel.Debug, m => m("身份认证客户端 inProc DefaultAuthenticationProvider.Shakehands: TokenID={0},result={1}", token.TokenID, result));
                    }
                    return 0;
                }
                catch (Exception ex)
                {
                    log.WriteTraceLog(LogLevel.Error, m => m("身份认证客户端 inProc DefaultAuthenticationProvider.Shakehands exception: TokenID={0},exception={1}", token.TokenID, ex.Message));
                    return 1;
                }
            }

            //http call
            string args = string.Format("cmd={0}&lang={1}&encAlgo={2}&token={3}&timeout={4}",
                "4",
                "2052",
                TokenEncryptor.ENC_ALGO_RSA3DES,
                TokenEncryptor.Encrypt(token.TokenID, TokenEncryptor.ENC_ALGO_RSA3DES),
                timeOutInterval * 2);

            // Checked outside the try block, so this configuration error reaches the caller rather
            // than turning into a return of 1.
            string requestUrl = Configuration.HttpRequestUrl;
            if (string.IsNullOrEmpty(requestUrl))
            {
                throw new IdClientException("CLIENT_000002$CONFIG_NOT_FOUND",
                    " webconfig中GTP.Services.Identification.Server.HttpRequestUrl");
            }
            // Appends the arguments with '?' or '&' depending on whether the configured URL
            // already carries a query.
            if (requestUrl.IndexOf("?") < 0)
            {
                requestUrl = requestUrl + "?" + args;
            }
            else
            {
                requestUrl = requestUrl + "&" + args;
            }

            try
            {
                // ServerCertificateValidationCallback is a process-wide static, so setting it here
                // applies to every outgoing HTTPS request in the application domain, not just this
                // one.
                ServicePointManager.ServerCertificateValidationCallback =
                    new RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);
                string result;
                using (var sr = new StreamReader(new WebClient().OpenRead(requestUrl)))
                {
                    result = sr.ReadToEnd();
                }
                if (result == null)
                {
                    log.WriteTraceLog(LogLevel.Debug, m => m("身份认证客户端 DefaultAuthenticationProvider.Shakehands: url={0},result is null", requestUrl));
                }
                else 
                {
                    log.WriteTraceLog(LogLevel.Debug, m => m("身份认证客户端 DefaultAuthenticationProvider.Shakehands: url={0},result={1}", requestUrl, result));
                }
                // Any reply, including an empty one, counts as success; its content is only
                // logged.
                return 0;
            }
            catch (Exception ex)
            {
                log.WriteTraceLog(LogLevel.Error, m => m("身份认证客户端 DefaultAuthenticationProvider.Shakehands exception: url={0},exception={1}", requestUrl, ex.Message));
                return 1;
            }
        }

        /// <summary>
        /// check ticket
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="service"></param>
        /// <returns>IUserToken or null</returns>
        /// <exception cref="IdClientException"></exception>
        public IUserToken GetAuthenticationToken(string ticket, string service)
        {
            // A missing ticket or service yields null before any configuration is read.
            if (string.IsNullOrEmpty(ticket) || string.IsNullOrEmpty(service))
            {
                return null;
            }

            var validateUrl = System.Configuration.ConfigurationManager.AppSettings["VALRELIO.Services.Identification.Server.ValidateUrl"];

            // In-process mode is chosen when the ValidateUrl app setting is empty; the HTTP path
            // reads its address from Configuration.IdentificationServersValidateUrl.
            bool inProc = string.IsNullOrEmpty(validateUrl);
            if (inProc)
            {
                return RequestProcessor.ValidateTicket(ticket);
            }

            string requestUrl = Configuration.IdentificationServersValidateUrl;
            if (requestUrl.IndexOf("?") < 0)
            {
                requestUrl += "?";
            }
            else
            {
                requestUrl += "&";
            }

            // Both values are escaped with Uri.EscapeDataString so that '&', '=' and '/' inside
            // them cannot break the query.
            requestUrl += string.Format("ticket={0}&service={1}",
                Uri.EscapeDataString(ticket),
                Uri.EscapeDataString(service));
            if (!requestUrl.ToLower().StartsWith("http://") && !requestUrl.ToLower().StartsWith("https://"))
            {
                if (!requestUrl.StartsWith("/"))
                {
                    requestUrl = "/" + requestUrl;
                }

                requestUrl = HttpContext.Current.Request.Url.Scheme + "://"
                             + HttpContext.Current.Request.Url.Host
                             + ":"
                             + HttpContext.Current.Request.Url.Port
                             + requestUrl;
            }

            string result = "";
            try
            {
                // Network and HTTP errors are wrapped in IdClientException with the request URL;
                // parsing errors further down are not wrapped.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);
                using (var sr = new StreamReader(new WebClient().OpenRead(requestUrl)))
                {
                    result = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                throw new IdClientException("000001$CHECK_TICKET_FAILURE", ex, requestUrl);
            }

            // Plain text reply: "yes\n" followed by the user code and one final character, or
            // "no\n"; anything else is parsed as XML.
            if (result.StartsWith("yes\n"))
            {
                // Skips the four-character prefix and drops the last character; "yes\nalice\n" has
                // length 10, so Substring(4, 5) gives "alice".
                string userCode = result.Substring(4, result.Length - 5);
                return new UserToken { UserCode = userCode, ServerType = "CAS 1.0" };
            }
            else if (result.StartsWith("no\n"))
            {
                // A "no" reply means the ticket was refused, which the caller treats as
                // unauthorized.
                return null;
            }
            else
            {
                //try cas2.0+ or valrelio6.0+
                var userToken = new UserToken();
                var nameTable = new NameTable();
                var namespaceManager = new XmlNamespaceManager(nameTable);

                var context = new XmlParserContext(null, namespaceManager, null, XmlSpace.None);
                // The reply is read as an element fragment, and with XmlResolver set to null
                // external entities and DTDs are not fetched.
                var xmlReader = new XmlTextReader(result, XmlNodeType.Element, context);
                xmlReader.XmlResolver = null;
                try
                {
                    var authenticationSuccess = false;
                    // ServerType starts as "CAS 2.0" and is raised to "VALRELIO 6.0" only if a
                    // ValrelioUserID element is found.
                    userToken.ServerType = "CAS 2.0";
                    while (xmlReader.Read())
                    {
                        if (xmlReader.IsStartElement())
                        {
                            string elementName = xmlReader.LocalName;
                            // Elements are matched by local name, so namespace prefixes do not
                            // matter; once authenticationSuccess is seen the flag stays set for
                            // the rest of the document.
                            if (elementName == "authenticationSuccess")
                            {
                                authenticationSuccess = true;
                            }
                            // Elements before authenticationSuccess are ignored, so a user element
                            // inside a failure reply is never read.
                            if (authenticationSuccess)
                            {
                                if (elementName == "user")
                                {
                                    userToken.UserCode = xmlReader.ReadString();
                                }
                                if (elementName == "ValrelioUserID")
                                {
                                    userToken.UserID = xmlReader.ReadString();
                                    userToken.ServerType = "VALRELIO 6.0";
                                }
                                if (elementName == "ValrelioUserName")
                                {
                                    userToken.UserName = xmlReader.ReadString();
                                }
                                if (elementName == "ValrelioTokenString")
                                {
                                    userToken.TokenID = xmlReader.ReadString();
                                }
                                if (elementName == "ValrelioUserLangID")
                                {
                                    int langID;
                                    // A language ID that does not parse as an integer is skipped,
                                    // leaving LangID at its default.
                                    if(int.TryParse(xmlReader.ReadString(), out langID))
                                    {
                                        userToken.LangID = langID;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    xmlReader.Close();
                }
                // Without a user code the reply counts as a failed validation, even when other
                // fields were read.
                if (string.IsNullOrEmpty(userToken.UserCode))
                {
                    return null;
                }
                else
                {
                    return userToken;
                }
            }
        }

        /// <summary>
        /// Admin_SSO|TokenSSO
        /// </summary>
        /// <param name="targetAppUrl"></param>
        /// <param name="ssoUrlOrFailMessage"></param>
        /// <param name="redirectToIdServer"></param>
        /// <param name="ssoSourceAppID"></param>
        /// <param name="ssoProvider"></param>
        /// <returns></returns>
        public bool GetSSOUrl(string targetAppUrl, out string ssoUrlOrFailMessage, bool redirectToIdServer=true, string ssoSourceAppID="VALRELIO6", string ssoProvider="TokenSSO")
        {
            // Every exception in the body, including a missing configuration setting, is caught
            // below and reported through the out message with a false return.
            try
            {
                // Without a session context there is no token to convert, so the call fails with a
                // "not logged in" message.
                if (SessionContext.Current == null )
                {
                    ssoUrlOrFailMessage = "尚未登录";
                    return false;
                }
                else
                {
                    // TokenSSO is the only provider handled; any other name returns false.
                    if (ssoProvider == "TokenSSO")
                    {
                        var httpRequestUrl = System.Configuration.ConfigurationManager.AppSettings["VALRELIO.Services.Identification.Server.HttpRequestUrl"];

                        bool inProc = string.IsNullOrEmpty(httpRequestUrl);

                        var ssoParameters = string.Empty;
                        // As elsewhere, an empty HttpRequestUrl app setting means the server's SSO
                        // provider is called in process.
                        if (inProc)
                        {
                            var tokenSSOProvider = new Server.Provider.SSO.InternalTokenSSOProvider();
                            ssoParameters = tokenSSOProvider.TokenToSSOUrlParameters(SessionContext.Current.UserToken.TokenID);
                            
                        }
                        else
                        {
                            // Unlike the other HTTP calls, this one posts its arguments as a form
                            // body rather than in the query string.
                            var args = string.Format("cmd={0}&lang={1}&encAlgo={2}&token={3}&ssoProvider=TokenSSO",
                                            "3",
                                            "2052",
                                            TokenEncryptor.ENC_ALGO_RSA3DES,
                                            TokenEncryptor.Encrypt(SessionContext.Current.UserToken.TokenID, TokenEncryptor.ENC_ALGO_RSA3DES));


                            var requestUrl = Configuration.HttpRequestUrl;
                            if (string.IsNullOrEmpty(requestUrl))
                            {
                                throw new IdClientException("000002$CONFIG_NOT_FOUND","webconfig中GTP.Services.Identification.Server.HttpRequestUrl");
                            }

                            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);
                                            
                            var webRequest = (HttpWebRequest)WebRequest.Create(requestUrl);
                            webRequest.Method = "POST";
                            webRequest.ContentType = "application/x-www-form-urlencoded";
                            // Encoding.Default is the system ANSI code page on .NET Framework, so
                            // the body bytes depend on the machine's settings.
                            var bytes = System.Text.Encoding.Default.GetBytes(args);
                            webRequest.ContentLength = bytes.Length;
                            using (var stream = webRequest.GetRequestStream())
                            {
                                stream.Write(bytes, 0, bytes.Length);
                            }

                            var response = webRequest.GetResponse();
                            using (var stream = response.GetResponseStream())
                            {
                                StreamReader sr = new StreamReader(stream);
                                var responseContent = sr.ReadToEnd();

                                XmlDocument doc = new XmlDocument();
                                doc.XmlResolver = null;
                                doc.LoadXml(responseContent);
                                // The SSO parameters come from the "parameters" attribute of the
                                // root element; GetAttribute returns an empty string when that
                                // attribute is missing.
                                ssoParameters = doc.DocumentElement.GetAttribute("parameters");
                            }
                        }

                        // The parameters are prefixed with '&' so they can follow ssoSourceApp
                        // directly; "a=1" becomes "&a=1".
                        if (!ssoParameters.StartsWith("&"))
                        {
                            ssoParameters = "&" + ssoParameters;
                        }

                        // With redirectToIdServer true the link points at the login server and
                        // carries the target as service; otherwise the SSO parameters go straight
                        // onto the target URL.
                        var resultUrl = redirectToIdServer ? Configuration.IdentificationServerLoginUrl : targetAppUrl;
                        var addSSOParametersOperator = resultUrl.Contains('?') ? "&" : "?";

                        // With the defaults this yields, for example,
                        // "login?sso=1&ssoProvider=TokenSSO&ssoSourceApp=VALRELIO6&a=1" followed
                        // by "&service=" and the encoded target.
                        var addSSOParameters = $"sso=1&ssoProvider={ssoProvider}&ssoSourceApp={ssoSourceAppID}{ssoParameters}";
                        resultUrl = resultUrl + addSSOParametersOperator + addSSOParameters;

                        if (redirectToIdServer)
                        {
                            resultUrl = resultUrl + "&service=" + HttpUtility.UrlEncode(targetAppUrl);
                        }

                        ssoUrlOrFailMessage = resultUrl;
                        return true;
                    }
                    else
                    {
                        ssoUrlOrFailMessage = "ssoProvider not support";
                        return false;
                    }
                }
            }
            catch(Exception ex)
            {
                // The out parameter holds either the finished URL or a message, and the return
                // value tells which.
                ssoUrlOrFailMessage = "exception，" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Accepts a server certificate only when SSL policy reported no errors at all.
        /// </summary>
        public static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// IsLocalRedirectUrl accepts http or https URLs whose host equals the current request's
        /// host ignoring case, and relative paths without a scheme.
        /// </summary>
        internal static bool IsLocalRedirectUrl(string url, HttpRequest request)
        {
            var value = (url ?? string.Empty).Trim();
            // Empty values and those starting with "//", a backslash, or their "~" forms are
            // rejected before any parsing.
            if (value.Length == 0 || value.StartsWith("//") || value.StartsWith("\\") || value.StartsWith("/\\")
                || value.StartsWith("~//") || value.StartsWith("~/\\"))
            {
                return false;
            }
            Uri absolute;
            // Values starting with "/" are kept out of absolute parsing so that rooted paths are
            // judged by the colon rule below.
            if (!value.StartsWith("/") && Uri.TryCreate(value, UriKind.Absolute, out absolute))
            {
                return (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(absolute.Host, request.Url.Host, StringComparison.OrdinalIgnoreCase);
            }
            // A relative value passes if it has no ':' or a '/' comes before the first ':'; "/a:b"
            // passes, "mailto:x" fails, and "a/b:c" passes.
            return value.IndexOf(':') < 0 || value.IndexOf('/') >= 0 && value.IndexOf('/') < value.IndexOf(':');
        }

        /// <summary>
        /// GetTempCredentialByToken returns the temporary credential issued for the token, or null
        /// for a missing token, an empty reply or any caught error.
        /// </summary>
        public string GetTempCredentialByToken(IUserToken token)
        {
            var log = VALRELIOLogManager.GetLogger(typeof(DefaultAuthenticationProvider));
            // A null token or empty TokenID is logged as a warning and gives null without calling
            // the server.
            if (token == null
                || string.IsNullOrEmpty(token.TokenID))
            {
                log.WriteTraceLog(LogLevel.Warning, "身份认证客户端 DefaultAuthenticationProvider.GetTempCredentialByToken:token is null");
                return null;
            }

            //inProcess call
            bool bInProc = string.IsNullOrEmpty(ConfigurationManager.AppSettings["VALRELIO.Services.Identification.Server.HttpRequestUrl"] ?? string.Empty);
            if (bInProc)
            {
                try
                {
                    string credential;
                    // The credential from the out parameter is returned as given, so an empty
                    // string is passed through unchanged rather than mapped to null.
                    Server.Manager.ServerManager.ProcessGetTempCredentialByToken(token.TokenID, out credential);
                    if (!string.IsNullOrEmpty(credential))
                    {
                        log.WriteTraceLog(LogLevel.Debug, m => m("身份认证客户端 inProc DefaultAuthenticationProvider.GetTempCredentialByToken: TokenID={0},credential obtained", token.TokenID));
                    }
                    else
                    {
                        log.WriteTraceLog(LogLevel.Debug, m => m("身份认证客户端 inProc DefaultAuthenticationProvider.GetTempCredentialByToken: TokenID={0},result is null", token.TokenID));
                    }
                    return credential;
                }
                catch (Exception ex)
                {
                    log.WriteTraceLog(LogLevel.Error, m => m("身份认证客户端 inProc DefaultAuthenticationProvider.GetTempCredentialByToken exception: TokenID={0},exception={1}", token.TokenID, ex.Message));
                    return null;
                }
            }

            //http call
            string args = string.Format("cmd={0}&lang={1}&encAlgo={2}&token={3}",
                "9",
                "2052",
                TokenEncryptor.ENC_ALGO_RSA3DES,
                TokenEncryptor.Encrypt(token.TokenID, TokenEncryptor.ENC_ALGO_RSA3DES));

            // As in Shakehands, a missing HTTP URL throws outside the try block, while all later
            // failures return null.
            string requestUrl = Configuration.HttpRequestUrl;
            if (string.IsNullOrEmpty(requestUrl))
            {
                throw new IdClientException("CLIENT_000002$CONFIG_NOT_FOUND", " webconfig中GTP.Services.Identification.Server.HttpRequestUrl");
            }
            if (requestUrl.IndexOf("?") < 0)
            {
                requestUrl = requestUrl + "?" + args;
            }
            else
            {
                requestUrl = requestUrl + "&" + args;
            }

            try
            {
                ServicePointManager.ServerCertificateValidationCallback =
                    new RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);
                string resultString;
                using (var sr = new StreamReader(new WebClient().OpenRead(requestUrl)))
                {
                    resultString = sr.ReadToEnd();
                }
                log.WriteTraceLog(LogLevel.Debug, m => m("身份认证客户端 DefaultAuthenticationProvider.GetTempCredentialByToken: url={0},result received", requestUrl));

                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(resultString);
                // The credential is the root element's TempCredential attribute; a missing or
                // empty attribute yields null.
                var tempCredential = doc.DocumentElement.GetAttribute("TempCredential");
                if(!string.IsNullOrEmpty(tempCredential))
                {
                    return tempCredential;
                }
                return null;
                
            }
            catch (Exception ex)
            {
                log.WriteTraceLog(LogLevel.Error, m => m("身份认证客户端 DefaultAuthenticationProvider.GetTempCredentialByToken exception: url={0},exception={1}", requestUrl, ex.Message));
                return null;
            }
        }

        /// <summary>
        /// 检查TempCredential的有效性，
        /// </summary>
        /// <param name="tempCredential"></param>
        /// <returns>若有效，返回token,若无效，返回null</returns>
        public IUserToken GetTokenByTempCredential(string tempCredential)
        {
            // GetTokenByTempCredential converts a temporary credential back into a user token,
            // returning null when the credential is empty, unknown or the call fails.
            var log = VALRELIOLogManager.GetLogger(typeof(DefaultAuthenticationProvider));

            // An empty credential is logged as a warning and gives null before any server call.
            if (string.IsNullOrEmpty(tempCredential))
            {
                log.WriteTraceLog(LogLevel.Warning, "身份认证客户端 DefaultAuthenticationProvider.GetTokenByTempCredential:tempCredential is null");
                return null;
            }

            //inProcess call
            bool bInProc = string.IsNullOrEmpty(ConfigurationManager.AppSettings["VALRELIO.Services.Identification.Server.HttpRequestUrl"] ?? string.Empty);
            if (bInProc)
            {
                try
                {
                    IUserToken token;
                    // The returned string is only logged; the token from the out parameter is
                    // returned whether or not that string is null.
                    var resultString = Server.Manager.ServerManager.ProcessGetTokenByTempCredential(tempCredential, out token);
                    if (resultString != null)
                    {
                        log.WriteTraceLog(LogLevel.Debug, m => m("身份认证客户端 inProc DefaultAuthenticationProvider.GetTokenByTempCredential: tempCredential={0},resultString={1}", tempCredential, resultString));
                    }
                    else
                    {
                        log.WriteTraceLog(LogLevel.Debug, m => m("身份认证客户端 inProc DefaultAuthenticationProvider.GetTokenByTempCredential: tempCredential={0},resultString is null", tempCredential));
                    }
                    return token;
                }
                catch (Exception ex)
                {
                    log.WriteTraceLog(LogLevel.Error, m => m("身份认证客户端 inProc DefaultAuthenticationProvider.GetTokenByTempCredential exception: tempCredential={0},exception={1}", tempCredential, ex.Message));
                    return null;
                }
            }

            //http call
            string args = string.Format("cmd={0}&lang={1}&encAlgo={2}&tempCredential={3}",
                "10",
                "2052",
                TokenEncryptor.ENC_ALGO_RSA3DES,
                TokenEncryptor.Encrypt(tempCredential, TokenEncryptor.ENC_ALGO_RSA3DES)
                );

            string requestUrl = Configuration.HttpRequestUrl;
            if (string.IsNullOrEmpty(requestUrl))
            {
                throw new IdClientException("CLIENT_000002$CONFIG_NOT_FOUND", " webconfig中GTP.Services.Identification.Server.HttpRequestUrl");
            }
            if (requestUrl.IndexOf("?") < 0)
            {
                requestUrl = requestUrl + "?" + args;
            }
            else
            {
                requestUrl = requestUrl + "&" + args;
            }

            try
            {
                ServicePointManager.ServerCertificateValidationCallback =
                    new RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);
                string resultString;
                using (var sr = new StreamReader(new WebClient().OpenRead(requestUrl)))
                {
                    resultString = sr.ReadToEnd();
                }
                log.WriteTraceLog(LogLevel.Debug, m => m("身份认证客户端 DefaultAuthenticationProvider.GetTokenByTempCredential: url={0},result={1}", requestUrl, resultString));

                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(resultString);
                // A reply without a UserCode attribute on the root element is treated as an
                // invalid credential.
                var userCode = doc.DocumentElement.GetAttribute("UserCode");
                if (!string.IsNullOrEmpty(userCode))
                {
                    // Only the user code, ID, name and language are filled in; a missing LangID
                    // attribute makes int.Parse throw, which the catch below turns into null.
                    return new UserToken()
                    {
                        UserCode = userCode,
                        UserID = doc.DocumentElement.GetAttribute("UserID"),
                        UserName = doc.DocumentElement.GetAttribute("UserName"),
                        LangID = int.Parse(doc.DocumentElement.GetAttribute("LangID")),
                    };
                }
                return null;

            }
            catch (Exception ex)
            {
                // Network, XML and parse failures are all logged here and reported to the caller
                // as null.
                log.WriteTraceLog(LogLevel.Error, m => m("身份认证客户端 DefaultAuthenticationProvider.GetTokenByTempCredential exception: url={0},exception={1}", requestUrl, ex.Message));
                return null;
            }
        }
    }
}
