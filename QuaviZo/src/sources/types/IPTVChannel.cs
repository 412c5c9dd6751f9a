using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class IPTVChannel
    {
        /// <summary>
        /// String members start empty rather than null.
        /// </summary>
        public int compteur;
        public string logo = "";
        public string name = "";
        public int number;
    }
}
