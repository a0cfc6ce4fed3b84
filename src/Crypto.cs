/*
 * Turns a string and a password into a Base64 blob and back, using AES-GCM with a 32-byte key made
 * by PBKDF2-SHA256 (10000 iterations) from a random salt for each message. The blob is salt (16
 * bytes), nonce (12), tag (16), then ciphertext as long as the UTF-8 text. Decrypt reads the same
 * offsets, so both methods must keep this layout.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace POEMate
{
    public static class Crypto
    {
        const int SaltSize = 16;
        const int NonceSize = 12;
        const int TagSize = 16;

        static byte[] DeriveKey(string key, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(key ?? "", salt, 10000, HashAlgorithmName.SHA256, 32);
        }

        public static string Encrypt(string text, string key)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text ?? "");
            byte[] data = new byte[SaltSize + NonceSize + TagSize + plain.Length];
            // Only salt and nonce are filled at random here; Encrypt writes the tag and ciphertext
            // regions. For example, 5 bytes of text give 16+12+16+5 = 49 bytes, which is 68 Base64
            // characters.
            RandomNumberGenerator.Fill(data.AsSpan(0, SaltSize + NonceSize));
            using (var aes = new AesGcm(DeriveKey(key, data.AsSpan(0, SaltSize).ToArray()), TagSize))
            {
                aes.Encrypt(data.AsSpan(SaltSize, NonceSize), plain, data.AsSpan(SaltSize + NonceSize + TagSize), data.AsSpan(SaltSize + NonceSize, TagSize));
            }
            return Convert.ToBase64String(data);
        }

        public static string Decrypt(string text, string key)
        {
            // Any failure returns null: null or bad Base64, input shorter than 44 bytes (negative
            // array size), or a wrong key or changed data failing the tag check.
            try
            {
                byte[] data = Convert.FromBase64String(text);
                byte[] plain = new byte[data.Length - SaltSize - NonceSize - TagSize];
                using (var aes = new AesGcm(DeriveKey(key, data.AsSpan(0, SaltSize).ToArray()), TagSize))
                {
                    aes.Decrypt(data.AsSpan(SaltSize, NonceSize), data.AsSpan(SaltSize + NonceSize + TagSize), data.AsSpan(SaltSize + NonceSize, TagSize), plain);
                }
                return Encoding.UTF8.GetString(plain);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
