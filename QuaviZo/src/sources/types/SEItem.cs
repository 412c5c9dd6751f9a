using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class SEItem
    {
        public int CompteurSEI;
        public int MediaItemID;
        public int SEID;
        public int _FlagsWA;
        public string _condSEI = "";
        public int _duration;
        /// <summary>
        /// _paramSEI and _condSEI start empty rather than null.
        /// </summary>
        public string _paramSEI = "";
        public bool lie;
        public int order;
        public int scheduleLevel;
        public int typeSEI;
    }
}
