using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class legalParametersOption
    {
        public string defaultImage { get; set; }
        public string defaultLogo { get; set; }
        public string defaultMainImage { get; set; }
        public string defaultPictoDirectory { get; set; }
        public int mediaLevelForCopy { get; set; }
        public int scheduleLevelForCopy { get; set; }
    }
}
