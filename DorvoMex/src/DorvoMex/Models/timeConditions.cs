using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// Data holder in QuaviZo.sources. days starts null, and sd and ed start at DateTime.MinValue.
    /// </summary>
    public class timeConditions
    {
        public List<bool> days { get; set; }
        public int dur { get; set; }
        public DateTime ed { get; set; }
        public int et { get; set; }
        public int jj { get; set; }
        public DateTime sd { get; set; }
        public int st { get; set; }
        public int stats { get; set; }
    }
}
