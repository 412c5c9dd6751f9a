using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// Also declared in QuaviZo.sources. The total list starts null until assigned.
    /// </summary>
    public class statsMediaDiffComputer
    {
        public int count { get; set; }
        public int id { get; set; }
        public string name { get; set; }
        public List<int> total { get; set; }
        public int totalDuTotal { get; set; }
    }
}
