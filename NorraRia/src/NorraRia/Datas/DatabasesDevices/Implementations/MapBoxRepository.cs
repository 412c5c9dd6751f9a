using System.Data;
using Microsoft.Data.SqlClient;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.DatabasesDevices.Interfaces;
using QuaviZo.sources;

namespace NorraRia.Datas.DatabasesDevices.Implementations
{
    /// <summary>
    /// MapBox and MapBoxMT rows (read by position, as the registry's getMapboxItemSQL reads MapBox):
    /// all rows for an empty param, else those whose param1 is param. Errors reach the caller
    /// (MapBoxService logs them).
    /// </summary>
    public class MapBoxRepository : IMapBoxRepository
    {
        private readonly string _connectionString;

        public MapBoxRepository(ITVToolsConfiguration tvToolsConfiguration)
        {
            // Only a null DeviceConnectionString falls back to ConnectionString; an empty one is
            // used as it is.
            _connectionString = tvToolsConfiguration.DeviceConnectionString ?? tvToolsConfiguration.ConnectionString;
        }

        public async Task<List<mapBoxItem>> GetMapboxItemsAsync(string? param)
        {
            var list = new List<mapBoxItem>();
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            // A null or empty param selects every row; otherwise only rows whose param1 equals
            // param are returned.
            using var command = Select(connection, "MapBox", param);
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                var item = new mapBoxItem();
                // Columns are read by position under SELECT *, so the table must keep the shared
                // fields at ordinals 0 to 7.
                Read(reader, item);
                list.Add(item);
            }
            return list;
        }

