using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class EcranCommandParams
    {
        public string command { get; set; }
        public int hwnd { get; set; }
        public string nomDiffuseur { get; set; }
        public string nomGrille { get; set; }
        public string scheduleLevel { get; set; }
        public int typeCommande { get; set; }

        /// <summary>
        /// Writes the object as XML to the file, replacing it.
        /// </summary>
        public void write(string fname)
        {
            // XmlSerializer caches the serializer built with this constructor, so later calls for
            // the same type reuse it.
            XmlSerializer serializer = new XmlSerializer(GetType());
            // UTF8Encoding(false) writes no byte-order mark, and append=false replaces an existing
            // file.
            StreamWriter writer = new StreamWriter(fname, false, new UTF8Encoding(false));
            serializer.Serialize(writer, this);
            writer.Close();
        }
    }
}
