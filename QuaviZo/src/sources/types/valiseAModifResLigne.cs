using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class valiseAModifResLigne
    {
        public int compteur;
        public int placeDansLID;
    }
}
