/*
 * Encrypts and decrypts strings with AES in CBC mode and zero padding, keyed by
 * AppConfigManager.Key. Encrypt returns Base64 of the IV followed by the ciphertext. Decrypt
 * splits that same layout apart again, so the two methods only work as a pair.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Owin.Security.OAuth.Manager.Server
{
    public class SecurityOauth
    {
        /// <summary>
        /// System.Security.Cryptography.Aes
        /// </summary>
        /// <param name="express">string</param>
        public static string Encrypt(string express)
        {

            // The key is encoded as UTF-16, two bytes per character, and AES accepts only 16, 24
            // or 32 byte keys. The key string must therefore be 8, 12 or 16 characters long, or
            // setting Key throws.
            var aes = new AesCryptoServiceProvider()
            {
                Key = Encoding.Unicode.GetBytes(AppConfigManager.Key),
                Mode = CipherMode.CBC,
                Padding = PaddingMode.Zeros
            };
            using (var cryptoTransform = aes.CreateEncryptor())
            {
                var inputBuffer = Encoding.Unicode.GetBytes(express);
                var outputBuffer = cryptoTransform.TransformFinalBlock(inputBuffer, 0, inputBuffer.Length);
                // No IV was set, so the provider generates a random one, and the encryptor above
                // used that same value.
                var iv = aes.IV;
                // For "ab", 4 input bytes pad to 16, giving 16 IV bytes plus 16 ciphertext bytes,
                // which is 44 Base64 characters.
                var combined = new byte[iv.Length + outputBuffer.Length];
                Buffer.BlockCopy(iv, 0, combined, 0, iv.Length);
                Buffer.BlockCopy(outputBuffer, 0, combined, iv.Length, outputBuffer.Length);
                return Convert.ToBase64String(combined);
            }
        }

        /// <summary>
        /// System.Security.Cryptography.Aes
        /// </summary>
        /// <param name="ciphertext">encrypt string</param>
        public static string Decrypt(string ciphertext)
        {
            var aes = new AesCryptoServiceProvider()
            {
                Key = Encoding.Unicode.GetBytes(AppConfigManager.Key),
                Mode = CipherMode.CBC,
                Padding = PaddingMode.Zeros
            };
            var inputBuffer = Convert.FromBase64String(ciphertext);
            // BlockSize is in bits, so the IV is 128 / 8 = 16 bytes.
            var iv = new byte[aes.BlockSize / 8];
            if (inputBuffer.Length < iv.Length)
            {
                return string.Empty;
            }
            Buffer.BlockCopy(inputBuffer, 0, iv, 0, iv.Length);
            aes.IV = iv;
            using (var cryptoTransform = aes.CreateDecryptor())
            {
                // Decrypts only the bytes after the leading IV.
                var outputBuffer = cryptoTransform.TransformFinalBlock(inputBuffer, iv.Length, inputBuffer.Length - iv.Length);
                // Removes the zero padding: "ab" decrypts to "ab" plus six '\0' characters, which
                // are trimmed. Any '\0' that ended the original text is lost as well.
                return Encoding.Unicode.GetString(outputBuffer).TrimEnd('\0');
            }
        }
    }
}
