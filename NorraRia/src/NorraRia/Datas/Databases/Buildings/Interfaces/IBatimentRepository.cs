using Microsoft.Data.SqlClient;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Resources.Interfaces;
using NorraRia.Datas.Databases.Sensors.Interfaces;
using TVScheduler = QuaviZo.sources;

namespace NorraRia.Datas.Databases.Buildings.Interfaces
{
    /// <summary>
    /// Taken from the public members of BatimentRepository.
    /// </summary>
    public interface IBatimentRepository
    {
        /// <summary>
        /// TVScheduler is an alias of the QuaviZo.sources namespace, not a type.
        /// </summary>
        Task<List<TVScheduler.Batiment>> GetBatimentsAsync(int bookingElt, int mode);
        Task UpdateCapteurLastModifiedAsync(int id);
        Task UpdateIPX800LastModifiedAsync(int id, int state);
        Task UpdateIPX800ValsAsync(int id, int i1, int i2, int o1, int o2);
        Task UpdateUbeeLastModifiedAsync(int id, int state);
        Task UpdateLastModifiedEventAsync(int id);
        Task UpdateParam5Async(int id, string param5);
        Task UpdateAsync(TVScheduler.Batiment user);
        /// <summary>
        /// The overloads that take a SqlConnection run on the caller's connection. AddAsync ties
        /// the building to bookingEltId.
        /// </summary>
        Task UpdateAsync(SqlConnection myConnection, TVScheduler.Batiment user);
        Task<int> InsertAsync(TVScheduler.Batiment bat);
        Task<bool> UpdateAllAsync(TVScheduler.TVTBookingElt b);
        Task DeleteAsync(int id);
        Task DeleteAsync(SqlConnection myConnection, int id);
        Task AddAsync(SqlConnection myConnection, TVScheduler.Batiment user, int bookingEltId);
        Task AddAllAsync(SqlConnection myConnection, TVScheduler.TVTBookingElt b);
    }
}
