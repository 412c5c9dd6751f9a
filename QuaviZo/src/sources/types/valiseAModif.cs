using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class valiseAModif
    {
        public List<int> SEItemAVirer = new List<int>();
        public List<int> SElementAVirer = new List<int>();
        public List<int> ScheduleAVirer = new List<int>();
        public List<SElement> se = new List<SElement>();
        public List<SEItem> sei = new List<SEItem>();
        public List<Schedule> sl = new List<Schedule>();
    }
}
