// 替身（stand-in）：身份认证服务器（ID Server）的内存状态，供其进程内 API 与页面共用；不是真正的身份认证服务器。
// 用户来自站点 appSettings 的 VALRELIO.Services.Identification.Server.Users：“登录名,用户ID,姓名;...”。
using System;
using System.Collections.Generic;
using System.Configuration;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Server
{
    /// <summary>
    /// 票据、令牌与临时凭证的内存存储
    /// </summary>
    internal static class IdServerStore
    {
        internal const int TokenTimeoutMinutes = 120;

        internal static readonly object SyncRoot = new object();
        private static readonly Dictionary<string, UserToken> _tickets = new Dictionary<string, UserToken>();
        private static readonly Dictionary<string, UserToken> _tokens = new Dictionary<string, UserToken>();
        private static readonly Dictionary<string, DateTime> _tokenTimeOuts = new Dictionary<string, DateTime>();
        private static readonly Dictionary<string, string> _credentials = new Dictionary<string, string>();

        /// <summary>
        /// 为列表中的用户签发一次性票据，绑定新令牌；不在列表中返回 null
        /// </summary>
        internal static string IssueTicket(string userCode)
        {
            string users = ConfigurationManager.AppSettings["VALRELIO.Services.Identification.Server.Users"] ?? string.Empty;
            foreach (string entry in users.Split(';'))
            {
                string[] fields = entry.Split(',');
                if (fields.Length == 3 && fields[0].Trim() == (userCode ?? string.Empty).Trim())
                {
                    var token = new UserToken
                    {
                        TokenID = Guid.NewGuid().ToString("N"),
                        UserCode = fields[0].Trim(),
                        UserID = fields[1].Trim(),
                        UserName = fields[2].Trim(),
                        LangID = 2052,
                        DataSourceType = "VALRELIO"
                    };
                    string ticket = "ST-" + Guid.NewGuid().ToString("N");
                    lock (SyncRoot)
                    {
                        _tokens[token.TokenID] = token;
                        _tokenTimeOuts[token.TokenID] = DateTime.Now.AddMinutes(TokenTimeoutMinutes);
                        _tickets[ticket] = token;
                    }
                    return ticket;
                }
            }
            return null;
        }

        /// <summary>
        /// 验证票据，票据只能用一次
        /// </summary>
        internal static UserToken TakeTicket(string ticket)
        {
            lock (SyncRoot)
            {
                UserToken token;
                if (ticket == null || !_tickets.TryGetValue(ticket, out token))
                {
                    return null;
                }
                _tickets.Remove(ticket);
                return token;
            }
        }

        /// <summary>
        /// 未超时的令牌，否则 null
        /// </summary>
        internal static UserToken LiveToken(string tokenId)
        {
            lock (SyncRoot)
            {
                DateTime timeOut;
                if (tokenId == null || !_tokenTimeOuts.TryGetValue(tokenId, out timeOut) || timeOut <= DateTime.Now)
                {
                    return null;
                }
                return _tokens[tokenId];
            }
        }

        internal static DateTime? UpdateTimeOut(string tokenId, int minutes)
        {
            lock (SyncRoot)
            {
                if (LiveToken(tokenId) == null)
                {
                    return null;
                }
                return _tokenTimeOuts[tokenId] = DateTime.Now.AddMinutes(minutes);
            }
        }

        internal static string NewCredential(string tokenId)
        {
            lock (SyncRoot)
            {
                if (LiveToken(tokenId) == null)
                {
                    return null;
                }
                string credential = Guid.NewGuid().ToString("N");
                _credentials[credential] = tokenId;
                return credential;
            }
        }

        /// <summary>
        /// 临时凭证所绑定的、未超时的令牌，否则 null
        /// </summary>
        internal static UserToken TokenOfCredential(string credential)
        {
            lock (SyncRoot)
            {
                string tokenId;
                if (credential == null || !_credentials.TryGetValue(credential, out tokenId))
                {
                    return null;
                }
                return LiveToken(tokenId);
            }
        }
    }
}
