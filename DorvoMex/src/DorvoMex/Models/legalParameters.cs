using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class legalParameters
    {
        public int id { get; set; }
        public string logo { get; set; }
        public int logoId { get; set; }
        public string mainPicture { get; set; }
        public int mainPictureId { get; set; }
        public string message { get; set; }
        public int pictoLevelId { get; set; }
        public string pictoLevelName { get; set; }
        public string picture { get; set; }
        public int pictureId { get; set; }
        public int playlistId { get; set; }
        public string playlistName { get; set; }
        public int scheduleLevelId { get; set; }
        public string villePourAffichage { get; set; }
        public string villePourAndroid { get; set; }
        public string villePourMeteo { get; set; }

        /// <summary>
        /// Reads the XML file; null when it is missing or cannot be read.
        /// </summary>
        public legalParameters load(string fname)
        {
            // The instance it is called on is left unchanged, and the caller uses the returned
            // object.
            try
            {
                // A missing file returns null without throwing.
                if (!File.Exists(fname)) return (null);
                StreamReader sr = new StreamReader(fname, Encoding.UTF8);
                string s = sr.ReadToEnd();
                sr.Close();
                // Any read or parse exception is swallowed below and gives null, so a damaged file
                // looks the same as a missing one.
                XmlSerializer serializer = new XmlSerializer(GetType());
                return ((legalParameters)serializer.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(s))));
            }
            catch (Exception)
            {
            }
            return (null);
        }

        /// <summary>
        /// Writes the object as XML to the file, replacing it.
        /// </summary>
        public void write(string fname)
        {
            // The name and thumbnail properties declared after this method are serialized like the
            // others.
            XmlSerializer serializer = new XmlSerializer(GetType());
            // false as the second argument overwrites the file instead of appending, and
            // UTF8Encoding(false) writes no byte order mark. load reads the file back as UTF-8.
            StreamWriter writer = new StreamWriter(fname, false, new UTF8Encoding(false));
            serializer.Serialize(writer, this);
            writer.Close();
        }
        public string name { get; set; }
        public int type { get; set; }
        public string scheduleLevelName { get; set; }
        public int headDirectoryThumbnailW { get; set; }
        public int headDirectoryThumbnailH { get; set; }
        public int directoryThumbnailW { get; set; }
        public int directoryThumbnailH { get; set; }
        public string headDirectoryBackgroundColor { get; set; }
        public string headDirectoryFontColor { get; set; }
        public string directoryBackgroundColor { get; set; }
        public string thumbnailBackgroundColor { get; set; }
    }
}
