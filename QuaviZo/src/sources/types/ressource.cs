using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class ressource
    {
        public int Flags;
        public string Name = "";
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public int Type;
        public int id;
        public bool modifs;
        public int ownerId;
        public int ownerType;
        public int Count;
    }
}
