using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class norvanixExportDatasC2
    {
        public DateTime dateAchat { get; set; }
        public string licence { get; set; }
        public string mac { get; set; }
        public string nomPlayer { get; set; }
        public string serialNumber { get; set; }
        /// <summary>
        /// Defaults to an empty string, not null, while licence has no default.
        /// </summary>
        public string licence2 { get; set; } = "";
    }
}
