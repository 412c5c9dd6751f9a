using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Groups four lists, none initialised here, so each is null until set.
    /// </summary>
    public class RoomDatas
    {
        public List<RoomDataDisposition> dispositions { get; set; }
        public List<RoomDataRessource> ressources { get; set; }
        public List<RoomDataService> services { get; set; }
        public List<RoomDataDocument> documents { get; set; }
    }
}
