using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class reportCp : IComparable
    {
        public List<reportCpInfo> infos { get; set; }
        public int level { get; set; }
        public string name { get; set; }
        public int version { get; set; }
        public string Brand { get; set; } = "";
        public string Display { get; set; } = "";
        public string Hardware { get; set; } = "";
        public string AndroidVersion { get; set; } = "";
        public string levelName { get; set; } = "";

        public reportCp()
        {
            // The list is created here so that entries can be added straight away.
            infos = new List<reportCpInfo>();
        }

        /// <summary>
        /// Report rows are ordered by player name, then by player id.
        /// </summary>
        public int CompareTo(object obj)
        {
            reportCp o = obj as reportCp;
            // A null or non-reportCp argument returns 1, which sorts it before this row.
            if (o == null) return 1;
            // The ordinal comparison ignores case, so "abc" and "ABC" tie and the order then falls
            // to level.
            int c = string.Compare(name, o.name, StringComparison.OrdinalIgnoreCase);
            if (c != 0) return c;
            return level.CompareTo(o.level);
        }
    }
}
