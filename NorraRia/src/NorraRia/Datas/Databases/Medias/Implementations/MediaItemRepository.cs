/*
 * Reads and writes rows of the MediaItems table in SQL Server, where each row is a file or a
 * directory and its level column holds the compteur of its parent, so trees are walked by matching
 * level to compteur. Each public call that reaches the database opens its own connection: reads
 * use _connectionStringRead and writes use _connectionString, which the constructor sets to the
 * same value. Rows become MediaItems objects through MapReaderToMediaItem, which reads columns by
 * position, so the SELECT * queries and stored procedures depend on the table's column order.
 * Create, update and delete can add entries through ILogsRepository. Failures are logged and
 * turned into null, false, 0, -1, an empty string or the list built so far, and are not thrown.
 */
using NorraRia.Datas.Databases.Medias.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using Microsoft.Data.SqlClient;
using QuaviZo.sources;
using NorraRia.Datas.Databases.Users.Interfaces;
using System.Data;
using Microsoft.Extensions.Logging;

namespace NorraRia.Datas.Databases.Medias.Implementations
{
    /// <summary>
    /// MediaItem repository implementation
    /// 
    /// - Hierarchical directory/file structure with level-based navigation
    /// - Extended search capabilities with date filtering and sub-directory options
    /// - User-based event logging for create, update and delete
    /// - Direct column mappings for media metadata (dimensions, timing, SEI, RTF)
    /// - Archiving of single items or whole hierarchies
    /// </summary>
    public class MediaItemRepository : IMediaItemRepository
    {
        /// <summary>
        /// Connection string for inserts, updates and deletes; the constructor throws
        /// ArgumentNullException when the configuration gives null.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Used by the read methods; it holds the same value as _connectionString, so reads and
        /// writes reach the same database.
        /// </summary>
        private readonly string _connectionStringRead;
        /// <summary>
        /// Company id copied from configuration. CreateAsync stamps it on new rows, and
        /// GetDirectoriesByLevelAsync, GetFilesByLevelAsync, GetRootIdByTypeAsync and the
        /// directories-only search filter by it. Other reads take a companyId argument or have no
        /// company filter. It is public and writable, so changing it affects later calls on this
        /// instance.
        /// </summary>
        public int _companyId;

        private readonly ILogger<MediaItemRepository> _logger;
        /// <summary>
        /// Receives the create, update and delete entries; the delete entries are written without
        /// being given the delete transaction.
        /// </summary>
        private readonly ILogsRepository _logsRepository;

        /// <summary>
        /// Only the connection string, logger and logs repository are null-checked; CompanyId is
        /// copied as given.
        /// </summary>
        public MediaItemRepository(ITVToolsConfiguration tvToolsConfiguration, ILogger<MediaItemRepository> logger, ILogsRepository logsRepository)
        {
            _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(tvToolsConfiguration.ConnectionString));
            _connectionStringRead = _connectionString;
            _companyId = tvToolsConfiguration.CompanyId;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _logsRepository = logsRepository ?? throw new ArgumentNullException(nameof(logsRepository));
        }


        /// <summary>
        /// Returns the row whose compteur equals id, or null when none exists or when any exception
        /// is thrown; only the log tells these two cases apart.
        /// </summary>
        public async Task<MediaItems> GetByIdAsync(int id)
        {
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                _logger.LogInformation("[MediaItemRepository] GetByIdAsync({Id}) opening connection to {Db}", id, connection.Database);
                await connection.OpenAsync();

                // compteur is the identity key filled by SCOPE_IDENTITY on insert, so at most one
                // row is expected and only the first row read is mapped.
                var sql = "SELECT * FROM MediaItems WHERE (((MediaItems.compteur)=@id));";

                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@id", id);

                using var reader = await command.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    var result = MapReaderToMediaItem(reader);
                    _logger.LogInformation("[MediaItemRepository] GetByIdAsync({Id}) found: name={Name}, dirType={DirType}",
                        id, result?.name, result?.dirType);
                    return result;
                }

