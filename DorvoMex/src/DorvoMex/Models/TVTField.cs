/*
 * Describes one field with a single val, a list of vals, base64 data, a size and optional nullable
 * modifiers, shaped for XML serialization. Each nullable member has a ShouldSerialize method that
 * XmlSerializer consults, so a member left null is omitted from the output.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml.Serialization;


namespace DorvoMex.Models
{
    [XmlRoot("TVTField")]
    public class TVTField
    { 

        public String val { get; set; }
        public String id { get; set; }
        public String base64 { get; set; }
        /// <summary>
        /// XmlIgnore keeps base64b out of both XML output and XML input, so its value is lost in an
        /// XML round trip.
        /// </summary>
        [XmlIgnore]
        public String base64b { get; set; }

        public int sizex { get; set; }
        public int sizey { get; set; }
        public List<string> vals { get; set; }

        /// <summary>
        /// base64 and base64b are not set here and stay null, as do the nullable members below.
        /// </summary>
        public TVTField()
        {
            val = "";
            vals = new List<string>();
            id = "";
            sizex = 0;
            sizey = 0;
        }

        public Nullable<bool> modified { get; set; }
        public Nullable<int> modDx { get; set; }
        public Nullable<int> modDy { get; set; }
        public Nullable<int> modTx { get; set; }
        public Nullable<int> modTy { get; set; }
        public Nullable<int> var3 { get; set; }
        public Nullable<int> var4 { get; set; }

        /// <summary>
        /// XmlSerializer looks for a method named ShouldSerialize plus the property name. Each of
        /// these returns HasValue, so modDx = 5 is written, while modDx = null is skipped.
        /// </summary>
        public bool ShouldSerializemodified()
        {
            return modified.HasValue;
        }
        public bool ShouldSerializemodDx()
        {
            return modDx.HasValue;
        }
        public bool ShouldSerializemodDy()
        {
            return modDy.HasValue;
        }
        public bool ShouldSerializemodTx()
        {
            return modTx.HasValue;
        }
        public bool ShouldSerializemodTy()
        {
            return modTy.HasValue;
        }
        public bool ShouldSerializevar3()
        {
            return var3.HasValue;
        }
        public bool ShouldSerializevar4()
        {
            return var4.HasValue;
        }
    }
}
