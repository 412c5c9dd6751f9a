using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// date stays a string, not a DateTime, and dateMode and visio are plain ints.
    /// </summary>
    public class bookingParameters
    {
        public int attendeesNum { get; set; }
        public int batimentId { get; set; }
        public string date { get; set; }
        public int dateMode { get; set; }
        public int roomId { get; set; }
        public int visio { get; set; }
    }
}
