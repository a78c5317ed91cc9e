/*
 * Turns an encrypted key from the upstream into text. PrivateKeyResponse is the reply shape whose
 * Data.Authorize holds the Base64 ciphertext, and DecryptAsync reverses it with AES keyed by the
 * configured auth key. GateSearch.AuthKey must already be set, as Platform.BuildServices does, and
 * the returned task is already complete.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace VelraTro.Security.Upstream.AlmeVex
{
    public static class Kit
    {
        /// <summary>
        /// 获取秘钥的响应
        /// </summary>
        public class PrivateKeyResponse
        {
            public PrivateKeyData Data { get; set; }

            public class PrivateKeyData
            {
                /// <summary>
                /// 加密后的秘钥
                /// </summary>
                public string Authorize { get; set; }
            }
        }

        /// <summary>
        /// 解密秘钥：Base64 密文，AES-ECB PKCS7，密钥为授权码的 MD5
        /// </summary>
        public static Task<string> DecryptAsync(string text)
        {
            using var aes = Aes.Create();
            // MD5 here is the framework class, which yields 16 raw bytes and so selects AES-128;
            // it is not the hex-string helper in VelraTro.Common.DEncrypt.
            aes.Key = MD5.HashData(Encoding.UTF8.GetBytes(GateSearch.AuthKey));
            return Task.FromResult(Encoding.UTF8.GetString(aes.DecryptEcb(Convert.FromBase64String(text), PaddingMode.PKCS7)));
        }
    }
}
