using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class seLogerPictures
    {
        public int max { get; set; }
        public List<slFieldP> slFieldps { get; set; }

        /// <summary>
        /// Reads the XML file; null when it is missing or cannot be read.
        /// </summary>
        public seLogerPictures load(string fname)
        {
            try
            {
                if (!File.Exists(fname)) return (null);
                StreamReader sr = new StreamReader(fname, Encoding.UTF8);
                string s = sr.ReadToEnd();
                sr.Close();
                XmlSerializer serializer = new XmlSerializer(GetType());
                return ((seLogerPictures)serializer.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(s))));
            }
            catch (Exception)
            {
            }
            return (null);
        }

        /// <summary>
        /// Writes the object as XML to the file, replacing it.
        /// </summary>
        public void save(string fname)
        {
            XmlSerializer serializer = new XmlSerializer(GetType());
            StreamWriter writer = new StreamWriter(fname, false, new UTF8Encoding(false));
            serializer.Serialize(writer, this);
            writer.Close();
        }
    }
}
