using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class valiseAModifRes
    {
        public List<valiseAModifResLigne> ligne = new List<valiseAModifResLigne>();
    }
}
