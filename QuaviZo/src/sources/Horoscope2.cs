using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// A horoscope file: &lt;Horoscope&gt;&lt;Sign&gt;&lt;name/&gt;&lt;text/&gt;&lt;text1/&gt;&lt;/Sign&gt;...&lt;/Horoscope&gt;,
    /// one Sign per sign of the zodiac.
    /// </summary>
    [XmlRoot("Horoscope")]
    public class Horoscope2
    {
        [XmlElement("Sign")]
        public List<Horoscope2Sign> signs = new List<Horoscope2Sign>();

        /// <summary>
        /// Returns a new object rather than filling this one, or null when the file can't be read
        /// or parsed. The message goes only to the console.
        /// </summary>
        public Horoscope2 load(string fname)
        {
            Horoscope2 tmpHoro = null;
            try
            {
                // StreamReader honours a byte-order mark, and the text is re-encoded as UTF-8
                // before it is deserialized.
                StreamReader sr = new StreamReader(fname);
                string s = sr.ReadToEnd();
                sr.Close();
                XmlSerializer serializer = new XmlSerializer(GetType());
                MemoryStream stream = new MemoryStream(new UTF8Encoding().GetBytes(s));
                tmpHoro = (Horoscope2)serializer.Deserialize(stream);
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex.Message.ToString());
            }
            return (tmpHoro);
        }
    }

    public class Horoscope2Sign
    {
        public string name = "";
        public string text = "";
        public string text1 = "";
    }
}
