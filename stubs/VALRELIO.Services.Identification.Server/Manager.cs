// 替身（stand-in）：身份认证服务器的进程内 API（VALRELIO.Services.Identification.Server.Manager），只含客户端调用的成员。
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Server.Manager
{
    /// <summary>
    /// 请求处理
    /// </summary>
    public static class RequestProcessor
    {
        /// <summary>
        /// 验证票据：返回其令牌，未知或已用过的票据返回 null
        /// </summary>
        public static IUserToken ValidateTicket(string ticket)
        {
            return Copy(IdServerStore.TakeTicket(ticket));
        }

        internal static UserToken Copy(UserToken token)
        {
            if (token == null)
            {
                return null;
            }
            return new UserToken
            {
                TokenID = token.TokenID,
                UserCode = token.UserCode,
                UserID = token.UserID,
                UserName = token.UserName,
                LangID = token.LangID,
                DataSourceType = token.DataSourceType
            };
        }
    }

    /// <summary>
    /// 服务器管理
    /// </summary>
    public static class ServerManager
    {
        /// <summary>
        /// 令牌超时时间延至当前时间加 minutes 分钟；未知或已超时的令牌返回 null
        /// </summary>
        public static string ProcessUpdateTokenTimeOut(string tokenId, int minutes)
        {
            var timeOut = IdServerStore.UpdateTimeOut(tokenId, minutes);
            return timeOut == null ? null : "TokenTimeOut=" + timeOut.Value.ToString("s");
        }

        public static void ProcessGetTempCredentialByToken(string tokenId, out string credential)
        {
            credential = IdServerStore.NewCredential(tokenId);
        }

        public static string ProcessGetTokenByTempCredential(string credential, out IUserToken token)
        {
            token = RequestProcessor.Copy(IdServerStore.TokenOfCredential(credential));
            return token == null ? "TempCredential invalid or expired" : "UserCode=" + token.UserCode;
        }
    }
}
