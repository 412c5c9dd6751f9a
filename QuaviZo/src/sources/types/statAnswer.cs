using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class statAnswer
    {
        public string ans = "";
        public int fois;
    }
}
