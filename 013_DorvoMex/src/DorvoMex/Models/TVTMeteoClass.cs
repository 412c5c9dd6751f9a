using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class TVTMeteoClass
    {
        public string error { get; set; }
        public List<Town> towns { get; set; }
    }
}
