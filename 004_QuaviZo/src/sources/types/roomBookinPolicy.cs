using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public class roomBookinPolicy
    {
        public List<string> groups = new List<string>();
    }
}
