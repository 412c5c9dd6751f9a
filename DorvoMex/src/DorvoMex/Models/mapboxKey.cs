using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    public class mapboxKey
    {
        public string _maxboxKey { get; set; }
        public int refreshEvery { get; set; }
        public int nbreCalls { get; set; }
        public int maxCallsPerDay { get; set; }

        private string fileName = "";

        /// <summary>
        /// Reads the (encrypted) text of the key file and remembers the file for sauve; "" when
        /// it is missing or cannot be read.
        /// </summary>
        public string charge(string fname)
        {
            fileName = fname;
            try
            {
                if (!File.Exists(fname)) return ("");
                StreamReader sr = new StreamReader(fname, Encoding.UTF8);
                string s = sr.ReadToEnd();
                sr.Close();
                return (s);
            }
            catch (Exception)
            {
            }
            return ("");
        }

        /// <summary>
        /// Takes the values of the XML text (sauveToString's form); unchanged when it cannot be read.
        /// </summary>
        public void chargeFromString(string s)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(GetType());
                mapboxKey k = (mapboxKey)serializer.Deserialize(new StringReader(s.TrimStart('\uFEFF')));
                _maxboxKey = k._maxboxKey;
                refreshEvery = k.refreshEvery;
                nbreCalls = k.nbreCalls;
                maxCallsPerDay = k.maxCallsPerDay;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The object as XML text.
        /// </summary>
        public string sauveToString()
        {
            XmlSerializer serializer = new XmlSerializer(GetType());
            StringWriter sw = new StringWriter();
            serializer.Serialize(sw, this);
            return (sw.ToString());
        }

        /// <summary>
        /// Writes the (encrypted) text to the file last read by charge, replacing it.
        /// </summary>
        public void sauve(string s)
        {
            try
            {
                if (fileName == "") return;
                StreamWriter writer = new StreamWriter(fileName, false, new UTF8Encoding(false));
                writer.Write(s);
                writer.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
