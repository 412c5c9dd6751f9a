using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class reportCpInfo : IComparable
    {
        public int counter { get; set; }
        public DateTime date { get; set; }
        public string info { get; set; }
        public string type { get; set; }

        /// <summary>
        /// A player's problems are ordered by date.
        /// </summary>
        public int CompareTo(object obj)
        {
            reportCpInfo o = obj as reportCpInfo;
            // A null or non-reportCpInfo argument returns 1 and so sorts before this item. Equal
            // dates compare as 0.
            if (o == null) return 1;
            return date.CompareTo(o.date);
        }
    }
}
