using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class exportDatabaseParameters
    {
        public int destScheduleLevel;
        public List<MediaItems> mediaItems = new List<MediaItems>();
        public List<int> scheduleLevelIDs = new List<int>();
        public List<ScheduleLevels> scheduleLevels = new List<ScheduleLevels>();
        public List<Schedule> schedules = new List<Schedule>();
        public List<SEItem> seitems = new List<SEItem>();
        public List<SElement> selements = new List<SElement>();
    }
}
