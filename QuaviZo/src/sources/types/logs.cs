using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class logs
    {
        // logs.type
        public enum typeLog { consultationIndividuelle = 1, deleteMedia = 10, archiveMedia = 11, unarchiveMedia = 12 }

        public string Param1 = "";
        public string Param2 = "";
        public DateTime dt;
        public int id;
        public int idElt;
        public int idUser;
        public int type;
    }
}
