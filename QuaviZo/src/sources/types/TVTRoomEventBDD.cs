using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTRoomEventBDD
    {
        public DateTime CreatedDate;
        public DateTime EndDate;
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        /// <summary>
        /// Nothing here keeps EndDate after StartDate; both read as DateTime.MinValue until set.
        /// </summary>
        public DateTime StartDate;
        public string author = "";
        public int authorId;
        public int bookingId;
        public int compteur;
        public string eventId = "";
        public string lastModifiedBy = "";
        public DateTime lastModifiedDate;
        public int lastModifiedId;
        public int roomId;
        /// <summary>
        /// roomName and siteName sit beside roomId and siteId; changing an id does not update its
        /// name.
        /// </summary>
        public string roomName = "";
        public int siteId;
        public string siteName = "";
        public int status;
        public string title = "";
    }
}
