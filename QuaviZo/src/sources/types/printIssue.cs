using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class printIssue
    {
        public DateTime dt;
        public int nbreEvent;
        public int total1;
        public int total10;
        public int total2;
        public int total3;
        public int total4;
        public int total5;
        public int total6;
        public int total7;
        public int total8;
        public int total9;
    }
}
