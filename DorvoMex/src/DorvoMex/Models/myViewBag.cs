using System;
using System.IO;
using System.Web;
using System.Xml.Serialization;
using Newtonsoft.Json;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// What the controller keeps for one signed-in token: the user, the database helper and the
    /// booking rights. Kept in the session and saved as JSON in the database (the helper is not
    /// saved: getViewBag sets it again). The TELREVEX names are the same members.
    /// </summary>
    public class myViewBag
    {
        [JsonIgnore]
        public helper myTVTHelper { get; set; }
        [JsonIgnore]
        public helper myTELREVEXHelper { get { return myTVTHelper; } set { myTVTHelper = value; } }

        public TVTUser tvtUser { get; set; }
        [JsonIgnore]
        public TVTUser telrevexUser { get { return tvtUser; } set { tvtUser = value; } }

        public TVTBookingElt tvtBookingElt { get; set; }
        [JsonIgnore]
        public TVTBookingElt telrevexBookingElt { get { return tvtBookingElt; } set { tvtBookingElt = value; } }

        public bool setTVTBookingElt { get; set; }
        [JsonIgnore]
        public bool setTELREVEXBookingElt { get { return setTVTBookingElt; } set { setTVTBookingElt = value; } }

        public string userEmail { get; set; } = "";
        public string logasEmail { get; set; } = "";
        public string ipAddress { get; set; } = "";
        public int databaseEmergencyId { get; set; }

        /// <summary>
        /// Appends a dated line to the controller's log (logAPI.txt in the application folder).
        /// </summary>
        public static void AjouteDebug(string mes)
        {
            try
            {
                configuration c = HttpContext.Current?.Application["Configuration"] as configuration;
                if (c == null || string.IsNullOrEmpty(c.applicationDir)) return;
                StreamWriter sw = File.AppendText(c.applicationDir + "\\logAPI.txt");
                sw.WriteLine(DateTime.Now.ToString() + ":" + mes);
                sw.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// XML text of an object (empty on failure).
        /// </summary>
        public static string SerializeObject(object o)
        {
            try
            {
                StringWriter sw = new StringWriter();
                new XmlSerializer(o.GetType()).Serialize(sw, o);
                return sw.ToString();
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// The booking model of the session (made on first use by the booking pages; not saved).
        /// </summary>
        [JsonIgnore]
        public myBookingModel m { get; set; }

        // view bags alive (the memory diagnostics read it): the constructor counts up, the finalizer down
        static int instanceCount = 0;
        public static int InstanceCount
        {
            get { return instanceCount; }
        }

        public myViewBag()
        {
            System.Threading.Interlocked.Increment(ref instanceCount);
        }

        ~myViewBag()
        {
            System.Threading.Interlocked.Decrement(ref instanceCount);
        }

        /// <summary>
        /// Constants of the scheduler pages.
        /// </summary>
        public static class SchedulerExtensions
        {
            /// <summary>
            /// The media type verifyIfUserCanAccessMedia checks for writing a scheduler item:
            /// ITEM_WRITE is the database type (5).
            /// </summary>
            public enum ITEM_PERMISSION_TYPE
            {
                ITEM_WRITE = 5
            }
        }
    }
}
