using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// timestamp is a DateTime, while id stays a string.
    /// </summary>
    public class instagramItem
    {
        public string caption { get; set; }
        public string id { get; set; }
        public string media_url { get; set; }
        public DateTime timestamp { get; set; }
    }
}
