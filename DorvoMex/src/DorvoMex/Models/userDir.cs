using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Data holder only. writeAccess is false unless it is set explicitly.
    /// </summary>
    public class userDir
    {
        public int id { get; set; }
        public bool writeAccess { get; set; }
    }
}
