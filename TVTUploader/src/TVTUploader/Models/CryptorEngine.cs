using System;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using System.Reflection;

namespace TVTUploader.Models {
    public class CryptorEngine {

        /// <summary>
        /// Encrypt a string using dual encryption method. Return a encrypted cipher Text
        /// </summary>
        /// <param name="toEncrypt">string to be encrypted</param>
        /// <param name="useHashing">use hashing? send to for extra secirity</param>
        /// <returns></returns>
        [Obfuscation(Exclude = false), Obfuscation(Feature = "encrypt symbol names", Exclude = false), Obfuscation(Feature = "virtualization", Exclude = false)]
        public static string Encrypt(string toEncrypt, bool useHashing) {
            // Encrypt and Decrypt must use the same key string and hashing flag, or decryption
            // fails or yields other text. A null input throws at GetBytes.
            byte[] keyArray;
            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);

            string key = "ENCRYPTION_KEY";
            // MD5 yields 16 bytes, a valid TripleDES key length. Without hashing, the key's UTF-8
            // bytes are used as they are and must be 16 or 24 bytes long.
            if (useHashing) {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
                keyArray = System.Text.UTF8Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            // PKCS7 always pads. A 5-byte input becomes 8 bytes and an 8-byte input becomes 16,
            // giving 12 and 24 Base64 characters.
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }
        /// <summary>
        /// Dual decrypting a a text encrypted by using dual encryption method 
        /// </summary>
        /// <param name="cipherString">Text to be decrypted</param>
        /// <param name="useHashing">Was hashing used?</param>
        /// <returns></returns>
        [Obfuscation(Exclude = false), Obfuscation(Feature = "encrypt symbol names", Exclude = false), Obfuscation(Feature = "virtualization", Exclude = false)]
        public static string Decrypt(string cipherString, bool useHashing) {
            //  Note: Do not refactor this indenpendently. This code is obfuscated.
            //  Any changes made must be re-obfuscated.
            string Key = "ENCRYPTION_KEY";  // surtout ne pas modifier, sinon pb de check qui ne fonctionne plus
            byte[] keyArray;
            // Text that is not valid Base64 throws here. A wrong key or damaged ciphertext throws
            // at TransformFinalBlock.
            byte[] toDecryptArray = Convert.FromBase64String(cipherString);
            if (useHashing) {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(Key));
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(Key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
            tdes.Clear();
            return UTF8Encoding.UTF8.GetString(resultArray);
        }
        public static string TVTEncrypt(string toEncrypt) {
            // These two values pass through unchanged. Ciphertext is at least 12 Base64
            // characters, so it never equals either value.
            if (toEncrypt == "" || toEncrypt == "melusine")
                return (toEncrypt);

            return Encrypt(toEncrypt, true).Trim();
        }
        public static string TVTDecrypt(string cipherString) {
            // Mirrors the pass-through in TVTEncrypt, so both values round-trip unchanged.
            if (cipherString == "" || cipherString == "melusine")
                return (cipherString);
            return Decrypt(cipherString, true);
        }
    }
}
