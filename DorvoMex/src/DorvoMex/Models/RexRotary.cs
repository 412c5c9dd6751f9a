using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// This is a string record whose five fields stay null until assigned, and none of them is
    /// checked.
    /// </summary>
    public class RexRotary
    {
        public string fonction { get; set; }
        public string mail { get; set; }
        public string name { get; set; }
        public string niveau { get; set; }
        public string secteur { get; set; }
    }
}
