/*
 * Exception whose message starts with the error code, then a colon and a space, then the text; for
 * example, code E01 with text timeout gives E01: timeout.
 */
using System;

namespace VALRELIO.Services.Identification.IdException
{
    /// <summary>
    /// 身份认证客户端异常，消息以错误码开头
    /// </summary>
    public class IdClientException : Exception
    {
        public IdClientException(string code, string message) : base(code + ": " + message)
        {
        }

        public IdClientException(string code, Exception innerException, string message) : base(code + ": " + message, innerException)
        {
        }
    }
}
