using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// token, user and password are all held as plain strings in memory.
    /// </summary>
    public class coffreCredential
    {
        public string token { get; set; }
        public string name { get; set; }
        public string url { get; set; }
        public string user { get; set; }
        public string password { get; set; }
    }
}
