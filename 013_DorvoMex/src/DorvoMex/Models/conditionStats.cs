using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public class conditionStats
    {
        public DateTime endDate { get; set; }
        public int nbreJour { get; set; }
        public DateTime startDate { get; set; }
        public int type { get; set; }
        public int type1 { get; set; }
    }
}
