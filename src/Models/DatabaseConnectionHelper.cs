/*
 * Decrypts the database password from the license response with Cipher and a fixed key.
 */
using RalmeTra.Helpers;
using System.Text;

namespace RalmeTra.Models
{
    public static class DatabaseConnectionHelper
    {
        private  static readonly byte[] CypherKey = Encoding.UTF8.GetBytes("<CIPHER_KEY>");
        public static string Decrypt(string valueToDecrypt) => Cipher.Decrypt(valueToDecrypt, CypherKey);
    }
}
