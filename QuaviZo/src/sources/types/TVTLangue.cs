using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTLangue
    {
        /// <summary>
        /// Default is an int, not a bool, and nothing here limits it to one entry.
        /// </summary>
        public int Default;
        public int compteur;
        public string extension = "";
        public string filename = "";
        public string name = "";
        public int order;
    }
}
