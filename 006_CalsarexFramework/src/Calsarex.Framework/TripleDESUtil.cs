/*
 * Encrypts strings with Triple DES under a key from appSettings and a fixed IV, and writes the
 * ciphertext as uppercase hex; Decrypt parses the hex back and reverses the cipher.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Calsarex.Framework
{
    /// <summary>
    /// 3DES 加解密，密文为大写十六进制（可直接放入 Cookie）；密钥取自 web.config 的 appSettings/TripleDESKey（16 或 24 个字符）
    /// </summary>
    public static class TripleDESUtil
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes(AppSettingUtil.GetString("TripleDESKey"));
        /// <summary>
        /// Triple DES works on 8-byte blocks, so this IV string must be exactly 8 ASCII characters.
        /// </summary>
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("Calsarex");

        public static string Encrypt(string plain)
        {
            using (var des = TripleDES.Create())
            using (var enc = des.CreateEncryptor(Key, IV))
            {
                byte[] data = Encoding.UTF8.GetBytes(plain ?? "");
                // With the default padding, even null or empty input yields one 8-byte block,
                // which is 16 hex characters.
                return BitConverter.ToString(enc.TransformFinalBlock(data, 0, data.Length)).Replace("-", "");
            }
        }

        public static string Decrypt(string cipher)
        {
            if (string.IsNullOrEmpty(cipher)) return "";
            // Each pair of hex characters makes one byte, so "0A1B" becomes 0x0A,0x1B; non-hex
            // text makes Convert.ToByte throw.
            byte[] data = new byte[cipher.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = Convert.ToByte(cipher.Substring(i * 2, 2), 16);
            using (var des = TripleDES.Create())
            using (var dec = des.CreateDecryptor(Key, IV))
            {
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
