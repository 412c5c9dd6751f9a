using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class rensCategory
    {
        public int[] _bufVX = new int[10];
        public int _catColor;
        public string _catName = "";
        public int _catNum;
        public int _catOrder;
        public int _compteur;
    }
}
