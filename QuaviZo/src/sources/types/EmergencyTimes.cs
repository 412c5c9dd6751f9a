using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class EmergencyTimes
    {
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public int compteur;
        public int databaseID;
        /// <summary>
        /// Unassigned DateTime members hold DateTime.MinValue, not null.
        /// </summary>
        public DateTime dtEnd;
        public DateTime dtStart;
        public int recordID;
    }
}
