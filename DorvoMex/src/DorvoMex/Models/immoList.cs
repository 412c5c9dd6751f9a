using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class immoList
    {
        public List<immoListElt> elts { get; set; }

        /// <summary>
        /// Reads the XML list of the agencies; null when it is missing or cannot be read.
        /// </summary>
        public immoList load(string fname)
        {
            try
            {
                if (!File.Exists(fname)) return (null);
                StreamReader sr = new StreamReader(fname, Encoding.UTF8);
                string s = sr.ReadToEnd();
                sr.Close();
                XmlSerializer serializer = new XmlSerializer(GetType());
                return ((immoList)serializer.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(s))));
            }
            catch (Exception)
            {
            }
            return (null);
        }
    }
}
