using System;
using System.Collections.Generic;
using DorvoMex.Models;

namespace QuaviZo.sources
{
    public class RegletteHead
    {
        public int backgroundMediaId { get; set; }
        public string backgroundMediaUrl { get; set; }
        public List<Reglette> reglettes { get; set; }
    }
}
