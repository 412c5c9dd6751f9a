using System;
using System.Collections.Generic;
using DorvoMex.Models;

namespace QuaviZo.sources
{
    public class MediaStatsResults
    {
        public int type { get; set; }
    }
}
