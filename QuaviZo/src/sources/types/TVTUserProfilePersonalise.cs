using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTUserProfilePersonalise
    {
        public int Compteur;
        public string Profile = "";
        public string ProfileName = "";
    }
}
