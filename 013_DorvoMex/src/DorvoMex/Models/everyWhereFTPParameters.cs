using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class everyWhereFTPParameters
    {
        public List<evWLevelParameter> evWLevelParameters { get; set; }
    }
}
