// 替身（stand-in）：身份认证服务器的令牌单点登录提供者，只含客户端调用的成员。
namespace VALRELIO.Services.Identification.Server.Provider.SSO
{
    /// <summary>
    /// 令牌单点登录
    /// </summary>
    public class InternalTokenSSOProvider
    {
        /// <summary>
        /// 令牌转为单点登录 URL 参数：带该令牌的临时凭证
        /// </summary>
        public string TokenToSSOUrlParameters(string tokenId)
        {
            return "tempCredential=" + IdServerStore.NewCredential(tokenId);
        }
    }
}
