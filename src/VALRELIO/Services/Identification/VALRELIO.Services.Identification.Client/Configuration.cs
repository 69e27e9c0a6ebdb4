/*
 * Supplies the identification client's settings as static properties. Each property reads its
 * appSettings key on every call and, when that key is missing or empty, falls back to a default.
 * Most URL defaults are built from the current HTTP request, so they need a live HttpContext.
 * GetBaseURL builds the absolute scheme, host, port and application path that the HttpRequestUrl
 * and validate URL defaults append to. Both interval settings come back as strings, leaving
 * parsing to callers.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;

namespace VALRELIO.Services.Identification.Client
{
    public class Configuration
    {
        /// <summary>
        /// A public, writable static field; IdentificationServerType falls back to its value at the
        /// moment of the call.
        /// </summary>
        public static string IDENTIFICATION_SERVER_TYPE_VALRELIO = "VALRELIO";
        public static string WEBSITE_DEFAULTURL_VALRELIO = "";

        public static string IdentificationServerType
        {
            get
            {
                // Read on every call, with no caching, and an empty value counts the same as a
                // missing one.
                string typeName = ConfigurationManager.AppSettings["VALRELIO.Services.Identification.Server.Type"];
                if (string.IsNullOrEmpty(typeName))
                {
                    typeName = IDENTIFICATION_SERVER_TYPE_VALRELIO;
                }
                return typeName;
            }
        }

        public static string WebSiteDefaultUrl
        {
            get
            {
                string result = ConfigurationManager.AppSettings["VALRELIO.Services.Identification.WebSite.DefaultUrl"];
                if (string.IsNullOrEmpty(result))
                {
                    // Outside a request HttpContext.Current is null, so this fallback throws
                    // instead of returning a value.
                    result = HttpContext.Current.Request.ApplicationPath;
                }
                return result;
            }
        }

        public static string IdentificationServerUrlPrefix
        {
            get
            {
                string result = ConfigurationManager.AppSettings["VALRELIO.Services.Identification.Server.UrlPrefix"];
                if (string.IsNullOrEmpty(result))
                {
                    string applicationPath = HttpContext.Current.Request.ApplicationPath;
                    // For a root application "/" the default is
                    // "/Services/Identification/Server/", because Path.Combine adds no separator
                    // after a path that already ends in "/".
                    result = Path.Combine(applicationPath, "Services/Identification/Server/");
                }
                return result;
            }
        }

        public static string IdentificationServerLoginUrl
        {
            get
            {
                string result = ConfigurationManager.AppSettings["VALRELIO.Services.Identification.Server.LoginUrl"];
                if (string.IsNullOrEmpty(result))
                {
                    string applicationPath = HttpContext.Current.Request.ApplicationPath;
                    // Built the same way: at the root this gives
                    // "/Services/Identification/Server/login.ashx".
                    result = Path.Combine(applicationPath, "Services/Identification/Server/login.ashx");
                }
                return result;
            }
        }

        public static string WebSitetLogoutUrl
        {
            get
            {
                string result = ConfigurationManager.AppSettings["VALRELIO.Services.Identification.WebSite.LogoutUrl"];
                if (string.IsNullOrEmpty(result))
                {
                    string applicationPath = HttpContext.Current.Request.ApplicationPath;
                    // At the root this gives "/Services/Identification/logout.ashx".
                    result = Path.Combine(applicationPath, "Services/Identification/logout.ashx");
                }
                return result;
            }
        }

        public static string GetBaseURL()
        {
            string port;
            // The port is left out only when it is 80, whatever the scheme, so an https request on
            // 443 still gets ":443".
            if (HttpContext.Current.Request.Url.Port != 80)
            {
                port = ":" + HttpContext.Current.Request.Url.Port;
            }
            else
            {
                port = "";
            }
            if (HttpContext.Current.Request.ApplicationPath == "/")
            {
                return HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Host + port;
            }
            return HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Host + port + HttpContext.Current.Request.ApplicationPath;
        }

        public static string RefreshSessionInterval
        {
            get
            {
                string result = ConfigurationManager.AppSettings["RefreshSessionInterval"];
                if (string.IsNullOrEmpty(result))
                {
                    // Used when the setting is absent; the number is returned as text and callers
                    // parse it.
                    result = "600";
                }
                return result;
            }
        }

        public static string TokenShakeHandsInterval
        {
            get
            {
                string result = ConfigurationManager.AppSettings["TokenShakeHandsInterval"];
                if (string.IsNullOrEmpty(result))
                {
                    // Same string fallback as above, with "3600" as the default.
                    result = "3600";
                }
                return result;
            }
        }

        public static string HttpRequestUrl
        {
            get
            {
                string result = ConfigurationManager.AppSettings["VALRELIO.Services.Identification.Server.HttpRequestUrl"];
                if (string.IsNullOrEmpty(result))
                {
                    result = GetBaseURL() + "/Services/Identification/Server/httpRequest.ashx";
                }
                return result;
            }
        }
        public static string IdentificationServersValidateUrl
        {
            get
            {
                string result = ConfigurationManager.AppSettings["VALRELIO.Services.Identification.Server.ValidateUrl"];
                if (string.IsNullOrEmpty(result))
                {
                    // Unlike the path-based defaults above, this one is absolute, since it starts
                    // from GetBaseURL.
                    result = GetBaseURL() + "/Services/Identification/Server/serviceValidate.ashx";
                }
                return result;
            }
        }
    }
}
