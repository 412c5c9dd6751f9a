using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class PEvents2
    {
        public DateTime _EndDate { get; set; }
        public DateTime _StartDate { get; set; }
        public string author { get; set; }
        public string id { get; set; }
        public int requestId { get; set; }
        public int roomId { get; set; }
        public string roomName { get; set; }
        public int siteId { get; set; }
        public string siteName { get; set; }
        public int status { get; set; }
        public string title { get; set; }
        public int linked { get; set; }
    }
}
