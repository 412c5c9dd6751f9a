using System;
using System.Collections.Generic;
using DorvoMex.Models;

namespace QuaviZo.sources
{
    /// <summary>
    /// items is not initialised, so it stays null until assigned.
    /// </summary>
    public class playlistResultsHead
    {
        public List<playlistResults> items { get; set; }
    }
}
