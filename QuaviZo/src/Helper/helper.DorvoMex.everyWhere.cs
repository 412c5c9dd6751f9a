// helper members DorvoMex's controller uses: the registry of the players (everyWhere database)
using System;
using System.Collections.Generic;
using everyWhereDatabase;
using QuaviZo.sources;

namespace QuaviZo.Helper
{
    public partial class helper
    {
        // helpers alive (DorvoMex's memory diagnostics read it): the constructors count up, the finalizer down
        static int instanceCount = 0;
        public static int InstanceCount
        {
            get { return instanceCount; }
        }

        ~helper()
        {
            System.Threading.Interlocked.Decrement(ref instanceCount);
        }

        // the constructor read its options and opened its database without error
        public bool success
        {
            get { return error == "" && TVT.tvtEVW != null; }
        }

        // The registry named by the options, as the controller opens it: sqlName and sqlOptions are
        // stored encrypted; ok = 1 allows the changes. null (error set) when it cannot be opened.
        private TVToolsEveryWhereDatabase openEveryWhere()
        {
            try
            {
                TVTOptions o = mySingletonForTVT.myTVTOptions;
                string errorT = null;
                TVToolsEveryWhereDatabase db = new TVToolsEveryWhereDatabase(decryptString(o.sqlName), o.typeBase, decryptString(o.sqlOptions), o.sqlPrefix, ref errorT);
                if (errorT != null && errorT != "")
                {
                    error = errorT;
                    AjouteDebug("openEveryWhere error=" + errorT);
                    return null;
                }
                db.ok = 1;
                return db;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebug("openEveryWhere Exception error:" + ex.Message);
                return null;
            }
        }

        // the company of the registry: the one the last everyWhere connection gave, else the helper's
        private int everyWhereCompanyID()
        {
            return mySingletonForTVT.EVWCompanyID != 0 ? mySingletonForTVT.EVWCompanyID : TVT.myCompanyID;
        }

        // the players of the company in the registry; null when the registry cannot be read
        public List<TVToolsResponseComputersEVW> connectToEveryWhere()
        {
            TVToolsEveryWhereDatabase db = openEveryWhere();
            if (db == null) return null;
            string errorT = null;
            List<TVToolsResponseComputersEVW> l = db.getPlayerPCList1(new int[] { everyWhereCompanyID() }, ref errorT);
            if (errorT != null && errorT != "")
            {
                error = errorT;
                AjouteDebug("connectToEveryWhere error=" + errorT);
                return null;
            }
            return l;
        }

        // the player id of the registry, null when unknown
        public TVToolsResponseComputersEVW getComputer(int id)
        {
            string errorT = null;
            return getPlayerPCSQL(id, ref errorT);
        }

        public TVToolsResponseComputersEVW getPlayerPCSQL(int id, ref string errorT)
        {
            TVToolsEveryWhereDatabase db = openEveryWhere();
            if (db == null)
            {
                errorT = error;
                return null;
            }
            return db.getPlayerPCSQL(id, ref errorT);
        }

        // the schedule level (id and full name) the player plays
        public bool saveComputerScheduleLevel(int idComputer, int idLevel, string levelName, ref string errorT)
        {
            TVToolsEveryWhereDatabase db = openEveryWhere();
            if (db == null)
            {
                errorT = error;
                return false;
            }
            return db.saveComputerScheduleLevel(idComputer, idLevel, levelName, ref errorT);
        }

        // the broadcast counts of the registry (statsDiffs) for the media id between the two days
        public List<statsDiffs> getStatsDiffsSQL(int id, int idDiff, int type, DateTime startDate, DateTime endDate, ref string errorT)
        {
            TVToolsEveryWhereDatabase db = openEveryWhere();
            if (db == null)
            {
                errorT = error;
                return null;
            }
            return db.getStatsDiffsSQL(id, idDiff, type, startDate, endDate, ref errorT);
        }

        // a "command!arguments" order run on the registry ("4!12,7" deletes players 12 and 7); "ok" when done
        public string sendCommandDatabaseSQL(string mes, ref string errorT)
        {
            TVToolsEveryWhereDatabase db = openEveryWhere();
            if (db == null)
            {
                errorT = error;
                return "";
            }
            return db.sendCommandDatabaseSQL(mes, ref errorT);
        }
    }
}
