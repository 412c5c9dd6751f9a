using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public class TVTLicenceItem
    {
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public int compteur;
        public int level;
        public string name = "";
    }
}
