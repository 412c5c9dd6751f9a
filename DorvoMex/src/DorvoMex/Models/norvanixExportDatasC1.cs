using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// devices starts empty, but licences is null until assigned.
    /// </summary>
    public class norvanixExportDatasC1
    {
        public List<norvanixExportDatasC3> licences { get; set; }
        public string store { get; set; }
        public int storeId { get; set; }
        public List<norvanixExportDatasC2> devices { get; set; } = new List<norvanixExportDatasC2>();
    }
}
