using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class valiseAModifID
    {
        public List<valiseAModifIDLigne> val = new List<valiseAModifIDLigne>();
    }
}
