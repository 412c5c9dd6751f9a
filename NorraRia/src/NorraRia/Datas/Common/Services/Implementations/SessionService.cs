using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using QuaviZo.sources;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Player sessions: held by the state manager, written to the DeviceStates table of the
    /// devices database.
    /// </summary>
    public class SessionService : ISessionService
    {
        private readonly ILogger<SessionService> _logger;
        private readonly ITVTStateManager _stateManager;
        private readonly string _connectionString;

        public SessionService(ILogger<SessionService> logger, ITVTStateManager stateManager, ITVToolsConfiguration configuration)
        {
            _logger = logger;
            _stateManager = stateManager;
            _connectionString = configuration.DeviceConnectionString;
        }

        public async Task<bool> StartSessionAsync(int sessionID, int deviceType, int companyID, string deviceName = "")
        {
            DateTime now = DateTime.Now;
            Dictionary<int, ClientState> sessions = _stateManager.GetAllSessions();
            // This is the state manager's own dictionary, and it locks on the same object. Every
            // read and write of sessions must hold this lock.
            lock (sessions)
            {
                // Any earlier state for this id is replaced, which drops its level, command,
                // warning and room.
                sessions[sessionID] = new ClientState { id = sessionID, type = deviceType, companyID = companyID, name = deviceName, started = now, lastSaved = now };
            }
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand delete = new SqlCommand("DELETE FROM DeviceStates WHERE DeviceId = @id", connection);
            delete.Parameters.AddWithValue("@id", sessionID);
            await delete.ExecuteNonQueryAsync();
            using SqlCommand insert = new SqlCommand("INSERT INTO DeviceStates (DeviceId, LastUpdateTime, CompanyId, CurrentState, StartTime) VALUES (@id, @now, @company, @state, @now)", connection);
            insert.Parameters.AddWithValue("@id", sessionID);
            insert.Parameters.AddWithValue("@now", now);
            insert.Parameters.AddWithValue("@company", companyID);
            insert.Parameters.AddWithValue("@state", "");
            // True only when one row was inserted. The in-memory session already exists whatever
            // the database does.
            return await insert.ExecuteNonQueryAsync() == 1;
        }

        public async Task<bool> StopSessionAsync(int sessionID)
        {
            Dictionary<int, ClientState> sessions = _stateManager.GetAllSessions();
            lock (sessions)
            {
                // The memory entry goes first, even if the delete below fails.
                sessions.Remove(sessionID);
            }
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand delete = new SqlCommand("DELETE FROM DeviceStates WHERE DeviceId = @id", connection);
            delete.Parameters.AddWithValue("@id", sessionID);
            // False when no row existed, even though any in-memory session was removed.
            return await delete.ExecuteNonQueryAsync() > 0;
        }

        public Task<bool> SessionExistsAsync(int sessionID)
        {
            // Existence is checked in memory only, not in DeviceStates.
            return Task.FromResult(GetSession(sessionID) != null);
        }

        public Task<ClientState> GetSessionStateAsync(int sessionID)
        {
            return Task.FromResult(GetSession(sessionID));
        }

        public async Task UpdateSessionStateAsync(int sessionID, string state)
        {
            ClientState cs = GetSession(sessionID);
            // An unknown session is ignored, and no row is written.
            if (cs == null) return;
            cs.state = state;
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand update = new SqlCommand("UPDATE DeviceStates SET CurrentState = @state, LastUpdateTime = @now WHERE DeviceId = @id", connection);
            // A null state is written as "" to the row but stays null in memory.
            update.Parameters.AddWithValue("@state", state ?? "");
            update.Parameters.AddWithValue("@now", DateTime.Now);
            update.Parameters.AddWithValue("@id", sessionID);
            await update.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Level, warning status and room live in memory only. They are never written to
        /// DeviceStates.
        /// </summary>
        public Task UpdateSessionLevelAsync(int sessionID, int level)
        {
            ClientState cs = GetSession(sessionID);
            if (cs != null) cs.level = level;
            return Task.CompletedTask;
        }

        public Task UpdateSessionNotificationStatusAsync(int sessionID, int averti)
        {
            ClientState cs = GetSession(sessionID);
            if (cs != null) cs.averti = averti;
            return Task.CompletedTask;
        }

        public Task UpdateSessionRoomIdAsync(int sessionID, int roomID)
        {
            ClientState cs = GetSession(sessionID);
            if (cs != null) cs.roomID = roomID;
            return Task.CompletedTask;
        }

        public async Task UpdateLastActivityDateAsync(int sessionID)
        {
            ClientState cs = GetSession(sessionID);
            if (cs == null) return;
            cs.lastSaved = DateTime.Now;
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand update = new SqlCommand("UPDATE DeviceStates SET LastUpdateTime = @now WHERE DeviceId = @id", connection);
            // The same timestamp is kept in memory and in the row.
            update.Parameters.AddWithValue("@now", cs.lastSaved);
            update.Parameters.AddWithValue("@id", sessionID);
            await update.ExecuteNonQueryAsync();
        }

        public Task<string> GetSessionCommandAsync(int sessionID)
        {
            // This returns null both for an unknown session and for no pending command.
            return Task.FromResult(GetSession(sessionID)?.command);
        }

        public Task ClearSessionCommandAsync(int sessionID)
        {
            ClientState cs = GetSession(sessionID);
            if (cs != null) cs.command = null;
            return Task.CompletedTask;
        }

        private ClientState GetSession(int sessionID)
        {
            Dictionary<int, ClientState> sessions = _stateManager.GetAllSessions();
            lock (sessions)
            {
                // The live object is returned, so changes made to it by callers go straight into
                // the shared state.
                return sessions.TryGetValue(sessionID, out ClientState cs) ? cs : null;
            }
        }
    }
}
