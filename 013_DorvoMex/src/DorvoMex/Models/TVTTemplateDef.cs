using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class TVTTemplateDef
    {
        public string design { get; set; }
        public List<TVTTemplateDefField> fields { get; set; }
    }
}
