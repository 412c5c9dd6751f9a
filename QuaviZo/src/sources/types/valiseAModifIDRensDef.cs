using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class valiseAModifIDRensDef
    {
        public List<valiseAModifIDRens> vAL = new List<valiseAModifIDRens>();
    }
}
