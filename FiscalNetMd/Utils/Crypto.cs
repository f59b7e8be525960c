using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace FiscalNetMd.Utils
{
    /// <summary>
    /// AES encryption of a text with a key, used for the settings file. The output is Base64 of
    /// the random IV followed by the cipher text.
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// Key text of any length is hashed to 32 bytes (AES-256). The output is Base64 of the
        /// 16-byte IV, then the cipher text.
        /// </summary>
        public static string Encrypt(this string text, string key)
        {
            using (var aes = CreateAes(key))
            {
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(text);
                        cs.Write(data, 0, data.Length);
                    }
                    // This is read after the CryptoStream is disposed, which writes the final
                    // padded block; reading earlier would lose that block.
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public static string Decrypt(this string text, string key)
        {
            byte[] data = Convert.FromBase64String(text);
            using (var aes = CreateAes(key))
            {
                aes.IV = data.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    // Input under 16 bytes throws; a wrong key usually fails the padding check.
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
                }
            }
        }

        static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            return aes;
        }
    }
}
