using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Solum.Interfaces;
using NorraRia.Models.Solum;

namespace NorraRia.Datas.Databases.Solum.Implementations
{
    /// <summary>
    /// Implementation of SolumGateway repository using ADO.NET
    /// </summary>
    public class SolumGatewayRepository : ISolumGatewayRepository
    {
        /// <summary>
        /// Connection string for database access
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Logger instance for error reporting and debugging
        /// </summary>
        private readonly ILogger<SolumGatewayRepository> _logger;

        /// <summary>
        /// Initializes a new instance of SolumGatewayRepository
        /// </summary>
        /// <param name="tvToolsConfiguration">Application configuration containing connection string</param>
        /// <param name="logger">Logger instance for error reporting and debugging</param>
        public SolumGatewayRepository(ITVToolsConfiguration tvToolsConfiguration, ILogger<SolumGatewayRepository> logger)
        {
            // A missing connection string fails here, at construction, rather than on the first
            // query.
            _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(tvToolsConfiguration.ConnectionString));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Gets a gateway by its compteur (ID)
        /// </summary>
        /// <param name="compteur">Gateway compteur</param>
        /// <returns>Gateway model or null if not found</returns>
        public async Task<SolumGatewayModel?> GetByIdAsync(int compteur)
        {
            // Each call opens its own pooled connection and disposes it at the end of the method,
            // so no connection state is shared between calls.
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            // SELECT * feeds MapReaderToModel by column name, so extra table columns are ignored,
            // but each column it reads must exist.
            const string sql = "SELECT * FROM SolumGateways WHERE compteur = @Compteur";
            using var command = new SqlCommand(sql, connection);
            command.Parameters.AddWithValue("@Compteur", compteur);

            using var reader = await command.ExecuteReaderAsync();
            // compteur is treated as unique here; if several rows matched, only the first one read
            // would be returned.
            if (await reader.ReadAsync())
            {
                return MapReaderToModel(reader);
            }
            return null;
        }

        /// <summary>
        /// Gets a gateway by its gateway code
        /// </summary>
        /// <param name="gatewayCode">Gateway identifier code</param>
        /// <returns>Gateway model or null if not found</returns>
        public async Task<SolumGatewayModel?> GetByGatewayCodeAsync(string gatewayCode)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            const string sql = "SELECT * FROM SolumGateways WHERE gatewayCode = @GatewayCode";
            using var command = new SqlCommand(sql, connection);
            command.Parameters.AddWithValue("@GatewayCode", gatewayCode);

            using var reader = await command.ExecuteReaderAsync();
            // If more than one row shares a gatewayCode, only the first one is returned, and with
            // no ORDER BY the database picks which one.
            if (await reader.ReadAsync())
            {
                return MapReaderToModel(reader);
            }
            return null;
        }

        /// <summary>
        /// Gets all gateways from the database
        /// </summary>
        /// <returns>List of all gateways</returns>
        public async Task<List<SolumGatewayModel>> GetAllAsync()
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            // Rows are sorted by gatewayCode so the list order stays stable between calls.
            const string sql = "SELECT * FROM SolumGateways ORDER BY gatewayCode";
            using var command = new SqlCommand(sql, connection);

