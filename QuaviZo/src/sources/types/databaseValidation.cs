using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class databaseValidation
    {
        public string Param1 = "";
        public string Param2 = "";
        public int databaseId;
        public int databaseLevelId;
        public string databaseName = "";
        public DateTime dt;
        public int id;
        public int recordId;
        public int type;
    }
}
