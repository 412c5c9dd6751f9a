using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTLicenceItem
    {
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public int compteur;
        public int level;
        public string name = "";

        // the members kept in Param1 (the Licences table has no column of theirs), slot 1 first
        static readonly string[] param1Arguments = { "dtStart", "dtEnd", "nbreDiffs", "type", "types", "licId" };

        public void putArgument()
        {
            basicParametersClass.unpackFields(this, Param1, param1Arguments);
        }
    }
}
