using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Sensors.Interfaces;
using QuaviZo.sources;

namespace NorraRia.Datas.Databases.Sensors.Implementations
{
    /// <summary>
    /// Relay boards of the IPX800 table. mode 0: the boards of a site (by name), otherwise the board of that id.
    /// </summary>
    public class IPX800Repository : IIPX800Repository
    {
        private readonly string _connectionString;
        private readonly ILogger<IPX800Repository> _logger;

        public IPX800Repository(ITVToolsConfiguration tvToolsConfiguration, ILogger<IPX800Repository> logger)
        {
            _connectionString = tvToolsConfiguration.ConnectionString;
            _logger = logger;
        }

        public async Task<List<IPX800>> GetIPX800Async(int site, int mode)
        {
            List<IPX800> list = new List<IPX800>();
            // Any non-zero mode looks the board up by its compteur, so site then carries a board
            // id, not a site id. Mode 0 returns the site's boards ordered by name.
            string query = mode == 0
                ? "SELECT compteur, batimentId, name, description, Flags1, Flags2, state FROM IPX800 WHERE IPX800.batimentId=@site ORDER BY IPX800.name;"
                : "SELECT compteur, batimentId, name, description, Flags1, Flags2, state FROM IPX800 WHERE IPX800.compteur=@site;";
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand(query, connection);
            command.Parameters.AddWithValue("@site", site);
            using SqlDataReader reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // Ordinals follow the SELECT list, so reordering the columns there shifts every
                // read below. GetInt32 and GetString need the column to have exactly that type. A
                // NULL column leaves the model's default, and compteur lands in id.
                IPX800 ipx = new IPX800();
                if (!reader.IsDBNull(0)) ipx.id = reader.GetInt32(0);
                if (!reader.IsDBNull(1)) ipx.batimentId = reader.GetInt32(1);
                if (!reader.IsDBNull(2)) ipx.name = reader.GetString(2);
                if (!reader.IsDBNull(3)) ipx.description = reader.GetString(3);
                if (!reader.IsDBNull(4)) ipx.Flags1 = reader.GetInt32(4);
                if (!reader.IsDBNull(5)) ipx.Flags2 = reader.GetInt32(5);
                if (!reader.IsDBNull(6)) ipx.state = reader.GetInt32(6);
                list.Add(ipx);
            }
            return list;
        }

        public async Task DeleteAllByBatimentAsync(int batimentId)
        {
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand("DELETE FROM IPX800 WHERE IPX800.batimentId=@id;", connection);
            command.Parameters.AddWithValue("@id", batimentId);
            await command.ExecuteNonQueryAsync();
        }

        public async Task<int> CreateAsync(IPX800 ipx)
        {
            // The INSERT does not use @id, hence the 0. The new identity comes back as a decimal
            // and is converted here.
            return Convert.ToInt32(await RunAsync("INSERT INTO IPX800([batimentId],[name],[description],[Flags1],[Flags2],[state]) VALUES (@batimentId,@name,@description,@Flags1,@Flags2,@state); SELECT SCOPE_IDENTITY();", ipx, 0, true));
        }

        public async Task UpdateAsync(IPX800 ipx)
        {
            // Whether a row matched is not reported.
            await RunAsync("UPDATE IPX800 SET [batimentId]=@batimentId,[name]=@name,[description]=@description,[Flags1]=@Flags1,[Flags2]=@Flags2,[state]=@state WHERE compteur=@id;", ipx, ipx.id, false);
        }

        public async Task DeleteAsync(int id)
        {
            // A null board binds only @id, which is all the DELETE needs.
            await RunAsync("DELETE FROM IPX800 WHERE compteur=@id;", null, id, false);
        }

