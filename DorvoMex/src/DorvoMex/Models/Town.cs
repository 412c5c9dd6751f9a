using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// FeelsLikeC is kept as a string and must be parsed before any arithmetic.
    /// </summary>
    public class Town
    {
        public string name { get; set; }
        public string FeelsLikeC { get; set; }
    }
}
