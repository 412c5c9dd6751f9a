using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// One named slice. pc holds whole numbers only.
    /// </summary>
    public class visioPieChartElt
    {
        public string name { get; set; }
        public int pc { get; set; }
    }
}
