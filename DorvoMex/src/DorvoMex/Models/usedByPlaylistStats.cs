/*
 * Builds usage statistics as a tree. usedByPlaylistStatsHead holds the top-level entries with an
 * excel URL and error text, and each usedByPlaylistStats node holds nested children along with its
 * level. Each node keeps four pairs of a count and a playlist list: the plain one and the B, P and
 * H variants, all starting at zero or empty. Nodes compare by name, so sibling lists can be sorted
 * alphabetically.
 */
using System;
using System.Collections.Generic;
using System.Web;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class usedByPlaylistStatsHead
    {
        public List<usedByPlaylistStats> stats { get; set; }
        public string excelUrl { get; set; }
        public string error { get; set; }
        public usedByPlaylistStatsHead()
        {
            stats = new List<usedByPlaylistStats>();
            error = "";
            excelUrl = "";
        }
    }
    public class usedByPlaylistStats : IComparable
    {
        public int id { get; set; }
        public int level { get; set; }
        public int count { get; set; }
        public string name { get; set; }
        public List<usedByPlaylistStats> children { get; set; }
        public List<playlistResults> uniquePlaylistIds { get; set; }
        //Members for pauses media
        public int countB { get; set; }
        public List<playlistResults> uniquePlaylistIdsB { get; set; }
        //Members for plugin
        public int countP { get; set; }
        public List<playlistResults> uniquePlaylistIdsP { get; set; }
        //Members for trigger
        public int countH { get; set; }
        public List<playlistResults> uniquePlaylistIdsH { get; set; }

        /// <summary>
        /// Casts obj to usedByPlaylistStats, so an object of a different type throws
        /// InvalidCastException; String.Compare puts a null name first.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            usedByPlaylistStats line = (usedByPlaylistStats)obj;
            return String.Compare(this.name, line.name);
        }

        /// <summary>
        /// Every list is created here, so callers can add to children and to each playlist list
        /// right after construction.
        /// </summary>
        public usedByPlaylistStats()
        {
            id = 0;
            level = 0;
            count = 0;
            countB = 0;
            countP = 0;
            countH = 0;
            name = "";
            children = new List<usedByPlaylistStats>();
            uniquePlaylistIds = new List<playlistResults>();
            uniquePlaylistIdsB = new List<playlistResults>();
            uniquePlaylistIdsP = new List<playlistResults>();
            uniquePlaylistIdsH = new List<playlistResults>();


        }
    }
}
