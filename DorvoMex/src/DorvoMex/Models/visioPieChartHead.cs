using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Groups the pies of one databaseId. pies starts null.
    /// </summary>
    public class visioPieChartHead
    {
        public int databaseId { get; set; }
        public List<visioPieChart> pies { get; set; }
    }
}
