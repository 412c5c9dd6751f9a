using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// XML text of an entity as the licence server exchanges it (UTF-8, indented).
    /// </summary>
    public abstract class licenceServerEntity
    {
        /// <summary>
        /// An empty string means serialization failed. Any object that serializes gives at least
        /// its root element.
        /// </summary>
        public string saveMyXMLToString()
        {
            string s = "";
            try
            {
                MemoryStream stream = new MemoryStream();
                XmlSerializer serializer = new XmlSerializer(GetType());
                // Encoding.UTF8 writes a byte-order mark into the stream and GetString keeps it as
                // a leading U+FEFF. A reader of this text must skip it, as
                // ResultatJJ3.loadFromString does.
                XmlTextWriter textWriter = new XmlTextWriter(stream, Encoding.UTF8);
                textWriter.Formatting = Formatting.Indented;
                serializer.Serialize(textWriter, this);
                // Must come before ToArray, or the last buffered part of the XML is missing.
                textWriter.Flush();
                s = new UTF8Encoding().GetString(stream.ToArray());
            }
            catch (Exception)
            {
            }
            return (s);
        }
    }

    /// <summary>
    /// A licence of the licence server (the columns it sends; empty columns are null).
    /// </summary>
    public class Licence1 : licenceServerEntity
    {
        /// <summary>
        /// Nullable members stay null when the server sends no value for them.
        /// </summary>
        public int LicenceId { get; set; }
        public string Code { get; set; }
        public int? CommandeId { get; set; }
        public string ScheduleLevel { get; set; }
        public int? ScheduleLevelId { get; set; }
        public string Nom_Cloud { get; set; }
        public int? Type { get; set; }
        public DateTime? Date_Expiration { get; set; }
        public int? Nb_Licences { get; set; }
        /// <summary>
        /// This is the serialized name. ClientBraraLinId aliases it and is XmlIgnore, so the value
        /// is written only once.
        /// </summary>
        public int? ClientTVToolsId { get; set; }
        /// <summary>The BraraLin spelling of ClientTVToolsId.</summary>
        [XmlIgnore]
        public int? ClientBraraLinId { get { return ClientTVToolsId; } set { ClientTVToolsId = value; } }
        public int? DistributeurId { get; set; }
        public int? InstallateurId { get; set; }
        public string param1 { get; set; }
        public string param2 { get; set; }
        public string param3 { get; set; }
    }

    /// <summary>
    /// An order of the licence server.
    /// </summary>
    public class Commande1 : licenceServerEntity
    {
        /// <summary>
        /// Same XML rules as Licence1: property names are element names, and nullable members stay
        /// null when absent.
        /// </summary>
        public int CommandeId { get; set; }
        public string Ref_Client { get; set; }
        public int? DistributeurId { get; set; }
        public int? InstallateurId { get; set; }
        public int? ClientFinalId { get; set; }
        public int? ProduitId { get; set; }
        public string Licence { get; set; }
        public int? Nb_Licences { get; set; }
        public string Type_Materiel { get; set; }
        public int? Nb_diffuseurs { get; set; }
        public string Commentaires { get; set; }
        public DateTime? Date_Achat_Licences { get; set; }
        public DateTime? Demarrage_Abonnement { get; set; }
        public DateTime? Fin_Abonnement { get; set; }
        public int? Fin_Abonnement_Flag { get; set; }
        public int? Fin_Maintenance_Flag { get; set; }
        public int? Fin_Garantie_Flag { get; set; }
        public DateTime? Date_Facturation { get; set; }
        public DateTime? Date_Payement { get; set; }
        public int? statut { get; set; }
        public int? var1 { get; set; }
        public int? var2 { get; set; }
        public int? var3 { get; set; }
        public string param1 { get; set; }
        public string param2 { get; set; }
        public string param3 { get; set; }
    }
}
