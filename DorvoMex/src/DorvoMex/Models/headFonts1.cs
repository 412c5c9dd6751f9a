using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class headFonts1
    {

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
