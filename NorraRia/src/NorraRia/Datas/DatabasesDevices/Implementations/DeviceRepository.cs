/*
 * Reads and writes players of the Computers table, and their play statistics in statsDiffs,
 * through plain ADO.NET commands. Each method opens its own SqlConnection and runs one
 * parameterised command. The connection, command and reader are disposed when the method returns,
 * so calls share nothing but the connection string read once from configuration.
 * StatisticsRepository splits the players' statistics string into single-row inserts. It reads
 * rows back filtered on one column and an optional date range.
 */
using Microsoft.Data.SqlClient;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.DatabasesDevices.Interfaces;
using NorraRia.Models.Devices;

namespace NorraRia.Datas.DatabasesDevices.Implementations
{
    /// <summary>
    /// Players of the Computers table, by their compteurEVW (the id they open their session with).
    /// </summary>
    public class DeviceRepository : IDeviceRepository
    {
        /// <summary>
        /// Set once from ITVToolsConfiguration.ConnectionString, and every query of
        /// DeviceRepository uses it.
        /// </summary>
        private readonly string _connectionString;

        public DeviceRepository(ITVToolsConfiguration configuration)
        {
            _connectionString = configuration.ConnectionString;
        }

        public async Task<Device> GetByIdAsync(int id)
        {
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand("SELECT compteurEVW, PCName, Level, CustomField6, ScheduleLevelFullPath FROM Computers WHERE compteurEVW = @id", connection);
            command.Parameters.AddWithValue("@id", id);
            using SqlDataReader reader = await command.ExecuteReaderAsync();
            // When no row has that compteurEVW, the method returns null rather than throwing.
            if (!await reader.ReadAsync()) return null;
            // The ordinals 0 to 4 follow the SELECT's column order, so adding or moving a column
            // there means renumbering here. A NULL name becomes "", a NULL Level becomes 0, and
            // the two text columns stay null.
            return new Device
            {
                Id = reader.GetInt32(0),
                Name = reader.IsDBNull(1) ? "" : reader.GetString(1),
                Level = reader.IsDBNull(2) ? 0 : reader.GetInt32(2),
                CustomField6 = reader.IsDBNull(3) ? null : reader.GetString(3),
                ScheduleLevel = reader.IsDBNull(4) ? null : reader.GetString(4)
            };
        }

        public async Task<bool> UpdateAsync(Device device)
        {
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand("UPDATE Computers SET PCName = @name, Level = @level, CustomField6 = @cf6 WHERE compteurEVW = @id", connection);
            // Only PCName, Level and CustomField6 are written, and ScheduleLevel is left as it is.
            // A null Name is stored as an empty string and a null CustomField6 as SQL NULL.
            command.Parameters.AddWithValue("@name", device.Name ?? "");
            command.Parameters.AddWithValue("@level", device.Level);
            command.Parameters.AddWithValue("@cf6", (object)device.CustomField6 ?? DBNull.Value);
            command.Parameters.AddWithValue("@id", device.Id);
            // True when the WHERE matched at least one row, so an unknown Id gives false without
            // an error.
            return await command.ExecuteNonQueryAsync() > 0;
        }
    }

    /// <summary>
    /// Play statistics sent by the players (sendState3 s2), one statsDiffs row per media played.
    /// </summary>
    public class StatisticsRepository : IStatisticsRepository, IStatsMdbRepository
    {
        private readonly string _connectionString;

        public StatisticsRepository(ITVToolsConfiguration configuration)
        {
            // Uses DeviceConnectionString, not the ConnectionString that DeviceRepository uses, so
            // statsDiffs is reached through that separate connection.
            _connectionString = configuration.DeviceConnectionString;
        }

        public async Task<bool> SaveStatisticsAsync(string statistics, int deviceId)
        {
            // records "mediaId,date" separated by '¤' (as StatisticsService reads them)
            bool ok = true;
            // A null string is treated as empty and returns true with nothing inserted. Empty
            // segments between separators are dropped.
            foreach (string record in (statistics ?? "").Split('¤', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = record.Split(',');
                // A record is skipped and the batch is marked failed when it has no comma, a
                // non-numeric media id or an unparsable date; later records are still inserted.
                // With three records where only the second is bad, two rows are written and false
                // is returned.
                if (parts.Length < 2 || !int.TryParse(parts[0], out int mediaId) || !DateTime.TryParse(parts[1], out DateTime date))
                {
                    ok = false;
                    continue;
                }
                // Each record is inserted through its own connection with type 0, and &= keeps ok
                // false once any insert fails.
                ok &= await InsertStatsDiffsAsync(deviceId, mediaId, 0, date);
            }
            return ok;
        }

        public Task<List<StatisticsEntry>> GetDeviceStatisticsAsync(int deviceId, DateTime? startDate, DateTime? endDate)
        {
            // Both public readers go through ReadAsync and differ only in the column they filter
            // on.
            return ReadAsync("diffId", deviceId, startDate, endDate);
        }

        public Task<List<StatisticsEntry>> GetMediaStatisticsAsync(int mediaId, DateTime? startDate, DateTime? endDate)
        {
            return ReadAsync("mdbId", mediaId, startDate, endDate);
        }

        public async Task<bool> InsertStatsDiffsAsync(int deviceId, int mediaId, int type, DateTime date)
        {
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand("INSERT INTO statsDiffs (diffId, mdbId, mdbType, lastModified) VALUES (@diffId, @mdbId, @mdbType, @date)", connection);
            command.Parameters.AddWithValue("@diffId", deviceId);
            command.Parameters.AddWithValue("@mdbId", mediaId);
            command.Parameters.AddWithValue("@mdbType", type);
            command.Parameters.AddWithValue("@date", date);
            // True only when exactly one row was inserted.
            return await command.ExecuteNonQueryAsync() == 1;
        }

        public async Task<bool> CleanupOldStatsDiffsAsync(int daysToKeep = 94)
        {
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand("DELETE FROM statsDiffs WHERE lastModified < @limit", connection);
            // The cutoff uses local time. With the default of 94, rows whose lastModified is older
            // than 94 days before now are deleted.
            command.Parameters.AddWithValue("@limit", DateTime.Now.AddDays(-daysToKeep));
            await command.ExecuteNonQueryAsync();
            // Returns true whenever the delete completes without throwing, however many rows it
            // removed.
            return true;
        }

        private async Task<List<StatisticsEntry>> ReadAsync(string column, int id, DateTime? startDate, DateTime? endDate)
        {
            List<StatisticsEntry> list = new List<StatisticsEntry>();
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand("SELECT diffId, mdbId, mdbType, lastModified FROM statsDiffs WHERE " + column + " = @id AND lastModified >= @start AND lastModified <= @end", connection);
            // The column is only ever "diffId" or "mdbId", from the two callers above, which is
            // why it is concatenated into the SQL while the values are parameters.
            command.Parameters.AddWithValue("@id", id);
            // A missing start falls back to the year-1900 floor and a missing end to
            // DateTime.MaxValue, so that side is left open. Both bounds are inclusive.
            command.Parameters.AddWithValue("@start", startDate ?? new DateTime(1900, 1, 1));
            command.Parameters.AddWithValue("@end", endDate ?? DateTime.MaxValue);
            using SqlDataReader reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // These ordinals follow the SELECT's column order.
                list.Add(new StatisticsEntry { DeviceId = reader.GetInt32(0), MediaId = reader.GetInt32(1), Type = reader.GetInt32(2), Date = reader.GetDateTime(3) });
            }
            return list;
        }
    }
}
