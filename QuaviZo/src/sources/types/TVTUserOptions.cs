using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTUserOptions
    {
        public string bufMemo1 = "";
        public string bufMemo2 = "";
        public string[] bufSX = new string[12];
        public int[] bufVX = new int[30];
        public int optionsNumber;
    }
}
