using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class TVTTemplateDef
    {
        public string design { get; set; }
        public List<TVTTemplateDefField> fields { get; set; }

        /// <summary>
        /// Reads the template's XML file (a relative name is taken under mediasDir when one is
        /// given); null when it is missing or cannot be read.
        /// </summary>
        public TVTTemplateDef load(string fname, string mediasDir)
        {
            try
            {
                if (!string.IsNullOrEmpty(mediasDir) && !Path.IsPathRooted(fname)) fname = Path.Combine(mediasDir, fname);
                if (!File.Exists(fname)) return (null);
                StreamReader sr = new StreamReader(fname, Encoding.UTF8);
                string s = sr.ReadToEnd();
                sr.Close();
                XmlSerializer serializer = new XmlSerializer(GetType());
                return ((TVTTemplateDef)serializer.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(s))));
            }
            catch (Exception)
            {
            }
            return (null);
        }

        /// <summary>
        /// Writes the template as XML to the file (same naming as load), replacing it.
        /// </summary>
        public void save(string fname, string mediasDir)
        {
            if (!string.IsNullOrEmpty(mediasDir) && !Path.IsPathRooted(fname)) fname = Path.Combine(mediasDir, fname);
            XmlSerializer serializer = new XmlSerializer(GetType());
            StreamWriter writer = new StreamWriter(fname, false, new UTF8Encoding(false));
            serializer.Serialize(writer, this);
            writer.Close();
        }
    }
}
