using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    // the calls DorvoMex's controller makes without the last arguments
    public partial class TVToolsLocalDatabase
    {
        public List<TVTUser> getTVTUserListSQL(int company_ID) { return getTELREVEXUserListSQL(company_ID, false); }
        public List<TVTUser> getTELREVEXUserListSQL(int company_ID) { return getTELREVEXUserListSQL(company_ID, false); }
        public List<Batiment> getBatimentSQL(int bookingElt) { return getBatimentSQL(bookingElt, 0); }
    }
}
