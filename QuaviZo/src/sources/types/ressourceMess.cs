using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class ressourceMess
    {
        public string Name = "";
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public int Type;
        public int categorie;
        public DateTime dt;
        public int id;
        public int idBElt;
        public int idBat;
        public int idRoom;
    }
}
