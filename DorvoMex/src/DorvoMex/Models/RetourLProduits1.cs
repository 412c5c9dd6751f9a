using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class RetourLProduits1
    {
        public List<Produit1> liste_produits { get; set; }
        public string statut { get; set; }
        public string message { get; set; }

        /// <summary>
        /// Reads the XML text the licence server answers; null when it cannot be read.
        /// </summary>
        public RetourLProduits1 loadFromString(string s)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(GetType());
                return ((RetourLProduits1)serializer.Deserialize(new StringReader(s.TrimStart('\uFEFF'))));
            }
            catch (Exception)
            {
            }
            return (null);
        }
    }
}
