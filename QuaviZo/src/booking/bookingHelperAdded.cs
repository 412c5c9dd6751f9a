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
            error1 = error;
            success1 = error == "";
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
