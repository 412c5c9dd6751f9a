using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// _state and state are separate fields that are set independently of each other.
    /// </summary>
    public class everyWhereDatas
    {
        public int _state { get; set; }
        public TVToolsResponseComputersEVW computer { get; set; }
        public int state { get; set; }
        public string name { get; set; }
    }
}
