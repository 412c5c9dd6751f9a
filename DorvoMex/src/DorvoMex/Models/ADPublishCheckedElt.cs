using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class ADPublishCheckedElt
    {
        public bool enabled { get; set; }
        public int id { get; set; }
    }
}
