using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// garages is not initialised, so it stays null until assigned.
    /// </summary>
    public class distributeur
    {
        public List<garage> garages { get; set; }
        public string name { get; set; }
        public string refe { get; set; }
    }
}
