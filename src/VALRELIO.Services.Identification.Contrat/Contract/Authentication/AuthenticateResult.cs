/*
 * Holds the outcome of an authentication attempt as a status, whose only defined value is
 * UnAuthorized.
 */
namespace VALRELIO.Services.Identification.Authentication
{
    /// <summary>
    /// 认证结果
    /// </summary>
    public class AuthenticateResult
    {
        public AuthenticateStatus Status { get; set; }
    }

    /// <summary>
    /// 认证状态
    /// </summary>
    public enum AuthenticateStatus
    {
        UnAuthorized
    }
}
