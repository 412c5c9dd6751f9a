using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class valiseAModifIDLigne
    {
        public int commande;
        public DateTime date;
        public int num;
        public int numID;
        public int numIDRensItem;
        public int numeroChamp;
        public int placeDansLID;
        public string str = "";
        public int typeChamp;
    }
}
