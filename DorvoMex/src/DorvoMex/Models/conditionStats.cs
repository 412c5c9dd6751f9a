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

        /// <summary>
        /// Sets the period from type1: 0 the current month, 1 the previous month (from the 1st
        /// to the 1st of the next month); nbreJour is its number of days.
        /// </summary>
        public void putConditions()
        {
            DateTime now = DateTime.Now;
            DateTime first = new DateTime(now.Year, now.Month, 1);
            if (type1 == 1) first = first.AddMonths(-1);
            startDate = first;
            endDate = first.AddMonths(1);
            nbreJour = (int)endDate.Subtract(startDate).TotalDays;
        }
    }
}