        private async Task<object> RunAsync(string sql, IPX800? ipx, int id, bool scalar)
        {
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand(sql, connection);
            // Always bound, even for statements that do not name it; SQL Server ignores the extra
            // parameter.
            command.Parameters.AddWithValue("@id", id);
            if (ipx != null)
            {
                command.Parameters.AddWithValue("@batimentId", ipx.batimentId);
                // A null name or description is stored as "", not NULL.
                command.Parameters.AddWithValue("@name", ipx.name ?? "");
                command.Parameters.AddWithValue("@description", ipx.description ?? "");
                command.Parameters.AddWithValue("@Flags1", ipx.Flags1);
                command.Parameters.AddWithValue("@Flags2", ipx.Flags2);
                command.Parameters.AddWithValue("@state", ipx.state);
            }
            // The scalar path yields the first column of the first row; the other path yields the
            // affected-row count, boxed.
            return scalar ? await command.ExecuteScalarAsync() : await command.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Sensors of the capteurs table. mode 0: the sensors of a site (by name), otherwise the sensor of that id.
    /// </summary>
    public class CapteurRepository : ICapteurRepository
    {
        private readonly string _connectionString;
        private readonly ILogger<CapteurRepository> _logger;

        public CapteurRepository(ITVToolsConfiguration tvToolsConfiguration, ILogger<CapteurRepository> logger)
        {
            _connectionString = tvToolsConfiguration.ConnectionString;
            _logger = logger;
        }

        public async Task<List<capteur>> GetCapteursAsync(int site, int mode)
        {
            List<capteur> list = new List<capteur>();
            // As in IPX800Repository, a non-zero mode reads site as a sensor compteur rather than
            // a site id.
            string query = mode == 0
                ? "SELECT compteur, IEEE, name, batID, roomID, occupancy, Flags, ctype FROM capteurs WHERE capteurs.batID=@site ORDER BY capteurs.name;"
                : "SELECT compteur, IEEE, name, batID, roomID, occupancy, Flags, ctype FROM capteurs WHERE capteurs.compteur=@site;";
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand(query, connection);
            command.Parameters.AddWithValue("@site", site);
            using SqlDataReader reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // Ordinals follow the SELECT list above, and NULL columns keep the model's
                // defaults.
                capteur c = new capteur();
                if (!reader.IsDBNull(0)) c.id = reader.GetInt32(0);
                if (!reader.IsDBNull(1)) c.IEEE = reader.GetString(1);
                if (!reader.IsDBNull(2)) c.name = reader.GetString(2);
                if (!reader.IsDBNull(3)) c.batID = reader.GetInt32(3);
                if (!reader.IsDBNull(4)) c.roomID = reader.GetInt32(4);
                if (!reader.IsDBNull(5)) c.occupancy = reader.GetInt32(5);
                if (!reader.IsDBNull(6)) c.Flags = reader.GetInt32(6);
                if (!reader.IsDBNull(7)) c.ctype = reader.GetInt32(7);
                list.Add(c);
            }
            return list;
        }

        public async Task DeleteAllByBatimentAsync(int batimentId)
        {
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand("DELETE FROM capteurs WHERE capteurs.batID=@id;", connection);
            command.Parameters.AddWithValue("@id", batimentId);
            await command.ExecuteNonQueryAsync();
        }
        public async Task<int> CreateAsync(capteur c)
        {
            // The INSERT does not use @id, hence the 0. The identity is converted from the decimal
            // that SCOPE_IDENTITY() returns.
            return Convert.ToInt32(await RunAsync("INSERT INTO capteurs([IEEE],[name],[batID],[roomID],[occupancy],[Flags],[ctype]) VALUES (@IEEE,@name,@batID,@roomID,@occupancy,@Flags,@ctype); SELECT SCOPE_IDENTITY();", c, 0, true));
        }

        public async Task UpdateAsync(capteur c)
        {
            await RunAsync("UPDATE capteurs SET [IEEE]=@IEEE,[name]=@name,[batID]=@batID,[roomID]=@roomID,[occupancy]=@occupancy,[Flags]=@Flags,[ctype]=@ctype WHERE compteur=@id;", c, c.id, false);
        }

        public async Task DeleteAsync(int id)
        {
            await RunAsync("DELETE FROM capteurs WHERE compteur=@id;", null, id, false);
        }

        private async Task<object> RunAsync(string sql, capteur? c, int id, bool scalar)
        {
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand(sql, connection);
            command.Parameters.AddWithValue("@id", id);
            if (c != null)
            {
                // A null IEEE or name is stored as "", not NULL.
                command.Parameters.AddWithValue("@IEEE", c.IEEE ?? "");
                command.Parameters.AddWithValue("@name", c.name ?? "");
                command.Parameters.AddWithValue("@batID", c.batID);
                command.Parameters.AddWithValue("@roomID", c.roomID);
                command.Parameters.AddWithValue("@occupancy", c.occupancy);
                command.Parameters.AddWithValue("@Flags", c.Flags);
                command.Parameters.AddWithValue("@ctype", c.ctype);
            }
            return scalar ? await command.ExecuteScalarAsync() : await command.ExecuteNonQueryAsync();
        }
    }
}
