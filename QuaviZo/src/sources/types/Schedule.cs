using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class Schedule
    {
        public int CompteurS;
        public DateTime SDValid;
        public DateTime SDay;
        public int SDefaultSchedule;
        public int SLevel;
        public string SName = "";
        public int SType;
        public int STypeTrouve;
        public int TrouveCompteurS;
        public DateTime lastModified;
        public List<SElement> sel = new List<SElement>();
        public int tempId;
        public int tempLevelId;

        // A copy with its own list of elements (the elements themselves are shared).
        public Schedule copySchedule()
        {
            // MemberwiseClone copies every field as it is, so without the next line the copy would
            // hold the very same sel list.
            Schedule s = (Schedule)MemberwiseClone();
            // A null sel stays null, since the List constructor would throw on a null source.
            s.sel = sel == null ? null : new List<SElement>(sel);
            return s;
        }
    }
}
