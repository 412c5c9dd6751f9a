// Members of the core's helper and master class that only the booking engine calls.
using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace QuaviZo.Helper
{
    public partial class helper
    {
        // name of the scheduler shown in the reports the engine mails
        public static string TVTSchedulerName = "TVTScheduler";

        public helper(string localDir, string TVToolsDir, string logName, ref string error1, ref bool success1) : this(localDir, TVToolsDir, logName)
        {
            chargeOptions(logName);
            error1 = error;
            success1 = error == "";
        }

        /// <summary>
        /// The program's options (localDir\prive\TVTSchedulerOptions.xml, a TVTOptions) and its database:
        /// typeDB from typeBase, TVT.tvtEVW on sqlName (SQL Server: sqlName is the server, sqlOptions its
        /// credentials), then the log-in of serverCompany/serverPassword when they are set. Without the
        /// file the options stay at their defaults and no database is opened.
        /// </summary>
        public void chargeOptions(string fromWho)
        {
            string optionsFile = TVT.TVToolsLocalDirectory + "\\prive\\TVTSchedulerOptions.xml";
            if (!TVT.isFileExist(optionsFile)) optionsFile = optionsFile.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            if (!TVT.isFileExist(optionsFile)) return;
            try
            {
                TVTOptions o = (TVTOptions)TVT.DeserializeObjectString(System.IO.File.ReadAllText(optionsFile), new TVTOptions());
                if (o == null)
                {
                    error = "cannot read " + optionsFile;
                    return;
                }
                mySingletonForTVT.myTVTOptions = o;
                TVT.typeDB = o.typeBase;
                TVT.sqlOptions = o.sqlOptions;
                TVT.sqlPrefix = o.sqlPrefix;
                string dataSource = o.typeBase == 2 ? o.sqlName : TVT.TVToolsLocalDirectory + "\\prive\\TVTScheduler." + (o.typeBase == 1 ? "sdf" : "mdb");
                TVT.tvtEVW = new TVToolsLocalDatabase(TVT, dataSource, fromWho);
                if (o.serverCompany != "")
                {
                    int IDMachine = 0;
                    string pc = "";
                    int pe = 0;
                    string retConnect = TVT.tvtEVW.Connect(o.serverPassword, o.serverCompany, ref IDMachine, fromWho, ref pc, ref pe);
                    if (retConnect == "0" || retConnect == null) error = "cannot log in company " + o.serverCompany;
                    else TVT.myCompanyID = int.Parse(retConnect);
                }
            }
            catch (Exception ex)
            {
                error = "options: " + ex.Message;
            }
        }

        /// <summary>
        /// A password stored encrypted (CryptorEngine).
        /// </summary>
        public string Decrypt(string cipher)
        {
            return everyWhereDatabase.CryptorEngine.TELREVEXDecrypt(cipher);
        }
    }
}

namespace QuaviZo.sources
{
    public partial class masterTVTClass
    {
        /// <summary>
        /// Minutes between rsd.dtStart and rsd.dtEnd.
        /// </summary>
        public int getRoomStatsTotalMinutes(roomStatsDemand rsd)
        {
            return (int)(rsd.dtEnd - rsd.dtStart).TotalMinutes;
        }

        /// <summary>
        /// Minutes booked in the room's stats rsd.rsl (each stat from startDate to endDate).
        /// </summary>
        public roomStatsResult makeRoomStats(roomStatsDemand rsd)
        {
            roomStatsResult rsr = new roomStatsResult();
            if (rsd.rsl == null)
            {
                rsr.error = "no stats";
                return rsr;
            }
            foreach (RoomStat rs in rsd.rsl)
            {
                if (rs.endDate > rs.startDate) rsr.totalMinutes += (int)(rs.endDate - rs.startDate).TotalMinutes;
            }
            return rsr;
        }
    }
}
