using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class FacebookRateLimit
    {
        /// <summary>
        /// Names follow the Graph API usage figures, each a percentage of the allowed limit.
        /// </summary>
        public int call_count { get; set; }
        public int total_cputime { get; set; }
        public int total_time { get; set; }
    }
}
