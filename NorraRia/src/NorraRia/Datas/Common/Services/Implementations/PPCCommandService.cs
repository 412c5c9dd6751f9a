using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// A PPC's command goes to the pending command of each target session (answered at its next
    /// sendState); the PPC's command session is a row of PPCCommands.
    /// </summary>
    public class PPCCommandService : IPPCCommandService
    {
        private readonly ILogger<PPCCommandService> _logger;
        private readonly ITVTStateManager _stateManager;
        private readonly string _connectionString;

        public PPCCommandService(ILogger<PPCCommandService> logger, ITVTStateManager stateManager, ITVToolsConfiguration configuration)
        {
            _logger = logger;
            _stateManager = stateManager;
            _connectionString = configuration.DeviceConnectionString;
        }

        public Task<bool> SendCommandAsync(int sessionIDPPC, string message, int sessionID)
        {
            if (!_stateManager.GetAllSessions().ContainsKey(sessionID)) return Task.FromResult(false);
            _stateManager.UpdateSessionCommand(sessionID, message);
            return Task.FromResult(true);
        }

        public async Task<int> StartCommandSessionAsync(int sessionPPC, int[] sessionIDs, string message)
        {
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand delete = new SqlCommand("DELETE FROM PPCCommands WHERE PPCID = @id", connection);
            delete.Parameters.AddWithValue("@id", sessionPPC);
            await delete.ExecuteNonQueryAsync();
            using SqlCommand insert = new SqlCommand("INSERT INTO PPCCommands (PPCID, EndFlag, CreatedTime) VALUES (@id, 0, @now)", connection);
            insert.Parameters.AddWithValue("@id", sessionPPC);
            insert.Parameters.AddWithValue("@now", DateTime.Now);
            await insert.ExecuteNonQueryAsync();
            int count = 0;
            foreach (int sessionID in sessionIDs)
            {
                if (await SendCommandAsync(sessionPPC, message, sessionID)) count++;
            }
            return count;
        }
    }
}
