using Microsoft.Data.SqlClient;
using QuaviZo.sources;

namespace NorraRia.Datas.Databases.Buildings.Interfaces
{
    /// <summary>
    /// Rooms (Room table) of a site.
    /// </summary>
    public interface IRoomRepository
    {
        /// <summary>
        /// mode 0 returns the rooms of site ordered by name. Any other mode reads site as a room
        /// compteur.
        /// </summary>
        Task<List<Room>> GetRoomsAsync(int site, int mode);
        Task DeleteAllBySiteAsync(SqlConnection myConnection, int site);
        /// <summary>
        /// Sets every room's site to the building's id before inserting it.
        /// </summary>
        Task AddAllForBatimentAsync(SqlConnection myConnection, Batiment site);
        Task AddAsync(SqlConnection myConnection, Room room);
        Task UpdateAsync(SqlConnection myConnection, Room room);
        Task DeleteAsync(SqlConnection myConnection, int id);
    }
}
