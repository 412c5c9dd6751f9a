using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Session data holder. everyWhereId starts null until assigned.
    /// </summary>
    public class webAccessUserSession
    {
        public string email { get; set; }
        public List<int> everyWhereId { get; set; }
        public string guid { get; set; }
    }
}
