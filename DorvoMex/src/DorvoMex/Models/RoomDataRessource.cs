using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Same fields as RoomDataService, without the capacity that RoomDataDisposition has.
    /// </summary>
    public class RoomDataRessource
    {
        public string enText { get; set; }
        public string frText { get; set; }
        public int id { get; set; }
        public string picture { get; set; }
    }
}
