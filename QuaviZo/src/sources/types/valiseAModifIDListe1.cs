using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class valiseAModifIDListe1
    {
        public int Action;
        public int CompteurLR;
        public string Nom = "";
        public int numeroListe;
        public int ordre;
    }
}
