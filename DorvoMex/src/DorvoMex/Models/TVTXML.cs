using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// A design layout as the players exchange it: the root TVTXML element and its XMLChange
    /// elements (TVTXMLXMLChange).
    /// </summary>
    [XmlRoot("TVTXML")]
    public class TVTXML
    {
        [XmlElement("XMLChange")]
        public List<TVTXMLXMLChange> XMLChanges { get; set; } = new List<TVTXMLXMLChange>();
    }
}
