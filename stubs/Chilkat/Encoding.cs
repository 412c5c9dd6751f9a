// Stand-in for the Chilkat library: helpers for the "hex"/"base64" encodings the callers name.
using System;
using System.Text;

namespace Chilkat
{
    internal static class EncodingHelper
    {
        public static byte[] Decode(string s, string encoding)
        {
            if (s == null) return new byte[0];
            // Any encoding name but base64 is read as hex here, unlike Chilkat, which knows more.
            if (string.Equals(encoding, "base64", StringComparison.OrdinalIgnoreCase))
                return Convert.FromBase64String(s);
            // hex: the characters that are not hex digits are skipped
            var sb = new StringBuilder();
            foreach (char c in s)
                if (Uri.IsHexDigit(c)) sb.Append(c);
            string h = sb.ToString();
            byte[] b = new byte[h.Length / 2];
            for (int i = 0; i < b.Length; i++)
                b[i] = Convert.ToByte(h.Substring(i * 2, 2), 16);
            return b;
        }

        public static string Encode(byte[] b, string encoding)
        {
            if (string.Equals(encoding, "base64", StringComparison.OrdinalIgnoreCase))
                return Convert.ToBase64String(b);
            var sb = new StringBuilder(b.Length * 2);
            foreach (byte x in b) sb.Append(x.ToString("X2"));
            return sb.ToString();
        }

        public static Encoding Charset(string charset)
        {
            if (string.IsNullOrEmpty(charset)) return Encoding.UTF8;
            try { return Encoding.GetEncoding(charset); } catch { return Encoding.UTF8; }
        }
    }
}
