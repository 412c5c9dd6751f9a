using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public class valiseAModifID
    {
        public List<valiseAModifIDLigne> val = new List<valiseAModifIDLigne>();
    }
}
