using Microsoft.Data.SqlClient;
using NorraRia.Datas.Databases.Users.Interfaces;
using NorraRia.Datas.Configuration.Implementations;

namespace NorraRia.Datas.Configuration.Interfaces
{
    /// <summary>
    /// Taken from the public members of UpdateDatabaseDevicesStructure.
    /// </summary>
    public interface IUpdateDatabaseDevicesStructure
    {
        Task<string> UpdateDatabaseDefinitionSQLAsync();
        Task<bool> DoesTableExistSQLAsync(SqlConnection connection, string tableName);
        Task<bool> DoesFieldExistSQLAsync(SqlConnection connection, string tableName, string fieldName);
        Task CreateTableSQLAsync(SqlConnection connection, string tableName, string indexName);
        Task CreateFieldSQLAsync(SqlConnection connection, string tableName, string fieldName, string fieldType);
        /// <summary>
        /// An overload that runs on a connection the caller passes in. Unlike the overload without
        /// parameters, it returns no string.
        /// </summary>
        Task UpdateDatabaseDefinitionSQLAsync(SqlConnection connection);
    }
}
