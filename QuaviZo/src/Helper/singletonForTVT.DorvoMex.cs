// singletonForTVT members DorvoMex's controller uses: the one instance and the device states cache
using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace QuaviZo.Helper
{
    public partial class singletonForTVT
    {
        private static readonly singletonForTVT instance = new singletonForTVT();
        public static singletonForTVT Instance { get { return instance; } }

        // the device states of the registry as last read, and when (UTC)
        public static List<PlayerPCState> _states = null;
        public static DateTime _lastUpdate;

        public static bool IsDeviceStatesCacheInitialized { get { return _states != null; } }

        public void InitializeDeviceStatesCache(string sqlName, int typeBase, string sqlOptions, string sqlPrefix)
        {
            string errorT = "";
            everyWhereDatabase.TVToolsEveryWhereDatabase db = new everyWhereDatabase.TVToolsEveryWhereDatabase(sqlName, typeBase, sqlOptions, sqlPrefix, ref errorT);
            // on a database error only log is set; any earlier states and _lastUpdate stay as they
            // were
            if (errorT != "")
            {
                log = errorT;
                return;
            }
            List<PlayerPCState> l = db.GetAllDeviceStatesSQL();
            // a null read keeps the previous cache and time
            if (l != null)
            {
                _states = l;
                _lastUpdate = DateTime.UtcNow;
            }
        }

        public static List<PlayerPCState> GetCachedDeviceStates()
        {
            // never null; before a successful read this is a new empty list each call, afterwards
            // the cached list itself, so callers share it
            return _states ?? new List<PlayerPCState>();
        }
    }
}
