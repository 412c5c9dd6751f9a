using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class GCMSite
    {
        /// <summary>
        /// String members start empty, never null, unless a caller assigns null.
        /// </summary>
        public string Centre = "";
        public string Centre1 = "";
        public string Designation = "";
        public string Name = "";
        public int compteur;
        public string fermetures = "";
        public string horaire = "";
        public string jour = "";
        public string specialite = "";
        public string telephone = "";
    }
}
