using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTMessage
    {
        public string Bdds = "";
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public int company_ID;
        public int compteur;
        public int dirType;
        /// <summary>
        /// ldi and ldiD hold TVTMessageItem entries and start empty, so a message without items has
        /// zero entries rather than null.
        /// </summary>
        public List<TVTMessageItem> ldi = new List<TVTMessageItem>();
        public List<TVTMessageItem> ldiD = new List<TVTMessageItem>();
        public int level;
        public string name = "";
    }
}
