using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// headScheduleLevel and headScheduleLevelId are separate members that nothing keeps matching,
    /// and both lists start null.
    /// </summary>
    public class quavoNorDistribData
    {
        public int ScheduleLevelEcranGFAId { get; set; }
        public int headMediaId { get; set; }
        public int headPlaylistId { get; set; }
        public ScheduleLevels headScheduleLevel { get; set; }
        public int headScheduleLevelId { get; set; }
        public int nationalPlaylistId { get; set; }
        public List<Selas> selas { get; set; }
        public List<ScheduleLevels> sll { get; set; }
    }
}
