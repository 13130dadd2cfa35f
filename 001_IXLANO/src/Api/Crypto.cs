using System;
using System.Security.Cryptography;
using System.Text;

namespace IXLANO.Api
{
    /// <summary>
    /// Decrypts the data and appversion texts of a web service reply. The service sends them as
    /// base64 of AES-256-CBC (PKCS7 padding) with the project's fixed key and IV; the local backend
    /// server in stubs/BackendServer encrypts with the same.
    /// </summary>
    public class Crypto
    {
        private static readonly byte[] key = Encoding.ASCII.GetBytes("IXLANO-local-backend-aes256-key!");
        private static readonly byte[] iv = Encoding.ASCII.GetBytes("IXLANO-local-iv!");

        /// <summary>
        /// Returns the plain text of cipherText; null or empty text is returned as it is. Text that
        /// is not of this scheme throws (FormatException or CryptographicException).
        /// </summary>
        public string DecryptString(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
            {
                byte[] bytes = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }
    }
}
