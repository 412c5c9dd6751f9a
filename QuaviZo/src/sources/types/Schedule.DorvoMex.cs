using System;

namespace QuaviZo.sources
{
    // members DorvoMex's controller uses
    public partial class Schedule
    {
        public int paramSpecialDate;                 // 0 or 1: the special dates apply to the children

        public void faitArgument()
        {
        }

        public void putArgument()
        {
        }
    }
}
