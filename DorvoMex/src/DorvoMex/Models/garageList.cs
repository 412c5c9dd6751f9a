using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// refe is an int here, unlike the string refe of garage.
    /// </summary>
    public class garageList
    {
        public string name { get; set; }
        public int refe { get; set; }
    }
}
