using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class TVTTemplateDefField
    {
        public int templateNum { get; set; }
        public string title { get; set; }
        public int type { get; set; }
        /// <summary>
        /// Starts as an empty list, so entries can be added without a null check.
        /// </summary>
        public List<TVTTemplateDefEnreg> enregs { get; set; } = new List<TVTTemplateDefEnreg>();
    }
}
