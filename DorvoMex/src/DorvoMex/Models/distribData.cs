using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Nothing here initialises the members, so the int ids start at 0 and the lists and objects
    /// start null. Paired members such as refUser and refUserId are set independently, and nothing
    /// keeps them in step.
    /// </summary>
    public class distribData
    {
        public int defaultInfoId { get; set; }
        public int defaultInfoIdR { get; set; }
        public int defaultLocalId { get; set; }
        public int defaultMeteoId { get; set; }
        public int distribMediaId { get; set; }
        public int distribPlaylistId { get; set; }
        public int distribScheduleLevelId { get; set; }
        public List<distributeur> distribs { get; set; }
        public int headMediaId { get; set; }
        public int headPlaylistId { get; set; }
        public int headScheduleLevelId { get; set; }
        public int headUserId { get; set; }
        public int infoId { get; set; }
        public int localId { get; set; }
        public List<MediaItems> mil { get; set; }
        public int playlistId { get; set; }
        public List<MediaItems> pll { get; set; }
        public TVTUser refUser { get; set; }
        public int refUserId { get; set; }
        public ScheduleLevels slSource { get; set; }
        public List<ScheduleLevels> sll { get; set; }
        public List<TVTUser> userl { get; set; }
        public int infoIdR { get; set; }
        public int meteoId { get; set; }
    }
}
