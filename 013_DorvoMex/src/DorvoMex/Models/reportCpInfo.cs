using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class reportCpInfo
    {
        public int counter { get; set; }
        public DateTime date { get; set; }
        public string info { get; set; }
        public string type { get; set; }
    }
}
