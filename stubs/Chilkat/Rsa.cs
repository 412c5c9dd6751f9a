// Stand-in for the Chilkat library: Rsa. UnlockComponent always refuses (no licence key is held here);
// the other members do the work with System.Security.Cryptography.
using System;
using System.Security.Cryptography;

namespace Chilkat
{
    public class Rsa
    {
        private RSA rsa;

        public string Charset { get; set; } = "utf-8";
        public string EncodingMode { get; set; } = "base64";
        private string LastErrorText = "";

        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = "UnlockComponent: this stand-in holds no licence and never unlocks.";
            return false;
        }

        public bool ImportPrivateKey(string xmlKey)
        {
            try
            {
                rsa = RSA.Create();
                rsa.FromXmlString(xmlKey);
                return true;
            }
            catch (Exception e) { LastErrorText = e.Message; rsa = null; return false; }
        }

        public string DecryptStringENC(string str, bool bUsePrivateKey)
        {
            // Failure gives an empty string here, where Chilkat returns null.
            if (rsa == null) { LastErrorText = "no key imported"; return ""; }
            try
            {
                byte[] data = EncodingHelper.Decode(str, EncodingMode);
                byte[] res = rsa.Decrypt(data, RSAEncryptionPadding.Pkcs1);
                return EncodingHelper.Charset(Charset).GetString(res);
            }
            catch (Exception e) { LastErrorText = e.Message; return ""; }
        }
    }
}
