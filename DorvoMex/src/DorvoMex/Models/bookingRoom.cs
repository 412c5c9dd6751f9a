using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class bookingRoom
    {
        public string Description { get; set; }
        public string Name { get; set; }
        public string calendarName { get; set; }
        public int capacity { get; set; }
        public int id { get; set; }
        public string personInCharge { get; set; }
        public string signageName { get; set; }
        public string defaultDescription { get; set; }
        /// <summary>
        /// roomDatas is not initialised, so it is null until assigned, and each of its lists may be
        /// null too.
        /// </summary>
        public RoomDatas roomDatas { get; set; }
    }
}
