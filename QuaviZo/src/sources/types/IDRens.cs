using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class IDRens
    {
        /// <summary>
        /// Both lists start empty, so an IDRens without items has zero entries rather than null.
        /// </summary>
        public List<IDRensItem> _lid = new List<IDRensItem>();
        public List<IDRensItem> _lidInfo = new List<IDRensItem>();
        public int _numIDRens;
        public string _realName = "";
    }
}
