/*
 * Provides cryptographic helpers. DecryptSHA256 decrypts hex-encoded AES-CBC content with a key
 * hashed from a text salt, using the hex decoder here. The remaining helpers generate a random
 * URL-safe code verifier and its SHA-256 challenge.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AlnoVel.Core
{
    internal static class Security
    {
        /// <summary>
        /// Dashes are removed first, so text such as 0A-1B decodes to two bytes. Null or empty
        /// input throws ArgumentNullException, odd length throws ArgumentException, and a non-hex
        /// pair makes Convert.ToByte throw FormatException.
        /// </summary>
        static byte[] HexDecode(string hexString)
        {
            if (string.IsNullOrEmpty(hexString))
            {
                throw new ArgumentNullException(nameof(hexString));
            }

            hexString = hexString.Replace("-", "");
            if (hexString.Length % 2 != 0)
            {
                throw new ArgumentException("Hex string must have an even length");
            }

            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// The 43 to 128 check applies to the random byte count, not to the output: 64 bytes encode
        /// to 88 Base64 characters, or 86 once the '=' padding is trimmed. The character swaps make
        /// the result URL-safe.
        /// </summary>
        static string GeneratePKCECodeVerifier(int length = 64)
        {
            if (length < 43 || length > 128)
            {
                throw new ArgumentException("Code verifier length must be between 43 and 128 characters.", nameof(length));
            }

            byte[] charArr = new byte[length];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(charArr); // create a unique code verifier based on length specified in the method parameter
            }

            // Base64-URL encode the code verifier
            string codeVerifier = Convert.ToBase64String(charArr)
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');

            return codeVerifier;
        }

        /// <summary>
        /// Hashing the UTF-8 salt with SHA-256 yields a 32-byte key, so this is AES-256 in CBC mode
        /// with PKCS7 padding. The IV must decode to 16 bytes, or setting aes.IV throws. A wrong
        /// key usually fails at CopyTo when the padding check rejects the last block, which is the
        /// error Authenticator retries on. The decrypted bytes are read as UTF-8.
        /// </summary>
        public static string DecryptSHA256(string encryptedContent, string initializationVector, string salt)
        {
            string result = string.Empty;
            // Create SHA256 hash from salt
            using (SHA256 sha256 = SHA256.Create())
            {
                // Hash the salt to get the encryption key
                byte[] key = sha256.ComputeHash(Encoding.UTF8.GetBytes(salt));
                // Create IV from initializationVector
                byte[] iv = HexDecode(initializationVector);
                // Convert hex string to byte array
                byte[] encryptedBytes = HexDecode(encryptedContent);

                // Decrypt the data
                using (Aes aes = Aes.Create())
                {
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.Key = key;
                    aes.IV = iv;

                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    using (MemoryStream ms = new MemoryStream(encryptedBytes))
                    using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    using (MemoryStream outputMs = new MemoryStream())
                    {
                        cs.CopyTo(outputMs);
                        byte[] decryptedBytes = outputMs.ToArray();
                        result = Encoding.UTF8.GetString(decryptedBytes);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The verifier's ASCII bytes are hashed and Base64-URL encoded without padding, so the
        /// 32-byte hash always gives 43 characters.
        /// </summary>
        static string GeneratePKCECodeChallenge(string codeVerifier)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] verifierBytes = Encoding.ASCII.GetBytes(codeVerifier);
                byte[] challengeBytes = sha256.ComputeHash(verifierBytes);

                string codeChallenge = Convert.ToBase64String(challengeBytes)
                    .TrimEnd('=')
                    .Replace('+', '-')
                    .Replace('/', '_');

                return codeChallenge;
            }
        }
    }
}
