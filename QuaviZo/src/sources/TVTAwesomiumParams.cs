using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// Parameter block passed between the programs (com = command, command1..command10 strings,
    /// var1..var9 numbers), read and written as XML. TELREVEXAwesomiumParams is the same type.
    /// </summary>
    public class TVTAwesomiumParams
    {
        public int com = 0;
        public string command1 = "";
        public string command2 = "";
        public string command3 = "";
        public string command4 = "";
        public string command5 = "";
        public string command6 = "";
        public string command7 = "";
        public string command8 = "";
        public string command9 = "";
        public string command10 = "";
        public int var1 = 0;
        public int var2 = 0;
        public int var3 = 0;
        public int var4 = 0;
        public int var5 = 0;
        public int var6 = 0;
        public int var7 = 0;
        public int var8 = 0;
        public int var9 = 0;
        public gpParameters gpP = null;
        public string error = "";

        private static Byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }

        /// <summary>
        /// Returns "" when serialization fails, with the message left in error.
        /// </summary>
        public string saveMyXMLToString()
        {
            string XmlizedString = "";
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(GetType());
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                xmlTextWriter.Formatting = Formatting.Indented;
                xs.Serialize(xmlTextWriter, this);
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                XmlizedString = new UTF8Encoding().GetString(memoryStream.ToArray());
            }
            catch (Exception ex)
            {
                error = ex.Message.ToString();
            }
            return (XmlizedString);
        }

        /// <summary>
        /// Returns null on failure. The message is set in error on this instance, not on the
        /// returned object.
        /// </summary>
        public TVTAwesomiumParams loadFromString(string s)
        {
            TVTAwesomiumParams tmpParams = null;
            try
            {
                // Blocks written under the other name of the type keep their root tag.
                s = s.Replace("<TELREVEXAwesomiumParams", "<TVTAwesomiumParams").Replace("</TELREVEXAwesomiumParams>", "</TVTAwesomiumParams>");
                XmlSerializer serializer = new XmlSerializer(GetType());
                MemoryStream stream = new MemoryStream(StringToUTF8ByteArray(s));
                tmpParams = (TVTAwesomiumParams)serializer.Deserialize(stream);
            }
            catch (Exception ex)
            {
                error = ex.Message.ToString();
            }
            return (tmpParams);
        }

        /// <summary>
        /// loadFromString catches its own parse errors, so this catch only sees failures opening or
        /// reading the file.
        /// </summary>
        public TVTAwesomiumParams load(string fname)
        {
            TVTAwesomiumParams tmpParams = null;
            try
            {
                StreamReader sr = new StreamReader(fname);
                string s = sr.ReadToEnd();
                sr.Close();
                tmpParams = loadFromString(s);
            }
            catch (Exception ex)
            {
                error = ex.Message.ToString();
            }
            return (tmpParams);
        }

        /// <summary>
        /// File.CreateText replaces any existing file. If serialization failed, the file is still
        /// written, holding an empty string.
        /// </summary>
        public void write(string fname)
        {
            try
            {
                // Errors from saveMyXMLToString land in error, but the write below still runs.
                string XmlizedString = saveMyXMLToString();
                StreamWriter writer = File.CreateText(fname);
                writer.Write(XmlizedString);
                writer.Close();
                writer.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message.ToString();
            }
        }
    }

    /// <summary>
    /// States carried in gpP: one entry per set bit (id = bit number + 1).
    /// </summary>
    public class gpParameters
    {
        public List<gpStates> states = new List<gpStates>();
    }

    public class gpStates
    {
        public int id = 0;
        public bool state = false;
    }
}
