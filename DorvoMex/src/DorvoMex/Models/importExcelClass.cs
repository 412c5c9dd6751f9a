using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// File content arrives as base64 text, with its extension given separately in ext.
    /// </summary>
    public class importExcelClass
    {
        public bool addEnreg { get; set; }
        public string base64 { get; set; }
        public int databaseID { get; set; }
        public string ext { get; set; }
        public int type { get; set; }
    }
}
