/*
 * Encrypts text with AES in CBC mode under one key derived at type load, and reverses it; each
 * result is a fresh random IV followed by the ciphertext, in Base64.
 */
using System.Security.Cryptography;
using System.Text;

namespace WorkScheduler.Base.Common
{
    /// <summary>
    /// Encrypts the stored passwords (AES, a new IV each time, Base64 text).
    /// </summary>
    public static class Crypt
    {
        private static readonly byte[] key_ = Rfc2898DeriveBytes.Pbkdf2(
            "WorkScheduler.Base.Crypt", Encoding.UTF8.GetBytes("WorkScheduler.ConStringSetting"), 10000, HashAlgorithmName.SHA256, 32);

        public static string EncryptString(string plain)
        {
            if (string.IsNullOrEmpty(plain)) return string.Empty;
            using var aes = Aes.Create();
            aes.Key = key_;
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV);
            // The IV goes first so DecryptString can split it off; a 5-byte input pads to 16
            // cipher bytes, which makes 32 bytes, or 44 Base64 characters.
            return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        }

        public static string DecryptString(string cipher)
        {
            if (string.IsNullOrEmpty(cipher)) return string.Empty;
            var data = Convert.FromBase64String(cipher);
            using var aes = Aes.Create();
            aes.Key = key_;
            // BlockSize is 128 bits, so the first 16 bytes are the IV.
            int ivLength = aes.BlockSize / 8;
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(ivLength), data.AsSpan(0, ivLength)));
        }
    }
}
