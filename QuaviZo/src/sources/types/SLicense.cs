using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class SLicense
    {
        public string Company = "";
        public string LastConnexion = "";
        public int Problem;
        public string URL = "";
        /// <summary>
        /// String members start empty rather than null until assigned.
        /// </summary>
        public int compteur;
        public string key1 = "";
        public string key2 = "";
    }
}
