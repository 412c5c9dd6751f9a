/*
 * Hashes text with SHA-256 over its UTF-8 bytes and returns the 32-byte digest as Base64, which is
 * always 44 characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;


namespace DorvoMex.Providers
{
    public class Helper
    {
        public static string GetHash(string input)
        {
            HashAlgorithm hashAlgorithm = new SHA256CryptoServiceProvider();

            // A null input throws ArgumentNullException here.
            byte[] byteValue = System.Text.Encoding.UTF8.GetBytes(input);

            byte[] byteHash = hashAlgorithm.ComputeHash(byteValue);

            return Convert.ToBase64String(byteHash);
        }
    }
}
