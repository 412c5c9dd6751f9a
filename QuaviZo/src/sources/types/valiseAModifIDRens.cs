using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class valiseAModifIDRens
    {
        public int Action;
        public int CompteurNomsChamps;
        public string nomsChamp = "";
        public int oldTypeChamp;
        public int ordreChamp;
        public string paramSEI = "";
        public int typeCategorieID;
        public int typeChamp;
    }
}
