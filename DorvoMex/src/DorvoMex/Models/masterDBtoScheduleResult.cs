using System;
using System.Collections.Generic;
using QuaviZo.sources;
using DorvoMex.Models;

namespace QuaviZo.sources
{
    /// <summary>
    /// deviceIds, deviceLevelIds and deviceNames are separate lists, and nothing here keeps their
    /// lengths equal.
    /// </summary>
    public class masterDBtoScheduleResult
    {
        public List<int> deviceIds { get; set; }
        public List<int> deviceLevelIds { get; set; }
        public List<string> deviceNames { get; set; }
        public int scheduleLevel { get; set; }
        public string scheduleName { get; set; }
    }
}
