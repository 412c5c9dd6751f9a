/*
 * Brings a SQL Server device database up to a fixed schema version by creating whatever tables,
 * columns and indexes are missing, then recording the version reached. The parameterless
 * UpdateDatabaseDefinitionSQLAsync opens a connection and passes it to the overload, which reads
 * databaseVersion and runs a long create-if-missing sequence when the stored number is below 23 or
 * absent. Table and column helpers check existence first and record failures in the shared _error
 * field instead of throwing. Index steps and raw SQL throw into the overload's catch. The version
 * is written only if nothing failed, and the entry point returns _error.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System;
using System.Data;
using System.Threading.Tasks;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Users.Interfaces;

namespace NorraRia.Datas.Configuration.Implementations
{
    /// <summary>
    /// Implementation for updating the TVTools Devices database structure
    /// </summary>
    public class UpdateDatabaseDevicesStructure : IUpdateDatabaseDevicesStructure
    {
        /// <summary>
        /// Device database connection string, taken from the configuration's
        /// DeviceConnectionString; the parameterless update builds a new SqlConnection from it on
        /// each call.
        /// </summary>
        private readonly string _connectionString;
        private readonly ILogger<UpdateDatabaseDevicesStructure> _logger;
        private readonly ILogsRepository _logsRepository;
        /// <summary>
        /// Error slot for one update run. The parameterless update resets it to null. Table, field
        /// and outer failures overwrite it with the latest exception message, and it is returned as
        /// the run's result. Being instance state, it is shared by every method of this object.
        /// </summary>
        private string _error;

        /// <summary>
        /// Throws ArgumentNullException when the configured device connection string, the logger or
        /// the logs repository is null. A null configuration object itself fails with
        /// NullReferenceException when DeviceConnectionString is read.
        /// </summary>
        public UpdateDatabaseDevicesStructure(ITVToolsConfiguration tvToolsDevicesConfiguration,
                                            ILogger<UpdateDatabaseDevicesStructure> logger,
                                            ILogsRepository logsRepository)
        {
            _connectionString = tvToolsDevicesConfiguration.DeviceConnectionString ??
                               throw new ArgumentNullException(nameof(tvToolsDevicesConfiguration.DeviceConnectionString));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _logsRepository = logsRepository ?? throw new ArgumentNullException(nameof(logsRepository));
        }

        /// <summary>
        /// Writes a debug-level entry prefixed with "SQL Devices:" so that failures also show up in
        /// debug traces, next to the error-level entries.
        /// </summary>
        private void AjouteDebugSQL(string message)
        {
            _logger.LogDebug("SQL Devices: {Message}", message);
        }

        /// <summary>
        /// Entry point. Returns null when the check and any upgrade finished with nothing recorded,
        /// otherwise the last exception message kept in _error. Failures are turned into that
        /// string rather than thrown to the caller.
        /// </summary>
        public async Task<string> UpdateDatabaseDefinitionSQLAsync()
        {
            // Clearing first makes the returned value describe only this run. The connection
            // overload does not reset _error, so calling it directly keeps any earlier message.
            _error = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(_connectionString);
                if (myConnection != null)
                {
                    // The connection must be open before the overload runs: its reader and every
                    // command execute on it without opening it themselves.
                    await myConnection.OpenAsync();
                    await UpdateDatabaseDefinitionSQLAsync(myConnection);
                }
            }
            catch (System.Exception exception)
            {
                // The overload catches its own exceptions, so this catch is reached mainly by a
                // malformed connection string or a failed OpenAsync. The message goes to the debug
                // log, into _error as the return value and, together with the exception, to the
                // error log.
                if (exception.Message != null)
                {
                    AjouteDebugSQL("Connect SQL error:" + exception.Message);
                }
                _error = exception.Message;
                _logger.LogError(exception, "Error updating devices database definition");
            }
            finally
            {
                // Runs on success and on failure alike. An open connection is closed and the
                // object disposed, so no connection outlives the call.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        await myConnection.CloseAsync();
                    }
                    await myConnection.DisposeAsync();
                }
            }
            return _error;
        }

        /// <summary>
        /// Reports whether a table exists by reading ADO.NET schema metadata rather than querying
        /// the table. For SQL Server the "Tables" restriction slots are catalog, schema, table name
        /// and table type. Only slot 2 is set, so a table of that name in any schema matches; for
        /// example, "Customers" finds dbo.Customers. GetSchema is synchronous and runs on a
        /// thread-pool thread through Task.Run. Exceptions are not caught here and reach the
        /// caller's catch.
        /// </summary>
        public async Task<bool> DoesTableExistSQLAsync(SqlConnection connection, string tableName)
        {
            bool function_return = false;
            var restrictions = new string[3];
            restrictions[2] = tableName;
            using (DataTable dbTbl = await Task.Run(() => connection.GetSchema("Tables", restrictions)))
            {
                // Zero rows means no match. The table-type slot is left empty, so a view with the
                // same name also counts as existing.
                if (dbTbl.Rows.Count == 0)
                {
                    function_return = false;
                }
                else
                {
                    function_return = true;
                }
                dbTbl.Dispose();
            }
            return function_return;
        }

        /// <summary>
        /// Finds a column by reading the result schema of SELECT TOP 1 * from the table. The
        /// adapter adds the result's columns to the DataTable even when the table has no rows, so
        /// an empty table still reports its columns. Any failure, such as a missing table, is
        /// logged here and yields false; CreateFieldSQLAsync then tries the ALTER, which fails in
        /// turn and records the error.
        /// </summary>
        public async Task<bool> DoesFieldExistSQLAsync(SqlConnection connection, string tableName, string fieldName)
        {
            bool function_return = false;
            try
            {
                DataTable dbTbl = new DataTable();
                // The table name is joined unbracketed, so it has to be a plain identifier like
                // the names the update sequence passes.
                string strSQL = "SELECT TOP 1 * FROM " + tableName;
                using (SqlDataAdapter dbAdapter = new SqlDataAdapter(strSQL, connection))
                {
                    // Fill is synchronous, so Task.Run moves it off the calling thread. At most
                    // one row is read, because only the column metadata is needed.
                    await Task.Run(() => dbAdapter.Fill(dbTbl));

                    // IndexOf gives -1 when the result has no column of that name.
                    int columnExists = dbTbl.Columns.IndexOf(fieldName);
                    if (columnExists == -1)
                    {
                        function_return = false;
                    }
                    else
                    {
                        function_return = true;
                    }
                    dbTbl.Dispose();
                }
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error checking if field {FieldName} exists in table {TableName}",
                    fieldName, tableName);
                function_return = false;
            }
            return function_return;
        }

        /// <summary>
        /// Creates a table holding only an identity primary key when GetSchema finds no table of
        /// that name; every other column is added later by CreateFieldSQLAsync. For ("Customers",
        /// "compteur") the SQL is CREATE TABLE Customers ([compteur] INTEGER IDENTITY(1,1) PRIMARY
        /// KEY);, which numbers rows from 1 in steps of 1. An existing table is left untouched,
        /// even when its key column differs.
        /// </summary>
        public async Task CreateTableSQLAsync(SqlConnection connection, string tableName, string indexName)
        {
            try
            {
                // Exceptions from the GetSchema check are caught below, the same as a failing
                // CREATE.
                bool doesTableExist = await DoesTableExistSQLAsync(connection, tableName);
                if (!doesTableExist)
                {
                    string strSQL = $"CREATE TABLE {tableName} ([{indexName}] INTEGER IDENTITY(1,1) PRIMARY KEY);";
                    using (SqlCommand command = new SqlCommand(strSQL, connection))
                    {
                        await command.ExecuteNonQueryAsync();
                        _logger.LogInformation("Created table {TableName} with index {IndexName}", tableName, indexName);
                    }
                }
            }
            catch (Exception exception)
            {
                // The failure is recorded, not thrown, so the sequence goes on to the next step;
                // the changed _error later holds back the version write.
                _error = exception.Message;
                _logger.LogError(exception, "Error creating table {TableName}", tableName);
                AjouteDebugSQL(_error);
            }
        }

        /// <summary>
        /// Adds one column when DoesFieldExistSQLAsync does not find it. Existing columns are never
        /// altered, so changing a type in the list below has no effect where the column already
        /// exists. fieldType is pasted after the bracketed name, so it may carry nullability and
        /// defaults: ("DeviceRegistrationCodes", "Status", "INT NOT NULL DEFAULT 0") gives ALTER
        /// TABLE DeviceRegistrationCodes ADD [Status] INT NOT NULL DEFAULT 0;.
        /// </summary>
        public async Task CreateFieldSQLAsync(SqlConnection connection, string tableName, string fieldName, string fieldType)
        {
            try
            {
                // DoesFieldExistSQLAsync catches its own errors and returns false, so only the
                // ALTER itself can reach the catch below.
                bool doesFieldExist = await DoesFieldExistSQLAsync(connection, tableName, fieldName);
                if (!doesFieldExist)
                {
                    string strSQL = $"ALTER TABLE {tableName} ADD [{fieldName}] {fieldType};";
                    using (SqlCommand command = new SqlCommand(strSQL, connection))
                    {
                        await command.ExecuteNonQueryAsync();
                        _logger.LogInformation("Created field {FieldName} in table {TableName} with type {FieldType}",
                            fieldName, tableName, fieldType);
                    }
                }
            }
            catch (Exception exception)
            {
                // Recorded the same way as a table failure: the message replaces whatever _error
                // held, and the sequence carries on.
                _error = exception.Message;
                _logger.LogError(exception, "Error creating field {FieldName} in table {TableName}", fieldName, tableName);
                AjouteDebugSQL(_error);
            }
        }

        /// <summary>
        /// Creates an index only when sys.indexes has none of that name on dbo.tableName, so reruns
        /// do nothing and the same name on another table does not block it. isUnique false leaves
        /// an empty clause, giving "CREATE  INDEX", which SQL Server accepts. A unique index cannot
        /// be built over existing duplicate values. Unlike table and field steps, failures are
        /// logged and rethrown, so the caller's outer catch ends the whole update before the
        /// version write.
        /// </summary>
        private async Task CreateIndexSQLAsync(SqlConnection connection, string tableName, string indexName, string fieldName, bool isUnique)
        {
            try
            {
                string uniqueClause = isUnique ? "UNIQUE" : "";
                string sql = $@"
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = '{indexName}' AND object_id = OBJECT_ID(N'[dbo].[{tableName}]'))
BEGIN
    CREATE {uniqueClause} INDEX [{indexName}] ON [{tableName}]([{fieldName}])
END";
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    await command.ExecuteNonQueryAsync();
                    _logger.LogInformation("Index {IndexName} on table {TableName} created or verified",
                        indexName, tableName);
                }
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "CreateIndexSQLAsync error for index {IndexName} on table {TableName}: {Message}",
                    indexName, tableName, exception.Message);
                throw;
            }
        }

        /// <summary>
        /// Checks the stored version and, when needed, upgrades on an already open connection.
        /// Nothing structural runs when the stored number is 23 or more. Every step checks for
        /// existence first, so repeating a run that stopped partway only adds what is still
        /// missing. Exceptions that no step handles end the sequence in the catch at the bottom and
        /// set _error.
        /// </summary>
        public async Task UpdateDatabaseDefinitionSQLAsync(SqlConnection connection)
        {
            try
            {
                // databaseVersion must already exist. If it does not, the reader throws, the outer
                // catch sets _error and no table is created.
                string strSQL = "SELECT * FROM databaseVersion;";
                using (SqlCommand versionCommand = new SqlCommand(strSQL, connection))
                {
                    // Target version. Raising it makes databases stored at a lower number run the
                    // full sequence below again.
                    int masterVersion = 23; // Current version
                    int numVersion = 0;
                    // Set to 1 when the sequence must run; it stays 0 when the stored version
                    // already reaches masterVersion.
                    int doit = 0;

                    // The reader's using block closes it before any structure command runs on the
                    // same connection. Without MARS, a SqlConnection refuses new commands while a
                    // reader is open.
                    using (SqlDataReader reader = await versionCommand.ExecuteReaderAsync())
                    {
                        if (await reader.ReadAsync())
                        {
                            string sVersion = reader["version"].ToString();
                            // Only the first row is read, and the number comes from ordinal 1, the
                            // second column returned by SELECT *. A NULL there leaves numVersion
                            // at 0.
                            if (!reader.IsDBNull(1))
                            {
                                numVersion = reader.GetInt32(1);
                            }
                            // A stored 22 runs the sequence and later updates the row to 23. A
                            // stored 23 or 30 skips everything and leaves the row as it is.
                            if (numVersion < masterVersion)
                            {
                                doit = 1;
                            }
                        }
                        else
                        {
                            // An empty databaseVersion runs the sequence with numVersion still 0,
                            // so the insert branch later adds the first row.
                            doit = 1;
                        }
                    }

                    if (doit == 1)
                    {
                        // Snapshot taken before the steps. The table and field helpers swallow
                        // their failures, so a change in _error afterwards is the only sign that
                        // one of them failed.
                        string errorBeforeSteps = _error;
                        bool extraStepFailed = false;

                        AjouteDebugSQL($"updateDatabaseDefinitionSQL TVTEVWVersion={masterVersion} databaseVersion = {numVersion}");

                        // ===== TABLE: Customers (devices table) =====
                        await CreateTableSQLAsync(connection, "Customers", "compteur");
                        // Columns are added one call at a time in list order. Each call stands
                        // alone, so a failing column does not stop those after it.
                        await CreateFieldSQLAsync(connection, "Customers", "Title", "INT");
                        await CreateFieldSQLAsync(connection, "Customers", "FirstName", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Customers", "LastName", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Customers", "Address1", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Customers", "Address2", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Customers", "Town", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Customers", "ZIP", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Customers", "State", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Customers", "Country", "INT");
                        await CreateFieldSQLAsync(connection, "Customers", "Language", "INT");
                        await CreateFieldSQLAsync(connection, "Customers", "Location", "INT");
                        await CreateFieldSQLAsync(connection, "Customers", "Tariff", "INT");
                        await CreateFieldSQLAsync(connection, "Customers", "Status", "INT");
                        await CreateFieldSQLAsync(connection, "Customers", "PIN", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Customers", "RightStart", "DATETIME");
                        await CreateFieldSQLAsync(connection, "Customers", "RightEnd", "DATETIME");
                        await CreateFieldSQLAsync(connection, "Customers", "LocationName", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Customers", "TariffName", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Customers", "customerGroup", "INT");
                        await CreateFieldSQLAsync(connection, "Customers", "customerGroupName", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Customers", "company", "INT");
                        await CreateFieldSQLAsync(connection, "Customers", "companyName", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "Customers", "kodiLanguage", "INT");

                        // ===== TABLE: MediasI =====
                        await CreateTableSQLAsync(connection, "MediasI", "compteur");
                        // MediasI and MediasInfo below receive the same column names with the same
                        // types, in the same order.
                        await CreateFieldSQLAsync(connection, "MediasI", "idTVT", "INT");
                        await CreateFieldSQLAsync(connection, "MediasI", "Title", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "MediasI", "filename", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "MediasI", "startD", "DATETIME");
                        await CreateFieldSQLAsync(connection, "MediasI", "endD", "DATETIME");
                        await CreateFieldSQLAsync(connection, "MediasI", "maxCount", "INT");
                        await CreateFieldSQLAsync(connection, "MediasI", "param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MediasI", "param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MediasI", "param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MediasI", "param4", "NVARCHAR(4000)");

                        // ===== TABLE: subMediasI =====
                        await CreateTableSQLAsync(connection, "subMediasI", "compteur");
                        // subMediasI repeats the MediasI date, count and param columns and adds
                        // idMediasI, idComputer and curCount.
                        await CreateFieldSQLAsync(connection, "subMediasI", "idMediasI", "INT");
                        await CreateFieldSQLAsync(connection, "subMediasI", "idComputer", "INT");
                        await CreateFieldSQLAsync(connection, "subMediasI", "startD", "DATETIME");
                        await CreateFieldSQLAsync(connection, "subMediasI", "endD", "DATETIME");
                        await CreateFieldSQLAsync(connection, "subMediasI", "maxCount", "INT");
                        await CreateFieldSQLAsync(connection, "subMediasI", "curCount", "INT");
                        await CreateFieldSQLAsync(connection, "subMediasI", "param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "subMediasI", "param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "subMediasI", "param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "subMediasI", "param4", "NVARCHAR(4000)");

                        // ===== TABLE: statsMDB =====
                        await CreateTableSQLAsync(connection, "statsMDB", "compteur");
                        await CreateFieldSQLAsync(connection, "statsMDB", "mdbId", "INT");
                        await CreateFieldSQLAsync(connection, "statsMDB", "mdbName", "NVARCHAR(512)");
                        await CreateFieldSQLAsync(connection, "statsMDB", "mdbRecordId", "INT");
                        await CreateFieldSQLAsync(connection, "statsMDB", "Title", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "statsMDB", "lastModified", "DATETIME");

                        // ===== TABLE: statsMDBSub =====
                        await CreateTableSQLAsync(connection, "statsMDBSub", "compteur");
                        await CreateFieldSQLAsync(connection, "statsMDBSub", "statsMDBId", "INT");
                        await CreateFieldSQLAsync(connection, "statsMDBSub", "idComputer", "INT");
                        await CreateFieldSQLAsync(connection, "statsMDBSub", "startD", "DATETIME");
                        await CreateFieldSQLAsync(connection, "statsMDBSub", "version", "INT");

                        // ===== TABLE: Besat =====
                        await CreateTableSQLAsync(connection, "Besat", "compteur");
                        await CreateFieldSQLAsync(connection, "Besat", "idMEI", "INT");
                        await CreateFieldSQLAsync(connection, "Besat", "idSEI", "INT");
                        await CreateFieldSQLAsync(connection, "Besat", "nbreP", "INT");
                        await CreateFieldSQLAsync(connection, "Besat", "nbreR", "INT");

                        // ===== TABLE: BesatLogs =====
                        await CreateTableSQLAsync(connection, "BesatLogs", "compteur");
                        await CreateFieldSQLAsync(connection, "BesatLogs", "idMEI", "INT");
                        await CreateFieldSQLAsync(connection, "BesatLogs", "idSEI", "INT");
                        await CreateFieldSQLAsync(connection, "BesatLogs", "dateDiff", "DATETIME");
                        await CreateFieldSQLAsync(connection, "BesatLogs", "mode", "INT");

                        // ===== TABLE: MapBox =====
                        await CreateTableSQLAsync(connection, "MapBox", "compteur");
                        // These seven columns are also the first seven of MapBoxMT, which adds
                        // authorized, refreshEvery, maxCallsPerDay and four integer params.
                        await CreateFieldSQLAsync(connection, "MapBox", "type", "INT");
                        await CreateFieldSQLAsync(connection, "MapBox", "param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MapBox", "param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MapBox", "param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MapBox", "param4", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MapBox", "asked", "DATETIME");
                        await CreateFieldSQLAsync(connection, "MapBox", "last", "DATETIME");

                        // ===== TABLE: MapBoxMT =====
                        await CreateTableSQLAsync(connection, "MapBoxMT", "compteur");
                        await CreateFieldSQLAsync(connection, "MapBoxMT", "type", "INT");
                        await CreateFieldSQLAsync(connection, "MapBoxMT", "param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MapBoxMT", "param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MapBoxMT", "param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MapBoxMT", "param4", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MapBoxMT", "asked", "DATETIME");
                        await CreateFieldSQLAsync(connection, "MapBoxMT", "last", "DATETIME");
                        await CreateFieldSQLAsync(connection, "MapBoxMT", "authorized", "INT");
                        await CreateFieldSQLAsync(connection, "MapBoxMT", "refreshEvery", "INT");
                        await CreateFieldSQLAsync(connection, "MapBoxMT", "maxCallsPerDay", "INT");
                        await CreateFieldSQLAsync(connection, "MapBoxMT", "iparam1", "INT");
                        await CreateFieldSQLAsync(connection, "MapBoxMT", "iparam2", "INT");
                        await CreateFieldSQLAsync(connection, "MapBoxMT", "iparam3", "INT");
                        await CreateFieldSQLAsync(connection, "MapBoxMT", "iparam4", "INT");

                        // ===== TABLE: MediasInfo =====
                        await CreateTableSQLAsync(connection, "MediasInfo", "compteur");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "idTVT", "INT");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "Title", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "filename", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "startD", "DATETIME");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "endD", "DATETIME");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "maxCount", "INT");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "param1", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "param2", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "param3", "NVARCHAR(4000)");
                        await CreateFieldSQLAsync(connection, "MediasInfo", "param4", "NVARCHAR(4000)");

                        // ===== TABLE: statsDiffs =====
                        await CreateTableSQLAsync(connection, "statsDiffs", "compteur");
                        await CreateFieldSQLAsync(connection, "statsDiffs", "diffId", "INT");
                        await CreateFieldSQLAsync(connection, "statsDiffs", "mdbId", "INT");
                        await CreateFieldSQLAsync(connection, "statsDiffs", "mdbType", "INT");
                        await CreateFieldSQLAsync(connection, "statsDiffs", "lastModified", "DATETIME");

                        // ===== TABLE: DeviceSessionCache =====
                        await CreateTableSQLAsync(connection, "DeviceSessionCache", "compteur");
                        // SQL Server adds NOT NULL columns without a DEFAULT only while the table
                        // is empty. On a table with rows the ALTER fails, the message lands in
                        // _error, and the version write is held back.
                        await CreateFieldSQLAsync(connection, "DeviceSessionCache", "GuidId", "NVARCHAR(50) NOT NULL");
                        await CreateFieldSQLAsync(connection, "DeviceSessionCache", "DeviceId", "NVARCHAR(255) NOT NULL");
                        await CreateFieldSQLAsync(connection, "DeviceSessionCache", "UserId", "INT NOT NULL");
                        await CreateFieldSQLAsync(connection, "DeviceSessionCache", "DeviceData", "NVARCHAR(MAX) NOT NULL");
                        await CreateFieldSQLAsync(connection, "DeviceSessionCache", "LastAccess", "DATETIME NOT NULL");
                        await CreateFieldSQLAsync(connection, "DeviceSessionCache", "ExpiresAt", "DATETIME NOT NULL");

                        // ===== TABLE: RefreshTokens =====
                        await CreateTableSQLAsync(connection, "RefreshTokens", "id");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "token", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "user_id", "INT");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "username", "NVARCHAR(255)");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "issued_at", "DATETIME");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "expires_at", "DATETIME");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "is_revoked", "BIT");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "device_info", "NVARCHAR(1000)");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "ip_address", "NVARCHAR(50)");
                        await CreateFieldSQLAsync(connection, "RefreshTokens", "jwt_id", "NVARCHAR(255)");

                        // ===== TABLE: DeviceRegistrationCodes =====
                        await CreateTableSQLAsync(connection, "DeviceRegistrationCodes", "Id");
                        // Every column here states NULL or NOT NULL. Thanks to its DEFAULT 0,
                        // Status can be added to a table that already has rows. RegistrationCode,
                        // CreatedAt, ExpiresAt and CompanyId are NOT NULL with no default, so they
                        // need the table empty.
                        await CreateFieldSQLAsync(connection, "DeviceRegistrationCodes", "RegistrationCode", "NVARCHAR(10) NOT NULL");
                        await CreateFieldSQLAsync(connection, "DeviceRegistrationCodes", "DeviceId", "INT NULL");
                        await CreateFieldSQLAsync(connection, "DeviceRegistrationCodes", "MachineCode", "NVARCHAR(255) NULL");
                        await CreateFieldSQLAsync(connection, "DeviceRegistrationCodes", "IPAddress", "NVARCHAR(50) NULL");
                        await CreateFieldSQLAsync(connection, "DeviceRegistrationCodes", "CreatedAt", "DATETIME NOT NULL");
                        await CreateFieldSQLAsync(connection, "DeviceRegistrationCodes", "ExpiresAt", "DATETIME NOT NULL");
                        await CreateFieldSQLAsync(connection, "DeviceRegistrationCodes", "ValidatedAt", "DATETIME NULL");
                        await CreateFieldSQLAsync(connection, "DeviceRegistrationCodes", "CompanyId", "INT NOT NULL");
                        await CreateFieldSQLAsync(connection, "DeviceRegistrationCodes", "Status", "INT NOT NULL DEFAULT 0");
                        await CreateFieldSQLAsync(connection, "DeviceRegistrationCodes", "DeviceType", "INT NULL");
                        await CreateFieldSQLAsync(connection, "DeviceRegistrationCodes", "DeviceName", "NVARCHAR(255) NULL");
                        await CreateFieldSQLAsync(connection, "DeviceRegistrationCodes", "ScheduleLevelId", "INT NULL");
                        await CreateFieldSQLAsync(connection, "DeviceRegistrationCodes", "ScheduleLevelName", "NVARCHAR(255) NULL");

                        // Create indexes for DeviceRegistrationCodes
                        await CreateIndexSQLAsync(connection, "DeviceRegistrationCodes",
                            "IX_DeviceRegistrationCodes_Code", "RegistrationCode", true);
                        // If the unique index above throws, for example over duplicate codes, the
                        // outer catch ends the run before these two non-unique indexes are
                        // attempted.
                        await CreateIndexSQLAsync(connection, "DeviceRegistrationCodes",
                            "IX_DeviceRegistrationCodes_ExpiresAt", "ExpiresAt", false);
                        await CreateIndexSQLAsync(connection, "DeviceRegistrationCodes",
                            "IX_DeviceRegistrationCodes_DeviceId", "DeviceId", false);

                        // Create indexes for RefreshTokens table
                        strSQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_Token') CREATE UNIQUE INDEX IX_RefreshTokens_Token ON RefreshTokens(token);";
                        // These raw index statements look up sys.indexes by name alone, across all
                        // tables, unlike CreateIndexSQLAsync, which also matches the table. They
                        // have no catch of their own: a failure, such as duplicate tokens blocking
                        // the unique index, goes to the outer catch and stops the run.
                        using (SqlCommand updateCommand = new SqlCommand(strSQL, connection))
                        {
                            await updateCommand.ExecuteNonQueryAsync();
                        }

                        strSQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_UserId') CREATE INDEX IX_RefreshTokens_UserId ON RefreshTokens(user_id);";
                        using (SqlCommand updateCommand = new SqlCommand(strSQL, connection))
                        {
                            await updateCommand.ExecuteNonQueryAsync();
                        }

                        strSQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_ExpiresAt') CREATE INDEX IX_RefreshTokens_ExpiresAt ON RefreshTokens(expires_at);";
                        using (SqlCommand updateCommand = new SqlCommand(strSQL, connection))
                        {
                            await updateCommand.ExecuteNonQueryAsync();
                        }
                        strSQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_JwtId') CREATE INDEX IX_RefreshTokens_JwtId ON RefreshTokens(jwt_id);";
                        using (SqlCommand updateCommand = new SqlCommand(strSQL, connection))
                        {
                            await updateCommand.ExecuteNonQueryAsync();
                        }

                        // Create indexes for DeviceSessionCache table
                        strSQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_DeviceSessionCache_GuidId') CREATE UNIQUE INDEX IX_DeviceSessionCache_GuidId ON DeviceSessionCache(GuidId);";
                        // Building the unique GuidId index requires every existing row to hold a
                        // distinct GuidId.
                        using (SqlCommand updateCommand = new SqlCommand(strSQL, connection))
                        {
                            await updateCommand.ExecuteNonQueryAsync();
                        }

                        strSQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_DeviceSessionCache_DeviceId') CREATE INDEX IX_DeviceSessionCache_DeviceId ON DeviceSessionCache(DeviceId);";
                        using (SqlCommand updateCommand = new SqlCommand(strSQL, connection))
                        {
                            await updateCommand.ExecuteNonQueryAsync();
                        }

                        strSQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_DeviceSessionCache_ExpiresAt') CREATE INDEX IX_DeviceSessionCache_ExpiresAt ON DeviceSessionCache(ExpiresAt);";
                        using (SqlCommand updateCommand = new SqlCommand(strSQL, connection))
                        {
                            await updateCommand.ExecuteNonQueryAsync();
                        }

                        // Three more tables are created whole, each inside an IF NOT EXISTS test
                        // on sys.objects type U, a user table. If the table already exists, the
                        // whole block is skipped, so an edited column list here reaches only new
                        // databases. One try covers all three, so a failure in the first skips the
                        // other two. These statements use synchronous ExecuteNonQuery.
                        try
                        {
                            // The command is built with the leftover strSQL, but CommandText is
                            // replaced before execution, so only the text set next runs.
                            using (SqlCommand myCommandTemp = new SqlCommand(strSQL, connection))
                            {
                                myCommandTemp.CommandText = @"
                IF NOT EXISTS (SELECT * FROM sys.objects 
                             WHERE object_id = OBJECT_ID(N'[dbo].[DeviceStates]') 
                             AND type in (N'U'))
                BEGIN
                    CREATE TABLE DeviceStates (
                        DeviceId int PRIMARY KEY,
                        LastUpdateTime datetime NOT NULL,
                        CompanyId int NOT NULL,
                        CurrentState nvarchar(max),
                        ErrorState nvarchar(max),
                        DownloadState nvarchar(max),
                        StartTime datetime,
                        StateData xml
                    );
                END";
                                myCommandTemp.ExecuteNonQuery();
                            }

                            // Create PPCCommands table
                            using (SqlCommand myCommandTemp = new SqlCommand(strSQL, connection))
                            {
                                // The CreatedTime index is created inside the same BEGIN block, so
                                // it is built only together with a new table; an existing
                                // PPCCommands does not get it from here.
                                myCommandTemp.CommandText = @"
                IF NOT EXISTS (SELECT * FROM sys.objects 
                             WHERE object_id = OBJECT_ID(N'[dbo].[PPCCommands]') 
                             AND type in (N'U'))
                BEGIN
                    CREATE TABLE PPCCommands (
                        PPCID int PRIMARY KEY,
                        EndFlag int NOT NULL DEFAULT 0,
                        CreatedTime datetime NOT NULL,
                        StateData xml
                    );

                    CREATE INDEX IX_PPCCommands_CreatedTime 
                    ON PPCCommands(CreatedTime DESC);
                END";
                                myCommandTemp.ExecuteNonQuery();
                            }

                            // Create MasterDBVersions table
                            using (SqlCommand myCommandTemp = new SqlCommand(strSQL, connection))
                            {
                                // As with PPCCommands, the LastUpdateTime index exists only when
                                // this block creates the table.
                                myCommandTemp.CommandText = @"
                IF NOT EXISTS (SELECT * FROM sys.objects 
                             WHERE object_id = OBJECT_ID(N'[dbo].[MasterDBVersions]') 
                             AND type in (N'U'))
                BEGIN
                    CREATE TABLE MasterDBVersions (
                        VersionId int PRIMARY KEY,
                        Count int NOT NULL,
                        CurrentValue int NOT NULL,
                        LastUpdateTime datetime NOT NULL
                    );

                    CREATE INDEX IX_MasterDBVersions_LastUpdate 
                    ON MasterDBVersions(LastUpdateTime DESC);
                END";
                                myCommandTemp.ExecuteNonQuery();
                            }
                        }
                        catch (System.Exception loadException)
                        {
                            // This catch sets the flag that holds back the version write and logs
                            // at debug level. It does not change _error.
                            AjouteDebugSQL("updateDatabaseDefinitionSQL error1=" + loadException.Message);
                            extraStepFailed = true;
                        }

                        // Both conditions must hold: the extra-table block raised nothing, and no
                        // table or field helper replaced _error since the snapshot.
                        if (!extraStepFailed && _error == errorBeforeSteps)
                        {
                            // A stored number above 0 means a row was read with a version, so that
                            // row is updated. 0 covers both an empty table and a NULL version, and
                            // both take the insert branch.
                            if (numVersion > 0)
                            {
                                // There is no WHERE clause, so every row of databaseVersion is set
                                // to 23.
                                strSQL = $"UPDATE databaseVersion SET databaseVersion.[version]={masterVersion};";
                                using (SqlCommand updateCommand = new SqlCommand(strSQL, connection))
                                {
                                    await updateCommand.ExecuteNonQueryAsync();
                                }
                            }
                            else
                            {
                                // The version is written only after every structure step has
                                // succeeded, so a failed run is retried on the next start-up.
                                strSQL = $"INSERT INTO databaseVersion([version]) VALUES ('{masterVersion}');";
                                using (SqlCommand updateCommand = new SqlCommand(strSQL, connection))
                                {
                                    await updateCommand.ExecuteNonQueryAsync();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Catches the version read, the index steps and the raw index statements, which
                // throw rather than record. Steps after the failure never run. The message goes to
                // _error so the parameterless entry point returns it.
                _error = exception.Message;
                _logger.LogError(exception, "Error in UpdateDatabaseDefinitionSQLAsync for devices database");
                AjouteDebugSQL("Connect SQL error:" + exception.Message);
            }
        }
    }
}
