using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTLicence
    {
        /// <summary>
        /// Both lists start empty, never null unless reassigned.
        /// </summary>
        public List<TVTLicenceItem> ldi = new List<TVTLicenceItem>();
        public List<TVTLicenceItem> ldiD = new List<TVTLicenceItem>();
        public int level;
    }
}
