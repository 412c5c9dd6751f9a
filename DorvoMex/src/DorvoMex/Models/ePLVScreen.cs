using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// width and height are plain ints, and nothing here rejects zero or negative values.
    /// </summary>
    public class ePLVScreen
    {
        public int deviceId { get; set; }
        public int playlistId { get; set; }
        public int scheduleLevelId { get; set; }
        public int id { get; set; }
        public string name { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }
}
