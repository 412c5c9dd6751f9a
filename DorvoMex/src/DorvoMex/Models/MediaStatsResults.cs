using System;
using System.Collections.Generic;
using DorvoMex.Models;

namespace QuaviZo.sources
{
    public class MediaStatsResults
    {
        public int type { get; set; }
        public int level { get; set; }
        public DateTime dtStart { get; set; }
        public DateTime dtEnd { get; set; }
        public List<statsMediaDiff> smdl { get; set; }
    }
}
