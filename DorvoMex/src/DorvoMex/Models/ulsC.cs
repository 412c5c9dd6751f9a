using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Data holder only. dt stays at DateTime.MinValue until it is set.
    /// </summary>
    public class ulsC
    {
        public int c1 { get; set; }
        public int c2 { get; set; }
        public DateTime dt { get; set; }
    }
}
