using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class FacebookRootItems
    {
        /// <summary>
        /// Kept as text, as the Graph API sends ids as strings.
        /// </summary>
        public string id { get; set; }
        public string message { get; set; }
        public DateTime created_time { get; set; }
    }
}
