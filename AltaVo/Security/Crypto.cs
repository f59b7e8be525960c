/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, using a 256-bit key derived with
 * Rfc2898DeriveBytes from a fixed password and salt, plus a fixed IV. Encrypt pads with zero bytes
 * and returns Base64. Decrypt reads the data back without padding and then trims trailing NUL
 * characters to remove those zeros. The two methods only pair with each other; Aes uses different
 * padding and text encoding, so its output cannot be read here.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace AltaVo.Security
{
    internal class Crypto
    {
        private static readonly string PasswordHash = "PASSWORD_PLACEHOLDER";
        private static readonly string SaltKey = "SALT_PLACEHOLDER";
        private static readonly string VIKey = "IV_PLACEHOLDER16";

        public string Encrypt(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // 256 / 8 is 32 bytes, an AES-256 key; Rfc2898DeriveBytes with only a password and
            // salt uses its default iteration count and SHA-1, so every call derives the same key.
            var keyBytes = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(256 / 8);
            var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros };
            // The IV is the ASCII bytes of VIKey and must be 16 bytes, matching Rijndael's default
            // 128-bit block.
            var encryptor = symmetricKey.CreateEncryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));

            byte[] cipherTextBytes;

            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                    // FlushFinalBlock writes the last padded block into memoryStream, so ToArray
                    // must follow it to capture the whole ciphertext. For "abc", 3 bytes are
                    // padded with zeros to 16, giving 24 Base64 characters.
                    cryptoStream.FlushFinalBlock();
                    cipherTextBytes = memoryStream.ToArray();
                    cryptoStream.Close();
                }
                memoryStream.Close();
            }
            return System.Convert.ToBase64String(cipherTextBytes);
        }

        public string Decrypt(string encryptedText)
        {
            var cipherTextBytes = System.Convert.FromBase64String(encryptedText);
            var keyBytes = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(256 / 8);
            var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.None };

            var decryptor = symmetricKey.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));
            var memoryStream = new MemoryStream(cipherTextBytes);
            var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            // With no padding removed, the plaintext is never longer than the ciphertext, so a
            // buffer of that length holds all of it.
            var plainTextBytes = new byte[cipherTextBytes.Length];

            var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();
            // Zero padding cannot be told apart from real trailing NULs: "abc" decrypts to abc
            // plus 13 zero bytes and is trimmed to abc, but NUL characters at the end of the
            // original text are lost as well.
            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
        }
    }
}
