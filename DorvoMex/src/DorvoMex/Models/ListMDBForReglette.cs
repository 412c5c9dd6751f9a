using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class ListMDBForReglette
    {
        public myXML masterDb { get; set; }
        public string masterDbName { get; set; }
        public int masterDbId { get; set; }
        public myXML regletteDb { get; set; }
        public int regletteDbId { get; set; }
        public string regletteDbName { get; set; }
    }
}
