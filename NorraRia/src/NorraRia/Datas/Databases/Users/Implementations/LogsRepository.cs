/*
 * Reads, inserts and deletes rows of the logs table in SQL Server, and also purges old rows from
 * several other tables. Every public method opens its own connection, runs parameterised SQL, logs
 * the outcome and catches every exception. On failure the caller gets an empty list, 0 or false
 * instead of an exception. GetLogsAsync builds its query text through BuildLogsQuery, which passes
 * any caller-supplied ID list through SanitizeIdList before splicing it into SQL. CleanupLogsAsync
 * runs its deletes one after another on a single connection through ExecuteCleanupQueryAsync.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using QuaviZo.sources;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Users.Interfaces;

namespace NorraRia.Datas.Databases.Users.Implementations
{
    public class LogsRepository : ILogsRepository
    {
        /// <summary>
        /// Used by every method that writes or deletes; reads use _connectionStringRead, which the
        /// constructor sets to this same string.
        /// </summary>
        private readonly string _connectionString;
        private readonly string _connectionStringRead;
        private readonly ILogger<LogsRepository> _logger;

        public LogsRepository(
            ITVToolsConfiguration tvToolsConfiguration,
            ILogger<LogsRepository> logger)
        {
            // A null connection string fails here at construction rather than on the first query.
            _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(tvToolsConfiguration.ConnectionString));
            _connectionStringRead = _connectionString;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }


        /// <summary>
        /// The mode selects the query shape; see BuildLogsQuery for the meaning of each mode.
        /// startDate is bound for modes 3, 4, 5, 10, 11 and 12, endDate only for modes 4 and 5, and
        /// idList only matters for modes 4, 5 and 6. The method returns whatever rows were read
        /// before any error, so an error usually yields an empty list.
        /// </summary>
        public async Task<List<QuaviZo.sources.logs>> GetLogsAsync(int id, int type, int mode, DateTime startDate, DateTime endDate, string idList)
        {
            var logsList = new List<QuaviZo.sources.logs>();

            using var connection = new SqlConnection(_connectionStringRead);
            try
            {
                await connection.OpenAsync();

                var query = BuildLogsQuery(mode, id, type, idList);
                using var command = new SqlCommand(query, connection);

                // @id and @type are bound for every mode, including modes whose query does not
                // reference them.
                command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                command.Parameters.Add("@type", SqlDbType.Int).Value = type;

                // Add parameters based on mode
                if (mode == 3 || mode == 10 || mode == 11 || mode == 12 || mode == 4 || mode == 5)
                {
                    // These date modes are exactly the ones whose query text contains @maDate, so
                    // a query never references a parameter that was left unbound.
                    command.Parameters.Add("@maDate", SqlDbType.DateTime).Value = startDate;
                }

                if (mode == 4 || mode == 5)
                {
                    command.Parameters.Add("@maDateEnd", SqlDbType.DateTime).Value = endDate;
                }

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    // The rows come from SELECT *, so columns are read by ordinal. The mapping
                    // below relies on the logs table's column order being id, type, idElt, idUser,
                    // dt, Param1, Param2.
                    var log = new QuaviZo.sources.logs();

                    // Handle different column structures
                    if (mode == 3 || mode == 5)
                    {
                        // Distinct user IDs only
                        if (!reader.IsDBNull(0))
                        {
                            // Modes 3 and 5 return a single DISTINCT idUser column, so each result
                            // object carries only idUser and leaves its other fields at their
                            // defaults.
                            log.idUser = reader.GetInt32(0);
                        }
                    }
                    else
                    {
                        // Full log records
                        if (!reader.IsDBNull(0)) log.id = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) log.type = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) log.idElt = reader.GetInt32(2);
                        if (!reader.IsDBNull(3)) log.idUser = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) log.dt = reader.GetDateTime(4);
                        if (!reader.IsDBNull(5)) log.Param1 = reader.GetString(5);
                        if (!reader.IsDBNull(6)) log.Param2 = reader.GetString(6);
                    }
                    logsList.Add(log);
                }
            }
            catch (Exception exp)
            {
                // The exception is logged and swallowed, so callers cannot tell a failure from a
                // query that matched nothing.
                _logger.LogError(exp, "Error retrieving logs with mode {Mode}, ID {Id}, type {Type}: {Message}",
                    mode, id, type, exp.Message);
            }

            return logsList;
        }

        private string BuildLogsQuery(int mode, int id, int type, string idList)
        {
            // The ID list is the only value spliced into SQL text rather than bound, so it is
            // reduced to plain integers before modes 4, 5 and 6 embed it in the IN clause.
            idList = SanitizeIdList(idList);

            switch (mode)
            {
                case 0: // Query by user ID
                    return "SELECT * FROM logs WHERE logs.idUser=@id ORDER BY logs.dt DESC;";
                case 1: // Query by ID and type
                    return "SELECT * FROM logs WHERE (((logs.id)=@id) AND ((logs.type)=@type));";
                case 2: // All logs with a user
                    return "SELECT * FROM logs WHERE (logs.idUser<>0);";
                case 3: // Recent users after date
                    // Returns one column per distinct user with any log at or after @maDate, not
                    // full log rows.
                    return "SELECT DISTINCT idUser FROM logs WHERE logs.dt>=@maDate;";
                case 4: // Logs for users in list between dates
                    // BETWEEN is inclusive at both ends, so rows stamped exactly at @maDate or
                    // @maDateEnd are included.
                    return $"SELECT * FROM logs WHERE (logs.dt BETWEEN @maDate AND @maDateEnd) AND (logs.idUser IN ({idList}));";
                case 5: // Distinct users in list between dates
                    return $"SELECT DISTINCT idUser FROM logs WHERE (logs.dt BETWEEN @maDate AND @maDateEnd) AND (logs.idUser IN ({idList}));";
                case 6: // Logs for users in list
                    return $"SELECT * FROM logs WHERE logs.idUser IN ({idList});";
                case 10: // user & after date
                    return "SELECT * FROM logs WHERE (((logs.idUser)=@id) AND ((logs.dt)>=@maDate));";
                case 11: // id & after date & type
                    return "SELECT * FROM logs WHERE (((logs.id)=@id) AND ((logs.dt)>=@maDate) AND ((logs.type)=@type));";
                case 12: // All users after date
                    return "SELECT * FROM logs WHERE (logs.idUser<>0 AND ((logs.dt)>=@maDate));";
                // Unknown modes, including 7 to 9, fall back to the mode 0 query for the user's
                // logs, newest first.
                default:
                    return "SELECT * FROM logs WHERE logs.idUser=@id ORDER BY logs.dt DESC;";
            }
        }

        /// <summary>
        /// Splits on commas, trims each part and keeps only parts that parse as invariant-culture
        /// integers, re-serialised in canonical form. For example, " 3, x,07,-2" becomes "3,7,-2".
        /// Null or empty input returns an empty string.
        /// </summary>
        private static string SanitizeIdList(string idList)
        {
            if (string.IsNullOrEmpty(idList))
            {
                return string.Empty;
            }

            var ids = new List<string>();
            foreach (var part in idList.Split(','))
            {
                if (int.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
                {
                    ids.Add(value.ToString(CultureInfo.InvariantCulture));
                }
            }
            return string.Join(",", ids);
        }


        /// <summary>
        /// Returns the new row's identity, or 0 when nothing was inserted or the insert failed.
        /// </summary>
        public async Task<int> InsertLogAsync(QuaviZo.sources.logs log)
        {
            if (log == null)
            {
                return 0;
            }

            // Skip logging if the user is logging their own actions
            if (log.idElt == log.idUser)
            {
                return 0;
            }

            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                // The id column is omitted because it comes from the table's identity.
                var query = "INSERT INTO logs([type],[idElt],[idUser],[dt],[Param1],[Param2]) " +
                           "VALUES (@type, @idElt, @idUser, @dt, @Param1, @Param2)";
                
                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@type", SqlDbType.Int).Value = log.type;
                command.Parameters.Add("@idElt", SqlDbType.Int).Value = log.idElt;
                command.Parameters.Add("@idUser", SqlDbType.Int).Value = log.idUser;
                // The timestamp is taken from this process's local clock at insert time, and any
                // dt already set on the log is ignored.
                command.Parameters.Add("@dt", SqlDbType.DateTime).Value = DateTime.Now;
                // Null Param1 and Param2 are stored as empty strings, not as database NULLs.
                command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = log.Param1 ?? string.Empty;
                command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = log.Param2 ?? string.Empty;
                
                await command.ExecuteNonQueryAsync();
                
                // Get the inserted ID
                command.CommandText = "SELECT @@Identity";
                var insertId = Convert.ToInt32(await command.ExecuteScalarAsync());
                
                _logger.LogInformation("Log entry inserted with ID {LogId}, type {LogType}, user {UserId}", insertId, log.type, log.idUser);
                return insertId;
            }
            catch (Exception exp)
            {
                _logger.LogError(exp, "Error inserting log entry for user {UserId}: {Message}", log.idUser, exp.Message);
                return 0;
            }
        }

        /// <summary>
        /// Mode 0 deletes by user ID, mode 1 by log id and type, and mode 2 empties the whole logs
        /// table without any filter. Returns true if the statement ran and false if it threw,
        /// whatever the number of rows removed.
        /// </summary>
        public async Task<bool> DeleteLogsAsync(int id, int type, int mode)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                string query;
                switch (mode)
                {
                    case 0: // Delete by userid
                        query = "DELETE FROM logs WHERE (((logs.idUser)=@id));";
                        break;
                    case 1: // Delete by ID and type
                        query = "DELETE FROM logs WHERE (((logs.id)=@id) AND ((logs.type)=@type));";
                        break;
                    case 2: // Delete all
                        query = "DELETE FROM logs;";
                        break;
                    default:
                        query = "DELETE FROM logs WHERE (((logs.idUser)=@id));";
                        break;
                }

                using var command = new SqlCommand(query, connection);
                
                // Add parameters based on mode
                if (mode == 0 || mode == 1)
                {
                    command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                }

                if (mode == 1)
                {
                    command.Parameters.Add("@type", SqlDbType.Int).Value = type;
                }
                
                await command.ExecuteNonQueryAsync();

                _logger.LogInformation("logs deleted with mode {Mode}, ID {Id}, type {Type}", mode, id, type);
                return true;
            }
            catch (Exception exp)
            {
                _logger.LogError(exp, "Error deleting logs with mode {Mode}, ID {Id}, type {Type}: {Message}", 
                    mode, id, type, exp.Message);
                return false;
            }
        }

        /// <summary>
        /// This has the same effect as DeleteLogsAsync mode 0, but uses its own parameter name.
        /// </summary>
        public async Task<bool> DeleteAllUserLogsAsync(int userId)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                var query = "DELETE FROM logs WHERE ((logs.idUser)=@userId);";
                
                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@userId", SqlDbType.Int).Value = userId;
                
                await command.ExecuteNonQueryAsync();

                _logger.LogInformation("All logs deleted for user {UserId}", userId);
                return true;
            }
            catch (Exception exp)
            {
                _logger.LogError(exp, "Error deleting all logs for user {UserId}: {Message}", userId, exp.Message);
                return false;
            }
        }

        /// <summary>
        /// Cutoffs are taken from DateTime.Now. Logs are kept 90 days, ComputersStates and
        /// ComputersProblems 60, logsStats 365 and Journal 60. The deletes run in order, so an
        /// exception stops the remaining tables from being cleaned, while deletes already executed
        /// stay done. The method then returns false.
        /// </summary>
        public async Task<bool> CleanupLogsAsync()
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                // Delete old logs (older than 90 days)
                var logsDate = DateTime.Now.AddDays(-90);
                await ExecuteCleanupQueryAsync(connection, "DELETE FROM logs WHERE (logs.dt<=@date);", logsDate, "logs", 5);

                // Delete old computer states (older than 60 days)
                var computersDate = DateTime.Now.AddDays(-60);
                // Both computer tables share one cutoff computed once, so they are pruned against
                // the same instant.
                await ExecuteCleanupQueryAsync(connection, "DELETE FROM ComputersStates WHERE (ComputersStates.stateDate<=@date);", computersDate, "ComputersStates", 5);
                await ExecuteCleanupQueryAsync(connection, "DELETE FROM ComputersProblems WHERE (ComputersProblems.stateDate<=@date);", computersDate, "ComputersProblems", 5);

                // Delete old logs stats (older than 365 days)
                var logsStatsDate = DateTime.Now.AddDays(-365);
                await ExecuteCleanupQueryAsync(connection, "DELETE FROM logsStats WHERE (logsStats.dt<=@date);", logsStatsDate, "logsStats", 5);

                // Delete old journal entries (older than 60 days)
                var journalDate = DateTime.Now.AddDays(-60);
                await ExecuteCleanupQueryAsync(connection, "DELETE FROM Journal WHERE (Journal.connexionDate<=@date);", journalDate, "Journal", 10);

                _logger.LogInformation("logs cleanup completed successfully");
                return true;
            }
            catch (Exception exp)
            {
                _logger.LogError(exp, "Error during logs cleanup: {Message}", exp.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs one date-bounded DELETE on a connection the caller has already opened and still
        /// owns. Exceptions propagate to CleanupLogsAsync.
        /// </summary>
        private async Task ExecuteCleanupQueryAsync(SqlConnection connection, string query, DateTime date, string tableName, int timeoutMinutes)
        {
            using var command = new SqlCommand(query, connection);
            // CommandTimeout is in seconds, so 5 minutes becomes 300 and the Journal's 10 minutes
            // becomes 600.
            command.CommandTimeout = timeoutMinutes * 60; // Convert to seconds
            command.Parameters.Add("@date", SqlDbType.DateTime).Value = date;
            
            await command.ExecuteNonQueryAsync();
            _logger.LogInformation("Cleaned up old records from {TableName} before {Date}", tableName, date);
        }
    }
}
