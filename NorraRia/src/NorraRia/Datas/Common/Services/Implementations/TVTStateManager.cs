using System.Collections.Concurrent;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using QuaviZo.sources;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// In-memory state of the back end (one instance for the whole process).
    /// </summary>
    public class TVTStateManager : ITVTStateManager
    {
        private readonly ILogger<TVTStateManager> _logger;
        private readonly string _deviceConnectionString;
        /// <summary>
        /// This is a plain Dictionary, so every access locks on this instance. Callers of
        /// GetAllSessions lock it too.
        /// </summary>
        private readonly Dictionary<int, ClientState> _sessions = new Dictionary<int, ClientState>();
        private readonly ConcurrentDictionary<string, ClientSynchroHead> _syncGroups = new ConcurrentDictionary<string, ClientSynchroHead>();
        private readonly ConcurrentDictionary<int, DateTime> _masterIdChecks = new ConcurrentDictionary<int, DateTime>();
        private List<TVTServiceLicence> _licenses = new List<TVTServiceLicence>();
        private DateTime _licensesDate = DateTime.MinValue;
        private synchroInfoMaster _syncMaster;
        private string _synchroPullModeName = "";
        private DateTime _synchroPullModeDate = DateTime.MinValue;

        public TVTStateManager(ILogger<TVTStateManager> logger, ITVToolsConfiguration configuration)
        {
            _logger = logger;
            _deviceConnectionString = configuration.DeviceConnectionString;
        }

        public Dictionary<int, ClientState> GetAllSessions()
        {
            // This returns the live dictionary, not a copy. Callers must lock on it.
            return _sessions;
        }

        public void UpdateSessionCommand(int sessionID, string command)
        {
            lock (_sessions)
            {
                // An unknown session id is ignored.
                if (_sessions.TryGetValue(sessionID, out ClientState cs)) cs.command = command;
            }
        }

        public void NotifyScheduleLevel(int level)
        {
            // sessions of this level are warned: their next sendState asks them to synchronize
            lock (_sessions)
            {
                foreach (ClientState cs in _sessions.Values)
                {
                    if (cs.level == level) cs.averti = (int)WarningState.warned;
                }
            }
        }

        /// <summary>
        /// The stored list itself is handed out and replaced whole by SetLicenses.
        /// </summary>
        public List<TVTServiceLicence> GetLicenses() => _licenses;
        public void SetLicenses(List<TVTServiceLicence> licenses) => _licenses = licenses;
        public DateTime GetLicensesDate() => _licensesDate;
        public void SetLicensesDate(DateTime date) => _licensesDate = date;

        public bool SyncGroupExists(string name) => _syncGroups.ContainsKey(name);
        public ClientSynchroHead GetSyncGroup(string name) => _syncGroups.TryGetValue(name, out ClientSynchroHead g) ? g : null;
        /// <summary>
        /// An existing group with the same name is replaced.
        /// </summary>
        public void AddOrUpdateSyncGroup(string name, ClientSynchroHead group) => _syncGroups[name] = group;
        public synchroInfoMaster GetSyncMaster() => _syncMaster;
        public void SetSyncMaster(synchroInfoMaster master) => _syncMaster = master;

        public string GetSynchroPullModeName() => _synchroPullModeName;
        public DateTime GetSynchroPullModeDate() => _synchroPullModeDate;

        public void SetSynchroPullMode(string name)
        {
            _synchroPullModeName = name;
            // This records, in local time, when the pull mode was last set.
            _synchroPullModeDate = DateTime.Now;
        }

        public bool PPCStateExists(int sessionID)
        {
            // True when at least one PPCCommands row exists for the id.
            return ExecuteScalarInt("SELECT COUNT(*) FROM PPCCommands WHERE PPCID = @id", sessionID) > 0;
        }

        public void RemovePPCState(int sessionID)
        {
            using SqlConnection connection = new SqlConnection(_deviceConnectionString);
            connection.Open();
            using SqlCommand command = new SqlCommand("DELETE FROM PPCCommands WHERE PPCID = @id", connection);
            command.Parameters.AddWithValue("@id", sessionID);
            command.ExecuteNonQuery();
        }

        public MasterDBVersion GetMasterDBVersion(int versionId)
        {
            using SqlConnection connection = new SqlConnection(_deviceConnectionString);
            connection.Open();
            using SqlCommand command = new SqlCommand("SELECT Count, CurrentValue FROM MasterDBVersions WHERE VersionId = @id", connection);
            command.Parameters.AddWithValue("@id", versionId);
            using SqlDataReader reader = command.ExecuteReader();
            // Null when MasterDBVersions has no row for the id.
            if (!reader.Read()) return null;
            // Columns are read by position, Count then CurrentValue, and both must be int.
            return new MasterDBVersion { count = reader.GetInt32(0), cur = reader.GetInt32(1) };
        }

        public bool ShouldUpdateMasterId(int sessionID)
        {
            // a session gets the master versions at most once a minute
            DateTime now = DateTime.Now;
            // With last at 10:00:00, a call at 10:00:59 returns false and one at 10:01:00 returns
            // true and restarts the minute. Entries are never removed.
            if (_masterIdChecks.TryGetValue(sessionID, out DateTime last) && (now - last).TotalSeconds < 60) return false;
            _masterIdChecks[sessionID] = now;
            return true;
        }

        private int ExecuteScalarInt(string sql, int id)
        {
            using SqlConnection connection = new SqlConnection(_deviceConnectionString);
            connection.Open();
            using SqlCommand command = new SqlCommand(sql, connection);
            command.Parameters.AddWithValue("@id", id);
            return Convert.ToInt32(command.ExecuteScalar());
        }
    }
}
