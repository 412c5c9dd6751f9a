using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public class exportDatabaseParameters
    {
        public int destScheduleLevel;
        public int[] mediaItems = new int[30];
        public List<int> scheduleLevelIDs = new List<int>();
        public ScheduleLevels[] scheduleLevels = new ScheduleLevels[30];
        public List<Schedule> schedules = new List<Schedule>();
        public List<SEItem> seitems = new List<SEItem>();
        public List<SElement> selements = new List<SElement>();
    }
}
