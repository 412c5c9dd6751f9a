using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Configuration.Interfaces;

namespace NorraRia.Datas.Configuration.Implementations
{
    /// <summary>
    /// The helpers the structure updates call: create a table, a column, an index only when
    /// missing (the checks go through INFORMATION_SCHEMA and sys.indexes).
    /// </summary>
    public partial class UpdateDatabaseStructure : IUpdateDatabaseStructure
    {
        private readonly ILogger<UpdateDatabaseStructure> _logger;
        /// <summary>
        /// Holds the message of the latest failure only. The helpers log and swallow exceptions, so
        /// a caller goes on to its next step.
        /// </summary>
        private string _error;

        public UpdateDatabaseStructure(ILogger<UpdateDatabaseStructure> logger)
        {
            _logger = logger;
        }

        private void AjouteDebugSQL(string message)
        {
            _logger.LogDebug("SQL: {Message}", message);
        }

        private async Task<bool> ExistsSQLAsync(SqlConnection connection, string sql, params (string, object)[] parameters)
        {
            using SqlCommand command = new SqlCommand(sql, connection);
            foreach ((string name, object value) in parameters) command.Parameters.AddWithValue(name, value);
            return Convert.ToInt32(await command.ExecuteScalarAsync()) > 0;
        }

        /// <summary>
        /// The new table holds only the identity primary key indexName. The other columns come from
        /// CreateFieldSQLAsync afterwards.
        /// </summary>
        private async Task CreateTableSQLAsync(SqlConnection connection, string tableName, string indexName)
        {
            try
            {
                // TABLE_NAME is matched in every schema, so a table of that name in any schema
                // skips the CREATE.
                if (!await ExistsSQLAsync(connection, "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @table", ("@table", tableName)))
                {
                    // tableName and indexName are identifiers written in this class, never user input
                    using SqlCommand command = new SqlCommand($"CREATE TABLE [{tableName}] ([{indexName}] INTEGER IDENTITY(1,1) PRIMARY KEY);", connection);
                    await command.ExecuteNonQueryAsync();
                    AjouteDebugSQL("CreateTableSQL " + tableName);
                }
            }
            catch (Exception exception)
            {
                _error = exception.Message;
                _logger.LogError(exception, "Error creating table {TableName}", tableName);
            }
        }

        /// <summary>
        /// fieldType goes into the SQL as written, e.g. "NVARCHAR(255) NULL". The existence check
        /// turns a rerun into a no-op.
        /// </summary>
        private async Task CreateFieldSQLAsync(SqlConnection connection, string tableName, string fieldName, string fieldType)
        {
            try
            {
                if (!await ExistsSQLAsync(connection, "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table AND COLUMN_NAME = @field", ("@table", tableName), ("@field", fieldName)))
                {
                    using SqlCommand command = new SqlCommand($"ALTER TABLE [{tableName}] ADD [{fieldName}] {fieldType};", connection);
                    await command.ExecuteNonQueryAsync();
                    AjouteDebugSQL("CreateFieldSQL " + tableName + "." + fieldName);
                }
            }
            catch (Exception exception)
            {
                _error = exception.Message;
                _logger.LogError(exception, "Error creating field {FieldName} in table {TableName}", fieldName, tableName);
            }
        }

        /// <summary>
        /// fieldName goes between the parentheses without brackets, so it can list several columns,
        /// e.g. "[a],[b]".
        /// </summary>
        private async Task CreateIndexSQLAsync(SqlConnection connection, string tableName, string indexName, string fieldName)
        {
            try
            {
                // sys.indexes is searched by name over the whole database. A second table given
                // the same index name is skipped.
                if (!await ExistsSQLAsync(connection, "SELECT COUNT(*) FROM sys.indexes WHERE name = @index", ("@index", indexName)))
                {
                    using SqlCommand command = new SqlCommand($"CREATE INDEX [{indexName}] ON [{tableName}] ({fieldName});", connection);
                    await command.ExecuteNonQueryAsync();
                    AjouteDebugSQL("CreateIndexSQL " + indexName);
                }
            }
            catch (Exception exception)
            {
                _error = exception.Message;
                _logger.LogError(exception, "Error creating index {IndexName} on {TableName}", indexName, tableName);
            }
        }
    }
}
