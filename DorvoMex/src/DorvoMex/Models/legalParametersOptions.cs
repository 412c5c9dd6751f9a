using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class legalParametersOptions
    {
        /// <summary>
        /// Starts empty, and its element type is legalParametersConfig, not legalParametersOption.
        /// </summary>
        public List<legalParametersConfig> configs { get; set; } = new List<legalParametersConfig>();

        /// <summary>
        /// Reads the XML file; null when it is missing or cannot be read.
        /// </summary>
        public legalParametersOptions load(string fname)
        {
            try
            {
                // A missing file returns null, and so does any read or parse exception caught
                // below.
                if (!File.Exists(fname)) return (null);
                StreamReader sr = new StreamReader(fname, Encoding.UTF8);
                string s = sr.ReadToEnd();
                sr.Close();
                XmlSerializer serializer = new XmlSerializer(GetType());
                return ((legalParametersOptions)serializer.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(s))));
            }
            catch (Exception)
            {
            }
            return (null);
        }
    }
}
