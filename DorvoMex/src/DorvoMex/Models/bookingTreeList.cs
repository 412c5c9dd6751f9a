using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// A flat record of Name, ids, level, mode and type, plus the single bool capteurs.
    /// </summary>
    public class bookingTreeList
    {
        public string Name { get; set; }
        public bool capteurs { get; set; }
        public int compteur { get; set; }
        public int id { get; set; }
        public int level { get; set; }
        public int mode { get; set; }
        public int type { get; set; }
    }
}
