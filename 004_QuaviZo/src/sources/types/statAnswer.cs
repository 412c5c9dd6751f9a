using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public class statAnswer
    {
        public string ans = "";
        public int fois;
    }
}
