using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class SElement
    {
        public int CompteurSE;
        public string SEName = "";
        public int ScheduleID;
        public DateTime _EndTime;
        public DateTime _StartTime;
        /// <summary>
        /// _seil starts empty; Schedule.copySchedule shares SElement objects, so a copied schedule
        /// also shares these lists.
        /// </summary>
        public List<SEItem> _seil = new List<SEItem>();
        public string paramSE = "";
        public int scheduleLevel;
        public int tempId;
    }
}
