using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public class RegletteThumb
    {
        public int id { get; set; }
        public string name { get; set; }
        public int pos { get; set; }
        public int thumbId { get; set; }
    }
}
