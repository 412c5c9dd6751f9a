using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class CCFUniteNotable
    {
        public int Color;
        /// <summary>
        /// String members start as empty strings rather than null until something assigns them.
        /// </summary>
        public string Name = "";
        public string Objet = "";
        public int compteur;
        public DateTime dt;
        public int order;
        public int styleText;
        public string unite = "";
    }
}
