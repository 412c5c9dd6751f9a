using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// The booking data of one building as the web pages show it: the booking element, the
    /// building, the room files the booking engine writes (misc\booking\&lt;room id&gt;.xml), the days
    /// they cover and their latest change.
    /// </summary>
    public class RDV
    {
        public TVTBookingElt Be { get; set; }
        public Batiment bat { get; set; }
        public Dictionary<int, TVTBooking> roomBookings { get; set; } = new Dictionary<int, TVTBooking>();
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        public DateTime lastModified { get; set; } = new DateTime(1900, 1, 1);
    }
}
