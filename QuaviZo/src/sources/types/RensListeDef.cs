using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class RensListeDef
    {
        public int _categorie;
        public int _classement;
        public int _compteurLRD;
        public int _defaultValue;
        public string _designation = "";
        /// <summary>
        /// Starts as an empty list, never null unless reassigned.
        /// </summary>
        public List<RensListe> _m_RensListe = new List<RensListe>();
        public int _type;
    }
}
