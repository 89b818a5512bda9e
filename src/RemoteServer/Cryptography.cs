using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RemoteServer
{
    /// <summary>
    /// Hashing and the packet encryption: AES-256-CBC keyed with the SHA-256 of the password
    /// setting, a random IV in front of each encrypted body.
    /// </summary>
    public static class Cryptography
    {
        /// <summary>
        /// The SHA-256 of the UTF-8 bytes of a string, as lower-case hex.
        /// </summary>
        public static string GetSHA256(string s)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(s));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        public static byte[] GetEncryptedBytes(byte[] data)
        {
            using (var aes = CreateAes())
            {
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    return aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray();
                }
            }
        }

        public static byte[] GetDecryptedBytes(byte[] data)
        {
            using (var aes = CreateAes())
            {
                aes.IV = data.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, 16, data.Length - 16);
                }
            }
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(MainSettings.Password));
            }
            return aes;
        }
    }
}