            var gateways = new List<SolumGatewayModel>();
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                gateways.Add(MapReaderToModel(reader));
            }

            return gateways;
        }

        /// <summary>
        /// Gets all gateways for a specific company
        /// </summary>
        /// <param name="companyCompteur">Company identifier</param>
        /// <returns>List of gateways for the specified company</returns>
        public async Task<List<SolumGatewayModel>> GetByCompanyAsync(int companyCompteur)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            const string sql = "SELECT * FROM SolumGateways WHERE companyCompteur = @CompanyCompteur ORDER BY gatewayCode";
            using var command = new SqlCommand(sql, connection);
            command.Parameters.AddWithValue("@CompanyCompteur", companyCompteur);

            var gateways = new List<SolumGatewayModel>();
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                gateways.Add(MapReaderToModel(reader));
            }

            return gateways;
        }

        /// <summary>
        /// Gets online gateways for a specific company
        /// </summary>
        /// <param name="companyCompteur">Company identifier</param>
        /// <returns>List of online gateways for the specified company</returns>
        public async Task<List<SolumGatewayModel>> GetOnlineGatewaysAsync(int companyCompteur)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            // isOnline = 1 leaves out both offline rows and rows where isOnline is NULL.
            const string sql = "SELECT * FROM SolumGateways WHERE companyCompteur = @CompanyCompteur AND isOnline = 1 ORDER BY gatewayCode";
            using var command = new SqlCommand(sql, connection);
            command.Parameters.AddWithValue("@CompanyCompteur", companyCompteur);

            var gateways = new List<SolumGatewayModel>();
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                gateways.Add(MapReaderToModel(reader));
            }

            return gateways;
        }

        /// <summary>
        /// Creates a new gateway in the database
        /// </summary>
        /// <param name="gateway">Gateway model to create</param>
        /// <returns>Generated ID of the created gateway</returns>
        public async Task<int> CreateAsync(SolumGatewayModel gateway)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            // Both statements run as one batch on the same command, which keeps the SELECT in the
            // same scope as the INSERT that SCOPE_IDENTITY() depends on.
            const string sql = @"
                INSERT INTO SolumGateways (
                    gatewayCode, companyCompteur, gatewayName, ipAddress,
                    isOnline, lastSeenAt, lastConnectionDate, createdAt
                ) VALUES (
                    @GatewayCode, @CompanyCompteur, @GatewayName, @IpAddress,
                    @IsOnline, @LastSeenAt, @LastConnectionDate, @CreatedAt
                );
                SELECT CAST(SCOPE_IDENTITY() AS INT);";

            using var command = new SqlCommand(sql, connection);
            command.Parameters.AddWithValue("@GatewayCode", gateway.GatewayCode);
            command.Parameters.AddWithValue("@CompanyCompteur", gateway.CompanyCompteur);
            command.Parameters.AddWithValue("@GatewayName", (object?)gateway.GatewayName ?? DBNull.Value);
            command.Parameters.AddWithValue("@IpAddress", (object?)gateway.IpAddress ?? DBNull.Value);
            command.Parameters.AddWithValue("@IsOnline", gateway.IsOnline);
            command.Parameters.AddWithValue("@LastSeenAt", (object?)gateway.LastSeenAt ?? DBNull.Value);
            command.Parameters.AddWithValue("@LastConnectionDate", (object?)gateway.LastConnectionDate ?? DBNull.Value);
            // A default CreatedAt (DateTime.MinValue) is replaced with the current UTC time, so
            // callers may leave it unset. Any other value is stored as given, with no conversion
            // to UTC.
            command.Parameters.AddWithValue("@CreatedAt", gateway.CreatedAt == default ? DateTime.UtcNow : gateway.CreatedAt);

            var result = await command.ExecuteScalarAsync();
            // SCOPE_IDENTITY() reads the identity made by this batch's INSERT only, so rows
            // inserted by triggers or other sessions do not leak in. If no identity comes back (a
            // null scalar), 0 is returned, so callers should treat 0 as "no id".
            return result != null ? (int)result : 0;
        }

        /// <summary>
        /// Updates an existing gateway in the database
        /// </summary>
        /// <param name="gateway">Gateway model to update</param>
        /// <returns>True if update was successful</returns>
        public async Task<bool> UpdateAsync(SolumGatewayModel gateway)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            // createdAt is left out of the SET list on purpose, so an update never changes the
            // creation time even if the model carries a different value.
            const string sql = @"
                UPDATE SolumGateways SET
                    gatewayCode = @GatewayCode,
                    companyCompteur = @CompanyCompteur,
                    gatewayName = @GatewayName,
                    ipAddress = @IpAddress,
                    isOnline = @IsOnline,
                    lastSeenAt = @LastSeenAt,
                    lastConnectionDate = @LastConnectionDate
                WHERE compteur = @Compteur";

            using var command = new SqlCommand(sql, connection);
            command.Parameters.AddWithValue("@Compteur", gateway.Compteur);
            command.Parameters.AddWithValue("@GatewayCode", gateway.GatewayCode);
            command.Parameters.AddWithValue("@CompanyCompteur", gateway.CompanyCompteur);
            command.Parameters.AddWithValue("@GatewayName", (object?)gateway.GatewayName ?? DBNull.Value);
            command.Parameters.AddWithValue("@IpAddress", (object?)gateway.IpAddress ?? DBNull.Value);
            command.Parameters.AddWithValue("@IsOnline", gateway.IsOnline);
            command.Parameters.AddWithValue("@LastSeenAt", (object?)gateway.LastSeenAt ?? DBNull.Value);
            command.Parameters.AddWithValue("@LastConnectionDate", (object?)gateway.LastConnectionDate ?? DBNull.Value);

            var rowsAffected = await command.ExecuteNonQueryAsync();
            // The result is false when no row has this Compteur. Values that are unchanged still
            // count as affected, so true does not mean anything changed.
            return rowsAffected > 0;
        }

        /// <summary>
        /// Deletes a gateway from the database
        /// </summary>
        /// <param name="compteur">Gateway compteur to delete</param>
        /// <returns>True if deletion was successful</returns>
        public async Task<bool> DeleteAsync(int compteur)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            const string sql = "DELETE FROM SolumGateways WHERE compteur = @Compteur";
            using var command = new SqlCommand(sql, connection);
            command.Parameters.AddWithValue("@Compteur", compteur);

            var rowsAffected = await command.ExecuteNonQueryAsync();
            // The result is false when the id does not exist, so deleting twice returns true and
            // then false.
            return rowsAffected > 0;
        }

        /// <summary>
        /// Checks if a gateway exists with the specified gateway code
        /// </summary>
        /// <param name="gatewayCode">Gateway code to check</param>
        /// <returns>True if gateway exists</returns>
        public async Task<bool> ExistsAsync(string gatewayCode)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            const string sql = "SELECT COUNT(1) FROM SolumGateways WHERE gatewayCode = @GatewayCode";
            using var command = new SqlCommand(sql, connection);
            command.Parameters.AddWithValue("@GatewayCode", gatewayCode);

            // COUNT(1) always returns one int row, even when nothing matches (it returns 0), so
            // the cast and null-forgiving operator hold.
            var count = (int)(await command.ExecuteScalarAsync())!;
            return count > 0;
        }

        /// <summary>
        /// Gets the total count of gateways for a specific company
        /// </summary>
        /// <param name="companyCompteur">Company identifier</param>
        /// <returns>Total count of gateways for the company</returns>
        public async Task<int> CountByCompanyAsync(int companyCompteur)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            const string sql = "SELECT COUNT(*) FROM SolumGateways WHERE companyCompteur = @CompanyCompteur";
            using var command = new SqlCommand(sql, connection);
            command.Parameters.AddWithValue("@CompanyCompteur", companyCompteur);

            var count = await command.ExecuteScalarAsync();
            // COUNT(*) returns an int, never null, and 0 for a company with no gateways.
            return (int)count!;
        }

        /// <summary>
        /// Maps SqlDataReader to SolumGatewayModel
        /// </summary>
        /// <param name="reader">SQL data reader</param>
        /// <returns>Mapped gateway model</returns>
        private SolumGatewayModel MapReaderToModel(SqlDataReader reader)
        {
            // The column names here must match the table. GetOrdinal throws if a column is
            // missing, so renaming a column in SQL without updating this map fails every read.
            return new SolumGatewayModel
            {
                Compteur = reader.GetInt32(reader.GetOrdinal("compteur")),
                GatewayCode = reader.IsDBNull(reader.GetOrdinal("gatewayCode")) ? string.Empty : reader.GetString(reader.GetOrdinal("gatewayCode")),
                CompanyCompteur = reader.GetInt32(reader.GetOrdinal("companyCompteur")),
                GatewayName = reader.IsDBNull(reader.GetOrdinal("gatewayName")) ? null : reader.GetString(reader.GetOrdinal("gatewayName")),
                IpAddress = reader.IsDBNull(reader.GetOrdinal("ipAddress")) ? null : reader.GetString(reader.GetOrdinal("ipAddress")),
                IsOnline = !reader.IsDBNull(reader.GetOrdinal("isOnline")) && reader.GetBoolean(reader.GetOrdinal("isOnline")),
                LastSeenAt = reader.IsDBNull(reader.GetOrdinal("lastSeenAt")) ? null : reader.GetDateTime(reader.GetOrdinal("lastSeenAt")),
                LastConnectionDate = reader.IsDBNull(reader.GetOrdinal("lastConnectionDate")) ? null : reader.GetDateTime(reader.GetOrdinal("lastConnectionDate")),
                CreatedAt = reader.GetDateTime(reader.GetOrdinal("createdAt"))
            };
        }
    }
}
