using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// A flat site record of Name, id, compteur and bookingType, with no checks.
    /// </summary>
    public class bookingSites
    {
        public string Name { get; set; }
        public int bookingType { get; set; }
        public int compteur { get; set; }
        public int id { get; set; }
    }
}
