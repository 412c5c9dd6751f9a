using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Holds request values only, a dtStart to dtEnd span with level and type, and nothing here
    /// checks that the span is in order.
    /// </summary>
    public class askMediaStats
    {
        public DateTime dtStart { get; set; }
        public int level { get; set; }
        public int type { get; set; }
        public DateTime dtEnd { get; set; }
    }
}
