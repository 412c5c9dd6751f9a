using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class ScheduleLevels
    {
        public int FlagsWA;
        public int company_ID;
        public int compteur;
        public string description = "";
        public int level;
        public int masterLevel;
        public string name = "";
        /// <summary>
        /// paramSL and paramSL1 are filled by faitArgument and read back into the members by
        /// putArgument.
        /// </summary>
        public string paramSL = "";
        public string paramSL1 = "";
        public int tempId;
        public int tempLevelId;
    }
}
