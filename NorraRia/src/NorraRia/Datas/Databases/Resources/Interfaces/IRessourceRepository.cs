using Microsoft.Data.SqlClient;
using NorraRia.Datas.Configuration.Interfaces;
using QuaviZo.sources;

namespace NorraRia.Datas.Databases.Resources.Interfaces
{
    /// <summary>
    /// Taken from the public members of RessourceRepository.
    /// </summary>
    public interface IRessourceRepository
    {
        /// <summary>
        /// Most operations come twice: with no connection argument, and on a SqlConnection the
        /// caller passes in.
        /// </summary>
        Task<List<ressource>> GetRessourcesAsync(int ownerId, int ownerType, int mode);
        Task<List<ressource>> GetRessourcesAsync(SqlConnection myConnection, int ownerId, int ownerType, int mode);
        Task UpdateAsync(ressource user);
        Task UpdateAsync(SqlConnection myConnection, ressource user);
        Task InsertAsync(ressource user);
        /// <summary>
        /// Only this InsertAsync overload returns an int.
        /// </summary>
        Task<int> InsertAsync(SqlConnection myConnection, ressource user);
        Task<bool> UpdateAllForRoomAsync(SqlConnection myConnection, Room site);
        Task<bool> UpdateAllForBatimentAsync(SqlConnection myConnection, Batiment site);
        Task DeleteAsync(int id);
        Task DeleteAsync(SqlConnection myConnection, int id);
        Task DeleteAllAsync(SqlConnection myConnection, int ownerId, int ownerType);
    }
}
