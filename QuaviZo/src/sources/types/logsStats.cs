using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class logsStats
    {
        public string Param1 = "";
        public string Param2 = "";
        public int compteur1;
        public int compteur2;
        public int compteur3;
        public int compteur4;
        public DateTime dt;
        public int id;
        public int idUser;
    }
}
