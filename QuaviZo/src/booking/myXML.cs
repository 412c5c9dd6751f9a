// The XML table file (myXML: fields, each with its records) with the members the booking engine uses
// (transformeRENMEVIAVisiteur); other programs add theirs to these partial classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    public partial class myXML
    {
        public int canvaType = 0;
        public List<myField> fields = new List<myField>();
        /// <summary>
        /// XmlIgnore keeps the last error message out of the saved file and out of any instance
        /// loaded from it.
        /// </summary>
        [XmlIgnore]
        public string error = "";

        /// <summary>
        /// Returns a new instance read from the file and does not fill this one. On any failure the
        /// message goes into this.error and null is returned.
        /// </summary>
        public myXML loadMyXML(string name)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(myXML));
                using (StreamReader sr = new StreamReader(name))
                {
                    return (myXML)xs.Deserialize(sr);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return null;
        }

        public void saveMyXML(string name, bool b1, bool b2)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(myXML));
                using (StreamWriter sw = new StreamWriter(name, false, Encoding.UTF8))
                {
                    xs.Serialize(sw, this);
                }
                // Cleared only after a complete write, so a failed save leaves its message in
                // error.
                error = "";
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
        }
    }

    public partial class myField
    {
        public List<myRecord> records = new List<myRecord>();
    }

    public partial class myRecord
    {
        public string val = "";
    }
}
