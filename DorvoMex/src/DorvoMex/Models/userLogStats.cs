using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// The counts default to zero and both lists to null until filled.
    /// </summary>
    public class userLogStats
    {
        public int usersCount { get; set; }
        public int usersCountLast30Days { get; set; }
        public int usersCountLast7Days { get; set; }
        public int usersCountNotConnected { get; set; }
        public List<uNotPresent> notPresent { get; set; }
        public List<ulsC> ulsCl { get; set; }
    }
}
