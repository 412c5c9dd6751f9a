using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public class TemplateListElement
    {
        public int id;
        public int level;
        public string name = "";
        public int type;
    }
}
