using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// piedDb comes with piedDbId, but masterDb has only a name alongside it.
    /// </summary>
    public class mdbForPied
    {
        public myXML masterDb { get; set; }
        public string masterDbName { get; set; }
        public myXML piedDb { get; set; }
        public int piedDbId { get; set; }
        public string piedDbName { get; set; }
    }
}
