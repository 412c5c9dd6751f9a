using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// Settings of the web access API, kept in config.xml at the application root and merged from
    /// the web.config appSettings by Global.asax.
    /// </summary>
    public class configuration
    {
        public string error { get; set; }

        public string corsOrigin { get; set; }
        public string mediasDir { get; set; }
        public string uploadMedias { get; set; }
        public string mediasURL { get; set; }
        public string tvslideDir { get; set; }
        public string tvtslideURL { get; set; }
        public string BraraLinDir { get; set; }
        public string applicationDir { get; set; }
        public bool modeDebug { get; set; }

        public string issuer { get; set; }
        public string audience { get; set; }
        public string secretKey { get; set; }
        public string pfxName { get; set; }

        public string office365ClientId { get; set; }
        public string office365Tenant { get; set; }
        public string office365Authority { get; set; }
        public string office365RedirectUri { get; set; }

        public string youtubeApiKey { get; set; }
        public string googleApiKey { get; set; }
        public string googleSecreteId { get; set; }

        public string facebookAppSecretKey { get; set; }
        public string yammerClientId { get; set; }
        public string instagramClientID { get; set; }
        public string instagramClientSecret { get; set; }

        /// <summary>
        /// XmlSerializer runs this constructor before it fills members. Settings absent from
        /// config.xml therefore stay empty strings or false instead of null.
        /// </summary>
        public configuration()
        {
            error = "";
            corsOrigin = "";
            mediasDir = "";
            uploadMedias = "";
            mediasURL = "";
            tvslideDir = "";
            tvtslideURL = "";
            BraraLinDir = "";
            applicationDir = "";
            modeDebug = false;
            issuer = "";
            audience = "";
            secretKey = "";
            pfxName = "";
            office365ClientId = "";
            office365Tenant = "";
            office365Authority = "";
            office365RedirectUri = "";
            youtubeApiKey = "";
            googleApiKey = "";
            googleSecreteId = "";
            facebookAppSecretKey = "";
            yammerClientId = "";
            instagramClientID = "";
            instagramClientSecret = "";
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be read; the message is kept in error.
        /// </summary>
        public configuration load(string fname)
        {
            configuration tmpConfiguration = null;
            try
            {
                if (!File.Exists(fname)) return (null);
                StreamReader sr = new StreamReader(fname, Encoding.UTF8);
                string s = sr.ReadToEnd();
                sr.Close();
                XmlSerializer serializer = new XmlSerializer(GetType());
                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(s));
                tmpConfiguration = (configuration)serializer.Deserialize(stream);
            }
            catch (Exception ex)
            {
                // The message is stored on this instance, not on the returned one, which is null.
                // Callers must read error from the object they called load on.
                error = ex.Message.ToString();
                tmpConfiguration = null;
            }
            return (tmpConfiguration);
        }

        public void write(string fname)
        {
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(GetType());
                // UTF8Encoding(false) keeps a byte order mark out of the serialized bytes.
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, new UTF8Encoding(false));
                xmlTextWriter.Formatting = Formatting.Indented;
                xs.Serialize(xmlTextWriter, this);
                xmlTextWriter.Flush();
                StreamWriter writer = File.CreateText(fname);
                // The bytes are turned back into text for File.CreateText, which writes UTF-8
                // without a byte order mark. An existing file is overwritten.
                writer.Write(Encoding.UTF8.GetString(memoryStream.ToArray()));
                writer.Close();
                writer.Dispose();
            }
            catch (Exception ex)
            {
                // Failures are only recorded in error and never thrown. Callers must check error
                // after write.
                error = ex.Message.ToString();
            }
        }
    }
}
