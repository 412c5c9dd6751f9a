using System;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Live registry objects (DorvoMex's memory diagnostics read it): the constructors count up,
        /// the finalizer counts down.
        /// </summary>
        static int instanceCount = 0;
        public static int InstanceCount
        {
            get { return instanceCount; }
        }

        /// <summary>
        /// The constructor DorvoMex uses, with the SQL prefix of its options. As in
        /// TVToolsLocalDatabase, a non-empty prefix selects the catalog &lt;prefix&gt;_braralinEVW
        /// (prefix "ab" gives ab_braralinEVW); the rest is the four-argument constructor.
        /// </summary>
        public TVToolsEveryWhereDatabase(string mdataSource, int type, string sqlOptions, string sqlPrefix, ref string errorT)
        {
            System.Threading.Interlocked.Increment(ref instanceCount);
            typeDB = type;
            dataSource = mdataSource;
            string catalog = "braralinEVW";
            if (sqlPrefix != null && sqlPrefix != "") catalog = sqlPrefix + "_braralinEVW";
            string myPassword = "<database-password>";
            switch (type)
            {
                case 1: myConnectionString = "Data Source=" + dataSource + ";Persist Security Info=false;password=" + myPassword + ";"; break;
                case 2: myConnectionString = "Data Source = " + mdataSource; if (sqlOptions == null || sqlOptions == "") myConnectionString += "; Trusted_Connection = true; Initial Catalog = " + catalog; else myConnectionString += ";" + sqlOptions + "; Initial Catalog = " + catalog; break;
                default: provider = "Microsoft.Jet.OLEDB.4.0"; databaseUser = "admin"; myPassword = ""; myConnectionString = "Provider=" + provider + ";Data Source=" + dataSource + ";Mode=3;user id=" + databaseUser + ";password=" + myPassword + ";"; break;
            }
            bufSX = new string[30];
            bufVX = new int[30];
            ok = 0;
            optionsNumber = 30;
            updateDatabaseDefinition(ref errorT);
            if (errorT == null) chargeOptions(ref errorT);
        }

        /// <summary>
        /// The SQL Server methods log through here, into the registry's own log.
        /// </summary>
        public void AjouteDebugSQL(string mes)
        {
            AjouteDebug(mes);
        }
    }
}
