using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class reportCp
    {
        public List<reportCpInfo> infos { get; set; }
        public int level { get; set; }
        public string name { get; set; }
    }
}
