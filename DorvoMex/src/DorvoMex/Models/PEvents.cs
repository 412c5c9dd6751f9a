using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class PEvents
    {
        public DateTime _EndDate { get; set; }
        public DateTime _StartDate { get; set; }
        public int anonymous { get; set; }
        public string attachment2 { get; set; }
        public string author { get; set; }
        public int doNotShow { get; set; }
        public string id { get; set; }
        public int linked { get; set; }
        public int status { get; set; }
        public string title { get; set; }
    }
}
