using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class Batiment
    {
        public int Flags1;
        public int Flags2;
        public List<Floor> Floors = new List<Floor>();
        public List<IPX800> IPX800s = new List<IPX800>();
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public List<Room> Rooms = new List<Room>();
        public int bookingElt;
        public DateTime capteurLastModified;
        public List<capteur> capteurs = new List<capteur>();
        public List<int> deletedCapteurs = new List<int>();
        public List<int> deletedFloors = new List<int>();
        public List<int> deletedIPX800s = new List<int>();
        public List<int> deletedRessources = new List<int>();
        public List<int> deletedRooms = new List<int>();
        public string description = "";
        public int id;
        public DateTime lastModified;
        public DateTime lastModifiedEvent;
        public bool modifs;
        public string name = "";
        public List<ressource> ressources = new List<ressource>();
        public int ubeeState;
        public DateTime ubeeStateLastModified;

        // Param5 holds the values kept as numbered arguments ("1,value¤2,value"): 1 lastModified.
        public void faitArgument()
        {
            // Cleared first so each call rebuilds Param5 rather than adding argument 1 again.
            Param5 = "";
            // Both 1900-01-01 and DateTime.MinValue count as unset and leave Param5 empty. The
            // written format keeps whole seconds only.
            if (lastModified != new DateTime(1900, 1, 1) && lastModified != DateTime.MinValue)
                Param5 = basicParametersClass.addArgument(Param5, 1, lastModified.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
        }

        public void metArgument()
        {
            // Set before parsing, so a missing or malformed argument leaves the 1900-01-01 value
            // that faitArgument skips.
            lastModified = new DateTime(1900, 1, 1);
            string s = basicParametersClass.getArgument(Param5, 1);
            DateTime dt;
            // Only text in the exact format faitArgument writes is accepted.
            if (s != "" && DateTime.TryParseExact(s, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt))
                lastModified = dt;
        }
    }
}
