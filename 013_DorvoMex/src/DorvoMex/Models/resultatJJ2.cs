using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class resultatJJ2
    {
        public string expiration { get; set; }
        public string message { get; set; }
        public string statut { get; set; }
    }
}