        public async Task<int> InsertMapboxItemAsync(mapBoxItem item)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            // SCOPE_IDENTITY gives the identity made by this INSERT in this batch. It comes back
            // as a decimal, hence Convert.ToInt32, and is written back into item.counter.
            using var command = new SqlCommand("INSERT INTO MapBox([type],[param1],[param2],[param3],[param4],[asked],[last]) VALUES (@type,@param1,@param2,@param3,@param4,@asked,@last); SELECT SCOPE_IDENTITY();", connection);
            AddParameters(command, item);
            item.counter = Convert.ToInt32(await command.ExecuteScalarAsync());
            return item.counter;
        }

        public async Task<bool> UpdateMapboxItemAsync(mapBoxItem item)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using var command = new SqlCommand("UPDATE MapBox SET [type]=@type,[param1]=@param1,[param2]=@param2,[param3]=@param3,[param4]=@param4,[asked]=@asked,[last]=@last WHERE [compteur]=@id;", connection);
            AddParameters(command, item);
            // counter maps to the compteur column. Returns false when no row has that value.
            command.Parameters.Add("@id", SqlDbType.Int).Value = item.counter;
            return await command.ExecuteNonQueryAsync() > 0;
        }

        public async Task<bool> DeleteMapboxItemAsync(int id)
        {
            return await DeleteAsync("DELETE FROM MapBox WHERE [compteur]=@id;", id);
        }

        public async Task<List<mapBoxMTItem>> GetMapBoxMTItemsAsync(string? param)
        {
            var list = new List<mapBoxMTItem>();
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using var command = Select(connection, "MapBoxMT", param);
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                var item = new mapBoxMTItem();
                Read(reader, item);
                // MapBoxMT's own columns must sit at ordinals 8 to 14, after the eight it shares
                // with MapBox. A NULL leaves the field unchanged.
                if (!reader.IsDBNull(8)) item.authorized = reader.GetInt32(8);
                if (!reader.IsDBNull(9)) item.refreshEvery = reader.GetInt32(9);
                if (!reader.IsDBNull(10)) item.maxCallsPerDay = reader.GetInt32(10);
                if (!reader.IsDBNull(11)) item.iparam1 = reader.GetInt32(11);
                if (!reader.IsDBNull(12)) item.iparam2 = reader.GetInt32(12);
                if (!reader.IsDBNull(13)) item.iparam3 = reader.GetInt32(13);
                if (!reader.IsDBNull(14)) item.iparam4 = reader.GetInt32(14);
                list.Add(item);
            }
            return list;
        }

        public async Task<int> InsertMapBoxMTItemAsync(mapBoxMTItem item)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using var command = new SqlCommand("INSERT INTO MapBoxMT([type],[param1],[param2],[param3],[param4],[asked],[last],[authorized],[refreshEvery],[maxCallsPerDay],[iparam1],[iparam2],[iparam3],[iparam4]) VALUES (@type,@param1,@param2,@param3,@param4,@asked,@last,@authorized,@refreshEvery,@maxCallsPerDay,@iparam1,@iparam2,@iparam3,@iparam4); SELECT SCOPE_IDENTITY();", connection);
            AddParameters(command, item);
            item.counter = Convert.ToInt32(await command.ExecuteScalarAsync());
            return item.counter;
        }

        public async Task<bool> UpdateMapBoxMTItemAsync(mapBoxMTItem item)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using var command = new SqlCommand("UPDATE MapBoxMT SET [type]=@type,[param1]=@param1,[param2]=@param2,[param3]=@param3,[param4]=@param4,[asked]=@asked,[last]=@last,[authorized]=@authorized,[refreshEvery]=@refreshEvery,[maxCallsPerDay]=@maxCallsPerDay,[iparam1]=@iparam1,[iparam2]=@iparam2,[iparam3]=@iparam3,[iparam4]=@iparam4 WHERE [compteur]=@id;", connection);
            AddParameters(command, item);
            command.Parameters.Add("@id", SqlDbType.Int).Value = item.counter;
            return await command.ExecuteNonQueryAsync() > 0;
        }

        public async Task<bool> DeleteMapBoxMTItemAsync(int id)
        {
            return await DeleteAsync("DELETE FROM MapBoxMT WHERE [compteur]=@id;", id);
        }

        private static SqlCommand Select(SqlConnection connection, string table, string? param)
        {
            if (string.IsNullOrEmpty(param))
            {
                // table is joined into the SQL text, and this class passes it only the literals
                // MapBox or MapBoxMT.
                return new SqlCommand("SELECT * FROM " + table + ";", connection);
            }
            var command = new SqlCommand("SELECT * FROM " + table + " WHERE " + table + ".param1=@myParam;", connection);
            // param is bound rather than joined, and it is compared against param1 only.
            command.Parameters.Add("@myParam", SqlDbType.NVarChar, 4000).Value = param;
            return command;
        }

        private async Task<bool> DeleteAsync(string sql, int id)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using var command = new SqlCommand(sql, connection);
            command.Parameters.Add("@id", SqlDbType.Int).Value = id;
            // Returns false when no row has that compteur.
            return await command.ExecuteNonQueryAsync() > 0;
        }

        // the columns MapBox and MapBoxMT share, first under SELECT *
        private static void Read(SqlDataReader reader, mapBoxItem item)
        {
            // A NULL column leaves the field at the item's existing value instead of overwriting
            // it.
            if (!reader.IsDBNull(0)) item.counter = reader.GetInt32(0);
            if (!reader.IsDBNull(1)) item.type = reader.GetInt32(1);
            if (!reader.IsDBNull(2)) item.param1 = reader.GetString(2);
            if (!reader.IsDBNull(3)) item.param2 = reader.GetString(3);
            if (!reader.IsDBNull(4)) item.param3 = reader.GetString(4);
            if (!reader.IsDBNull(5)) item.param4 = reader.GetString(5);
            if (!reader.IsDBNull(6)) item.asked = reader.GetDateTime(6);
            if (!reader.IsDBNull(7)) item.last = reader.GetDateTime(7);
        }

        private static void AddParameters(SqlCommand command, mapBoxItem item)
        {
            command.Parameters.Add("@type", SqlDbType.Int).Value = item.type;
            // Null strings are written as "", so rows written through this class never hold NULL
            // in param1 to param4.
            command.Parameters.Add("@param1", SqlDbType.NVarChar, 4000).Value = item.param1 ?? "";
            command.Parameters.Add("@param2", SqlDbType.NVarChar, 4000).Value = item.param2 ?? "";
            command.Parameters.Add("@param3", SqlDbType.NVarChar, 4000).Value = item.param3 ?? "";
            command.Parameters.Add("@param4", SqlDbType.NVarChar, 4000).Value = item.param4 ?? "";
            // asked and last are sent as SQL datetime, whose range starts in 1753, so both must be
            // set inside that range before writing.
            command.Parameters.Add("@asked", SqlDbType.DateTime).Value = item.asked;
            command.Parameters.Add("@last", SqlDbType.DateTime).Value = item.last;
        }

        private static void AddParameters(SqlCommand command, mapBoxMTItem item)
        {
            // The cast binds the call to the mapBoxItem overload; without it, this overload would
            // call itself without end.
            AddParameters(command, (mapBoxItem)item);
            command.Parameters.Add("@authorized", SqlDbType.Int).Value = item.authorized;
            command.Parameters.Add("@refreshEvery", SqlDbType.Int).Value = item.refreshEvery;
            command.Parameters.Add("@maxCallsPerDay", SqlDbType.Int).Value = item.maxCallsPerDay;
            command.Parameters.Add("@iparam1", SqlDbType.Int).Value = item.iparam1;
            command.Parameters.Add("@iparam2", SqlDbType.Int).Value = item.iparam2;
            command.Parameters.Add("@iparam3", SqlDbType.Int).Value = item.iparam3;
            command.Parameters.Add("@iparam4", SqlDbType.Int).Value = item.iparam4;
        }
    }
}
