using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// One named pie. elts starts null until filled.
    /// </summary>
    public class visioPieChart
    {
        public List<visioPieChartElt> elts { get; set; }
        public string name { get; set; }
    }
}
