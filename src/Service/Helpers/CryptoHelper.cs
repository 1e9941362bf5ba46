/*
 * Hashes a password with MD5 over its UTF-16 little-endian bytes and returns the 16-byte digest as
 * 32 hexadecimal characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace AlreBex.Service.Helpers
{
    public class CryptoHelper
    {
        // Utility to Hash Password using MD5
        public static string HashPasswordMd5(string password)
        {
            using (var md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.Unicode.GetBytes(password); // UTF-16 encoding
                byte[] hashBytes = md5.ComputeHash(inputBytes);
                return Convert.ToHexString(hashBytes); // Convert to uppercase hex string
            }
        }
    }
}
