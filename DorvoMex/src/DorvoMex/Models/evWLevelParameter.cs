using System;
using System.Collections.Generic;
using DorvoMex.Models;
using QuaviZo.sources;

namespace QuaviZo.sources
{
    /// <summary>
    /// Declared in QuaviZo.sources, with downloadFromMedias as an int rather than a bool.
    /// </summary>
    public class evWLevelParameter
    {
        public int levelID { get; set; }
        public string levelName { get; set; }
        public bool doNotBreakCycle { get; set; }
        public int downloadFromMedias { get; set; }
    }
}
