using System;
using System.Collections.Generic;
using DorvoMex.Models;

namespace QuaviZo.sources
{
    public class Reglette
    {
        public int rowPos { get; set; }
        public string type { get; set; }
        public List<RegletteThumb> thumb { get; set; }
    }
}
