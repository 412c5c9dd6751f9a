using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class evWLevelParameter
    {
        public int levelID { get; set; }
        public string levelName { get; set; }
    }
}
