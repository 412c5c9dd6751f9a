using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Data holder only. The strings start null until assigned.
    /// </summary>
    public class slFieldP
    {
        public int height { get; set; }
        public int num { get; set; }
        public string url { get; set; }
        public int width { get; set; }
        public string fbId { get; set; }
        public string original { get; set; }
    }
}
