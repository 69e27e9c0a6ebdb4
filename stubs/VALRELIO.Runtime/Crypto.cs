// 替身（stand-in）：VALRELIO 运行时的加密组件（VALRELIO.Runtime.Common.Crypto），只含 TokenEncryptor 调用的成员。
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace VALRELIO.Runtime.Common.Crypto
{
    /// <summary>
    /// RSA 加密
    /// </summary>
    public static class RSA
    {
        /// <summary>
        /// 用 XML 公钥分段加密长字符串（UTF-8），密文拼接后 Base64；mode 为 1 时用 PKCS#1 v1.5 填充，否则 OAEP
        /// </summary>
        public static string RSAEncryptLongString2(string text, string publicKeyXml, int mode)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKeyXml);
                bool oaep = mode != 1;
                int blockSize = rsa.KeySize / 8 - (oaep ? 42 : 11);
                byte[] data = Encoding.UTF8.GetBytes(text);
                var result = new MemoryStream();
                for (int offset = 0; offset < data.Length; offset += blockSize)
                {
                    var block = new byte[Math.Min(blockSize, data.Length - offset)];
                    Array.Copy(data, offset, block, 0, block.Length);
                    byte[] encrypted = rsa.Encrypt(block, oaep);
                    result.Write(encrypted, 0, encrypted.Length);
                }
                return Convert.ToBase64String(result.ToArray());
            }
        }
    }

    /// <summary>
    /// 扩展字符串加密：可逆，结果只含十六进制字符，适合网络传输
    /// </summary>
    public static class ExtendStringEncryption
    {
        public static string TCsEncrypt(string text)
        {
            var result = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                result.Append(b.ToString("X2"));
            }
            return result.ToString();
        }
    }
}
