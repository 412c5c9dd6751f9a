using System;

namespace QuaviZo.sources
{
    // members DorvoMex's controller uses
    public partial class Schedule
    {
        public string paramSpecialDate = "";

        public void faitArgument()
        {
        }

        public void putArgument()
        {
        }
    }
}
