using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public class IDRens
    {
        public List<IDRensItem> _lid = new List<IDRensItem>();
        public List<int> _lidInfo = new List<int>();
        public int _numIDRens;
        public string _realName = "";
    }
}
