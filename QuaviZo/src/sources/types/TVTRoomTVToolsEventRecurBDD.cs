using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTRoomTVToolsEventRecurBDD
    {
        public DateTime EndDate;
        public DateTime StartDate;
        public int batId;
        public int compteur;
        /// <summary>
        /// eventId is an int here, while TVTRoomTVToolsEventBDD.eventId is a string.
        /// </summary>
        public int eventId;
        public int roomId;
        public int solId;
    }
}
