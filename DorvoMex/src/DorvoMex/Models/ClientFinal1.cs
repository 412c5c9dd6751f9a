using QuaviZo.sources;

namespace DorvoMex
{
    /// <summary>
    /// An end customer of the licence server.
    /// </summary>
    public class ClientFinal1 : licenceServerEntity
    {
        /// <summary>
        /// Serialized by saveMyXMLToString, so each public property becomes an XML element and
        /// renaming one changes the XML exchanged.
        /// </summary>
        public int ClientFinalId { get; set; }
        public string Societe { get; set; }
        public int? DistributeurId { get; set; }
        public int? InstallateurId { get; set; }
        public string Adresse { get; set; }
        public string CP { get; set; }
        public string Ville { get; set; }
        public string Pays { get; set; }
        public string Contact { get; set; }
        public string Mail_Contact { get; set; }
        public string TelFixe { get; set; }
        public string TelMobile { get; set; }
        public string Contact_Administratif { get; set; }
        public string Mail_Contact_A { get; set; }
        public string TelFixe_Contact_A { get; set; }
        public string TelMobile_Contact_A { get; set; }
        public string Commentaires { get; set; }
    }
}
