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
    }
}
