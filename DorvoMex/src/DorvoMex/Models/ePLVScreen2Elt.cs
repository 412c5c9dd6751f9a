using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Holds a single string, mediaUrl, which is null until assigned.
    /// </summary>
    public class ePLVScreen2Elt
    {
        public string mediaUrl { get; set; }
    }
}
