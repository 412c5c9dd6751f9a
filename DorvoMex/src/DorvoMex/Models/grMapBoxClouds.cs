using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// lastAsked defaults to DateTime.MinValue until it is set.
    /// </summary>
    public class grMapBoxClouds
    {
        public string imageGuid { get; set; }
        public DateTime lastAsked { get; set; }
        public string name { get; set; }
    }
}
