using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class capteur
    {
        public int Flags;
        public string IEEE = "";
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public int bat;
        public DateTime batDate;
        public int batID;
        public int ctype;
        public int id;
        public int ipx800ID;
        public int ipx800Port;
        public DateTime lastMessage;
        public bool modifs;
        public string name = "";
        public int occupancy;
        public DateTime occupancyDate;
        public int roomID;
    }
}
