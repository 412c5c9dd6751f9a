using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class valiseAModifIDListeDef
    {
        public List<valiseAModifIDListe> vAL = new List<valiseAModifIDListe>();
        public List<valiseAModifIDListe1> vAL1 = new List<valiseAModifIDListe1>();
    }
}
