using Microsoft.Data.SqlClient;
using QuaviZo.sources;

namespace NorraRia.Datas.Databases.Booking.Interfaces
{
    /// <summary>
    /// Taken from the public members of its implementation.
    /// </summary>
    public interface ITVTBookingEltRepository
    {
        Task<List<TVTBookingElt>> GetTVTRoomBookingEltsAsync(int companyId, int id);
        Task DeleteAsync(int bookingEltId);
        Task UpdateCompleteAsync(TVTBookingElt user, int companyId);
        Task UpdateAsync(TVTBookingElt user);
        /// <summary>
        /// This overload runs on the caller's connection, so it can share one connection with
        /// AddAsync.
        /// </summary>
        Task UpdateAsync(SqlConnection myConnection, TVTBookingElt user);
        Task AddAsync(SqlConnection myConnection, TVTBookingElt user, int companyId);
    }
}
