using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// One change of a design layout (an XMLChange element of the TVTXML text): its values in
    /// document order, each named by the element it came from (ItemsElementName, same order).
    /// </summary>
    public class TVTXMLXMLChange
    {
        /// <summary>
        /// Every element name maps to string, so only the name tells the values apart. The name for
        /// Items[i] is ItemsElementName[i].
        /// </summary>
        [XmlElement("addMediaObjectbase64", typeof(string))]
        [XmlElement("back", typeof(string))]
        [XmlElement("dx", typeof(string))]
        [XmlElement("dy", typeof(string))]
        [XmlElement("fontFamilyType", typeof(string))]
        [XmlElement("isDeleted", typeof(string))]
        [XmlElement("isback", typeof(string))]
        [XmlElement("isdx", typeof(string))]
        [XmlElement("isdy", typeof(string))]
        [XmlElement("isfontFamilyType", typeof(string))]
        [XmlElement("isisDeleted", typeof(string))]
        [XmlElement("ismediaUrl", typeof(string))]
        [XmlElement("isopacity", typeof(string))]
        [XmlElement("istx", typeof(string))]
        [XmlElement("isty", typeof(string))]
        [XmlElement("istype", typeof(string))]
        [XmlElement("iszIndex", typeof(string))]
        [XmlElement("opacity", typeof(string))]
        [XmlElement("rtfData", typeof(string))]
        [XmlElement("rtfData1", typeof(string))]
        [XmlElement("tx", typeof(string))]
        [XmlElement("ty", typeof(string))]
        [XmlElement("type", typeof(string))]
        [XmlElement("uniqueID", typeof(string))]
        [XmlElement("zIndex", typeof(string))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public string[] Items { get; set; }

        /// <summary>
        /// XmlIgnore keeps this array out of the XML itself. XmlSerializer fills it while reading
        /// Items and consults it when writing, so both arrays must have the same length. A new
        /// element name above needs a matching ItemsChoiceType member.
        /// </summary>
        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType[] ItemsElementName { get; set; }
    }
}
