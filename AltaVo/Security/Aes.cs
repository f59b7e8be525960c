/*
 * Encrypts and decrypts strings with AES-CBC using a fixed key and IV taken from the two fields.
 * EncryptAES turns text into UTF-16 bytes, encrypts with PKCS7 padding and returns Base64, and
 * DecryptAES reverses each step. Because the IV never changes, equal inputs always give equal
 * outputs.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace AltaVo.Security
{
    internal class Aes
    {
        /// <summary>
        /// Both are converted with UTF-8, and the IV must give exactly 16 bytes and the key 16, 24
        /// or 32 bytes, or the assignment throws.
        /// </summary>
        private readonly string AesIV = "AES_IV_PLACEHOLD";
        private readonly string AesKey = "AES_KEY_PLACEHOL";

        public string EncryptAES(string Text)
        {
            var AES = new System.Security.Cryptography.AesCryptoServiceProvider();
            AES.IV = System.Text.Encoding.UTF8.GetBytes(AesIV);
            AES.Key = System.Text.Encoding.UTF8.GetBytes(AesKey);
            AES.Mode = System.Security.Cryptography.CipherMode.CBC;
            AES.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            // Encoding.Unicode is UTF-16, two bytes per character: "ab" gives 4 bytes, PKCS7 pads
            // them to one 16-byte block, and the Base64 result is 24 characters.
            byte[] src = System.Text.Encoding.Unicode.GetBytes(Text);

            using (ICryptoTransform encrypt = AES.CreateEncryptor())
            {
                byte[] dest = encrypt.TransformFinalBlock(src, 0, src.Length);
                return Convert.ToBase64String(dest);
            }
        }

        public string DecryptAES(string Text)
        {
            var AES = new System.Security.Cryptography.AesCryptoServiceProvider();
            AES.IV = System.Text.Encoding.UTF8.GetBytes(AesIV);
            AES.Key = System.Text.Encoding.UTF8.GetBytes(AesKey);
            AES.Mode = System.Security.Cryptography.CipherMode.CBC;
            AES.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

            // Throws FormatException for text that is not valid Base64, and CryptographicException
            // when the padding check fails after decryption.
            byte[] src = Convert.FromBase64String(Text);

            using (ICryptoTransform decrypt = AES.CreateDecryptor())
            {
                byte[] dest = decrypt.TransformFinalBlock(src, 0, src.Length);
                return System.Text.Encoding.Unicode.GetString(dest);
            }
        }

    }
}
