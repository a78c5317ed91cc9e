/*
 * Hashes text to lowercase hexadecimal MD5 and treats null as empty text; the result is always 32
 * characters.
 */
using System;
using System.Text;

namespace VelraTro.Common.DEncrypt
{
    public static class MD5
    {
        /// <summary>
        /// UTF-8 文本的 MD5，十六进制
        /// </summary>
        public static string Encrypt(string text) => Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty)));
    }
}
