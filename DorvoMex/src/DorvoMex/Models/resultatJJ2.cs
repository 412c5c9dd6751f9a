using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class resultatJJ2
    {
        public string expiration { get; set; }
        public string message { get; set; }
        public string statut { get; set; }
        public ClientFinal1 clientRetour { get; set; }
        public int nb_licences { get; set; }

        /// <summary>
        /// Reads the XML text the licence server answers; null when it cannot be read.
        /// </summary>
        public resultatJJ2 loadFromString(string s)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(GetType());
                // A leading byte order mark is stripped because it would otherwise stand before
                // the root element and fail the parse. A null s throws inside the try, so it also
                // ends in null.
                return ((resultatJJ2)serializer.Deserialize(new StringReader(s.TrimStart('\uFEFF'))));
            }
            catch (Exception)
            {
            }
            return (null);
        }
    }
}
