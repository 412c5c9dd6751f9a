using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TemplateListElement
    {
        public int id;
        public int level;
        public string name = "";
        public int type;
    }
}
