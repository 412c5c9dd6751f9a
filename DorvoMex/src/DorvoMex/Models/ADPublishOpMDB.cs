using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Carries both a single id and a list of ids; ids is null unless set.
    /// </summary>
    public class ADPublishOpMDB
    {
        public string databaseName { get; set; }
        public int id { get; set; }
        public List<int> ids { get; set; }
        public myXML xml { get; set; }
    }
}
