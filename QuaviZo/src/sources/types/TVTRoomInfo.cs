using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTRoomInfo
    {
        public bool Computer;
        /// <summary>
        /// IPX800 here is a string field, not an instance of the IPX800 type of the same name.
        /// </summary>
        public string IPX800 = "";
        public bool IWhiteboard;
        public bool Screen;
        public string bookinPolicyGroupList = "";
        public string calendarId = "";
        public int capacity;
        public bool codeConfirmation;
        public string description = "";
        public int flags;
        public string floorPlanMask = "";
        public int id;
        public int idBElt;
        public string logo = "";
        public int logoID;
        public string name = "";
        /// <summary>
        /// nearRooms and bookinPolicyGroupList are single strings, not lists; their contents are
        /// not parsed in this class.
        /// </summary>
        public string nearRooms = "";
        public bool occupancy;
        public bool parfs;
        public bool parfsNot;
        public bool projector;
        public string roomEmail = "";
        public string signage_name = "";
        public bool visio;
    }
}
