using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// One log row. The strings start null and dt starts at DateTime.MinValue until filled.
    /// </summary>
    public class userLogs
    {
        public string Param { get; set; }
        public DateTime dt { get; set; }
        public int id { get; set; }
        public int idElt { get; set; }
        public int idUser { get; set; }
        public int type { get; set; }
        public string typeS { get; set; }
        public string userName { get; set; }
    }
}
