/*
 * Keeps serialized per-user session data in the UserSessionCache SQL Server table, keyed by a GUID
 * string and stamped with a UTC expiry time. Entries are written or refreshed, read back only
 * while unexpired with the access time recorded, and removed singly or in bulk once expired. Each
 * method opens its own connection inside its try block, so even a failed open is logged and turned
 * into false or null instead of an exception. Stored and compared times all come from
 * DateTime.UtcNow, so expiry checks stay in one time base.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System;
using System.Data;
using System.Threading.Tasks;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Users.Interfaces;

namespace NorraRia.Datas.Databases.Users.Implementations
{
    /// <summary>
    /// Repository implementation for user session cache using SQL Server
    /// </summary>
    public class UserSessionCacheRepository : IUserSessionCacheRepository
    {
        private readonly string _connectionString;
        private readonly ILogger<UserSessionCacheRepository> _logger;

        public UserSessionCacheRepository(
            ITVToolsConfiguration tvToolsConfiguration,
            ILogger<UserSessionCacheRepository> logger)
        {
            _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(tvToolsConfiguration.ConnectionString));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Store session data in the database
        /// </summary>
        public async Task<bool> StoreSessionDataAsync(string guid, string userEmail, int userId, string serializedData, TimeSpan cacheExpiration)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                // Check if entry already exists
                using var checkCommand = new SqlCommand(
                    "SELECT COUNT(*) FROM UserSessionCache WHERE GuidId = @GuidId", 
                    connection);
                checkCommand.Parameters.Add("@GuidId", SqlDbType.NVarChar, 50).Value = guid;
                
                int exists = Convert.ToInt32(await checkCommand.ExecuteScalarAsync());

                SqlCommand command;
                // An existing entry keeps the UserEmail and UserId it was created with; only its
                // data, access time and expiry are replaced.
                if (exists > 0)
                {
                    // Update existing entry
                    command = new SqlCommand(@"UPDATE UserSessionCache 
                          SET UserData = @UserData, 
                              LastAccess = @LastAccess,
                              ExpiresAt = @ExpiresAt
                          WHERE GuidId = @GuidId", connection);
                }
                else
                {
                    // Insert new entry
                    command = new SqlCommand(@"INSERT INTO UserSessionCache 
                          (GuidId, UserEmail, UserId, UserData, LastAccess, ExpiresAt)
                          VALUES (@GuidId, @UserEmail, @UserId, @UserData, @LastAccess, @ExpiresAt)", connection);
                    // A null email is stored as an empty string. These two parameters are added
                    // only for the INSERT because the UPDATE text does not use them.
                    command.Parameters.Add("@UserEmail", SqlDbType.NVarChar, 255).Value = userEmail ?? string.Empty;
                    command.Parameters.Add("@UserId", SqlDbType.Int).Value = userId;
                }

                // Parameters used by both statements are added after the branch, and this using
                // disposes whichever command was chosen.
                using (command)
                {
                    command.Parameters.Add("@GuidId", SqlDbType.NVarChar, 50).Value = guid;
                    // Size -1 maps to NVARCHAR(MAX), so the serialized data is not cut to a fixed
                    // length.
                    command.Parameters.Add("@UserData", SqlDbType.NVarChar, -1).Value = serializedData;
                    command.Parameters.Add("@LastAccess", SqlDbType.DateTime).Value = DateTime.UtcNow;
                    // Expiry counts from the time of this write. For example, a 30-minute
                    // cacheExpiration stored at time T gives T plus 30 minutes, and each later
                    // store pushes it forward again.
                    command.Parameters.Add("@ExpiresAt", SqlDbType.DateTime).Value = DateTime.UtcNow.Add(cacheExpiration);

                    await command.ExecuteNonQueryAsync();
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error storing session data for GUID {Guid}: {Message}", guid, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Get session data from the database
        /// </summary>
        public async Task<string?> GetSessionDataAsync(string guid)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                // Returns an entry only while its ExpiresAt is still later than now, so an expired
                // row that cleanup has not yet removed reads as absent.
                using var command = new SqlCommand(@"SELECT UserData FROM UserSessionCache 
                      WHERE GuidId = @GuidId AND ExpiresAt > @Now", connection);
                
                command.Parameters.Add("@GuidId", SqlDbType.NVarChar, 50).Value = guid;
                command.Parameters.Add("@Now", SqlDbType.DateTime).Value = DateTime.UtcNow;

                var result = await command.ExecuteScalarAsync();
                // No row (null) and a NULL UserData column (DBNull) both count as a miss, and the
                // access time is then left unchanged.
                if (result == null || result == DBNull.Value)
                {
                    return null;
                }

                // Update last access time
                using var updateCommand = new SqlCommand(
                    "UPDATE UserSessionCache SET LastAccess = @Now WHERE GuidId = @GuidId", 
                    connection);
                updateCommand.Parameters.Add("@GuidId", SqlDbType.NVarChar, 50).Value = guid;
                updateCommand.Parameters.Add("@Now", SqlDbType.DateTime).Value = DateTime.UtcNow;
                // Reading refreshes LastAccess only. ExpiresAt is not extended, so reading an
                // entry does not keep it alive.
                await updateCommand.ExecuteNonQueryAsync();

                return result.ToString();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving session data for GUID {Guid}: {Message}", guid, ex.Message);
                // A database error and a missing or expired entry both return null, so callers
                // cannot tell them apart.
                return null;
            }
        }

        /// <summary>
        /// Delete session data from the database
        /// </summary>
        public async Task<bool> DeleteSessionDataAsync(string guid)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                using var command = new SqlCommand(
                    "DELETE FROM UserSessionCache WHERE GuidId = @GuidId", 
                    connection);
                command.Parameters.Add("@GuidId", SqlDbType.NVarChar, 50).Value = guid;

                int rowsAffected = await command.ExecuteNonQueryAsync();
                // False means either no entry had this GUID or an error was logged.
                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting session data for GUID {Guid}: {Message}", guid, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Cleanup expired entries from the database
        /// </summary>
        public async Task<bool> CleanupExpiredEntriesAsync()
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                // Removes rows whose ExpiresAt is strictly before now. A row expiring exactly at
                // now is already hidden from GetSessionDataAsync but stays until a later cleanup.
                using var command = new SqlCommand(
                    "DELETE FROM UserSessionCache WHERE ExpiresAt < @Now", 
                    connection);
                command.Parameters.Add("@Now", SqlDbType.DateTime).Value = DateTime.UtcNow;

                await command.ExecuteNonQueryAsync();
                // True reports only that the statement ran, whatever number of rows it removed,
                // zero included.
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error cleaning up expired session entries: {Message}", ex.Message);
                return false;
            }
        }
    }
}
