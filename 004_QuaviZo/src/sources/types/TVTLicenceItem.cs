using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTLicenceItem
    {
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public int compteur;
        public int level;
        public string name = "";

        // Called once the row is read; no field of the core is kept in the Param arguments.
        public void putArgument()
        {
        }
    }
}
