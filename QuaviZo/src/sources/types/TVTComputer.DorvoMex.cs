using System;

namespace QuaviZo.sources
{
    // members DorvoMex's controller uses
    public partial class TVTComputer
    {
        public string Brand = "";
        public string Display = "";
        public string Hardware = "";
        public string androidVersion = "";
        public string levelName = "";
        public string licence = "";
        public string since = "";
        /// <summary>
        /// since is a string kept beside sinceDate; neither is derived from the other.
        /// </summary>
        public DateTime sinceDate;
        public bool stop;
        public int version;

        public void putArgument()
        {
        }
    }
}
