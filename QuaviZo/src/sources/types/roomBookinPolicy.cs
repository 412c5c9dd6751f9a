using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class roomBookinPolicy
    {
        public List<string> groups = new List<string>();
    }
}
