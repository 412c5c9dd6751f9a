using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public class mapboxKey
    {
        public string _maxboxKey { get; set; }
    }
}
