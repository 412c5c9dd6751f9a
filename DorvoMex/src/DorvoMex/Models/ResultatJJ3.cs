using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class ResultatJJ3
    {
        public DorvoMex.ClientFinal1 client { get; set; }
        public Commande1 commande { get; set; }
        public Licence1 licence { get; set; }
        public string message { get; set; }
        public string statut { get; set; }

        /// <summary>
        /// Reads the XML text the licence server answers; null when it cannot be read.
        /// </summary>
        public ResultatJJ3 loadFromString(string s)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(GetType());
                // TrimStart drops a leading byte-order mark, which would otherwise make the XML
                // unreadable. A null s throws inside the try and also yields null.
                return ((ResultatJJ3)serializer.Deserialize(new StringReader(s.TrimStart('\uFEFF'))));
            }
            catch (Exception)
            {
            }
            return (null);
        }
    }
}
