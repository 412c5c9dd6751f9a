using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class uNotPresent
    {
        public string lastConnexion { get; set; }
        public DateTime lastDate { get; set; }
        public string userEmail { get; set; }
        public int userId { get; set; }
        public string userName { get; set; }
    }
}
