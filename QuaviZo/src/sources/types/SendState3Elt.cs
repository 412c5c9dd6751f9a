using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    // one row of SendState3: what a device played, and since when
    public partial class SendState3Elt
    {
        public int compteur;
        public int deviceId;
        public DateTime eventDate;
        public string deviceName = "";
        public string deviceVersion = "";
        public int scheduleLevelId;
        public string scheduleLevelName = "";
        public DateTime scheduleDate;
        public string scheduleName = "";
        public string eltName = "";
        public int eltSince;
    }
}
