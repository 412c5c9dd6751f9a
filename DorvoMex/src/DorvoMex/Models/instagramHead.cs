using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// data is not initialised, so it stays null until assigned.
    /// </summary>
    public class instagramHead
    {
        public List<instagramItem> data { get; set; }
    }
}
