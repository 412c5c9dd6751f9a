/*
 * Stores and loads schedule elements and their ordered items in SQL Server through ADO.NET,
 * writing an audit entry through ILogsRepository after most writes. Every public method opens its
 * own SqlConnection, runs plain parameterized statements without a transaction, and disposes the
 * connection when the method ends. Rows are turned into objects by two mappers that read columns
 * by position, so they depend on the column order that "SELECT *" returns. The item writers share
 * two private helpers that take an already open connection, so CreateItemAsync, UpdateItemAsync
 * and CreateOrUpdateItemAsync run their existence check, write and audit log on one connection.
 * Read methods log failures and return null or what was read so far, while write methods log and
 * rethrow.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Scheduling.Interfaces;
using NorraRia.Datas.Databases.Users.Interfaces;
using QuaviZo.sources;

namespace NorraRia.Datas.Databases.Scheduling.Implementations
{
    /// <summary>
    /// Holds no mutable state beyond the injected settings, so one instance can serve concurrent
    /// calls; each call gets its own connection from the pool.
    /// </summary>
    public class ScheduleElementRepository : IScheduleElementRepository
    {
        /// <summary>
        /// Connection string used by every method that inserts, updates or deletes.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Connection string used by the read methods; the constructor gives it the same value as
        /// _connectionString, so reads and writes reach the same database.
        /// </summary>
        private readonly string _connectionStringRead;
        private readonly ILogger<ScheduleElementRepository> _logger;
        private readonly ILogsRepository _logsRepository;

        public ScheduleElementRepository(ITVToolsConfiguration tvToolsConfiguration, ILogger<ScheduleElementRepository> logger,
            ILogsRepository logsRepository)
        {
            // A null connection string fails here at construction rather than later on the first
            // OpenAsync.
            _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(tvToolsConfiguration.ConnectionString));
            _connectionStringRead = _connectionString;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _logsRepository = logsRepository ?? throw new ArgumentNullException(nameof(logsRepository));
        }

        public async Task<SElement?> GetByIdAsync(int id)
        {
            // Ids of zero or below are rejected without touching the database, and the caller gets
            // the same null as for an id that matches no row.
            if (id <= 0)
            {
                _logger.LogWarning("Invalid ScheduleElement ID provided: {Id}", id);
                return null;
            }

            SElement? result = null;

            using var connection = new SqlConnection(_connectionStringRead);
            try
            {
                await connection.OpenAsync();

                // "SELECT *" feeds MapReaderToSElement, which reads the first six columns by
                // position, so the table's column order matters here.
                var mainQuery = "SELECT * FROM ScheduleElements WHERE CompteurSE = @id";
                using var command = new SqlCommand(mainQuery, connection);
                command.Parameters.Add("@id", SqlDbType.Int).Value = id;

                using var reader = await command.ExecuteReaderAsync();
                // Only the first matching row is mapped; any further rows are ignored.
                if (await reader.ReadAsync())
                {
                    result = MapReaderToSElement(reader);
                }

                // Note: SEItems are loaded separately if needed
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving ScheduleElement with ID {Id}: {Message}", id, ex.Message);
            }

            return result;
        }

        public async Task<List<SElement>> GetAllByScheduleIdAsync(int scheduleId)
        {
            var list = new List<SElement>();

            using var connection = new SqlConnection(_connectionStringRead);
            try
            {
                await connection.OpenAsync();

                // Elements come back sorted by StartTime ascending, so callers receive the
                // schedule in time order.
                var query = "SELECT * FROM ScheduleElements WHERE ScheduleID = @ScheduleID ORDER BY StartTime";
                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = scheduleId;

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var element = MapReaderToSElement(reader);
                    list.Add(element);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving ScheduleElements for Schedule {ScheduleId}: {Message}",
                    scheduleId, ex.Message);
            }

            return list;
        }

        public async Task<SElement> CreateAsync(SElement sElement, int userId)
        {
            // Null is rejected with an exception rather than logged, unlike the invalid-id checks
            // in the read methods.
            if (sElement == null)
                throw new ArgumentNullException(nameof(sElement));

            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                // The INSERT and SELECT SCOPE_IDENTITY() run as one batch on one connection, so
                // the identity returned is the one created by this INSERT in this scope, not one
                // produced by a trigger.
                var query = @"
                    INSERT INTO ScheduleElements ([SEName], [StartTime], [EndTime], [ScheduleID], [paramSE], [SLevel])
                    VALUES (@SEName, @StartTime, @EndTime, @ScheduleID, @paramSE, @SLevel);
                    SELECT SCOPE_IDENTITY();";

                using var command = new SqlCommand(query, connection);
                // A null name or parameter string is stored as an empty string, never as a
                // database NULL.
                command.Parameters.Add("@SEName", SqlDbType.NVarChar, 255).Value = sElement.SEName ?? "";
                // SqlDbType.DateTime only accepts values inside SQL Server's datetime range, so an
                // unset DateTime (its default value) makes the command throw when it runs.
                command.Parameters.Add("@StartTime", SqlDbType.DateTime).Value = sElement._StartTime;
                command.Parameters.Add("@EndTime", SqlDbType.DateTime).Value = sElement._EndTime;
                command.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = sElement.ScheduleID;
                command.Parameters.Add("@paramSE", SqlDbType.NVarChar, 4000).Value = sElement.paramSE ?? "";
                command.Parameters.Add("@SLevel", SqlDbType.Int).Value = sElement.scheduleLevel;

                // SCOPE_IDENTITY() comes back as a decimal, hence Convert.ToInt32 rather than a
                // cast; if it is null or DBNull, CompteurSE keeps whatever value the caller set.
                var id = await command.ExecuteScalarAsync();
                if (id != null && id != DBNull.Value)
                {
                    sElement.CompteurSE = Convert.ToInt32(id);
                }

                // A userId of 0 skips the audit entry; the insert itself has already been
                // committed by then.
                if (userId != 0)
                {
                    var log = new QuaviZo.sources.logs
                    {
                        dt = DateTime.Now,
                        idElt = sElement.CompteurSE,
                        idUser = userId,
                        type = 11,
                        Param1 = "create timeblock",
                    };
                    // There is no transaction, so if writing the log throws, the exception is
                    // rethrown after the element row already exists.
                    await _logsRepository.InsertLogAsync(log);
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating SElement: {Message}", ex.Message);
                throw;
            }

            return sElement;
        }

        public async Task UpdateAsync(SElement sElement, int userId)
        {
            if (sElement == null)
                throw new ArgumentNullException(nameof(sElement));

            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                var query = @"
                    UPDATE ScheduleElements
                    SET [SEName] = @SEName,
                        [StartTime] = @StartTime,
                        [EndTime] = @EndTime,
                        [ScheduleID] = @ScheduleID,
                        [paramSE] = @paramSE,
                        [SLevel] = @SLevel
                    WHERE [CompteurSE] = @id";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@id", SqlDbType.Int).Value = sElement.CompteurSE;
                command.Parameters.Add("@SEName", SqlDbType.NVarChar, 255).Value = sElement.SEName ?? "";
                command.Parameters.Add("@StartTime", SqlDbType.DateTime).Value = sElement._StartTime;
                command.Parameters.Add("@EndTime", SqlDbType.DateTime).Value = sElement._EndTime;
                command.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = sElement.ScheduleID;
                command.Parameters.Add("@paramSE", SqlDbType.NVarChar, 4000).Value = sElement.paramSE ?? "";
                command.Parameters.Add("@SLevel", SqlDbType.Int).Value = sElement.scheduleLevel;

                // The number of affected rows is not checked: a CompteurSE that matches no row
                // updates nothing, raises no error, and still writes the audit entry below.
                await command.ExecuteNonQueryAsync();

                if (userId != 0)
                {
                    var element = new QuaviZo.sources.logs
                    {
                        dt = DateTime.Now,
                        idElt = sElement.CompteurSE,
                        idUser = userId,
                        type = 11,
                        Param1 = "update timeblock",
                    };
                    await _logsRepository.InsertLogAsync(element);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating SElement {Id}: {Message}", sElement.CompteurSE, ex.Message);
                throw;
            }
        }

        public async Task DeleteAsync(int sElementId, int userId)
        {
            // Non-positive ids are logged and ignored without throwing, while a null element in
            // the create and update methods throws.
            if (sElementId <= 0)
            {
                _logger.LogWarning("Invalid SElement ID provided: {Id}", sElementId);
                return;
            }

            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                // Delete items first
                var deleteItemsQuery = "DELETE FROM ScheduleElementItems WHERE SEID = @SEID";
                using var itemsCommand = new SqlCommand(deleteItemsQuery, connection);
                itemsCommand.Parameters.Add("@SEID", SqlDbType.Int).Value = sElementId;
                await itemsCommand.ExecuteNonQueryAsync();

                // Then delete element
                var deleteQuery = "DELETE FROM ScheduleElements WHERE CompteurSE = @id";
                using var command = new SqlCommand(deleteQuery, connection);
                command.Parameters.Add("@id", SqlDbType.Int).Value = sElementId;
                await command.ExecuteNonQueryAsync();

                if (userId != 0)
                {
                    var element = new QuaviZo.sources.logs
                    {
                        dt = DateTime.Now,
                        idElt = sElementId,
                        idUser = userId,
                        type = 5, // delete
                        Param1 = "delete timeblock",
                    };
                    await _logsRepository.InsertLogAsync(element);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting SElement {Id}: {Message}", sElementId, ex.Message);
                throw;
            }
        }

        public async Task<SElement?> GetWithItemsByIdAsync(int id)
        {
            if (id <= 0)
            {
                _logger.LogWarning("Invalid ScheduleElement ID provided: {Id}", id);
                return null;
            }

            SElement? result = null;

            // Loads the element and its items on one connection with two queries, run one after
            // the other.
            using var connection = new SqlConnection(_connectionStringRead);
            try
            {
                await connection.OpenAsync();

                var mainQuery = "SELECT * FROM ScheduleElements WHERE CompteurSE = @id";
                using var command = new SqlCommand(mainQuery, connection);
                command.Parameters.Add("@id", SqlDbType.Int).Value = id;

                using var reader = await command.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    result = MapReaderToSElement(reader);
                }

                // The first reader must be closed before the items query runs, because a
                // SqlConnection without multiple active result sets allows only one open reader at
                // a time; the second ExecuteReaderAsync would throw otherwise.
                reader.Close();

                if (result != null)
                {
                    // Items are returned in order1 ascending, the same column ReorderItemsAsync
                    // writes.
                    var itemsQuery = "SELECT * FROM ScheduleElementItems WHERE SEID = @id ORDER BY order1";
                    using var itemsCommand = new SqlCommand(itemsQuery, connection);
                    itemsCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;

                    using var itemsReader = await itemsCommand.ExecuteReaderAsync();
                    while (await itemsReader.ReadAsync())
                    {
                        var item = MapReaderToSEItem(itemsReader);
                        result._seil.Add(item);
                    }
                }
                else
                {
                    // Element non trouvé, mais on peut quand même charger les items
                    var itemsQuery = "SELECT * FROM ScheduleElementItems WHERE SEID = @id ORDER BY order1";
                    using var itemsCommand = new SqlCommand(itemsQuery, connection);
                    itemsCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;

                    using var itemsReader = await itemsCommand.ExecuteReaderAsync();

                    bool hasItems = false;
                    while (await itemsReader.ReadAsync())
                    {
                        // The placeholder element is created only when the first item row arrives,
                        // so an id with no items returns null rather than an empty element.
                        if (!hasItems)
                        {
                            // Créer un élément factice avec juste l'ID
                            result = new SElement();
                            result.CompteurSE = id;
                            hasItems = true;
                        }
                        var item = MapReaderToSEItem(itemsReader);
                        result._seil.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving ScheduleElement with items for ID {Id}: {Message}", id, ex.Message);
            }

            return result;
        }

        public async Task<List<SEItem>?> GetAllItemsByElementIdAsync(int sElementId)
        {
            if (sElementId <= 0)
            {
                _logger.LogWarning("Invalid ScheduleElement ID provided: {Id}", sElementId);
                return null;
            }

            var items = new List<SEItem>();

            using var connection = new SqlConnection(_connectionStringRead);
            try
            {
                await connection.OpenAsync();
                var itemsQuery = "SELECT * FROM ScheduleElementItems WHERE SEID = @id ORDER BY order1";
                using var command = new SqlCommand(itemsQuery, connection);
                command.Parameters.Add("@id", SqlDbType.Int).Value = sElementId;
                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var item = MapReaderToSEItem(reader);
                    items.Add(item);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving SEItems for ScheduleElement ID {Id}: {Message}", sElementId, ex.Message);
                return null;
            }

            return items;
        }

        public async Task CreateItemAsync(SEItem seItem, int userId)
        {
            if (seItem == null)
                throw new ArgumentNullException(nameof(seItem));

            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();
                // The helper fills in seItem.CompteurSEI from the new identity, which is why the
                // log below can record the id of the new row.
                await CreateItemInternalAsync(connection, seItem);

                if (userId != 0)
                {
                    var log = new QuaviZo.sources.logs
                    {
                        dt = DateTime.Now,
                        idElt = seItem.CompteurSEI,
                        idUser = userId,
                        type = 12, // create schedule item
                    };
                    // The audit entry is written on the same connection's scope but not in a
                    // transaction, so a log failure is rethrown after the item is already
                    // inserted.
                    await _logsRepository.InsertLogAsync(log);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating SEItem: {Message}", ex.Message);
                throw;
            }
        }

        public async Task UpdateItemAsync(SEItem seItem, int userId)
        {
            if (seItem == null)
                throw new ArgumentNullException(nameof(seItem));

            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();
                // UpdateItemInternalAsync does not set SEID, so this call cannot move an item to
                // another element.
                await UpdateItemInternalAsync(connection, seItem);

                if (userId != 0)
                {
                    var log = new QuaviZo.sources.logs
                    {
                        dt = DateTime.Now,
                        idElt = seItem.CompteurSEI,
                        idUser = userId,
                        type = 12,
                    };
                    await _logsRepository.InsertLogAsync(log);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating SEItem with ID {Id}: {Message}", seItem.CompteurSEI, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Chooses insert or update by the item's id. Example: CompteurSEI 0 inserts with SEID set
        /// to sElementId; CompteurSEI 15 with a row 15 present updates it, leaving its SEID
        /// unchanged; CompteurSEI 15 with no such row inserts using the item's own SEID, not
        /// sElementId, and CompteurSEI becomes the new identity.
        /// </summary>
        public async Task CreateOrUpdateItemAsync(SEItem seItem, int sElementId, int userId)
        {
            if (seItem == null)
                throw new ArgumentNullException(nameof(seItem));

            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();
                if (seItem.CompteurSEI == 0)
                {
                    seItem.SEID = sElementId;
                    await CreateItemInternalAsync(connection, seItem);
                }
                else
                {
                    var checkQuery = "SELECT COUNT(*) FROM ScheduleElementItems WHERE CompteurSEI = @id";
                    using var checkCommand = new SqlCommand(checkQuery, connection);
                    checkCommand.Parameters.Add("@id", SqlDbType.Int).Value = seItem.CompteurSEI;
                    // COUNT(*) returns an int, so the direct unboxing cast matches its type.
                    var count = (int)await checkCommand.ExecuteScalarAsync();
                    if (count > 0)
                    {
                        await UpdateItemInternalAsync(connection, seItem);
                    }
                    else
                    {
                        await CreateItemInternalAsync(connection, seItem);
                    }
                }

                // The log records CompteurSEI after the write, which for any insert path is the
                // newly assigned identity.
                if (userId != 0)
                {
                    var log = new QuaviZo.sources.logs
                    {
                        dt = DateTime.Now,
                        idElt = seItem.CompteurSEI,
                        idUser = userId,
                        type = 3,
                        Param1 = $"mei={seItem.MediaItemID},typeSEI={seItem.typeSEI}",
                    };
                    await _logsRepository.InsertLogAsync(log);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating or updating SEItem: {Message}", ex.Message);
                throw;
            }
        }

        public async Task DeleteItemAsync(int seItemId, int userId)
        {
            if (seItemId <= 0)
            {
                _logger.LogWarning("Invalid SEItem ID provided: {Id}", seItemId);
                return;
            }

            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                var query = "DELETE FROM ScheduleElementItems WHERE CompteurSEI = @id";
                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@id", SqlDbType.Int).Value = seItemId;

                await command.ExecuteNonQueryAsync();

                // Unlike the other writers, this audit entry is written for every successful
                // delete, including when userId is 0, and whether or not a row matched seItemId.
                var element = new QuaviZo.sources.logs
                {
                    dt = DateTime.Now,
                    idElt = seItemId,
                    idUser = userId,
                    type = 5,
                };
                await _logsRepository.InsertLogAsync(element);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting SEItem with ID {Id}: {Message}", seItemId, ex.Message);
                throw;
            }
        }

        public async Task ReorderItemsAsync(int sElementId, List<int> orderedItemIds, int userId)
        {
            // A null or empty list returns at once, with no database call and no audit entry.
            if (orderedItemIds == null || orderedItemIds.Count == 0)
                return;

            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                // Positions are zero-based in list order. Example: [17, 9, 23] gives item 17
                // order1 0, item 9 order1 1 and item 23 order1 2; with a duplicate such as [5, 5],
                // the later position wins and item 5 ends with order1 1.
                for (int i = 0; i < orderedItemIds.Count; i++)
                {
                    var orderId = orderedItemIds[i];
                    // The SEID filter makes ids that belong to another element update no rows;
                    // items of this element missing from the list keep their old order1, so
                    // positions can repeat.
                    var query = "UPDATE ScheduleElementItems SET [order1] = @order WHERE CompteurSEI = @id AND SEID = @seid";
                    using var command = new SqlCommand(query, connection);
                    command.Parameters.Add("@order", SqlDbType.Int).Value = i;
                    command.Parameters.Add("@id", SqlDbType.Int).Value = orderId;
                    command.Parameters.Add("@seid", SqlDbType.Int).Value = sElementId;
                    // Each position is its own statement with no transaction, so a failure partway
                    // leaves the earlier positions already written before the exception is
                    // rethrown.
                    await command.ExecuteNonQueryAsync();
                }

                if (userId != 0)
                {
                    var element = new QuaviZo.sources.logs
                    {
                        dt = DateTime.Now,
                        idElt = sElementId,
                        idUser = userId,
                        type = 12,
                        Param1 = "reorder items"
                    };
                    await _logsRepository.InsertLogAsync(element);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error reordering items for SElement {Id}: {Message}", sElementId, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Reads columns 0 to 5 by position: id, name, start, end, schedule id, parameters, and
        /// SLevel by name. A NULL column leaves the property at its default.
        /// </summary>
        private SElement MapReaderToSElement(SqlDataReader reader)
        {
            // Column positions come from "SELECT *" on ScheduleElements, so this mapping holds
            // only while the table keeps that column order.
            var element = new SElement();
            if (!reader.IsDBNull(0))
                element.CompteurSE = reader.GetInt32(0);
            if (!reader.IsDBNull(1))
                element.SEName = reader.GetString(1);
            if (!reader.IsDBNull(2))
                element._StartTime = reader.GetDateTime(2);
            if (!reader.IsDBNull(3))
                element._EndTime = reader.GetDateTime(3);
            if (!reader.IsDBNull(4))
                element.ScheduleID = reader.GetInt32(4);
            if (!reader.IsDBNull(5))
                element.paramSE = reader.GetString(5);
            // GetOrdinal throws if the result set has no SLevel column.
            var sLevelOrdinal = reader.GetOrdinal("SLevel");
            if (!reader.IsDBNull(sLevelOrdinal))
                element.scheduleLevel = Convert.ToInt32(reader.GetValue(sLevelOrdinal));

            return element;
        }

        /// <summary>
        /// Reads ScheduleElementItems columns 0 to 8 by position as id, SEID, media item, type,
        /// order, condition, duration, parameter string and FlagsWA; this follows the table's
        /// column order under "SELECT *", not the INSERT column list, which names FlagsWA before
        /// paramSEI. A NULL column leaves the property at its default, and GetInt32 requires int
        /// columns.
        /// </summary>
        private SEItem MapReaderToSEItem(SqlDataReader reader)
        {
            var item = new SEItem();
            if (!reader.IsDBNull(0))
                item.CompteurSEI = reader.GetInt32(0);
            if (!reader.IsDBNull(1))
                item.SEID = reader.GetInt32(1);
            if (!reader.IsDBNull(2))
                item.MediaItemID = reader.GetInt32(2);
            if (!reader.IsDBNull(3))
                item.typeSEI = reader.GetInt32(3);
            if (!reader.IsDBNull(4))
                item.order = reader.GetInt32(4);
            if (!reader.IsDBNull(5))
                item._condSEI = reader.GetString(5);
            if (!reader.IsDBNull(6))
                item._duration = reader.GetInt32(6);
            if (!reader.IsDBNull(7))
                item._paramSEI = reader.GetString(7);
            if (!reader.IsDBNull(8))
                item._FlagsWA = reader.GetInt32(8);

            return item;
        }

        // Internal methods that accept an existing connection to avoid connection pool exhaustion
        private async Task CreateItemInternalAsync(SqlConnection connection, SEItem sei)
        {
            // The caller owns the connection: it must already be open, and this helper neither
            // opens nor disposes it.
            var query = @"
                INSERT INTO ScheduleElementItems ([SEID], [MediaItemID], [typeSEI], [order1], [condSEI], [duration], [FlagsWA], [paramSEI])
                VALUES (@seid, @mediaItemId, @typeSei, @order, @condSei, @duration, @flagsWa, @paramSei);
                SELECT SCOPE_IDENTITY();";

            using var command = new SqlCommand(query, connection);
            command.Parameters.Add("@seid", SqlDbType.Int).Value = sei.SEID;
            command.Parameters.Add("@mediaItemId", SqlDbType.Int).Value = sei.MediaItemID;
            command.Parameters.Add("@typeSei", SqlDbType.Int).Value = sei.typeSEI;
            command.Parameters.Add("@order", SqlDbType.Int).Value = sei.order;
            // Null and empty conditions are both stored as an empty string, never as a database
            // NULL.
            if (string.IsNullOrEmpty(sei._condSEI))
            {
                command.Parameters.Add("@condSei", SqlDbType.NVarChar, 255).Value = string.Empty;
            }
            else
            {
                // The parameter size is twice the string's character count, so "abc" gets a size
                // of 6.
                command.Parameters.Add("@condSei", SqlDbType.NVarChar, sei._condSEI.Length * 2).Value = sei._condSEI;
            }
            command.Parameters.Add("@duration", SqlDbType.Int).Value = sei._duration;
            command.Parameters.Add("@flagsWa", SqlDbType.Int).Value = sei._FlagsWA;
            if (string.IsNullOrEmpty(sei._paramSEI))
            {
                command.Parameters.Add("@paramSei", SqlDbType.NVarChar, 255).Value = string.Empty;
            }
            else
            {
                command.Parameters.Add("@paramSei", SqlDbType.NVarChar, sei._paramSEI.Length * 2).Value = sei._paramSEI;
            }
            var id = await command.ExecuteScalarAsync();
            // SCOPE_IDENTITY() comes back as a decimal; unlike CreateAsync there is no DBNull
            // check, and Convert.ToInt32 throws on DBNull.
            sei.CompteurSEI = Convert.ToInt32(id);
        }

        /// <summary>
        /// Uses the caller's open connection like CreateItemInternalAsync; SEID is not in the SET
        /// list, so an item's parent element never changes here.
        /// </summary>
        private async Task UpdateItemInternalAsync(SqlConnection connection, SEItem sei)
        {
            var query = @"
                UPDATE ScheduleElementItems 
                SET [MediaItemID] = @mediaItemId,
                    [typeSEI] = @typeSei,
                    [order1] = @order,
                    [condSEI] = @condSei,
                    [duration] = @duration,
                    [FlagsWA] = @flagsWa,
                    [paramSEI] = @paramSei
                WHERE [CompteurSEI] = @id";

            using var command = new SqlCommand(query, connection);
            command.Parameters.Add("@id", SqlDbType.Int).Value = sei.CompteurSEI;
            command.Parameters.Add("@mediaItemId", SqlDbType.Int).Value = sei.MediaItemID;
            command.Parameters.Add("@typeSei", SqlDbType.Int).Value = sei.typeSEI;
            command.Parameters.Add("@order", SqlDbType.Int).Value = sei.order;
            if (string.IsNullOrEmpty(sei._condSEI))
            {
                command.Parameters.Add("@condSei", SqlDbType.NVarChar, 255).Value = string.Empty;
            }
            else
            {
                command.Parameters.Add("@condSei", SqlDbType.NVarChar, sei._condSEI.Length * 2).Value = sei._condSEI;
            }
            command.Parameters.Add("@duration", SqlDbType.Int).Value = sei._duration;
            command.Parameters.Add("@flagsWa", SqlDbType.Int).Value = sei._FlagsWA;
            // The same empty-string and twice-the-length size rule as the condition parameter
            // applies to the parameter string.
            if (string.IsNullOrEmpty(sei._paramSEI))
            {
                command.Parameters.Add("@paramSei", SqlDbType.NVarChar, 255).Value = string.Empty;
            }
            else
            {
                command.Parameters.Add("@paramSei", SqlDbType.NVarChar, sei._paramSEI.Length * 2).Value = sei._paramSEI;
            }
            // The affected row count is not checked, so an id that matches no row updates nothing
            // and raises no error.
            await command.ExecuteNonQueryAsync();
        }
    }
}
