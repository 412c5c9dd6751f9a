// Stand-in for the Chilkat library: Crypt2, symmetric encryption done with System.Security.Cryptography.
using System;
using System.Security.Cryptography;

namespace Chilkat
{
    public class Crypt2
    {
        private byte[] iv = new byte[16];
        private byte[] key = new byte[32];

        public string CryptAlgorithm { get; set; } = "aes";
        public string CipherMode { get; set; } = "cbc";
        public int KeyLength { get; set; } = 128;
        public int PaddingScheme { get; set; }
        public string EncodingMode { get; set; } = "base64";
        private string LastErrorText = "";

        public bool SetEncodedIV(string ivStr, string encoding)
        {
            try { iv = EncodingHelper.Decode(ivStr, encoding); return iv.Length > 0; }
            catch (Exception e) { LastErrorText = e.Message; return false; }
        }

        public bool SetEncodedKey(string keyStr, string encoding)
        {
            try { key = EncodingHelper.Decode(keyStr, encoding); return key.Length > 0; }
            catch (Exception e) { LastErrorText = e.Message; return false; }
        }

        private SymmetricAlgorithm create()
        {
            if (!string.Equals(CryptAlgorithm, "aes", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Crypt2 stand-in: algorithm " + CryptAlgorithm);
            Aes aes = Aes.Create();
            // Only AES in CBC or ECB is built here, and every PaddingScheme but 3 gets PKCS7,
            // while Chilkat gives schemes 1, 2 and 4 their own padding.
            aes.Mode = string.Equals(CipherMode, "ecb", StringComparison.OrdinalIgnoreCase) ? System.Security.Cryptography.CipherMode.ECB : System.Security.Cryptography.CipherMode.CBC;
            // PaddingScheme 0 is the PKCS#5/#7 padding; 3 pads with zeros
            aes.Padding = PaddingScheme == 3 ? PaddingMode.Zeros : PaddingMode.PKCS7;
            byte[] k = new byte[KeyLength / 8];
            Array.Copy(key, k, Math.Min(key.Length, k.Length));
            byte[] v = new byte[16];
            Array.Copy(iv, v, Math.Min(iv.Length, v.Length));
            aes.KeySize = KeyLength;
            aes.Key = k;
            aes.IV = v;
            return aes;
        }

        public string EncryptStringENC(string str)
        {
            // Failure gives an empty string here, where Chilkat returns null.
            try
            {
                using (SymmetricAlgorithm a = create())
                using (ICryptoTransform t = a.CreateEncryptor())
                {
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(str ?? "");
                    return EncodingHelper.Encode(t.TransformFinalBlock(data, 0, data.Length), EncodingMode);
                }
            }
            catch (Exception e) { LastErrorText = e.Message; return ""; }
        }

        public string DecryptStringENC(string str)
        {
            try
            {
                using (SymmetricAlgorithm a = create())
                using (ICryptoTransform t = a.CreateDecryptor())
                {
                    byte[] data = EncodingHelper.Decode(str, EncodingMode);
                    return System.Text.Encoding.UTF8.GetString(t.TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch (Exception e) { LastErrorText = e.Message; return ""; }
        }
    }
}
