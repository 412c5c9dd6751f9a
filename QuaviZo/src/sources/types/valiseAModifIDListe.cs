using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class valiseAModifIDListe
    {
        public int Action;
        public int CompteurLRD;
        public int classement;
        public string defaultValue = "";
        public string designation = "";
        public int numeroListe;
        public int type;
        public List<valiseAModifIDListe1> vAL_vAL1 = new List<valiseAModifIDListe1>();
    }
}
