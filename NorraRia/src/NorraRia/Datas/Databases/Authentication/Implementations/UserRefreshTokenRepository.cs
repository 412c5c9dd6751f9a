/*
 * Stores and queries refresh token rows in a SQL Server RefreshTokens table through ADO.NET. Each
 * public method opens its own connection, runs one parameterized statement and disposes everything
 * before it returns, so no connection or state is shared between calls apart from the connection
 * string and logger. Reads go through MapReaderToToken, which turns a data row into a
 * UserRefreshToken. Every public method catches all exceptions, logs them and returns a neutral
 * value (false, null, 0 or an empty list) instead of throwing, so callers cannot tell a database
 * failure from a missing or unchanged row.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Authentication.Interfaces;
using NorraRia.Models.Authentication;

namespace NorraRia.Datas.Databases.Authentication.Implementations
{
    /// <summary>
    /// Has no per-call state, so one instance can serve concurrent calls, as each call builds its
    /// own connection and command.
    /// </summary>
    public class UserRefreshTokenRepository : IUserRefreshTokenRepository
    {
        private readonly string _connectionString;
        private readonly ILogger<UserRefreshTokenRepository> _logger;

        public UserRefreshTokenRepository(
            ITVToolsConfiguration tvToolsConfiguration,
            ILogger<UserRefreshTokenRepository> logger)
        {
            // A null connection string fails here, at construction, rather than on the first
            // query; the reported parameter name is "ConnectionString".
            _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(tvToolsConfiguration.ConnectionString));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<bool> CreateAsync(UserRefreshToken token)
        {
            try
            {
                // The using declaration disposes the connection when the method's scope ends, on
                // success or exception, so it goes back to the pool either way.
                using var connection = new SqlConnection(_connectionString);
                await connection.OpenAsync();

                var query = @"
                INSERT INTO RefreshTokens (token, user_id, username, issued_at, expires_at, is_revoked, is_trustedDevice, device_info, ip_address, jwt_id, logasEmail)
                VALUES (@token, @user_id, @username, @issued_at, @expires_at, @is_revoked, @is_trustedDevice, @device_info, @ip_address, @jwt_id, @logasEmail)";

                using var cmd = new SqlCommand(query, connection);
                // The parameter sizes match the column widths the statement expects; the model's
                // UserEmail is written to the username column.
                cmd.Parameters.Add("@token", SqlDbType.NVarChar, 255).Value = token.Token;
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = token.UserId;
                cmd.Parameters.Add("@username", SqlDbType.NVarChar, 255).Value = token.UserEmail;
                // SqlDbType.DateTime holds about 3 ms precision, so the stored times can differ
                // slightly from the DateTime values passed in.
                cmd.Parameters.Add("@issued_at", SqlDbType.DateTime).Value = token.IssuedAt;
                cmd.Parameters.Add("@expires_at", SqlDbType.DateTime).Value = token.ExpiresAt;
                cmd.Parameters.Add("@is_revoked", SqlDbType.Bit).Value = token.IsRevoked;
                cmd.Parameters.Add("@is_trustedDevice", SqlDbType.Bit).Value = token.IsTrustedDevice;
                // Optional fields are turned into DBNull.Value because a parameter whose Value is
                // null counts as not supplied, and the INSERT would fail instead of storing SQL
                // NULL.
                cmd.Parameters.Add("@device_info", SqlDbType.NVarChar, 1000).Value = (object?)token.DeviceInfo ?? DBNull.Value;
                cmd.Parameters.Add("@ip_address", SqlDbType.NVarChar, 50).Value = (object?)token.IpAddress ?? DBNull.Value;
                cmd.Parameters.Add("@jwt_id", SqlDbType.NVarChar, 255).Value = token.JwtId;
                cmd.Parameters.Add("@logasEmail", SqlDbType.NVarChar, 255).Value = (object?)token.LogasEmail ?? DBNull.Value;

                var result = await cmd.ExecuteNonQueryAsync();

                _logger.LogInformation("[UserRefreshTokenRepository] Created refresh token for user {UserId} ({UserEmail})",
                    token.UserId, token.UserEmail);

                // ExecuteNonQueryAsync returns the number of rows inserted, which is 1 for a
                // single-row INSERT, so this is true on success.
                return result > 0;
            }
            catch (Exception ex)
            {
                // A failed insert, such as a constraint violation or a value too long for its
                // column, is logged and reported as false.
                _logger.LogError(ex, "[UserRefreshTokenRepository] Error creating refresh token for user {UserId}", token.UserId);
                return false;
            }
        }

        /// <summary>
        /// Returns null both when no row matches and when the query throws. If several rows share
        /// the token, the first row the server returns is used.
        /// </summary>
        public async Task<UserRefreshToken?> GetByTokenAsync(string token)
        {
            try
            {
                using var connection = new SqlConnection(_connectionString);
                await connection.OpenAsync();

                var query = @"
                SELECT id, token, user_id, username, issued_at, expires_at, is_revoked, device_info, ip_address, jwt_id, is_trustedDevice, logasEmail
                FROM RefreshTokens
                WHERE token = @token";

                using var cmd = new SqlCommand(query, connection);
                cmd.Parameters.Add("@token", SqlDbType.NVarChar, 255).Value = token;

                using var reader = await cmd.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    // Only the first row is read; any further rows are ignored when the reader is
                    // disposed.
                    return MapReaderToToken(reader);
                }

                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[UserRefreshTokenRepository] Error getting token");
                return null;
            }
        }

        /// <summary>
        /// Works like GetByTokenAsync but matches on jwt_id, so a token can be found from the id of
        /// the JWT it was issued with.
        /// </summary>
        public async Task<UserRefreshToken?> GetByJwtIdAsync(string jwtId)
        {
            try
            {
                using var connection = new SqlConnection(_connectionString);
                await connection.OpenAsync();

                var query = @"
                SELECT id, token, user_id, username, issued_at, expires_at, is_revoked, device_info, ip_address, jwt_id, is_trustedDevice, logasEmail
                FROM RefreshTokens
                WHERE jwt_id = @jwt_id";

                using var cmd = new SqlCommand(query, connection);
                cmd.Parameters.Add("@jwt_id", SqlDbType.NVarChar, 255).Value = jwtId;

                using var reader = await cmd.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    return MapReaderToToken(reader);
                }

                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[UserRefreshTokenRepository] Error getting token by JwtId");
                return null;
            }
        }

        public async Task<bool> RevokeAsync(string token)
        {
            try
            {
                using var connection = new SqlConnection(_connectionString);
                await connection.OpenAsync();

                // The WHERE clause does not filter on is_revoked, so revoking a token that is
                // already revoked still matches its row and returns true. Only an unknown token or
                // an error gives false.
                var query = "UPDATE RefreshTokens SET is_revoked = 1 WHERE token = @token";

                using var cmd = new SqlCommand(query, connection);
                cmd.Parameters.Add("@token", SqlDbType.NVarChar, 255).Value = token;

                var result = await cmd.ExecuteNonQueryAsync();

                if (result > 0)
                {
                    _logger.LogInformation("[UserRefreshTokenRepository] Revoked refresh token");
                }

                return result > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[UserRefreshTokenRepository] Error revoking token");
                return false;
            }
        }

        public async Task<int> RevokeAllForUserAsync(int userId)
        {
            try
            {
                using var connection = new SqlConnection(_connectionString);
                await connection.OpenAsync();

                // The is_revoked = 0 filter makes the count mean newly revoked tokens. For
                // example, a user with three tokens, one of them already revoked, gives 2.
                var query = "UPDATE RefreshTokens SET is_revoked = 1 WHERE user_id = @user_id AND is_revoked = 0";

                using var cmd = new SqlCommand(query, connection);
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = userId;

                var result = await cmd.ExecuteNonQueryAsync();

                _logger.LogInformation("[UserRefreshTokenRepository] Revoked {Count} refresh tokens for user {UserId}", result, userId);

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[UserRefreshTokenRepository] Error revoking all tokens for user {UserId}", userId);
                // Returns 0 on error, the same value as a user with nothing left to revoke.
                return 0;
            }
        }

        /// <summary>
        /// Returns the user's tokens that are neither revoked nor expired, newest first. If an
        /// exception occurs partway through reading, the rows already added are still returned.
        /// </summary>
        public async Task<List<UserRefreshToken>> GetActiveTokensForUserAsync(int userId)
        {
            var tokens = new List<UserRefreshToken>();

            try
            {
                using var connection = new SqlConnection(_connectionString);
                await connection.OpenAsync();

                var query = @"
                SELECT id, token, user_id, username, issued_at, expires_at, is_revoked, device_info, ip_address, jwt_id, is_trustedDevice, logasEmail
                FROM RefreshTokens
                WHERE user_id = @user_id AND is_revoked = 0 AND expires_at > @Now
                ORDER BY issued_at DESC";

                using var cmd = new SqlCommand(query, connection);
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = userId;
                // expires_at is compared against UTC now, so the filter is correct only if expiry
                // times are written in UTC.
                cmd.Parameters.Add("@Now", SqlDbType.DateTime).Value = DateTime.UtcNow;

                using var reader = await cmd.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    tokens.Add(MapReaderToToken(reader));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[UserRefreshTokenRepository] Error getting active tokens for user {UserId}", userId);
            }

            return tokens;
        }

        public async Task<int> DeleteExpiredAsync()
        {
            try
            {
                using var connection = new SqlConnection(_connectionString);
                await connection.OpenAsync();

                // Rows are removed by expiry date alone, so a token that is revoked but not yet
                // expired stays in the table until the cutoff passes it.
                var query = "DELETE FROM RefreshTokens WHERE expires_at < @CutoffDate";

                using var cmd = new SqlCommand(query, connection);
                // Delete tokens that expired more than 7 days ago
                cmd.Parameters.Add("@CutoffDate", SqlDbType.DateTime).Value = DateTime.UtcNow.AddDays(-7);

                var result = await cmd.ExecuteNonQueryAsync();

                // Logging at information level only when rows were deleted keeps runs that delete
                // nothing out of the log.
                if (result > 0)
                {
                    _logger.LogInformation("[UserRefreshTokenRepository] Deleted {Count} expired refresh tokens", result);
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[UserRefreshTokenRepository] Error deleting expired tokens");
                return 0;
            }
        }

        /// <summary>
        /// Columns are found by name through GetOrdinal, so the SELECT column order can change
        /// freely, but every named column must be present. Columns read without an IsDBNull check
        /// throw if they hold NULL, and the calling method's catch turns that into null or an empty
        /// list. A NULL is_trustedDevice maps to false.
        /// </summary>
        private static UserRefreshToken MapReaderToToken(SqlDataReader reader)
        {
            return new UserRefreshToken
            {
                Id = reader.GetInt32(reader.GetOrdinal("id")),
                Token = reader.GetString(reader.GetOrdinal("token")),
                UserId = reader.GetInt32(reader.GetOrdinal("user_id")),
                UserEmail = reader.GetString(reader.GetOrdinal("username")),
                IssuedAt = reader.GetDateTime(reader.GetOrdinal("issued_at")),
                ExpiresAt = reader.GetDateTime(reader.GetOrdinal("expires_at")),
                IsRevoked = reader.GetBoolean(reader.GetOrdinal("is_revoked")),
                DeviceInfo = reader.IsDBNull(reader.GetOrdinal("device_info")) ? null : reader.GetString(reader.GetOrdinal("device_info")),
                IpAddress = reader.IsDBNull(reader.GetOrdinal("ip_address")) ? null : reader.GetString(reader.GetOrdinal("ip_address")),
                JwtId = reader.GetString(reader.GetOrdinal("jwt_id")),
                IsTrustedDevice = !reader.IsDBNull(reader.GetOrdinal("is_trustedDevice")) && reader.GetBoolean(reader.GetOrdinal("is_trustedDevice")),
                LogasEmail = reader.IsDBNull(reader.GetOrdinal("logasEmail")) ? null : reader.GetString(reader.GetOrdinal("logasEmail")),
            };
        }
    }
}
