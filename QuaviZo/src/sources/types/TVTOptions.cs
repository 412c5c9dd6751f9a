using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// Options of the running service as the programs keep them (singletonForTVT.myTVTOptions).
    /// </summary>
    [Serializable]
    public partial class TVTOptions
    {
        public int typeBase = 1;                    // typeDB of the database: 0 Jet, 1 Compact, 2 SQL Server
        public string sqlName = "";                 // database file (Compact) or server (SQL Server)
        public string sqlOptions = "";
        public string sqlPrefix = "";
        public string serverURL = "";
        public string serverCompany = "";
        public string serverPassword = "";
        public string serviceUser = "";
        public string servicePassword = "";
        public int langue = 0;                      // 0 english, 1 french, 2 german
    }

}
