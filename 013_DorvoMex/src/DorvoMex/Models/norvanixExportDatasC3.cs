using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class norvanixExportDatasC3
    {
        public string licence { get; set; }
        public string licence2 { get; set; }
        public string numeroCommande { get; set; }
        public string refInterne { get; set; }
        public string refQuarolio { get; set; }
        public int storeId { get; set; }
    }
}
