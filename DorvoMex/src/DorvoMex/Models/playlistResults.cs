using System;
using System.Collections.Generic;
using DorvoMex.Models;
using QuaviZo.sources;

namespace QuaviZo.sources
{
    /// <summary>
    /// A name and level pair declared in QuaviZo.sources.
    /// </summary>
    public class playlistResults
    {
        public string name { get; set; }
        public int level { get; set; }
    }
}
