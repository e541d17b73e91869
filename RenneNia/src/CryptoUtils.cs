/*
 * Turns text into base64 AES ciphertext and back. Both directions get their AES object from
 * CreateAes, which derives the key and IV from the same fixed pass phrase and salt, so Decrypt can
 * only read text that Encrypt made while those two values stay unchanged.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RenneNia
{
    /// <summary>
    /// Encrypts the passwords that connections keep, as base64 text that Decrypt turns back.
    /// </summary>
    public static class CryptoUtils
    {
        private static readonly byte[] _salt = Encoding.UTF8.GetBytes("RenneNia.CryptoUtils");
        private const string _passPhrase = "RenneNia connection settings";

        public static string Encrypt(string plainText)
        {
            using (Aes aes = CreateAes())
            using (MemoryStream ms = new MemoryStream())
            {
                // The CryptoStream is disposed before ms.ToArray runs, because disposing it writes
                // the last padded block.
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                    cs.Write(plainBytes, 0, plainBytes.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static string Decrypt(string cipherText)
        {
            using (Aes aes = CreateAes())
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(cipherText)))
            using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
            using (StreamReader sr = new StreamReader(cs, Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            // The 32 key bytes and the 16 IV bytes are taken in that order from one derived byte
            // stream, so swapping the two calls would change both.
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(_passPhrase, _salt, 1000))
            {
                aes.Key = key.GetBytes(32);
                aes.IV = key.GetBytes(16);
            }
            return aes;
        }
    }
}
