/*
 * Encrypts and decrypts strings with AES-256 in CBC mode, producing and accepting Base64 text. The
 * public overloads UTF-8 encode the text and hash the password bytes with SHA-256. They pass the
 * hash to the private byte-array overloads, which derive both key and IV from it with PBKDF2
 * (Rfc2898DeriveBytes, 2048 iterations). Decrypt therefore needs exactly the password bytes that
 * Encrypt was given.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RalmeTra.Helpers
{
    public static class Cipher
    {
        private static readonly byte[] SaltBytes = { 0, 0, 0, 0, 0, 0, 0, 0 };

        public static string Encrypt(string plainText, byte[] passwordBytes)
        {
            var plainBytes = Encoding.UTF8.GetBytes(plainText);
            // Hashing first turns a password of any length into 32 bytes before key derivation.
            passwordBytes = SHA256.Create().ComputeHash(passwordBytes);
            var bytes = Encrypt(plainBytes, passwordBytes);
            return Convert.ToBase64String(bytes);
        }

        public static string Decrypt(string encryptedText, byte[] passwordBytes)
        {
            var bytesToBeDecrypted = Convert.FromBase64String(encryptedText);
            passwordBytes = SHA256.Create().ComputeHash(passwordBytes);
            var bytes = Decrypt(bytesToBeDecrypted, passwordBytes);
            return Encoding.UTF8.GetString(bytes);
        }

        private static byte[] Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes)
        {
            using (var ms = new MemoryStream())
            {
                using (var aes = new RijndaelManaged())
                {
                    // Key and IV are read in turn from one derivation stream: the first 32 bytes
                    // become the key, the next 16 the IV, and Decrypt reads them in the same
                    // order.
                    var key = new Rfc2898DeriveBytes(passwordBytes, SaltBytes, 2048);

                    aes.KeySize = 256;
                    aes.BlockSize = 128;
                    aes.Key = key.GetBytes(aes.KeySize / 8);
                    aes.IV = key.GetBytes(aes.BlockSize / 8);
                    aes.Mode = CipherMode.CBC;

                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                        // Closing the CryptoStream writes the final padded block into ms and
                        // closes ms; ToArray still works on a closed MemoryStream.
                        cs.Close();
                    }

                    return ms.ToArray();
                }
            }
        }

        private static byte[] Decrypt(byte[] bytesToBeDecrypted, byte[] passwordBytes)
        {
            using (var ms = new MemoryStream())
            {
                using (var aes = new RijndaelManaged())
                {
                    var key = new Rfc2898DeriveBytes(passwordBytes, SaltBytes, 2048);

                    aes.KeySize = 256;
                    aes.BlockSize = 128;
                    aes.Key = key.GetBytes(aes.KeySize / 8);
                    aes.IV = key.GetBytes(aes.BlockSize / 8);
                    aes.Mode = CipherMode.CBC;

                    // Decryption also uses a write-mode stream: ciphertext goes in and plaintext
                    // collects in ms, and a wrong password usually fails the padding check as the
                    // stream closes.
                    using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                        cs.Close();
                    }

                    return ms.ToArray();
                }
            }
        }
    }
}
