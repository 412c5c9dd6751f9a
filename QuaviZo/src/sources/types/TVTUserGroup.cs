using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTUserGroup
    {
        public int Compteur;
        public string Name = "";
        public bool[] Rights = new bool[40];
        public string description = "";
        public int log;
    }
}
