using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace DorvoMex.Models
{
    /// <summary>
    /// The HTTP proxy to go through (prive\proxy.xml): address, port and, when both are set,
    /// the account.
    /// </summary>
    public class proxyBraraLin
    {
        public string proxyURL { get; set; } = "";
        public int proxyPort { get; set; }
        public string user { get; set; } = "";
        public string password { get; set; } = "";

        /// <summary>
        /// Reads the XML file; null when it is missing or cannot be read.
        /// </summary>
        public proxyBraraLin load(string fname)
        {
            try
            {
                if (!File.Exists(fname)) return (null);
                StreamReader sr = new StreamReader(fname, Encoding.UTF8);
                string s = sr.ReadToEnd();
                sr.Close();
                XmlSerializer serializer = new XmlSerializer(GetType());
                return ((proxyBraraLin)serializer.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(s))));
            }
            catch (Exception)
            {
            }
            return (null);
        }
    }
}
