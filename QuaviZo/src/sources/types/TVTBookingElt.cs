using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTBookingElt
    {
        public List<Batiment> Batiments = new List<Batiment>();
        public string Description = "";
        public int Flags1;
        public int Flags2;
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public string Param6 = "";
        public string TELREVEXKeyID = "";
        public string TELREVEXKeyRoomListG = "";
        public int calendarNum;
        public int company_ID;
        /// <summary>
        /// deleteBatiments holds plain ints, kept apart from the Batiment objects in Batiments;
        /// both lists start empty.
        /// </summary>
        public List<int> deleteBatiments = new List<int>();
        public string filename = "";
        public int idBElt;
        public string logo = "";
        public int logoID;
        public int mode;
        public int mode1;
        public bool modifs;
        /// <summary>
        /// nbreJours and nbreJours1 are independent fields; setting one does not change the other.
        /// </summary>
        public int nbreJours;
        public int nbreJours1;
        public string password = "";
        public string url = "";
        public string user = "";
    }
}
