using VALRELIO.Runtime.Common.Crypto;

namespace VALRELIO.Services.Identification.Client
{
    /// <summary>
    /// Encrypts token strings using one of three algorithm codes. The RSA public key is fixed in
    /// code.
    /// </summary>
    public class TokenEncryptor
    {
        private const string IDSERVER_WEB_PUBLIC_KEY_XML = "<RSAKeyValue><Modulus>0GDYCSkJ0Pe3t/iBU+554SDeiFmDSD4lw2V6LinNrGytfVH6+c2os1j79ov8Mx+h9GTxv6YEZxl1lXONlyHjRQJY52AcoaQIVvzkAKiTbq2+M3IugoQ4xWCTjiuRH8OiC0brLFCK6IkYf3fc/26U328xTwGnDij4FybeIWtGlYE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// RSA 公钥远程计算服务加密（3DES）
        /// </summary>
        public const string ENC_ALGO_RSA3DES = "1";

        /// <summary>
        /// JavaScript 加密（使用自定义的字符串替换方式加密）
        /// </summary>
        public const string ENC_ALGO_JS = "2";

        /// <summary>
        /// 不加密（直接返回明文，主要用于特殊情况）
        /// </summary>
        public const string ENC_ALGO_XOR = "3";

        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="str">需要加密的字符串</param>
        /// <param name="algo">
        /// <c>1</c> 使用 <see cref="ENC_ALGO_RSA3DES"/> RSA 加密；
        /// <c>2</c> 使用 <see cref="ENC_ALGO_JS"/> JavaScript加密（此加密方式为自定义加密，加密后字符串较长，主要用于部分字符不适合网络传输时使用）；
        /// <c>3</c> 使用 <see cref="ENC_ALGO_XOR"/> 不加密（直接返回明文，主要用于特殊情况）。
        /// </param>
        public static string Encrypt(string str, string algo)
        {
            if (algo == ENC_ALGO_RSA3DES)
            {
                // Every space becomes '+' before encryption, so input with real spaces is
                // encrypted with '+' in their place. str must not be null here.
                return RSA.RSAEncryptLongString2(str.Replace(" ", "+"), IDSERVER_WEB_PUBLIC_KEY_XML, 1);
            }
            if (algo == ENC_ALGO_JS)
            {
                return ExtendStringEncryption.TCsEncrypt(str);
            }
            if (algo == ENC_ALGO_XOR)
            {
                return str;
            }
            // Any other algorithm code also returns the input unchanged, the same as "3".
            return str;
        }
    }
}
