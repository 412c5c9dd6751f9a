using System.IO;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// Job/parameter file exchanged with TVTSchedulerScanner (licences.xml, mail jobs, licence requests).
    /// Written here for NorraRia while the core has none; the core's copy replaces it when it lands.
    /// </summary>
    public class GeneralParams
    {
        public string command1;
        public string command2;
        public string command3;
        public string command6;
        public int var7;

        public GeneralParams load(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GeneralParams));
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                return (GeneralParams)serializer.Deserialize(fs);
            }
        }

        public void write(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GeneralParams));
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                serializer.Serialize(fs, this);
            }
        }
    }
}
