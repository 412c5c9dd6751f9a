using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Who created and who consented to a database record (the telrevex names are the same members).
    /// </summary>
    public class recordValidation
    {
        public int mustValidateNewRecord { get; set; }
        [System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnore]
        public string telrevexConsentby { get { return tvtConsentby; } set { tvtConsentby = value; } }
        [System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnore]
        public string telrevexConsentbyDate { get { return tvtConsentbyDate; } set { tvtConsentbyDate = value; } }
        [System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnore]
        public string telrevexConsentbyEmail { get { return tvtConsentbyEmail; } set { tvtConsentbyEmail = value; } }
        public string tvtConsentby { get; set; }
        public string tvtConsentbyDate { get; set; }
        public string tvtConsentbyEmail { get; set; }
        public string tvtby { get; set; }
        public string tvtbyDate { get; set; }
        public string tvtbyEmail { get; set; }
        public int tvtbyLevel { get; set; }

        /// <summary>
        /// Reads the XML text of a record validation; null when it cannot be read.
        /// </summary>
        public recordValidation loadFromString(string s)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(GetType());
                return ((recordValidation)serializer.Deserialize(new StringReader(s.TrimStart('\uFEFF'))));
            }
            catch (Exception)
            {
            }
            return (null);
        }
    }
}
