using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Buildings.Interfaces;
using QuaviZo.sources;

namespace NorraRia.Datas.Databases.Buildings.Implementations
{
    /// <summary>
    /// Rooms of the Room table. mode 0: the rooms of a site (by name), otherwise the room of that id.
    /// </summary>
    public class RoomRepository : IRoomRepository
    {
        private readonly string _connectionString;
        private readonly ILogger<RoomRepository> _logger;

        public RoomRepository(ITVToolsConfiguration tvToolsConfiguration, ILogger<RoomRepository> logger)
        {
            _connectionString = tvToolsConfiguration.ConnectionString;
            _logger = logger;
        }

        public async Task<List<Room>> GetRoomsAsync(int site, int mode)
        {
            List<Room> list = new List<Room>();
            // Both queries bind the same @site. In the second one it holds a room compteur, not a
            // site.
            string query = mode == 0
                ? "SELECT compteur, site, name, Description, type, capacity, Flags1, Flags2, Param1 FROM Room WHERE Room.site=@site ORDER BY Room.name;"
                : "SELECT compteur, site, name, Description, type, capacity, Flags1, Flags2, Param1 FROM Room WHERE Room.compteur=@site;";
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand(query, connection);
            command.Parameters.AddWithValue("@site", site);
            using SqlDataReader reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                Room room = new Room();
                // Columns are read by position in the SELECT list order, so changing that list
                // shifts every index. NULL columns leave the Room defaults in place.
                if (!reader.IsDBNull(0)) room.id = reader.GetInt32(0);
                if (!reader.IsDBNull(1)) room.site = reader.GetInt32(1);
                if (!reader.IsDBNull(2)) room.name = reader.GetString(2);
                if (!reader.IsDBNull(3)) room.description = reader.GetString(3);
                if (!reader.IsDBNull(4)) room.type = reader.GetInt32(4);
                if (!reader.IsDBNull(5)) room.capacity = reader.GetInt32(5);
                if (!reader.IsDBNull(6)) room.Flags1 = reader.GetInt32(6);
                if (!reader.IsDBNull(7)) room.Flags2 = reader.GetInt32(7);
                if (!reader.IsDBNull(8)) room.Param1 = reader.GetString(8);
                // Called once per row, after every column has been copied onto the room.
                room.metArgument();
                list.Add(room);
            }
            return list;
        }

        /// <summary>
        /// Runs on the caller's connection, which must already be open. Nothing here opens or
        /// closes it.
        /// </summary>
        public async Task DeleteAllBySiteAsync(SqlConnection myConnection, int site)
        {
            using SqlCommand command = new SqlCommand("DELETE FROM Room WHERE Room.site=@site;", myConnection);
            command.Parameters.AddWithValue("@site", site);
            await command.ExecuteNonQueryAsync();
        }

        public async Task AddAllForBatimentAsync(SqlConnection myConnection, Batiment site)
        {
            // Each room's site is overwritten with the building's id and modifs is cleared before
            // the insert. AddAsync then fills room.id.
            foreach (Room room in site.Rooms)
            {
                room.site = site.id;
                room.modifs = false;
                await AddAsync(myConnection, room);
            }
        }
        public async Task AddAsync(SqlConnection myConnection, Room room)
        {
            // Runs before AddRoomParameters reads the fields, so whatever it changes on the room
            // is what gets written.
            room.faitArgument();
            using SqlCommand command = new SqlCommand("INSERT INTO Room([site],[name],[Description],[type],[capacity],[Flags1],[Flags2],[Param1]) VALUES (@site,@name,@Description,@type,@capacity,@Flags1,@Flags2,@Param1); SELECT SCOPE_IDENTITY();", myConnection);
            AddRoomParameters(command, room);
            // SCOPE_IDENTITY() is the identity made by this INSERT in this scope. It comes back as
            // a decimal, hence Convert.ToInt32.
            room.id = Convert.ToInt32(await command.ExecuteScalarAsync());
        }

        public async Task UpdateAsync(SqlConnection myConnection, Room room)
        {
            room.faitArgument();
            using SqlCommand command = new SqlCommand("UPDATE Room SET [site]=@site,[name]=@name,[Description]=@Description,[type]=@type,[capacity]=@capacity,[Flags1]=@Flags1,[Flags2]=@Flags2,[Param1]=@Param1 WHERE compteur=@id;", myConnection);
            AddRoomParameters(command, room);
            command.Parameters.AddWithValue("@id", room.id);
            await command.ExecuteNonQueryAsync();
        }

        public async Task DeleteAsync(SqlConnection myConnection, int id)
        {
            using SqlCommand command = new SqlCommand("DELETE FROM Room WHERE compteur=@id;", myConnection);
            command.Parameters.AddWithValue("@id", id);
            await command.ExecuteNonQueryAsync();
        }

        private static void AddRoomParameters(SqlCommand command, Room room)
        {
            command.Parameters.AddWithValue("@site", room.site);
            command.Parameters.AddWithValue("@name", room.name ?? "");
            command.Parameters.AddWithValue("@Description", room.description ?? "");
            command.Parameters.AddWithValue("@type", room.type);
            command.Parameters.AddWithValue("@capacity", room.capacity);
            command.Parameters.AddWithValue("@Flags1", room.Flags1);
            command.Parameters.AddWithValue("@Flags2", room.Flags2);
            command.Parameters.AddWithValue("@Param1", room.Param1 ?? "");
        }
    }
}
