using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class reportCpHead
    {
        public List<reportCp> items { get; set; }
    }
}
