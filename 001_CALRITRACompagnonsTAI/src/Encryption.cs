/*
 * Encrypts and decrypts text with AES using a key made from any string, so the same string must be
 * given to both methods. Encrypt picks a fresh random IV on each call and returns the IV followed
 * by the ciphertext as one Base64 string. Decrypt splits that string back into IV and ciphertext.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CALRITRA.Compagnons.TAI
{
    /// <summary>
    /// Chiffrement symétrique (AES) des mots de passe enregistrés : la clé est dérivée du texte donné,
    /// le vecteur d'initialisation précède les données chiffrées, le tout en Base64.
    /// </summary>
    public static class Encryption
    {
        /// <summary>
        /// Hashing the UTF-8 text with SHA-256 always gives 32 bytes, which Aes takes as a 256-bit
        /// key whatever the text's length.
        /// </summary>
        private static byte[] deriveKey(string key)
        {
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(key));
        }

        public static string Encrypt(string plainText, string key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = deriveKey(key);
                aes.GenerateIV();
                using (MemoryStream result = new MemoryStream())
                {
                    // The IV is written first so that Decrypt can read it back without storing it
                    // anywhere else.
                    result.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(result, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(plainText);
                        crypto.Write(data, 0, data.Length);
                    }
                    // This read comes after the CryptoStream is disposed, because the final padded
                    // block is only written then. A 5-byte text pads to 16 bytes, and with the
                    // 16-byte IV that makes 32 bytes, or 44 Base64 characters.
                    return Convert.ToBase64String(result.ToArray());
                }
            }
        }

        public static string Decrypt(string cipherText, string key)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = deriveKey(key);
                // BlockSize is 128 bits, so the first 16 bytes are the IV. Input shorter than that
                // makes Array.Copy throw.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (MemoryStream source = new MemoryStream(data, iv.Length, data.Length - iv.Length))
                using (CryptoStream crypto = new CryptoStream(source, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(crypto, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }
    }
}
