/*
 * Reads and writes rows of the RecordSetCache SQL Server table, opening one short-lived
 * SqlConnection per method call, and turns result rows into RecordSetCacheModel objects through
 * MapReaderToRecordSetCache and its GetSafe helpers. RefCount carries two meanings: -1 marks a
 * temporary row, which CreateTemporaryRecordSetAsync creates and UpdateRecordSetSessionIdAsync
 * links to a session through a [SESSION:id] prefix in Title, while values from 0 up count
 * references. IsActive, the deactivation columns and the error columns form one state that
 * DeactivateRecordSetAsync, ReactivateRecordSetAsync and SetAllActiveStatusAsync switch. Every
 * failure is logged; lookups then return null or an empty list, plain updates return normally,
 * flag updates return false, and the two create methods and the two session methods rethrow.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using NorraRia.Datas.Databases.Recordset.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Models.Recordset;
using Microsoft.Extensions.Logging;

namespace NorraRia.Datas.Databases.Recordset.Implementations
{
    /// <summary>
    /// Repository pour la gestion du cache des RecordSets
    /// </summary>
    public class RecordsetCacheRepository : IRecordsetCacheRepository
    {
        /// <summary>
        /// Connection string taken from IBraraLinConfiguration. Every write uses it, and so do the
        /// lookups that run next to writes, GetRecordSetBySourceUrlAsync and
        /// GetTemporaryRecordSetForSessionAsync.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Opened by the methods that only fetch or list rows, such as GetActiveRecordSetsAsync and
        /// GetByUrlAsync, so those reads can be sent to another database by changing the single
        /// assignment in the constructor.
        /// </summary>
        private readonly string _connectionStringRead;
        private readonly ILogger<RecordsetCacheRepository> _logger;
        private const String fromWho = "RecordsetCacheRepository";

        // Liste centralisée des colonnes pour éviter les erreurs d'ordre
        private const string ALL_COLUMNS = @"Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId,
                                ConsecutiveFailures, LastErrorMessage, LastErrorDate, DeactivationType";

        /// <summary>
        /// Reads the connection string once. A null ConnectionString or a null logger throws
        /// ArgumentNullException here, so no method needs to check either field. Because nameof
        /// keeps only the last member name, the exception for the connection string names the
        /// parameter ConnectionString.
        /// </summary>
        public RecordsetCacheRepository(
            IBraraLinConfiguration braraLinConfiguration,
            ILogger<RecordsetCacheRepository> logger)
        {
            _connectionString = braraLinConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(braraLinConfiguration.ConnectionString));
            _connectionStringRead = _connectionString; // Same connection for read operations
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Writes the message at Debug level through _logger. Each catch block calls this after
        /// LogError with a second copy of the error text. The method contains no await, so the task
        /// it returns has already completed.
        /// </summary>
        private async Task AjouteDebugSQLAsync(String Messages)
        {
            _logger.LogDebug("RecordsetCacheRepository: {Message}", Messages);
        }

        /// <summary>
        /// Récupère un RecordSet par son ID
        /// </summary>
        public async Task<RecordSetCacheModel?> GetRecordSetByIdAsync(int id)
        {
            // The using declaration disposes the connection, which also closes it, when the method
            // exits, including exits through the catch block, so no call leaves a connection open.
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                RecordSetCacheModel? recordSet = null;

                await connection.OpenAsync();

                // Columns are listed by name, and MapReaderToRecordSetCache finds each one with
                // GetOrdinal, so their order here does not matter. Leaving out Id, SourceUrl or
                // RefCount makes the mapping throw; leaving out any other column gives that
                // property its default value.
                var query = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId,
                                ConsecutiveFailures, LastErrorMessage, LastErrorDate, DeactivationType 
                                FROM RecordSetCache 
                                WHERE Id = @Id";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                using var reader = await command.ExecuteReaderAsync();

                // Only one row is read. When no row matches, recordSet stays null, which is also
                // what the catch block returns, so a caller sees the same result for an unknown id
                // and for a database error.
                if (await reader.ReadAsync())
                {
                    recordSet = MapReaderToRecordSetCache(reader);
                }
                return recordSet;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetRecordSetByIdAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository GetRecordSetByIdAsync error: " + ex.Message);
                // The exception is not rethrown. The caller receives null, exactly as if no row
                // existed.
                return null;
            }
        }

        /// <summary>
        /// Crée un nouveau RecordSet
        /// </summary>
        public async Task<int> CreateRecordSetAsync(string sourceUrl, string cachePath, string? sourceType, int? updateFrequency)
        {
            // The connection is created before the existence check but opened only after it, so a
            // URL that already exists does not open a connection in this method.
            // GetRecordSetBySourceUrlAsync opens its own connection.
            using var connection = new SqlConnection(_connectionString);

            try
            {
                int newId = 0;

                // Vérifier si un RecordSet avec cette URL existe déjà
                var existing = await GetRecordSetBySourceUrlAsync(sourceUrl);
                // Rows are deduplicated by exact SourceUrl: for a URL that already has a row, the
                // method returns that row's id and inserts nothing. GetRecordSetBySourceUrlAsync
                // also returns null when its query fails, so a failed lookup also leads to the
                // INSERT below.
                if (existing != null)
                {
                    _logger.LogInformation("RecordSet with SourceUrl {SourceUrl} already exists with ID {Id}, IsActive={IsActive}",
                        sourceUrl, existing.Id, existing.IsActive);

                    // ✅ Réactiver automatiquement le RecordSet s'il était inactif
                    if (!existing.IsActive)
                    {
                        // An inactive row is switched back on through ReactivateRecordSetAsync,
                        // which also clears its deactivation and error columns. The bool that call
                        // returns is not read, so the existing id is returned whatever it reports.
                        await ReactivateRecordSetAsync(existing.Id);
                        _logger.LogInformation("RecordSet {Id} reactivated for URL {SourceUrl}", existing.Id, sourceUrl);
                    }

                    // RefCount is not raised on this path or on the insert path. An existing row
                    // keeps its count, and a new row starts at 0.
                    return existing.Id;
                }

                await connection.OpenAsync();

                // Inserts the row with LastFetch NULL, RefCount 0 and IsActive 1, then returns its
                // identity through SELECT SCOPE_IDENTITY() in the same batch. DATEADD on a NULL
                // LastFetch yields NULL, so GetRecordSetsToUpdateAsync skips the new row until
                // UpdateLastFetchAsync or UpdateRecordSetSourceAsync stamps LastFetch.
                var query = @"INSERT INTO RecordSetCache
                                (SourceUrl, CachePath, LastFetch, LastAccess, RefCount, SourceType, UpdateFrequency, IsActive)
                                VALUES
                                (@SourceUrl, @CachePath, NULL, @LastAccess, 0, @SourceType, @UpdateFrequency, 1);
                                SELECT SCOPE_IDENTITY();";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@SourceUrl", SqlDbType.NVarChar, 2000).Value = sourceUrl;
                command.Parameters.Add("@CachePath", SqlDbType.NVarChar, 500).Value = cachePath;
                // LastAccess uses the application server's local clock. GetExpiredRecordSetsAsync
                // compares it against a threshold that is also built from DateTime.Now.
                command.Parameters.Add("@LastAccess", SqlDbType.DateTime2).Value = DateTime.Now;
                // Casting to object lets the ?? operator mix a string with DBNull.Value. A null
                // sourceType is therefore sent as SQL NULL; a parameter whose Value is plain null
                // would count as not supplied and the command would fail.
                command.Parameters.Add("@SourceType", SqlDbType.VarChar, 50).Value = sourceType ?? (object)DBNull.Value;
                command.Parameters.Add("@UpdateFrequency", SqlDbType.Int).Value = updateFrequency ?? (object)DBNull.Value;

                // ExecuteScalarAsync returns the first column of the first result set. The INSERT
                // produces no rows, so that value is the SCOPE_IDENTITY() of the second statement.
                var result = await command.ExecuteScalarAsync();
                // SCOPE_IDENTITY() comes back as a decimal, so Convert.ToInt32 is used instead of
                // an unboxing cast, which would throw. For example, a boxed decimal 42 becomes the
                // int 42.
                newId = Convert.ToInt32(result);
                return newId;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in CreateRecordSetAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository CreateRecordSetAsync error: " + ex.Message);
                // A failed create rethrows after logging, so the caller never receives a
                // placeholder id such as 0.
                throw;
            }
        }

        /// <summary>
        /// Récupère un RecordSet par son URL source
        /// </summary>
        public async Task<RecordSetCacheModel?> GetRecordSetBySourceUrlAsync(string sourceUrl)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                RecordSetCacheModel? recordSet = null;

                await connection.OpenAsync();

                // SELECT * returns every column of the table. The mapper picks out the columns it
                // knows by name and ignores the rest.
                var query = @"SELECT * FROM RecordSetCache WHERE SourceUrl = @SourceUrl";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@SourceUrl", SqlDbType.NVarChar, 2000).Value = sourceUrl;

                using var reader = await command.ExecuteReaderAsync();

                // Only the first row is read. The query has no ORDER BY, so when several rows
                // share this SourceUrl, the row returned is whichever SQL Server yields first.
                if (await reader.ReadAsync())
                {
                    recordSet = MapReaderToRecordSetCache(reader);
                }
                return recordSet;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetRecordSetBySourceUrlAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository GetRecordSetBySourceUrlAsync error: " + ex.Message);
                // Null is returned on error as well, and CreateRecordSetAsync reads that null as
                // "no existing row".
                return null;
            }
        }

        /// <summary>
        /// Met à jour la date de dernier accès
        /// </summary>
        public async Task UpdateLastAccessAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                var query = @"UPDATE RecordSetCache 
                                SET LastAccess = @LastAccess 
                                WHERE Id = @Id";

                using var command = new SqlCommand(query, connection);
                // DateTime.Now is the application server's local time. GetActiveRecordSetsAsync
                // sorts by this value, and GetExpiredRecordSetsAsync compares it with its day
                // threshold for rows that have no ExpiresAt.
                command.Parameters.Add("@LastAccess", SqlDbType.DateTime2).Value = DateTime.Now;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                // An id with no row updates nothing and raises no error. The method returns
                // normally in every case, and a failure is only logged.
                await command.ExecuteNonQueryAsync();

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UpdateLastAccessAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository UpdateLastAccessAsync error: " + ex.Message);
            }
        }

        /// <summary>
        /// Met à jour la date de dernière récupération
        /// </summary>
        public async Task UpdateLastFetchAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                var query = @"UPDATE RecordSetCache 
                                SET LastFetch = @LastFetch 
                                WHERE Id = @Id";

                using var command = new SqlCommand(query, connection);
                // Setting LastFetch restarts the GetRecordSetsToUpdateAsync schedule. With
                // UpdateFrequency 30 and LastFetch set at 09:00, the row is due again once the
                // current time passes 09:30.
                command.Parameters.Add("@LastFetch", SqlDbType.DateTime2).Value = DateTime.Now;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                await command.ExecuteNonQueryAsync();

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UpdateLastFetchAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository UpdateLastFetchAsync error: " + ex.Message);
            }
        }

        /// <summary>
        /// Supprime un RecordSet
        /// </summary>
        public async Task DeleteRecordSetAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                var query = @"DELETE FROM RecordSetCache WHERE Id = @Id";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                // Only the RecordSetCache row is deleted, and RefCount is not checked first, so a
                // row still counted as referenced is removed as well. A missing id deletes
                // nothing, and a failure is logged, not thrown.
                await command.ExecuteNonQueryAsync();

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in DeleteRecordSetAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository DeleteRecordSetAsync error: " + ex.Message);
            }
        }

        /// <summary>
        /// Incrémente le compteur de références
        /// Préserve le statut temporaire (-1) des RecordSets temporaires (feed interactif)
        /// </summary>
        public async Task IncrementRefCountAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                // The CASE leaves temporary rows at -1 and adds one to every other row. Reading
                // and writing happen in a single server-side statement rather than a read in C#
                // followed by a write. Traced: RefCount 2 becomes 3, 0 becomes 1, and -1 stays -1.
                var query = @"UPDATE RecordSetCache
                                SET RefCount = CASE
                                    WHEN RefCount = -1 THEN -1  -- Les temporaires restent temporaires
                                    ELSE RefCount + 1            -- Les permanents sont incrémentés
                                END
                                WHERE Id = @Id";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                await command.ExecuteNonQueryAsync();

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncrementRefCountAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository IncrementRefCountAsync error: " + ex.Message);
            }
        }

        /// <summary>
        /// Décrémente le compteur de références
        /// </summary>
        public async Task DecrementRefCountAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                // The CASE stops at zero. Traced: 3 becomes 2, 1 becomes 0 and 0 stays 0. A
                // temporary row at -1 takes the ELSE branch and becomes 0, which removes it from
                // the queries that filter on RefCount = -1.
                var query = @"UPDATE RecordSetCache 
                                SET RefCount = CASE 
                                    WHEN RefCount > 0 THEN RefCount - 1 
                                    ELSE 0 
                                END 
                                WHERE Id = @Id";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                await command.ExecuteNonQueryAsync();

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in DecrementRefCountAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository DecrementRefCountAsync error: " + ex.Message);
            }
        }

        /// <summary>
        /// Récupère tous les RecordSets actifs
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetActiveRecordSetsAsync()
        {
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                var recordSets = new List<RecordSetCacheModel>();

                await connection.OpenAsync();

                // IsActive = 1 drops deactivated rows, and RefCount >= 0 drops temporary rows at
                // -1. The most recently accessed rows come first.
                var query = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId,
                                ConsecutiveFailures, LastErrorMessage, LastErrorDate, DeactivationType 
                                FROM RecordSetCache 
                                WHERE IsActive = 1 
                                AND RefCount >= 0
                                ORDER BY LastAccess DESC";

                using var command = new SqlCommand(query, connection);
                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    recordSets.Add(MapReaderToRecordSetCache(reader));
                }
                return recordSets;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetActiveRecordSetsAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository GetActiveRecordSetsAsync error: " + ex.Message);
                // An empty list means either that no row is active or that the query failed.
                return new List<RecordSetCacheModel>();
            }
        }

        /// <summary>
        /// Récupère les RecordSets expirés ou non utilisés depuis longtemps
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetExpiredRecordSetsAsync(int daysThreshold)
        {
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                var recordSets = new List<RecordSetCacheModel>();

                await connection.OpenAsync();

                // This cutoff applies to rows without ExpiresAt. With daysThreshold 30, a row last
                // accessed 31 days ago is returned and one accessed 29 days ago is not. A negative
                // daysThreshold moves the cutoff into the future.
                var thresholdDate = DateTime.Now.AddDays(-daysThreshold);

                // A row with ExpiresAt is judged only by that date, and a row without it only by
                // LastAccess. A row expiring tomorrow is therefore kept even if nobody has touched
                // it for a year. Temporary rows, created with ExpiresAt 24 hours ahead, appear
                // here once that time passes. Neither IsActive nor RefCount is filtered, and the
                // oldest access comes first.
                var query = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId,
                                ConsecutiveFailures, LastErrorMessage, LastErrorDate, DeactivationType 
                                FROM RecordSetCache 
                                WHERE (ExpiresAt IS NOT NULL AND ExpiresAt < @Now) 
                                   OR (ExpiresAt IS NULL AND LastAccess < @Threshold)
                                ORDER BY LastAccess";

                using var command = new SqlCommand(query, connection);
                // Both @Now and the threshold come from the application server's local clock, the
                // same clock CreateTemporaryRecordSetAsync and UpdateLastAccessAsync use when they
                // write ExpiresAt and LastAccess.
                command.Parameters.Add("@Now", SqlDbType.DateTime2).Value = DateTime.Now;
                command.Parameters.Add("@Threshold", SqlDbType.DateTime2).Value = thresholdDate;

                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    recordSets.Add(MapReaderToRecordSetCache(reader));
                }
                return recordSets;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetExpiredRecordSetsAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository GetExpiredRecordSetsAsync error: " + ex.Message);
                return new List<RecordSetCacheModel>();
            }
        }

        /// <summary>
        /// Récupère les RecordSets non utilisés (RefCount = 0)
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetUnusedRecordSetsAsync(DateTime lastAccessThreshold)
        {
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                var recordSets = new List<RecordSetCacheModel>();

                await connection.OpenAsync();

                // RefCount = 0 excludes referenced rows and also temporary rows at -1. The
                // threshold is an absolute time chosen by the caller and compared with LastAccess.
                // IsActive is not considered.
                var query = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId,
                                ConsecutiveFailures, LastErrorMessage, LastErrorDate, DeactivationType 
                                FROM RecordSetCache 
                                WHERE LastAccess < @Threshold AND RefCount = 0
                                ORDER BY LastAccess";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@Threshold", SqlDbType.DateTime2).Value = lastAccessThreshold;

                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    recordSets.Add(MapReaderToRecordSetCache(reader));
                }
                return recordSets;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetUnusedRecordSetsAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository GetUnusedRecordSetsAsync error: " + ex.Message);
                return new List<RecordSetCacheModel>();
            }
        }

        /// <summary>
        /// Récupère les RecordSets à mettre à jour selon UpdateFrequency
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetRecordSetsToUpdateAsync()
        {
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                var recordSets = new List<RecordSetCacheModel>();

                await connection.OpenAsync();

                // DATEADD adds UpdateFrequency minutes to LastFetch. With UpdateFrequency 60 and
                // LastFetch 10:00, the row is due once @Now passes 11:00. A NULL LastFetch makes
                // the sum NULL, so rows never fetched are not returned. IsActive is not filtered,
                // and the rows that have waited longest come first.
                var query = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId,
                                ConsecutiveFailures, LastErrorMessage, LastErrorDate, DeactivationType 
                                FROM RecordSetCache 
                                WHERE UpdateFrequency IS NOT NULL 
                                  AND DATEADD(MINUTE, UpdateFrequency, LastFetch) < @Now
                                ORDER BY LastFetch";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@Now", SqlDbType.DateTime2).Value = DateTime.Now;

                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    recordSets.Add(MapReaderToRecordSetCache(reader));
                }
                return recordSets;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetRecordSetsToUpdateAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository GetRecordSetsToUpdateAsync error: " + ex.Message);
                return new List<RecordSetCacheModel>();
            }
        }

        /// <summary>
        /// Met à jour la date d'expiration d'un RecordSet
        /// </summary>
        public async Task SetExpirationDateAsync(int id, DateTime? expiresAt)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                var query = @"UPDATE RecordSetCache 
                                SET ExpiresAt = @ExpiresAt 
                                WHERE Id = @Id";

                using var command = new SqlCommand(query, connection);
                // Passing null clears ExpiresAt. GetExpiredRecordSetsAsync then judges the row by
                // the LastAccess rule instead of the date rule.
                command.Parameters.Add("@ExpiresAt", SqlDbType.DateTime2).Value = expiresAt ?? (object)DBNull.Value;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                await command.ExecuteNonQueryAsync();

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in SetExpirationDateAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository SetExpirationDateAsync error: " + ex.Message);
            }
        }

        /// <summary>
        /// Crée un RecordSet temporaire pour les flux RSS interactifs (RefCount = -1)
        /// </summary>
        public async Task<int> CreateTemporaryRecordSetAsync(string sourceUrl, string cachePath, string? sourceType, int? updateFrequency)
        {
            _logger.LogInformation("[VERSION 1.0.3 REPO] CreateTemporaryRecordSetAsync called - URL: {Url}", sourceUrl);

            using var connection = new SqlConnection(_connectionString);

            try
            {
                int newId = 0;

                await connection.OpenAsync();

                // 🆕 RecordSet temporaire : RefCount = -1 au lieu de 0
                var query = @"INSERT INTO RecordSetCache
                                (SourceUrl, CachePath, LastFetch, LastAccess, RefCount, ExpiresAt, SourceType, UpdateFrequency)
                                VALUES
                                (@SourceUrl, @CachePath, @LastFetch, @LastAccess, -1, @ExpiresAt, @SourceType, @UpdateFrequency);
                                SELECT SCOPE_IDENTITY();";

                // The INSERT writes RefCount -1, so IncrementRefCountAsync,
                // GetTemporaryRecordSetsAsync and GetAnyTemporaryRecordSetAsync treat the row as
                // temporary, and GetActiveRecordSetsAsync and GetUnusedRecordSetsAsync leave it
                // out. Unlike CreateRecordSetAsync, no duplicate check by SourceUrl runs first,
                // and IsActive is not among the inserted columns.
                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@SourceUrl", SqlDbType.NVarChar, 2000).Value = sourceUrl;
                command.Parameters.Add("@CachePath", SqlDbType.NVarChar, 500).Value = cachePath;
                // LastFetch is set at creation, unlike in CreateRecordSetAsync, so with a non-null
                // updateFrequency the row joins the GetRecordSetsToUpdateAsync schedule
                // immediately.
                command.Parameters.Add("@LastFetch", SqlDbType.DateTime2).Value = DateTime.Now;
                // Setting LastAccess now makes this row the newest candidate for
                // GetAnyTemporaryRecordSetAsync and GetTemporaryRecordSetsAsync, which both sort
                // by LastAccess descending.
                command.Parameters.Add("@LastAccess", SqlDbType.DateTime2).Value = DateTime.Now;
                // GetExpiredRecordSetsAsync returns the row once this time passes, whatever its
                // LastAccess. A row created at 08:00 is returned from 08:00 the following day.
                command.Parameters.Add("@ExpiresAt", SqlDbType.DateTime2).Value = DateTime.Now.AddHours(24); // Expiration 24h
                command.Parameters.Add("@SourceType", SqlDbType.VarChar, 50).Value = sourceType ?? (object)DBNull.Value;
                command.Parameters.Add("@UpdateFrequency", SqlDbType.Int).Value = updateFrequency ?? (object)DBNull.Value;

                var result = await command.ExecuteScalarAsync();
                newId = Convert.ToInt32(result);
                return newId;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in CreateTemporaryRecordSetAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository CreateTemporaryRecordSetAsync error: " + ex.Message);
                // The exception is rethrown, so the caller sees the failure instead of receiving
                // an id.
                throw;
            }
        }

        /// <summary>
        /// Récupère les RecordSets temporaires (RefCount = -1)
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetTemporaryRecordSetsAsync()
        {
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                var recordSets = new List<RecordSetCacheModel>();

                await connection.OpenAsync();

                // Returns every row at -1, inactive ones included, newest access first.
                // GetAnyTemporaryRecordSetAsync adds IsActive = 1 and keeps only the first row.
                var query = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId,
                                ConsecutiveFailures, LastErrorMessage, LastErrorDate, DeactivationType 
                                FROM RecordSetCache 
                                WHERE RefCount = -1
                                ORDER BY LastAccess DESC";

                using var command = new SqlCommand(query, connection);
                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    recordSets.Add(MapReaderToRecordSetCache(reader));
                }
                return recordSets;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetTemporaryRecordSetsAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository GetTemporaryRecordSetsAsync error: " + ex.Message);
                return new List<RecordSetCacheModel>();
            }
        }

        /// <summary>
        /// Récupère tous les RecordSets pour affichage administrateur
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetAllRecordSetsAsync()
        {
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                var recordSets = new List<RecordSetCacheModel>();

                await connection.OpenAsync();

                // No filter is applied: active, inactive and temporary rows all come back, ordered
                // by Id, so the list grows with the whole table.
                var query = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId,
                                ConsecutiveFailures, LastErrorMessage, LastErrorDate, DeactivationType 
                                FROM RecordSetCache 
                                ORDER BY Id ASC";

                using var command = new SqlCommand(query, connection);
                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    recordSets.Add(MapReaderToRecordSetCache(reader));
                }
                return recordSets;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetAllRecordSetsAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository GetAllRecordSetsAsync error: " + ex.Message);
                return new List<RecordSetCacheModel>();
            }
        }

        /// <summary>
        /// Met à jour le RefCount d'un RecordSet à une valeur spécifique
        /// </summary>
        public async Task UpdateRefCountAsync(int id, int refCount)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                var query = @"UPDATE RecordSetCache 
                                SET RefCount = @RefCount 
                                WHERE Id = @Id";

                using var command = new SqlCommand(query, connection);
                // The count is overwritten directly, bypassing the -1 guard in
                // IncrementRefCountAsync and the zero floor in DecrementRefCountAsync. Any int, -1
                // included, is stored as given.
                command.Parameters.Add("@RefCount", SqlDbType.Int).Value = refCount;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = id;

                await command.ExecuteNonQueryAsync();

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UpdateRefCountAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository UpdateRefCountAsync error: " + ex.Message);
            }
        }

        /// <summary>
        /// Récupère un RecordSet par son URL source
        /// </summary>
        public async Task<RecordSetCacheModel?> GetByUrlAsync(string sourceUrl)
        {
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                RecordSetCacheModel? recordSet = null;

                await connection.OpenAsync();

                // Matches on SourceUrl like GetRecordSetBySourceUrlAsync, but uses
                // _connectionStringRead and an explicit column list. With duplicate URLs, the row
                // returned is unspecified because the query has no ORDER BY.
                var query = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId,
                                ConsecutiveFailures, LastErrorMessage, LastErrorDate, DeactivationType 
                                FROM RecordSetCache 
                                WHERE SourceUrl = @SourceUrl";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@SourceUrl", SqlDbType.NVarChar, 2000).Value = sourceUrl;

                using var reader = await command.ExecuteReaderAsync();

                if (await reader.ReadAsync())
                {
                    recordSet = MapReaderToRecordSetCache(reader);
                }
                return recordSet;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetByUrlAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository GetByUrlAsync error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Met à jour le titre d'un RecordSet
        /// </summary>
        public async Task<bool> UpdateRecordSetTitleAsync(int recordSetId, string? title)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                var query = @"UPDATE RecordSetCache 
                                SET Title = @Title 
                                WHERE Id = @Id";

                using var command = new SqlCommand(query, connection);
                // A null title clears the column. The titles of temporary rows also carry the
                // [SESSION:id] prefix, so overwriting such a title here unlinks the row from
                // GetTemporaryRecordSetForSessionAsync.
                command.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = title ?? (object)DBNull.Value;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = recordSetId;

                var rowsAffected = await command.ExecuteNonQueryAsync();
                // Returns true only when a row with this id existed. False covers both a missing
                // id and a failed query.
                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating RecordSet title: {Message}", ex.Message);
                await AjouteDebugSQLAsync("UpdateRecordSetTitleAsync error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Met à jour le type de source d'un RecordSet
        /// </summary>
        public async Task<bool> UpdateRecordSetSourceTypeAsync(int recordSetId, string? sourceType)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                var query = @"UPDATE RecordSetCache 
                                SET SourceType = @SourceType 
                                WHERE Id = @Id";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@SourceType", SqlDbType.VarChar, 50).Value = sourceType ?? (object)DBNull.Value;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = recordSetId;

                var rowsAffected = await command.ExecuteNonQueryAsync();
                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating RecordSet SourceType: {Message}", ex.Message);
                await AjouteDebugSQLAsync("UpdateRecordSetSourceTypeAsync error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Met à jour la fréquence de mise à jour (en minutes) d'un RecordSet
        /// </summary>
        public async Task<bool> UpdateRecordSetFrequencyAsync(int recordSetId, int frequencyMinutes)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                var query = @"UPDATE RecordSetCache 
                                SET UpdateFrequency = @UpdateFrequency 
                                WHERE Id = @Id";

                using var command = new SqlCommand(query, connection);
                // GetRecordSetsToUpdateAsync reads this value as minutes. This method cannot write
                // NULL, so it cannot take a row off that schedule. With 0, the row is due as soon
                // as any time has passed since LastFetch.
                command.Parameters.Add("@UpdateFrequency", SqlDbType.Int).Value = frequencyMinutes;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = recordSetId;

                var rowsAffected = await command.ExecuteNonQueryAsync();

                // Logging happens only when a row changed, so an unknown id returns false without
                // any log entry.
                if (rowsAffected > 0)
                {
                    _logger.LogInformation("UpdateFrequency set to {Minutes} minutes for RecordSet {Id}", frequencyMinutes, recordSetId);
                    await AjouteDebugSQLAsync($"UpdateFrequency set to {frequencyMinutes}min for RecordSet {recordSetId}");
                }

                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating RecordSet UpdateFrequency: {Message}", ex.Message);
                await AjouteDebugSQLAsync("UpdateRecordSetFrequencyAsync error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Met à jour la date du dernier accès via device
        /// </summary>
        public async Task UpdateLastDeviceAccessAsync(int recordSetId)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                // GETUTCDATE() takes the database server's clock in UTC. LastAccess and LastFetch,
                // by contrast, are filled from the application's local DateTime.Now in the other
                // update methods.
                var query = @"UPDATE RecordSetCache 
                               SET LastDeviceAccess = GETUTCDATE() 
                               WHERE Id = @Id";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@Id", SqlDbType.Int).Value = recordSetId;

                await command.ExecuteNonQueryAsync();

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UpdateLastDeviceAccessAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository UpdateLastDeviceAccessAsync error: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns only rows that are public (IsPrivate = 0), active and featured. They are sorted
        /// by FeaturedOrder ascending, where SQL Server places NULL first, and then by newest
        /// FeaturedDate among rows with equal order.
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetFeaturedAsync()
        {
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                var recordSets = new List<RecordSetCacheModel>();

                await connection.OpenAsync();

                var query = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId,
                                ConsecutiveFailures, LastErrorMessage, LastErrorDate, DeactivationType 
                                FROM RecordSetCache 
                                WHERE IsPrivate = 0 
                                AND IsActive = 1 
                                AND IsFeatured = 1
                                ORDER BY FeaturedOrder, FeaturedDate DESC";

                using var command = new SqlCommand(query, connection);
                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    recordSets.Add(MapReaderToRecordSetCache(reader));
                }
                return recordSets;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetFeaturedAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository GetFeaturedAsync error: " + ex.Message);
                return new List<RecordSetCacheModel>();
            }
        }
        /// <summary>
        /// Returns active rows under one MediaRootId, sorted by Title, with NULL titles first.
        /// Deactivated rows are skipped; RefCount is not filtered, so temporary rows with this
        /// MediaRootId are included.
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetByMediaRootIdAsync(int mediaRootId)
        {
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                var recordSets = new List<RecordSetCacheModel>();

                await connection.OpenAsync();

                var query = @"SELECT Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId,
                                ConsecutiveFailures, LastErrorMessage, LastErrorDate, DeactivationType 
                                FROM RecordSetCache 
                                WHERE MediaRootId = @MediaRootId 
                                AND IsActive = 1
                                ORDER BY Title";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@MediaRootId", SqlDbType.Int).Value = mediaRootId;

                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    recordSets.Add(MapReaderToRecordSetCache(reader));
                }
                return recordSets;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetByMediaRootIdAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository GetByMediaRootIdAsync error: " + ex.Message);
                return new List<RecordSetCacheModel>();
            }
        }

        // ✅ Méthodes helper pour gestion sécurisée des valeurs null
        private bool GetSafeBoolean(SqlDataReader reader, string columnName, bool defaultValue = false)
        {
            // GetOrdinal throws IndexOutOfRangeException when the reader has no such column. That
            // case returns defaultValue, and so does SQL NULL. A column of another type still
            // throws InvalidCastException from GetBoolean, which is not caught here.
            try
            {
                var ordinal = reader.GetOrdinal(columnName);
                return !reader.IsDBNull(ordinal) ? reader.GetBoolean(ordinal) : defaultValue;
            }
            catch (IndexOutOfRangeException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Follows the same pattern for a nullable int. SQL NULL and an absent column both give
        /// null, so the model cannot tell them apart.
        /// </summary>
        private int? GetSafeNullableInt(SqlDataReader reader, string columnName)
        {
            try
            {
                var ordinal = reader.GetOrdinal(columnName);
                return !reader.IsDBNull(ordinal) ? reader.GetInt32(ordinal) : (int?)null;
            }
            catch (IndexOutOfRangeException)
            {
                return null; // Colonne n'existe pas
            }
        }

        /// <summary>
        /// Used where the model property is a plain int. For example, ConsecutiveFailures read as
        /// NULL, or from a result without that column, becomes 0.
        /// </summary>
        private int GetSafeInt(SqlDataReader reader, string columnName, int defaultValue = 0)
        {
            try
            {
                var ordinal = reader.GetOrdinal(columnName);
                return !reader.IsDBNull(ordinal) ? reader.GetInt32(ordinal) : defaultValue;
            }
            catch (IndexOutOfRangeException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// GetString requires a character column. SQL NULL and an absent column both give null.
        /// </summary>
        private string? GetSafeNullableString(SqlDataReader reader, string columnName)
        {
            try
            {
                var ordinal = reader.GetOrdinal(columnName);
                return !reader.IsDBNull(ordinal) ? reader.GetString(ordinal) : null;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the DateTime exactly as stored, with no time zone conversion, so each column
        /// keeps whichever clock wrote it: UTC for the GETUTCDATE columns, local time for the
        /// others.
        /// </summary>
        private DateTime? GetSafeNullableDateTime(SqlDataReader reader, string columnName)
        {
            try
            {
                var ordinal = reader.GetOrdinal(columnName);
                return !reader.IsDBNull(ordinal) ? reader.GetDateTime(ordinal) : (DateTime?)null;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>
        /// Maps the reader's current row to a model by column name. Id, SourceUrl and RefCount
        /// bypass the helpers, so a NULL in them, or a result without them, throws, and the calling
        /// method's catch block handles it. When LastFetch or LastAccess is NULL, it becomes
        /// DateTime.UtcNow, so a row from CreateRecordSetAsync shows the mapping time as LastFetch.
        /// A NULL CachePath becomes an empty string, and IsActive defaults to true.
        /// </summary>
        private RecordSetCacheModel MapReaderToRecordSetCache(SqlDataReader reader)
        {
            return new RecordSetCacheModel
            {
                Id = reader.GetInt32(reader.GetOrdinal("Id")),
                SourceUrl = reader.GetString(reader.GetOrdinal("SourceUrl")),
                UrlHash = GetSafeNullableString(reader, "UrlHash"),
                CachePath = GetSafeNullableString(reader, "CachePath") ?? "",
                LastFetch = GetSafeNullableDateTime(reader, "LastFetch") ?? DateTime.UtcNow,
                LastAccess = GetSafeNullableDateTime(reader, "LastAccess") ?? DateTime.UtcNow,
                RefCount = reader.GetInt32(reader.GetOrdinal("RefCount")),
                ExpiresAt = GetSafeNullableDateTime(reader, "ExpiresAt"),
                SourceType = GetSafeNullableString(reader, "SourceType"),
                UpdateFrequency = GetSafeNullableInt(reader, "UpdateFrequency"),
                Title = GetSafeNullableString(reader, "Title"),
                IsPrivate = GetSafeBoolean(reader, "IsPrivate"),
                MediaRootId = GetSafeNullableInt(reader, "MediaRootId"),
                MediaRootPath = GetSafeNullableString(reader, "MediaRootPath"),
                CreatorUserId = GetSafeNullableInt(reader, "CreatorUserId"),
                IsActive = GetSafeBoolean(reader, "IsActive", true),
                LastDeviceAccess = GetSafeNullableDateTime(reader, "LastDeviceAccess"),
                DeactivatedDate = GetSafeNullableDateTime(reader, "DeactivatedDate"),
                DeactivationReason = GetSafeNullableString(reader, "DeactivationReason"),
                ScheduledDeletionDate = GetSafeNullableDateTime(reader, "ScheduledDeletionDate"),
                ConsecutiveFailures = GetSafeInt(reader, "ConsecutiveFailures", 0),
                LastErrorMessage = GetSafeNullableString(reader, "LastErrorMessage"),
                LastErrorDate = GetSafeNullableDateTime(reader, "LastErrorDate"),
                DeactivationType = GetSafeNullableString(reader, "DeactivationType"),
                IsFeatured = GetSafeBoolean(reader, "IsFeatured"),
                FeaturedOrder = GetSafeNullableInt(reader, "FeaturedOrder"),
                FeaturedDate = GetSafeNullableDateTime(reader, "FeaturedDate"),
                FeaturedByUserId = GetSafeNullableInt(reader, "FeaturedByUserId"),
            };
        }

        /// <summary>
        /// Met à jour l'état d'erreur d'un RecordSet
        /// </summary>
        public async Task<bool> UpdateRecordSetErrorStateAsync(int recordSetId, int consecutiveFailures, string? lastErrorMessage, DateTime? lastErrorDate)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                var query = @"UPDATE RecordSetCache 
                                SET ConsecutiveFailures = @ConsecutiveFailures,
                                    LastErrorMessage = @LastErrorMessage,
                                    LastErrorDate = @LastErrorDate
                                WHERE Id = @Id";

                using var command = new SqlCommand(query, connection);
                // Writes all three error columns together, storing the counter exactly as given.
                // Passing 0, null and null resets the error state, which ReactivateRecordSetAsync
                // and the activation branch of SetAllActiveStatusAsync also do directly in SQL.
                command.Parameters.Add("@ConsecutiveFailures", SqlDbType.Int).Value = consecutiveFailures;
                command.Parameters.Add("@LastErrorMessage", SqlDbType.NVarChar, 500).Value = lastErrorMessage ?? (object)DBNull.Value;
                command.Parameters.Add("@LastErrorDate", SqlDbType.DateTime2).Value = lastErrorDate ?? (object)DBNull.Value;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = recordSetId;

                var rowsAffected = await command.ExecuteNonQueryAsync();
                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating RecordSet error state: {Message}", ex.Message);
                await AjouteDebugSQLAsync("UpdateRecordSetErrorStateAsync error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sets IsActive to 0 and stamps DeactivatedDate with the database server's UTC time, along
        /// with the given type and reason; null arguments are stored as SQL NULL. The WHERE tests
        /// only Id, so an already inactive row is updated again and gets a new date. The result is
        /// false only for an unknown id or a failed query.
        /// </summary>
        public async Task<bool> DeactivateRecordSetAsync(int recordSetId, string deactivationType, string reason)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                var query = @"UPDATE RecordSetCache 
                                SET IsActive = 0,
                                    DeactivatedDate = GETUTCDATE(),
                                    DeactivationType = @DeactivationType,
                                    DeactivationReason = @DeactivationReason
                                WHERE Id = @Id";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@DeactivationType", SqlDbType.VarChar, 50).Value = deactivationType ?? (object)DBNull.Value;
                command.Parameters.Add("@DeactivationReason", SqlDbType.NVarChar, 500).Value = reason ?? (object)DBNull.Value;
                command.Parameters.Add("@Id", SqlDbType.Int).Value = recordSetId;

                var rowsAffected = await command.ExecuteNonQueryAsync();

                if (rowsAffected > 0)
                {
                    _logger.LogInformation("RecordSet {Id} désactivé - Type: {Type}, Raison: {Reason}",
                        recordSetId, deactivationType, reason);
                }

                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deactivating RecordSet: {Message}", ex.Message);
                await AjouteDebugSQLAsync("DeactivateRecordSetAsync error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Active ou désactive tous les RecordSets en une seule opération
        /// </summary>
        /// <param name="isActive">True pour activer, False pour désactiver</param>
        /// <param name="deactivationType">Type de désactivation (si isActive = false)</param>
        /// <param name="reason">Raison de désactivation (si isActive = false)</param>
        /// <returns>Le nombre de RecordSets affectés</returns>
        public async Task<int> SetAllActiveStatusAsync(bool isActive, string? deactivationType = null, string? reason = null)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                string query;
                // Activation touches only rows with IsActive = 0 and clears their deactivation and
                // error columns, as ReactivateRecordSetAsync does. Deactivation touches only rows
                // with IsActive = 1, so rows that are already inactive keep their earlier date,
                // type and reason.
                if (isActive)
                {
                    // ACTIVATION : Réactiver tous les RecordSets inactifs
                    query = @"UPDATE RecordSetCache 
                             SET IsActive = 1,
                                 DeactivatedDate = NULL,
                                 DeactivationType = NULL,
                                 DeactivationReason = NULL,
                                 ConsecutiveFailures = 0,
                                 LastErrorMessage = NULL,
                                 LastErrorDate = NULL
                             WHERE IsActive = 0";
                }
                else
                {
                    // DÉSACTIVATION : Désactiver tous les RecordSets actifs
                    query = @"UPDATE RecordSetCache 
                             SET IsActive = 0,
                                 DeactivatedDate = GETUTCDATE(),
                                 DeactivationType = @DeactivationType,
                                 DeactivationReason = @DeactivationReason
                             WHERE IsActive = 1";
                }
                
                using var command = new SqlCommand(query, connection);
                
                // Only the deactivation SQL has parameters. Null arguments fall back to fixed
                // texts, so this path never writes NULL into these two columns.
                if (!isActive)
                {
                    command.Parameters.Add("@DeactivationType", SqlDbType.VarChar, 50).Value = deactivationType ?? "Manual";
                    command.Parameters.Add("@DeactivationReason", SqlDbType.NVarChar, 500).Value = reason ?? "Désactivation globale d'urgence";
                }

                // The count is the number of rows actually switched. With 10 rows of which 3 are
                // inactive, activation returns 3 and deactivation returns 7. A failure returns 0,
                // which is also the result when no row needed switching.
                var rowsAffected = await command.ExecuteNonQueryAsync();
                
                _logger.LogWarning("Statut global des RecordSets changé : {Status} - {Count} RecordSets affectés",
                    isActive ? "ACTIVATION" : "DÉSACTIVATION", rowsAffected);

                return rowsAffected;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error setting all RecordSets active status: {Message}", ex.Message);
                await AjouteDebugSQLAsync("SetAllActiveStatusAsync error: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Switches one row back on, clears DeactivatedDate, DeactivationType, DeactivationReason
        /// and the error columns, and resets ConsecutiveFailures to 0; ScheduledDeletionDate is
        /// left unchanged. The WHERE tests only Id, so an active row is reset too and still yields
        /// true. CreateRecordSetAsync calls this for an inactive row it finds by URL.
        /// </summary>
        public async Task<bool> ReactivateRecordSetAsync(int recordSetId)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                var query = @"UPDATE RecordSetCache 
                                SET IsActive = 1,
                                    DeactivatedDate = NULL,
                                    DeactivationType = NULL,
                                    DeactivationReason = NULL,
                                    ConsecutiveFailures = 0,
                                    LastErrorMessage = NULL,
                                    LastErrorDate = NULL
                                WHERE Id = @Id";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@Id", SqlDbType.Int).Value = recordSetId;

                var rowsAffected = await command.ExecuteNonQueryAsync();

                if (rowsAffected > 0)
                {
                    _logger.LogInformation("RecordSet {Id} réactivé", recordSetId);
                }

                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error reactivating RecordSet: {Message}", ex.Message);
                await AjouteDebugSQLAsync("ReactivateRecordSetAsync error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Récupère n'importe quel RecordSet temporaire (RefCount = -1)
        /// </summary>
        public async Task<RecordSetCacheModel?> GetAnyTemporaryRecordSetAsync()
        {
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                // Match exact temporary RSS feeds: RefCount = -1 (not null, not 0)
                var query = @"SELECT TOP 1 Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId,
                                ConsecutiveFailures, LastErrorMessage, LastErrorDate, DeactivationType
                                FROM RecordSetCache
                                WHERE RefCount = -1
                                AND IsActive = 1
                                ORDER BY LastAccess DESC";

                // TOP 1 with ORDER BY LastAccess DESC picks the most recently accessed active
                // temporary row, whatever its session or SourceUrl. Null means that no such row
                // exists or that the query failed.
                using var command = new SqlCommand(query, connection);
                using var reader = await command.ExecuteReaderAsync();

                if (await reader.ReadAsync())
                {
                    var model = MapReaderToRecordSetCache(reader);
                    _logger.LogInformation("[VERSION 1.0.4 REPO] GetAnyTemporaryRecordSetAsync found RecordSet ID={Id}", model.Id);
                    return model;
                }

                _logger.LogInformation("[VERSION 1.0.4 REPO] GetAnyTemporaryRecordSetAsync found no temporary RecordSet");
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetAnyTemporaryRecordSetAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository GetAnyTemporaryRecordSetAsync error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Met à jour la source d'un RecordSet
        /// </summary>
        public async Task UpdateRecordSetSourceAsync(int recordSetId, string sourceUrl, string? sourceType)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                // Replaces SourceUrl and SourceType and sets LastFetch and LastAccess to
                // GETDATE(), the database server's local time, so the row counts as freshly
                // fetched. GetRecordSetsToUpdateAsync then waits a full UpdateFrequency from now,
                // and GetExpiredRecordSetsAsync restarts its LastAccess count. Other rows with the
                // same SourceUrl are not checked.
                var query = @"UPDATE RecordSetCache
                                SET SourceUrl = @SourceUrl,
                                    SourceType = @SourceType,
                                    LastFetch = GETDATE(),
                                    LastAccess = GETDATE()
                                WHERE Id = @Id";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@Id", SqlDbType.Int).Value = recordSetId;
                command.Parameters.Add("@SourceUrl", SqlDbType.NVarChar, 1000).Value = sourceUrl;
                command.Parameters.Add("@SourceType", SqlDbType.VarChar, 50).Value = sourceType ?? (object)DBNull.Value;

                // Errors are logged and not thrown. The information log below runs even when no
                // row had this id.
                await command.ExecuteNonQueryAsync();
                _logger.LogInformation("[VERSION 1.0.4 REPO] UpdateRecordSetSourceAsync ID={Id}, URL={Url}", recordSetId, sourceUrl);

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UpdateRecordSetSourceAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository UpdateRecordSetSourceAsync error: " + ex.Message);
            }
        }

        /// <summary>
        /// Récupère le RecordSet temporaire pour une session spécifique
        /// Cherche par le marqueur [SESSION:{id}] dans le Title
        /// </summary>
        public async Task<RecordSetCacheModel?> GetTemporaryRecordSetForSessionAsync(string sessionId)
        {
            // An empty sessionId would build a pattern that matches any title starting with
            // [SESSION:], so it is rejected first and null is returned without running a query.
            if (string.IsNullOrEmpty(sessionId))
            {
                _logger.LogWarning("[VERSION 1.0.5 REPO] GetTemporaryRecordSetForSessionAsync called with null/empty sessionId");
                return null;
            }

            _logger.LogInformation("[VERSION 1.0.6 REPO] GetTemporaryRecordSetForSessionAsync START for session: {SessionId}", sessionId);

            // Selects active temporary rows whose Title starts with [SESSION:id]. When several
            // match, the one with the newest LastAccess wins.
            var query = @"SELECT TOP 1 Id, SourceUrl, UrlHash, CachePath, LastFetch, LastAccess, 
                                RefCount, ExpiresAt, SourceType, UpdateFrequency, Title,
                                IsPrivate, MediaRootId, MediaRootPath, CreatorUserId, IsActive,
                                LastDeviceAccess, DeactivatedDate, DeactivationReason, ScheduledDeletionDate,
                                IsFeatured, FeaturedOrder, FeaturedDate, FeaturedByUserId,
                                ConsecutiveFailures, LastErrorMessage, LastErrorDate, DeactivationType
                           FROM RecordSetCache
                           WHERE RefCount = -1
                           AND IsActive = 1
                           AND Title LIKE @SessionPattern ESCAPE '\'
                           ORDER BY LastAccess DESC";

            try
            {
                // Here the connection is created inside the try block, so a failure while creating
                // it is also logged before being rethrown.
                using var connection = new SqlConnection(_connectionString);
                await connection.OpenAsync();

                using var command = new SqlCommand(query, connection);
                // In SQL Server LIKE, square brackets open a character class, so the pattern
                // escapes them with backslashes, which ESCAPE '\' declares. For sessionId abc, the
                // value is \[SESSION:abc\]%, which matches the title [SESSION:abc] Temporary RSS
                // Feed written by UpdateRecordSetSessionIdAsync. Without the escapes,
                // [SESSION:abc] would match a single character from that set.
                command.Parameters.AddWithValue("@SessionPattern", "\\[SESSION:" + sessionId + "\\]%");

                using var reader = await command.ExecuteReaderAsync();

                if (await reader.ReadAsync())
                {
                    var model = MapReaderToRecordSetCache(reader);
                    _logger.LogInformation("[VERSION 1.0.6 REPO] Found existing temporary RecordSet ID={Id} for session {SessionId}",
                        model.Id, sessionId);
                    return model;
                }

                _logger.LogInformation("[VERSION 1.0.6 REPO] No temporary RecordSet found for session {SessionId}", sessionId);
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetTemporaryRecordSetForSessionAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository GetTemporaryRecordSetForSessionAsync error: " + ex.Message);
                // The exception is rethrown, so unlike in GetAnyTemporaryRecordSetAsync, a failed
                // lookup cannot be mistaken for "no row for this session".
                throw;
            }
        }

        /// <summary>
        /// Met à jour le SessionId d'un RecordSet temporaire
        /// </summary>
        public async Task UpdateRecordSetSessionIdAsync(int recordSetId, string sessionId)
        {
            _logger.LogInformation("[VERSION 1.0.5 REPO] UpdateRecordSetSessionIdAsync START - ID: {Id}, SessionId: {SessionId}",
                recordSetId, sessionId);

            // Builds the title that GetTemporaryRecordSetForSessionAsync searches for. The
            // [SESSION:id] prefix must stay at the very start because the LIKE pattern has no
            // leading wildcard. For sessionId abc, the title is [SESSION:abc] Temporary RSS Feed,
            // and it replaces any previous Title.
            var sessionTitle = $"[SESSION:{sessionId}] Temporary RSS Feed";

            // LastAccess is refreshed in the same statement, so the newly linked row sorts first
            // in the session lookup and in the other temporary lookups.
            var query = @"UPDATE RecordSetCache
                           SET Title = @Title,
                               LastAccess = GETDATE()
                           WHERE Id = @Id";

            try
            {
                using var connection = new SqlConnection(_connectionString);
                await connection.OpenAsync();

                using var command = new SqlCommand(query, connection);
                command.Parameters.AddWithValue("@Id", recordSetId);
                command.Parameters.AddWithValue("@Title", sessionTitle);

                // The row count is not checked, so an unknown id changes nothing but the link is
                // still logged as made.
                await command.ExecuteNonQueryAsync();
                _logger.LogInformation("[VERSION 1.0.5 REPO] RecordSet {Id} linked to session {SessionId}", recordSetId, sessionId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UpdateRecordSetSessionIdAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("RecordsetCacheRepository UpdateRecordSetSessionIdAsync error: " + ex.Message);
                // The exception is rethrown, as in the session lookup, so the caller learns that
                // the link was not written.
                throw;
            }
        }
    }
}
