using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class HeadTVTLangue
    {
        /// <summary>
        /// These lists hold TELREVEXLangue entries, not TVTLangue, and both start empty.
        /// </summary>
        public List<TELREVEXLangue> ldi = new List<TELREVEXLangue>();
        public List<TELREVEXLangue> ldiD = new List<TELREVEXLangue>();
    }
}
