using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class tvtoolsSeLoger
    {
        public IEnumerable<tvtoolsSeLogerItem> Items { get; set; }
    }
}
