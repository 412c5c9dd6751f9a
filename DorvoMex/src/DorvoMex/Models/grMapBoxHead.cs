using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class grMapBoxHead
    {
        public bool modified { get; set; }
        public List<grMapBox> boxes { get; set; } = new List<grMapBox>();

        /// <summary>
        /// Reads the XML file of the map boxes; null when it is missing or cannot be read.
        /// </summary>
        public grMapBoxHead load(string fname)
        {
            try
            {
                if (!File.Exists(fname)) return (null);
                StreamReader sr = new StreamReader(fname, Encoding.UTF8);
                string s = sr.ReadToEnd();
                sr.Close();
                XmlSerializer serializer = new XmlSerializer(GetType());
                return ((grMapBoxHead)serializer.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(s))));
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
            XmlSerializer serializer = new XmlSerializer(GetType());
            StreamWriter writer = new StreamWriter(fname, false, new UTF8Encoding(false));
            serializer.Serialize(writer, this);
            writer.Close();
        }

        /// <summary>
        /// The recorded box with the same place, zoom and size as gr; gr's clouds are recorded in
        /// it (a cloud already there gets its new image and date). When there is none, gr gets a
        /// new guid and is recorded if create, else null. modified tells whether the list changed.
        /// </summary>
        public grMapBox chercheMaxBox(grMapBox gr, bool create)
        {
            if (boxes == null) boxes = new List<grMapBox>();
            for (int i = 0; i < boxes.Count; i++)
            {
                grMapBox b = boxes[i];
                if (b.latitude == gr.latitude && b.longitude == gr.longitude && b.zoom == gr.zoom && b.resx == gr.resx && b.resy == gr.resy)
                {
                    if (b.clouds == null) b.clouds = new List<grMapBoxClouds>();
                    if (gr.clouds != null)
                    {
                        for (int j = 0; j < gr.clouds.Count; j++)
                        {
                            grMapBoxClouds c = b.clouds.Find(x => x.name == gr.clouds[j].name);
                            if (c == null)
                            {
                                b.clouds.Add(gr.clouds[j]);
                                modified = true;
                            }
                            else
                            {
                                c.lastAsked = gr.clouds[j].lastAsked;
                                c.imageGuid = gr.clouds[j].imageGuid;
                            }
                        }
                    }
                    return b;
                }
            }
            if (!create) return null;
            gr.guid = Guid.NewGuid().ToString();
            boxes.Add(gr);
            modified = true;
            return gr;
        }
    }
}
