using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class ScheduleGroups
    {
        /// <summary>
        /// _duration and duration are separate fields, as are _name and name; setting one leaves
        /// the other unchanged.
        /// </summary>
        public int _duration;
        public string _name = "";
        public int company_ID;
        public int compteur;
        public string condSEI = "";
        public string description = "";
        public int dirType;
        public int duration;
        public DateTime lastModified;
        public int level;
        public string name = "";
        public string paramSEI = "";
        public string title = "";
    }
}
