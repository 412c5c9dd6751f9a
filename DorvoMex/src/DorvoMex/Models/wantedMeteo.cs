using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Only wraps groupList, which starts null until assigned.
    /// </summary>
    public class wantedMeteo
    {
        public List<wantedGroup> groupList { get; set; }
    }
}
