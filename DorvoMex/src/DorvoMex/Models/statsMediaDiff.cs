using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// Declared in QuaviZo.sources, not in DorvoMex.Models. items starts null.
    /// </summary>
    public class statsMediaDiff
    {
        public int id { get; set; }
        public List<statsMediaDiffComputer> items { get; set; }
        public string name { get; set; }
        public int totalGeneral { get; set; }
    }
}
