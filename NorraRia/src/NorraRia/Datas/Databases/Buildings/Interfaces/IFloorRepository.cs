using Microsoft.Data.SqlClient;
using QuaviZo.sources;
using NorraRia.Datas.Configuration.Interfaces;

namespace NorraRia.Datas.Databases.Buildings.Interfaces
{
    /// <summary>
    /// Taken from the public members of FloorRepository.
    /// </summary>
    public interface IFloorRepository
    {
        /// <summary>
        /// Reads floors by site and mode. The overloads with a connection use the caller's
        /// connection.
        /// </summary>
        Task<List<Floor>> GetFloorsAsync(int site, int mode);
        Task UpdateLastModifiedAsync(int id, int idUser);
        Task UpdateAsync(Floor user);
        Task UpdateAsync(SqlConnection myConnection, Floor user);
        Task InsertAsync(Floor user);
        Task DeleteAsync(int id);
        Task DeleteAsync(SqlConnection myConnection, int id);
        /// <summary>
        /// Deletes every floor of one building on the caller's connection.
        /// </summary>
        Task DeleteAllByBatimentAsync(SqlConnection myConnection, int batimentId);
        Task AddAsync(SqlConnection myConnection, Floor user);
    }
}
