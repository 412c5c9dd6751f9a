using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTDashboardItem
    {
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public int compteur;
        public int dashboard;
        public int mid;
        public string name = "";
        /// <summary>
        /// order is a plain int; nothing here keeps it unique or sorted.
        /// </summary>
        public int order;
        public int type;
    }
}