                _logger.LogWarning("[MediaItemRepository] GetByIdAsync({Id}) not found in database", id);
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[MediaItemRepository] GetByIdAsync({Id}) Error: {Message}", id, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A zero in either argument means no filter on that column, which gives four query shapes;
        /// only the company-filtered shapes are ordered by compteur. On an exception, the rows
        /// mapped before the failure are still returned.
        /// </summary>
        public async Task<List<MediaItems>> GetAllAsync(int companyId = 0, int type = 0)
        {
            var mediaItems = new List<MediaItems>();
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                string sql;
                if (type != 0)
                {
                    if (companyId != 0)
                    {
                        sql = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@companyId) AND ((MediaItems.type)=@type)) ORDER BY MediaItems.compteur;";
                    }
                    else
                    {
                        sql = "SELECT * FROM MediaItems WHERE ((MediaItems.type)=@type);";
                    }
                }
                else
                {
                    if (companyId != 0)
                    {
                        sql = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@companyId)) ORDER BY MediaItems.compteur;";
                    }
                    else
                    {
                        sql = "SELECT * FROM MediaItems;";
                    }
                }

                using var command = new SqlCommand(sql, connection);

                if (companyId != 0)
                    command.Parameters.AddWithValue("@companyId", companyId);
                // Example: type 3 sends 2 to @type and type 1 sends 0, so a real stored type of 0
                // is reached through 1, while 0 itself means no type filter.
                if (type != 0)
                    command.Parameters.AddWithValue("@type", type - 1); // Convert Delphi type (1,2,3) to SQL type (0,1,2)

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var mediaItem = MapReaderToMediaItem(reader);
                    mediaItems.Add(mediaItem);
                }

                return mediaItems;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving MediaItems list: {Message}", ex.Message);
                return mediaItems;
            }
        }

        /// <summary>
        /// Adds every row whose level equals levelId, meaning all direct children of that parent in
        /// any company. Each row is stamped with the caller's root and attached values, which are
        /// not read from the database. When existingList is given, rows are appended to that same
        /// list and it is returned, so repeated calls can gather several levels into one list.
        /// </summary>
        public async Task<List<MediaItems>> GetByLevelAsync(int levelId, List<MediaItems>? existingList = null, string root = "", bool attached = false)
        {
            var mediaItems = existingList ?? new List<MediaItems>();
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                string sql = "SELECT * FROM MediaItems WHERE MediaItems.level=@levelId;";

                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@levelId", levelId);

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var mediaItem = MapReaderToMediaItem(reader);
                    mediaItem.root = root;
                    mediaItem.attached = attached;
                    mediaItems.Add(mediaItem);
                }

                return mediaItems;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving MediaItems for level {LevelId}: {Message}", levelId, ex.Message);
                return mediaItems;
            }
        }

        /// <summary>
        /// Returns the direct children of levelId that are directories (dirType 1) for _companyId.
        /// Rows with dirType 2, which CreateRootDirectoryAsync uses for roots, are left out here
        /// and in GetFilesByLevelAsync.
        /// </summary>
        public async Task<List<MediaItems>> GetDirectoriesByLevelAsync(int levelId)
        {
            var directories = new List<MediaItems>();
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                string sql = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@companyId) AND ((MediaItems.level)=@levelId) AND ((MediaItems.dirType)=1));";

                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@companyId", _companyId);
                command.Parameters.AddWithValue("@levelId", levelId);

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var mediaItem = MapReaderToMediaItem(reader);
                    directories.Add(mediaItem);
                }

                return directories;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving directory MediaItems for level {LevelId}: {Message}", levelId, ex.Message);
                return directories;
            }
        }

        /// <summary>
        /// Works like GetDirectoriesByLevelAsync but selects dirType 0, the file rows; an empty
        /// list comes back both when none exist and on error.
        /// </summary>
        public async Task<List<MediaItems>> GetFilesByLevelAsync(int levelId)
        {
            var files = new List<MediaItems>();
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                string sql = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@companyId) AND ((MediaItems.level)=@levelId) AND ((MediaItems.dirType)=0));";

                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@companyId", _companyId);
                command.Parameters.AddWithValue("@levelId", levelId);

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var mediaItem = MapReaderToMediaItem(reader);
                    files.Add(mediaItem);
                }

                return files;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving file MediaItems for level {LevelId}: {Message}", levelId, ex.Message);
                return files;
            }
        }

        /// <summary>
        /// Inserts the item, writes its new compteur back into the same object and returns it, or
        /// returns null on any exception. The caller's company_ID is replaced by _companyId before
        /// the insert. nameForSearch is derived from name and title, and username is stored as
        /// createdBy, while the log entry is written with user 0.
        /// </summary>
        public async Task<MediaItems?> CreateAsync(MediaItems mediaItem, string? username = "")
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                mediaItem.company_ID = _companyId;

                await connection.OpenAsync();

                string sql = @"
                INSERT INTO MediaItems(
                    [type],[level],[name],[nameForSearch],[dirType],[title],[subtype],
                    [sizex],[sizey],[lastModified],[created],[createdBy],[company_ID],
                    [Duration],[encoded]
                ) VALUES (
                    @type,@level,@name,@nameForSearch,@dirType,@title,@subtype,
                    @sizex,@sizey,@lastModified,@created,@createdBy,@companyId,
                    @duration,@encoded
                );
                SELECT SCOPE_IDENTITY();";

                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@type", mediaItem.type);
                command.Parameters.AddWithValue("@level", mediaItem.level);
                command.Parameters.AddWithValue("@name", mediaItem.name ?? "");
                // Example: name "ID0042.mp4" with title "Evening_News" stores "Evening News" as
                // nameForSearch, because the title wins when the name starts with ID.
                command.Parameters.AddWithValue("@nameForSearch", GetNameForSearch(mediaItem.name, mediaItem.title) ?? "");
                command.Parameters.AddWithValue("@dirType", mediaItem.dirType);
                command.Parameters.AddWithValue("@title", mediaItem.title ?? "");
                command.Parameters.AddWithValue("@subtype", mediaItem.subtype ?? "");
                command.Parameters.AddWithValue("@sizex", mediaItem.sizex);
                command.Parameters.AddWithValue("@sizey", mediaItem.sizey);

                // Special handling for directories (type=1, dirType=1)
                if (mediaItem.type == 1 && mediaItem.dirType == 1)
                {
                    command.Parameters.AddWithValue("@lastModified", new DateTime(1900, 1, 1));
                }
                else
                {
                    command.Parameters.AddWithValue("@lastModified", DateTime.Now);
                }

                command.Parameters.AddWithValue("@created", DateTime.Now);
                command.Parameters.AddWithValue("@createdBy", username ?? "");
                command.Parameters.AddWithValue("@companyId", mediaItem.company_ID);
                command.Parameters.AddWithValue("@duration", mediaItem.duration);
                command.Parameters.AddWithValue("@encoded", mediaItem.encoded);

                // SCOPE_IDENTITY returns the identity created by the INSERT in this same batch as
                // a decimal, hence Convert.ToInt32; it must stay in this command text to refer to
                // this insert.
                mediaItem.compteur = Convert.ToInt32(await command.ExecuteScalarAsync());

                // Log the creation
                var log = new logs()
                {
                    dt = DateTime.Now,
                    idElt = mediaItem.compteur,
                    idUser = 0,
                    type = 10,
                    Param1 = "create: " + mediaItem.name
                };
                // The log insert sits inside the same try, so if it throws, the method returns
                // null although the row is already inserted and compteur is already set on the
                // object.
                await _logsRepository.InsertLogAsync(log);

                return mediaItem;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating MediaItem {Name}: {Message}", mediaItem.name, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Rewrites the editable columns of the row matched by compteur. useExtendedUpdate adds
        /// canvaId, lastModifiedBy and Param6 to the SET list, and both forms reset flag to
        /// 'false'. A log entry is written only when userId is nonzero.
        /// </summary>
        public async Task<bool> UpdateAsync(MediaItems mediaItem, int userId = 0, bool useExtendedUpdate = false)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                string sql;
                if (!useExtendedUpdate)
                {
                    sql = @"
                    UPDATE MediaItems SET 
                        [lastModified]=@lastModified,
                        [name]=@name,
                        [nameForSearch]=@nameForSearch,
                        [subtype]=@subtype,
                        [title]=@title,
                        [description]=@description,
                        [paramSEI]=@paramSEI,
                        [condSEI]=@condSEI,
                        [descriptionRTF]=@descriptionRTF,
                        [flag]='false',
                        [Duration]=@duration,
                        [sizex]=@sizex,
                        [sizey]=@sizey,
                        [typeIDRens]=@typeIDRens,
                        [realName]=@realName 
                    WHERE ((MediaItems.[compteur])=@compteur);";
                }
                else
                {
                    sql = @"
                    UPDATE MediaItems SET 
                        [lastModified]=@lastModified,
                        [name]=@name,
                        [nameForSearch]=@nameForSearch,
                        [subtype]=@subtype,
                        [title]=@title,
                        [description]=@description,
                        [paramSEI]=@paramSEI,
                        [condSEI]=@condSEI,
                        [descriptionRTF]=@descriptionRTF,
                        [flag]='false',
                        [Duration]=@duration,
                        [sizex]=@sizex,
                        [sizey]=@sizey,
                        [typeIDRens]=@typeIDRens,
                        [realName]=@realName,
                        [canvaId]=@canvaId,
                        [lastModifiedBy]=@lastModifiedBy,
                        [Param6]=@param6 
                    WHERE ((MediaItems.[compteur])=@compteur);";
                }

                using var command = new SqlCommand(sql, connection);

                // Field length validation
                string subtypeValidated = ValidateLength(mediaItem.subtype, 255);
                string titleValidated = ValidateLength(mediaItem.title, 255);
                string descriptionValidated = ValidateLength(mediaItem.description, 255);
                string realNameValidated = ValidateLength(mediaItem.realName, 255);

                // Special handling for directories (type=1, dirType=1)
                DateTime lastModifiedValue = (mediaItem.type == 1 && mediaItem.dirType == 1)
                    ? mediaItem.lastModified
                    : DateTime.Now;

                command.Parameters.AddWithValue("@compteur", mediaItem.compteur);
                command.Parameters.AddWithValue("@lastModified", lastModifiedValue);
                command.Parameters.AddWithValue("@name", mediaItem.name ?? "");
                command.Parameters.AddWithValue("@nameForSearch", GetNameForSearch(mediaItem.name, mediaItem.title) ?? "");
                command.Parameters.AddWithValue("@subtype", subtypeValidated ?? "");
                command.Parameters.AddWithValue("@title", titleValidated ?? "");
                command.Parameters.AddWithValue("@description", descriptionValidated ?? "");
                command.Parameters.AddWithValue("@duration", mediaItem.duration);
                command.Parameters.AddWithValue("@sizex", mediaItem.sizex);
                command.Parameters.AddWithValue("@sizey", mediaItem.sizey);
                command.Parameters.AddWithValue("@typeIDRens", mediaItem._typeIDRens);
                command.Parameters.AddWithValue("@realName", realNameValidated ?? "");

                // Handle large text fields (SEI, RTF)
                if (string.IsNullOrEmpty(mediaItem.paramSEI))
                {
                    command.Parameters.AddWithValue("@paramSEI", "");
                }
                else
                {
                    int len = mediaItem.paramSEI.Length;
                    var param = command.Parameters.Add("@paramSEI", SqlDbType.NText, (len + 1) * 2);
                    param.Value = mediaItem.paramSEI;
                }

                if (string.IsNullOrEmpty(mediaItem.condSEI))
                {
                    command.Parameters.AddWithValue("@condSEI", "");
                }
                else
                {
                    int len = mediaItem.condSEI.Length;
                    var param = command.Parameters.Add("@condSEI", SqlDbType.NText, (len + 1) * 2);
                    param.Value = mediaItem.condSEI;
                }

                if (string.IsNullOrEmpty(mediaItem.descriptionRTF))
                {
                    command.Parameters.AddWithValue("@descriptionRTF", "");
                }
                else
                {
                    int len = mediaItem.descriptionRTF.Length;
                    var param = command.Parameters.Add("@descriptionRTF", SqlDbType.NText, (len + 1) * 2);
                    param.Value = mediaItem.descriptionRTF;
                }

                // These three parameters are added only for the extended statement, the only one
                // that references them.
                if (useExtendedUpdate)
                {
                    command.Parameters.AddWithValue("@canvaId", mediaItem.canvaId ?? "");
                    command.Parameters.AddWithValue("@lastModifiedBy", mediaItem.lastModifiedBy ?? "");
                    command.Parameters.AddWithValue("@param6", mediaItem.Param6 ?? "");
                }

                // The affected-row count is discarded, so a compteur that matches no row still
                // ends in true, unlike UpdateLevelAsync, which checks the count.
                await command.ExecuteNonQueryAsync();

                // Log the update if userId provided
                if (userId != 0)
                {
                    var log = new logs()
                    {
                        dt = DateTime.Now,
                        idElt = mediaItem.compteur,
                        idUser = userId,
                        type = 9,
                        Param1 = "update: " + mediaItem.name
                    };
                    await _logsRepository.InsertLogAsync(log);
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating MediaItem {Id}: {Message}", mediaItem.compteur, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Moves a row by setting level, which the rest of this class treats as the parent's
        /// compteur. It returns true only when a row with that id existed. Children keep pointing
        /// at the moved row, so its whole subtree moves with it.
        /// </summary>
        public async Task<bool> UpdateLevelAsync(int id, int level)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                string sql = "UPDATE MediaItems SET MediaItems.[level]=@level WHERE ((MediaItems.[compteur])=@id);";
                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@level", level);
                command.Parameters.AddWithValue("@id", id);

                return await command.ExecuteNonQueryAsync() > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating level for MediaItem {Id}: {Message}", id, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sets the encoded column; it returns true only when a row matched, and false when none
        /// matched or on error.
        /// </summary>
        public async Task<bool> UpdateEncodedStatusAsync(int id, int encodedLevel)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                string sql = "UPDATE MediaItems SET MediaItems.[encoded]=@encodedLevel WHERE ((MediaItems.[compteur])=@id);";
                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@encodedLevel", encodedLevel);
                command.Parameters.AddWithValue("@id", id);

                return await command.ExecuteNonQueryAsync() > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating encoded status for MediaItem {Id}: {Message}", id, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes the row, its whole subtree when isDirectory is true, and their rows in related
        /// tables, all in one transaction. A failure inside rolls everything back and returns
        /// false. Only the top item is logged, with the given userId and name.
        /// </summary>
        public async Task<bool> DeleteAsync(int id, bool isDirectory, int userId = 0, string name = "")
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                // BeginTransactionAsync returns a DbTransaction; the cast gives the SqlTransaction
                // that the SqlCommand constructors below need.
                using var transaction = (SqlTransaction)await connection.BeginTransactionAsync();

                try
                {
                    await DeleteMediaItemRecursiveAsync(connection, transaction, id, isDirectory, userId, name);
                    await transaction.CommitAsync();
                    return true;
                }
                catch (Exception ex)
                {
                    // Failures before the transaction exists, such as opening the connection, land
                    // in the outer catch instead and do not need a rollback.
                    await transaction.RollbackAsync();
                    _logger.LogError(ex, "Transaction failed when deleting MediaItem {Id}: {Message}", id, ex.Message);
                    return false;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting MediaItem {Id}: {Message}", id, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Scans all rows at this level and type, in any company, in compteur order, and returns
        /// the first whose name matches ignoring case. When includeArchived is false, archived
        /// matches are skipped and the scan moves on to later rows. It returns null when nothing
        /// matches or on error.
        /// </summary>
        public async Task<MediaItems?> FindByNameAsync(string name, int level, int type, bool includeArchived = false)
        {
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                string sql = "SELECT * FROM MediaItems WHERE (((MediaItems.level)=@level) AND ((MediaItems.type)=@type)) ORDER BY MediaItems.compteur;";

                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@level", level);
                command.Parameters.AddWithValue("@type", type);

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var mediaItem = MapReaderToMediaItem(reader);
                    // Example: a requested "Clip.MP4" matches a stored "clip.mp4".
                    if (string.Compare(mediaItem.name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (includeArchived || !mediaItem.archived)
                        {
                            return mediaItem;
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error finding MediaItem by name {Name}: {Message}", name, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Uses the same scan and matching as FindByNameAsync but returns only compteur; 0 means
        /// not found or error.
        /// </summary>
        public async Task<int> FindIdByNameAsync(string name, int level, int type, bool includeArchived = false)
        {
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                string sql = "SELECT * FROM MediaItems WHERE (((MediaItems.level)=@level) AND ((MediaItems.type)=@type)) ORDER BY MediaItems.compteur;";

                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@level", level);
                command.Parameters.AddWithValue("@type", type);

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var mediaItem = MapReaderToMediaItem(reader);
                    if (string.Compare(mediaItem.name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (includeArchived || !mediaItem.archived)
                        {
                            return mediaItem.compteur;
                        }
                    }
                }

                return 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error finding MediaItem ID by name {Name}: {Message}", name, ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Works like FindByNameAsync but compares title ignoring case, first with the whole
        /// argument and then with its last extension removed. The first non-archived row in
        /// compteur order that matches either form wins.
        /// </summary>
        public async Task<MediaItems?> FindByTitleAsync(string title, int level, int type, bool includeArchived = false)
        {
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                // Extract title without extension
                string titleWithoutExtension = "";
                int dotIndex = title.LastIndexOf('.');
                if (dotIndex != -1)
                {
                    titleWithoutExtension = title.Substring(0, dotIndex);
                }

                string sql = "SELECT * FROM MediaItems WHERE (((MediaItems.level)=@level) AND ((MediaItems.type)=@type)) ORDER BY MediaItems.compteur;";

                // This runs at information level on every call, and the loop below logs every
                // non-archived row it scans, so large levels produce many entries.
                _logger.LogInformation("FindByTitleAsync query=" + sql + " level=" + level + " type=" + type + " includeArchived=" + includeArchived);

                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@level", level);
                command.Parameters.AddWithValue("@type", type);

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var mediaItem = MapReaderToMediaItem(reader);

                    if (mediaItem != null)
                    {
                        if (includeArchived || !mediaItem.archived)
                        {
                            _logger.LogInformation("FindByTitleAsync found " + mediaItem.name + " id=" + mediaItem.compteur + " mediaItem.title=" + mediaItem.title + " title=" + title + " titleWithoutExtension=" + titleWithoutExtension);
                            if (string.Compare(mediaItem.title, title, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                return mediaItem;
                            }
                            else if (!string.IsNullOrEmpty(titleWithoutExtension) &&
                                     string.Compare(mediaItem.title, titleWithoutExtension, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                return mediaItem;
                            }
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error finding MediaItem by title {Title}: {Message}", title, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Appends rows of one type to existingList, or to a new list, ordered by name.
        /// subDirOption picks the scope: 1 uses the levels in subDirsList, 2 uses every directory
        /// of _companyId, and any other value uses the single level. Non-empty searchText adds a
        /// full-text prefix search over name, title and nameForSearch, and a nonzero createDateMode
        /// adds a created-date range with both bounds inclusive. On error, the list is returned
        /// with whatever had been added.
        /// </summary>
        public async Task<List<MediaItems>> SearchByTextAsync(string searchText, int type, int level, int subDirOption, string subDirsList, List<int> subDirs, int createDateMode, List<MediaItems>? existingList = null)
        {
            var results = existingList ?? new List<MediaItems>();
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                string dateFilter = "";
                string textFilter = "";

                // Date filtering based on createDateMode
                if (createDateMode != 0)
                {
                    dateFilter = " AND ((MediaItems.created)>=@startDate) AND ((MediaItems.created)<=@endDate)";
                }

                // Text filtering
                if (!string.IsNullOrEmpty(searchText))
                {
                    // CONTAINS is SQL Server full-text search, so these columns need a full-text
                    // index for the query to run.
                    textFilter = " AND Contains((name, title, nameForSearch), @searchPattern)";
                }

                string sql;
                switch (subDirOption)
                {
                    case 1: // Specific sub-directories
                        // Only tokens that parse as integers are kept, so " 12, x ,7" becomes
                        // "12,7". If no token is kept, the query text holds IN (), the server
                        // rejects it, and the catch returns the list unchanged.
                        string safeSubDirsList = string.Join(",", (subDirsList ?? "").Split(',').Select(s => s.Trim()).Where(s => int.TryParse(s, out _)));
                        sql = $"SELECT * FROM MediaItems WHERE (((MediaItems.level) IN ({safeSubDirsList})) AND ((MediaItems.type)=@type) {textFilter} {dateFilter}) ORDER BY MediaItems.name;";
                        break;

                    case 2: // Only directories
                        sql = $"SELECT * FROM MediaItems WHERE ((MediaItems.dirType=1) AND ((MediaItems.company_ID)=@companyId) AND ((MediaItems.type)=@type) {textFilter} {dateFilter}) ORDER BY MediaItems.name;";
                        break;

                    default: // Current directory only
                        sql = $"SELECT * FROM MediaItems WHERE (((MediaItems.level)=@level) AND ((MediaItems.type)=@type) {textFilter} {dateFilter}) ORDER BY MediaItems.name;";
                        break;
                }

                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@type", type);

                // Option 2 names @companyId and no @level, while the other shapes name @level and
                // no @companyId, so each query gets exactly the parameters it uses.
                if (subDirOption != 2)
                    command.Parameters.AddWithValue("@level", level);
                else
                    command.Parameters.AddWithValue("@companyId", _companyId);

                // Example: searchText news becomes "news*" with the quotes included, a prefix term
                // that matches words starting with news.
                if (!string.IsNullOrEmpty(searchText))
                    command.Parameters.AddWithValue("@searchPattern", "\"" + searchText + "*\"");

                // Date parameters
                if (createDateMode != 0)
                {
                    // A createDateMode outside 1 to 3 leaves both bounds at this same constant, so
                    // only rows created at exactly that instant match.
                    DateTime startDate = new DateTime(1900, 1, 1);
                    DateTime endDate = new DateTime(1900, 1, 1);

                    switch (createDateMode)
                    {
                        // Example: run on a Wednesday afternoon, the range runs from Wednesday
                        // midnight to Sunday midnight.
                        case 1: // From today
                            DateTime today = DateTime.Now;
                            startDate = new DateTime(today.Year, today.Month, today.Day);
                            endDate = startDate.AddDays(4);
                            break;

                        // Example: run on a Thursday, the range starts at Monday midnight and ends
                        // at Friday midnight, covering the three previous days and today.
                        case 2: // From three days ago
                            endDate = DateTime.Now;
                            endDate = endDate.AddDays(-3);
                            startDate = new DateTime(endDate.Year, endDate.Month, endDate.Day);
                            endDate = startDate.AddDays(4);
                            break;

                        case 3: // This week (Monday baseline)
                            DateTime mondayBase = DateTime.Now;
                            // DayOfWeek counts Sunday as 0, and the remap counts from Monday
                            // instead. Wednesday (3) becomes 2 and is moved back two days, and
                            // Sunday becomes 6 and is moved back to the Monday before it. The end,
                            // eight days after that Monday, is the following Tuesday at midnight.
                            int dayOfWeek = (int)mondayBase.DayOfWeek;
                            if (dayOfWeek == 0) dayOfWeek = 6; // Sunday to 6
                            else dayOfWeek--; // Monday to 0

                            if (dayOfWeek != 0)
                                mondayBase = mondayBase.AddDays(-dayOfWeek);

                            startDate = new DateTime(mondayBase.Year, mondayBase.Month, mondayBase.Day);
                            endDate = startDate.AddDays(8);
                            break;
                    }

                    command.Parameters.AddWithValue("@startDate", startDate);
                    command.Parameters.AddWithValue("@endDate", endDate);

                    _logger.LogDebug("Date search range: {StartDate} to {EndDate}", startDate.ToShortDateString(), endDate.ToShortDateString());
                }

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var mediaItem = MapReaderToMediaItem(reader);
                    if (mediaItem != null)
                    {
                        results.Add(mediaItem);
                    }
                }

                _logger.LogDebug("Found {Count} results for search text: {Text}", results.Count, searchText);
                return results;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error searching MediaItems by text {Text}: {Message}", searchText, ex.Message);
                return results;
            }
        }

        /// <summary>
        /// Returns the first row of the given company, type and parent directory whose name equals
        /// fileName exactly, including case, unlike FindByNameAsync; archived rows are not skipped.
        /// </summary>
        public async Task<MediaItems?> CheckIfMediaExistsAsync(int companyId, int directoryId, string fileName, int type)
        {
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                string sql = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@companyId) AND((MediaItems.type)=@type) AND ((MediaItems.level)=@directoryId));";

                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@companyId", companyId);
                command.Parameters.AddWithValue("@type", type);
                command.Parameters.AddWithValue("@directoryId", directoryId);

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var mediaItem = MapReaderToMediaItem(reader);
                    if (mediaItem.name == fileName)
                    {
                        return mediaItem;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error checking if media exists: {FileName}, {Message}", fileName, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Root rows have level 0. This returns the compteur of the first such row the server
        /// yields for _companyId and type (the query has no ORDER BY), or 0 when none exists or on
        /// error.
        /// </summary>
        public async Task<int> GetRootIdByTypeAsync(int type)
        {
            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                string sql = "SELECT * FROM MediaItems WHERE (((MediaItems.company_ID)=@companyId) AND((MediaItems.type)=@type) AND ((MediaItems.level)=0));";

                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@companyId", _companyId);
                command.Parameters.AddWithValue("@type", type);

                using var reader = await command.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    var mediaItem = MapReaderToMediaItem(reader);
                    return mediaItem.compteur;
                }

                return 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting root MediaItem ID for type {Type}: {Message}", type, ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Inserts a root row (level 0, type 1, dirType 2) for the given company, with created
        /// equal to lastModified, and returns it with its new compteur, or null on error. Unlike
        /// CreateAsync, it takes companyId from the argument, leaves nameForSearch and createdBy
        /// unset and writes no log entry. GetRootIdByTypeAsync(1) finds the row only when companyId
        /// equals _companyId.
        /// </summary>
        public async Task<MediaItems?> CreateRootDirectoryAsync(string directoryName, string displayName, int companyId)
        {
            var mediaItem = new MediaItems
            {
                level = 0,
                type = 1,
                dirType = 2, // RootDir
                company_ID = companyId,
                name = directoryName,
                title = displayName,
                lastModified = DateTime.Now,
                duration = 0
            };

            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                string sql = @"
                INSERT INTO MediaItems(
                    [type],[level],[name],[dirType],[title],[subtype],
                    [sizex],[sizey],[lastModified],[created],[company_ID],[Duration]
                ) VALUES (
                    @type,@level,@name,@dirType,@title,@subtype,
                    @sizex,@sizey,@lastModified,@created,@companyId,@duration
                );
                SELECT SCOPE_IDENTITY();";

                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@type", mediaItem.type);
                command.Parameters.AddWithValue("@level", mediaItem.level);
                command.Parameters.AddWithValue("@name", mediaItem.name);
                command.Parameters.AddWithValue("@dirType", mediaItem.dirType);
                command.Parameters.AddWithValue("@title", mediaItem.title);
                command.Parameters.AddWithValue("@subtype", mediaItem.subtype ?? "");
                command.Parameters.AddWithValue("@sizex", mediaItem.sizex);
                command.Parameters.AddWithValue("@sizey", mediaItem.sizey);
                command.Parameters.AddWithValue("@lastModified", mediaItem.lastModified);
                command.Parameters.AddWithValue("@created", mediaItem.lastModified);
                command.Parameters.AddWithValue("@companyId", mediaItem.company_ID);
                command.Parameters.AddWithValue("@duration", mediaItem.duration);

                mediaItem.compteur = Convert.ToInt32(await command.ExecuteScalarAsync());

                return mediaItem;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating root directory {Name}: {Message}", directoryName, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sets Duration on one row; it returns true only when a row matched.
        /// </summary>
        public async Task<bool> UpdateDurationAsync(int id, int duration)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                string sql = "UPDATE MediaItems SET MediaItems.[Duration]=@duration WHERE ((MediaItems.[compteur])=@id);";
                using var command = new SqlCommand(sql, connection);
                command.Parameters.AddWithValue("@duration", duration);
                command.Parameters.AddWithValue("@id", id);

                return await command.ExecuteNonQueryAsync() > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating duration for MediaItem {Id}: {Message}", id, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Stamps the same current time on each listed item's lastModified, with one UPDATE per
        /// item on one connection and no transaction. An error partway leaves the earlier items
        /// updated and returns false. A null or empty list returns false without touching the
        /// database; otherwise the result is true even if some ids matched no row.
        /// </summary>
        public async Task<bool> UpdateLastModifiedDateAsync(List<MediaItems> mediaItems)
        {
            if (mediaItems == null || mediaItems.Count == 0)
            {
                _logger.LogDebug("UpdateLastModifiedDateAsync: No items to update");
                return false;
            }

            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();
                var now = DateTime.Now;

                foreach (var mediaItem in mediaItems)
                {
                    string sql = "UPDATE MediaItems SET [lastModified]=@lastModified WHERE ((MediaItems.[compteur])=@id);";
                    using var command = new SqlCommand(sql, connection);
                    command.Parameters.AddWithValue("@lastModified", now);
                    command.Parameters.AddWithValue("@id", mediaItem.compteur);

                    await command.ExecuteNonQueryAsync();
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating last modified date for {Count} MediaItems: {Message}", mediaItems.Count, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Maps SqlDataReader to MediaItems object
        /// Handles all MediaItems table columns including extended and archive fields
        /// </summary>
        private MediaItems MapReaderToMediaItem(SqlDataReader reader)
        {
            // The ordinals below assume the columns come in table order, so any stored-procedure
            // result mapped here must follow that order too, and adding or reordering table
            // columns shifts every index. A NULL column leaves its property at the default.
            var mediaItem = new MediaItems();

            // Basic fields
            if (!reader.IsDBNull(0)) mediaItem.compteur = reader.GetInt32(0);                    // compteur
            if (!reader.IsDBNull(1)) mediaItem.type = reader.GetInt32(1);                        // type  
            if (!reader.IsDBNull(2)) mediaItem.level = reader.GetInt32(2);                       // level
            if (!reader.IsDBNull(3)) mediaItem.name = reader.GetString(3);                       // name
            if (!reader.IsDBNull(4)) mediaItem.dirType = reader.GetInt32(4);                     // dirType
            if (!reader.IsDBNull(5)) mediaItem.title = reader.GetString(5);                      // title
            if (!reader.IsDBNull(6)) mediaItem.description = reader.GetString(6);                // description
            if (!reader.IsDBNull(7)) mediaItem.subtype = reader.GetString(7);                    // subtype
            if (!reader.IsDBNull(8)) mediaItem.sizex = reader.GetInt32(8);                       // sizex
            if (!reader.IsDBNull(9)) mediaItem.sizey = reader.GetInt32(9);                       // sizey
            if (!reader.IsDBNull(10)) mediaItem.lastModified = reader.GetDateTime(10);           // lastModified
            if (!reader.IsDBNull(11)) mediaItem.company_ID = reader.GetInt32(11);                // company_ID
            // Column 12 is flag (not used)
            if (!reader.IsDBNull(13)) mediaItem.duration = reader.GetInt32(13);                  // Duration
            if (!reader.IsDBNull(14)) mediaItem.paramSEI = reader.GetString(14);                 // paramSEI
            if (!reader.IsDBNull(15)) mediaItem.condSEI = reader.GetString(15);                  // condSEI
            if (!reader.IsDBNull(16)) mediaItem.descriptionRTF = reader.GetString(16);           // descriptionRTF
            if (!reader.IsDBNull(17)) mediaItem._typeIDRens = reader.GetInt32(17);               // typeIDRens
            if (!reader.IsDBNull(18)) mediaItem.realName = reader.GetString(18);                 // realName
            if (!reader.IsDBNull(19)) mediaItem.created = reader.GetDateTime(19);                // created
            if (!reader.IsDBNull(20)) mediaItem.encoded = reader.GetInt32(20);                   // encoded

            // Extended fields
            if (!reader.IsDBNull(21)) mediaItem.masterLevel = reader.GetInt32(21);               // masterLevel
            if (!reader.IsDBNull(22)) mediaItem.Param6 = reader.GetString(22);                   // param6
            if (!reader.IsDBNull(23)) mediaItem.canvaId = reader.GetString(23);                  // canvaId
            if (!reader.IsDBNull(24)) mediaItem.createdBy = reader.GetString(24);                // createdBy
            if (!reader.IsDBNull(25)) mediaItem.lastModifiedBy = reader.GetString(25);           // lastModifiedBy
            if (!reader.IsDBNull(26)) mediaItem.nameForSearch = reader.GetString(26);            // nameForSearch

            // Archive fields (optional - may not exist in all queries)
            try
            {
                // Each archive column is read only when the result has that many columns. Any
                // exception from these reads, such as a cast error, is swallowed, and the later
                // archive fields keep their defaults.
                if (reader.FieldCount > 27 && !reader.IsDBNull(27)) mediaItem.archived = reader.GetBoolean(27);                 // archived
                if (reader.FieldCount > 28 && !reader.IsDBNull(28)) mediaItem.archivedDate = reader.GetDateTime(28);            // archivedDate
                if (reader.FieldCount > 29 && !reader.IsDBNull(29)) mediaItem.archiveType = reader.GetInt32(29);                 // archiveType
                if (reader.FieldCount > 30 && !reader.IsDBNull(30)) mediaItem.archivedBy = reader.GetInt32(30);                  // archivedBy
                if (reader.FieldCount > 31 && !reader.IsDBNull(31)) mediaItem.archivedByEmail = reader.GetString(31);            // archivedByEmail
            }
            catch
            {
                // Archive columns don't exist in this query
            }

            // Set change flag to false initially
            mediaItem.change = false;

            return mediaItem;
        }

        /// <summary>
        /// Recursive deletion
        /// Deletes directory and all children, plus related system tables
        /// </summary>
        private async Task DeleteMediaItemRecursiveAsync(SqlConnection connection, SqlTransaction transaction, int id, bool isDirectory, int userId, string name)
        {
            // Children are rows whose level equals this id. Only their ids are collected, and the
            // reader is closed before recursing, because the connection cannot run the child
            // commands while a reader is still open on it unless MARS is enabled.
            if (isDirectory)
            {
                // Find and delete all children first
                string childSql = "SELECT * FROM MediaItems WHERE ((MediaItems.level)=@id);";
                using var childCommand = new SqlCommand(childSql, connection, transaction);
                childCommand.Parameters.AddWithValue("@id", id);

                var childIds = new List<int>();
                using (var childReader = await childCommand.ExecuteReaderAsync())
                {
                    while (await childReader.ReadAsync())
                    {
                        if (!childReader.IsDBNull(0))
                        {
                            childIds.Add(childReader.GetInt32(0));
                        }
                    }
                }

                // Recursively delete all children
                foreach (var childId in childIds)
                {
                    // Each child is treated as a directory, so a file child also runs the child
                    // query, which finds nothing. Children pass userId 0 and are not logged. The
                    // recursion goes one call deeper for each tree level.
                    await DeleteMediaItemRecursiveAsync(connection, transaction, childId, true, 0, "");
                }
            }

            // Delete from all related system tables
            var deleteQueries = new[]
            {
            "DELETE FROM EmergencyTimes WHERE (((EmergencyTimes.databaseID)=@id));",
            "DELETE FROM RensDate WHERE (((RensDate.numId)=@id));",
            "DELETE FROM RensNum WHERE (((RensNum.numId)=@id));",
            "DELETE FROM RensString WHERE (((RensString.numId)=@id));",
            "DELETE FROM RensMemo WHERE (((RensMemo.numId)=@id));",
            "DELETE FROM ScheduleElementItems WHERE ((ScheduleElementItems.MediaItemID)=@id);",
            "DELETE FROM databaseValidation WHERE ((databaseValidation.databaseId)=@id);",
            "DELETE FROM masterDBKeywords WHERE ((masterDBKeywords.databaseID)=@id);",
            "DELETE FROM MediasDatabases WHERE ((MediasDatabases.databaseId)=@id);"
        };

            // Execute all related table deletions
            foreach (var deleteQuery in deleteQueries)
            {
                // A command on a connection with a pending local transaction must be given that
                // transaction or SqlClient refuses to run it, hence the third constructor
                // argument.
                using var tableCommand = new SqlCommand(deleteQuery, connection, transaction);
                tableCommand.Parameters.AddWithValue("@id", id);
                await tableCommand.ExecuteNonQueryAsync();
            }

            // Delete from MediaItems (without company filter)
            string deleteSql = "DELETE FROM MediaItems WHERE (((MediaItems.compteur)=@id));";
            using var deleteCommand = new SqlCommand(deleteSql, connection, transaction);
            deleteCommand.Parameters.AddWithValue("@id", id);
            await deleteCommand.ExecuteNonQueryAsync();

            // Log the deletion if userId provided
            if (userId != 0)
            {
                // The entry carries type 11, idElt 0 and the caller-supplied name instead of any
                // data read from the deleted row.
                var log = new logs()
                {
                    dt = DateTime.Now,
                    idElt = 0,
                    idUser = userId,
                    type = 11,
                    Param1 = name
                };
                await _logsRepository.InsertLogAsync(log);
            }
        }

        /// <summary>
        /// Name for search generation
        /// Logic: if title exists AND name starts with "ID" → use title, else use name
        /// Replace underscores and dots with spaces, trim
        /// </summary>
        private string GetNameForSearch(string name, string title)
        {
            // An empty name gives "" even when a title exists.
            if (string.IsNullOrEmpty(name)) return "";

            string nameForSearch;
            // Example: name "id_77" with title "Night.Show" gives "Night Show", and name
            // "beach_day.mov" gives "beach day mov".
            if (!string.IsNullOrEmpty(title) && name.StartsWith("ID", StringComparison.OrdinalIgnoreCase))
            {
                nameForSearch = title.Replace('_', ' ');
            }
            else
            {
                nameForSearch = name.Replace('_', ' ');
            }

            nameForSearch = nameForSearch.Replace('.', ' ').Trim();
            return nameForSearch;
        }

        /// <summary>
        /// Inline field length validation helper
        /// </summary>
        private string ValidateLength(string? name, int len)
        {
            if (string.IsNullOrEmpty(name)) return "";

            string result = "";
            // Example with len 255: a 251-character string becomes its first 250 characters plus
            // "...", while a 250-character string passes unchanged.
            if (name != null && name != "" && len > 5)
            {
                int Loop1 = name.Length;
                if (Loop1 > (len - 5))
                {
                    result = name.Substring(0, len - 5) + "...";
                }
                else
                {
                    result = name;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the full path of a media item by its database ID using the GetMediaFullPath stored procedure
        /// </summary>
        public async Task<string> GetMediaFullPathSQLAsync(int mediaCompteur)
        {
            // Runs GetMediaFullPath with the compteur and returns its scalar result as text; a
            // NULL result, no result or an error all give an empty string.
            string fullPath = string.Empty;

            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                using var command = new SqlCommand("GetMediaFullPath", connection);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@mediaCompteur", SqlDbType.Int).Value = mediaCompteur;

                var result = await command.ExecuteScalarAsync();
                if (result != null && result != DBNull.Value)
                {
                    fullPath = result.ToString();
                }

                return fullPath;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GetMediaFullPath error for mediaID {MediaID}: {Message}",
                    mediaCompteur, ex.Message);
                return fullPath;
            }
        }

        /// <summary>
        /// Gets the database ID of a media item by its full path using the GetMediaIdFromPath stored procedure
        /// </summary>
        public async Task<int> GetIDFromNameSQLAsync(string fullPath, int type = 1)
        {
            // Starts at -1, which stays the result when the procedure returns nothing or NULL, or
            // when an error occurs; the path is sent as NVARCHAR(MAX) through size -1.
            int mediaId = -1;

            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                using var command = new SqlCommand("GetMediaIdFromPath", connection);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@fullPath", SqlDbType.NVarChar, -1).Value = fullPath;
                command.Parameters.Add("@type", SqlDbType.Int).Value = type;

                var result = await command.ExecuteScalarAsync();
                if (result != null && result != DBNull.Value)
                {
                    mediaId = Convert.ToInt32(result);
                }

                return mediaId;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GetIDFromName error for path {FullPath}: {Message}",
                    fullPath, ex.Message);
                return mediaId;
            }
        }

        /// <summary>
        /// Gets all media items hierarchy using the GetMediaItemsHierarchy stored procedure
        /// </summary>
        public async Task<List<MediaItems>> GetMediaItemsHierarchyAsync(int companyId, int startingItemId, int maxDepth = 100)
        {
            // Maps each row from GetMediaItemsHierarchy with MapReaderToMediaItem, so the
            // procedure's leading columns must follow the table order, and fills root from an
            // extra fullPath column when present. The first row's column count and names are
            // logged once to show the returned shape. On error, the rows mapped so far are
            // returned.
            var mediaItems = new List<MediaItems>();

            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                using var command = new SqlCommand("GetMediaItemsHierarchy", connection);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@companyId", companyId);
                command.Parameters.AddWithValue("@startingItemId", startingItemId);
                command.Parameters.AddWithValue("@maxDepth", maxDepth);

                using var reader = await command.ExecuteReaderAsync();

                // Log columns returned by the stored procedure for debugging
                bool loggedFieldCount = false;
                while (await reader.ReadAsync())
                {
                    if (!loggedFieldCount)
                    {
                        _logger.LogInformation("GetMediaItemsHierarchy: FieldCount={FieldCount}, startingItemId={StartingItemId}",
                            reader.FieldCount, startingItemId);
                        var columnNames = new List<string>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            columnNames.Add(reader.GetName(i));
                        }
                        _logger.LogInformation("GetMediaItemsHierarchy: Columns=[{Columns}]",
                            string.Join(", ", columnNames));
                        loggedFieldCount = true;
                    }

                    var mediaItem = MapReaderToMediaItem(reader);

                    // Extract root from fullPath column (first path segment)
                    try
                    {
                        int fullPathOrd = reader.GetOrdinal("fullPath");
                        if (!reader.IsDBNull(fullPathOrd))
                        {
                            string fullPath = reader.GetString(fullPathOrd);
                            if (!string.IsNullOrEmpty(fullPath))
                            {
                                // Example: "Videos/News/clip.mp4" gives root "Videos"; a path with
                                // no '/', or one starting with '/', is used whole.
                                int sep = fullPath.IndexOf('/');
                                mediaItem.root = sep > 0 ? fullPath.Substring(0, sep) : fullPath;
                            }
                        }
                    }
                    catch (IndexOutOfRangeException) { }

                    mediaItems.Add(mediaItem);
                }

                int archivedCount = mediaItems.Count(m => m.archived);
                _logger.LogInformation("GetMediaItemsHierarchy returned {Count} items ({ArchivedCount} archived) for startingItemId={StartingItemId}, maxDepth={MaxDepth}",
                    mediaItems.Count, archivedCount, startingItemId, maxDepth);
                return mediaItems;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing GetMediaItemsHierarchy for startingItemId {StartingItemId}: {Message}",
                    startingItemId, ex.Message);
                return mediaItems;
            }
        }

        /// <summary>
        /// Sets or clears the archive columns of one row and returns true when a row matched.
        /// Archiving stores the current time, archiveType, userId and userEmail, with a null email
        /// stored as "". Unarchiving sets archiveType to 0 and the date, user and email columns to
        /// NULL whatever arguments are passed. Children are not touched.
        /// </summary>
        public async Task<bool> ArchiveAsync(int id, bool archived, int userId, string userEmail = "", int archiveType = 0)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                string sql = @"UPDATE MediaItems
                                 SET archived = @archived,
                                     archivedDate = @archivedDate,
                                     archiveType = @archiveType,
                                     archivedBy = @archivedBy,
                                     archivedByEmail = @archivedByEmail
                                 WHERE compteur = @id";

                using var command = new SqlCommand(sql, connection);
                command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                command.Parameters.Add("@archived", SqlDbType.Bit).Value = archived;
                command.Parameters.Add("@archivedDate", SqlDbType.DateTime).Value =
                    archived ? DateTime.Now : DBNull.Value;
                command.Parameters.Add("@archiveType", SqlDbType.Int).Value = archived ? archiveType : 0;
                command.Parameters.Add("@archivedBy", SqlDbType.Int).Value =
                    archived ? userId : DBNull.Value;
                command.Parameters.Add("@archivedByEmail", SqlDbType.NVarChar, 255).Value =
                    archived ? (object)userEmail ?? "" : DBNull.Value;

                int rowsAffected = await command.ExecuteNonQueryAsync();
                _logger.LogInformation("ArchiveAsync: id={Id}, archived={Archived}, archiveType={ArchiveType}, rowsAffected={Rows}, userId={UserId}, userEmail={Email}",
                    id, archived, archiveType, rowsAffected, userId, userEmail);
                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error archiving MediaItem {Id}: {Message}", id, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Applies the same column values as ArchiveAsync to the item and every descendant in one
        /// statement. It returns the number of rows updated, counting the item itself, or 0 when
        /// the id does not exist or on error.
        /// </summary>
        public async Task<int> ArchiveRecursiveAsync(int id, bool archived, int userId, string userEmail = "", int archiveType = 0)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                // Use recursive CTE to find all descendants (files AND subdirectories)
                string sql = @"
                    WITH MediaHierarchy AS (
                        -- Élément de départ (le dossier lui-même)
                        SELECT compteur, level, dirType
                        FROM MediaItems
                        WHERE compteur = @id

                        UNION ALL

                        -- Descendants récursifs
                        SELECT m.compteur, m.level, m.dirType
                        FROM MediaItems m
                        INNER JOIN MediaHierarchy h ON m.level = h.compteur
                    )
                    UPDATE MediaItems
                    SET archived = @archived,
                        archivedDate = @archivedDate,
                        archiveType = @archiveType,
                        archivedBy = @archivedBy,
                        archivedByEmail = @archivedByEmail
                    WHERE compteur IN (SELECT compteur FROM MediaHierarchy)";

                using var command = new SqlCommand(sql, connection);
                command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                command.Parameters.Add("@archived", SqlDbType.Bit).Value = archived;
                command.Parameters.Add("@archivedDate", SqlDbType.DateTime).Value =
                    archived ? DateTime.Now : DBNull.Value;
                command.Parameters.Add("@archiveType", SqlDbType.Int).Value = archived ? archiveType : 0;
                command.Parameters.Add("@archivedBy", SqlDbType.Int).Value =
                    archived ? userId : DBNull.Value;
                command.Parameters.Add("@archivedByEmail", SqlDbType.NVarChar, 255).Value =
                    archived ? (object)userEmail ?? "" : DBNull.Value;

                int rowsAffected = await command.ExecuteNonQueryAsync();
                _logger.LogInformation("ArchiveRecursiveAsync: id={Id}, archived={Archived}, archiveType={ArchiveType}, itemsAffected={Count}, userId={UserId}, userEmail={Email}",
                    id, archived, archiveType, rowsAffected, userId, userEmail);

                return rowsAffected;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error archiving MediaItem hierarchy {Id}: {Message}", id, ex.Message);
                return 0;
            }
        }
    }

}
