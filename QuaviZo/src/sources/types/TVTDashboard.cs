using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTDashboard
    {
        public string Bdds = "";
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public int company_ID;
        public int compteur;
        public int dirType;
        /// <summary>
        /// ldi and ldiD hold TELREVEXDashboardItem entries, not TVTDashboardItem; both start empty,
        /// never null.
        /// </summary>
        public List<TELREVEXDashboardItem> ldi = new List<TELREVEXDashboardItem>();
        public List<TELREVEXDashboardItem> ldiD = new List<TELREVEXDashboardItem>();
        public int level;
        public string name = "";
    }
}
