/*
 * Checks that TokenEncryptor.Encrypt chooses its output by the algorithm argument.
 */
using System;
using VALRELIO.Services.Identification.Client;
using Xunit;

namespace VALRELIO.Services.Identification.Client.Tests
{
    /// <summary>
    /// 令牌加密
    /// </summary>
    public class TokenEncryptorTests
    {
        private const string TOKEN = "3f2b9c0e5d1a4b7c8e6f0a1b2c3d4e5f";

        [Fact]
        public void EncryptUsesTheAlgorithmAsked()
        {
            string rsa = TokenEncryptor.Encrypt(TOKEN, TokenEncryptor.ENC_ALGO_RSA3DES);
            Assert.Equal(128, Convert.FromBase64String(rsa).Length);
            // Two encryptions of the same token must differ, so RSA3DES output never repeats
            // between calls.
            Assert.NotEqual(rsa, TokenEncryptor.Encrypt(TOKEN, TokenEncryptor.ENC_ALGO_RSA3DES));

            string js = TokenEncryptor.Encrypt(TOKEN, TokenEncryptor.ENC_ALGO_JS);
            Assert.NotEqual(TOKEN, js);
            // Spaces, URL symbols and a Chinese character must all come out as uppercase
            // hexadecimal only.
            Assert.Matches("^[0-9A-F]+$", TokenEncryptor.Encrypt("a b/c+d=?&中", TokenEncryptor.ENC_ALGO_JS));

            // XOR and the unrecognized code "9" are both expected to return the token unchanged.
            Assert.Equal(TOKEN, TokenEncryptor.Encrypt(TOKEN, TokenEncryptor.ENC_ALGO_XOR));
            Assert.Equal(TOKEN, TokenEncryptor.Encrypt(TOKEN, "9"));
        }
    }
}
