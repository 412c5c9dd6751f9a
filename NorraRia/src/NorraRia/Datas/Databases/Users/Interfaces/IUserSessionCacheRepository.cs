using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Users.Implementations;

namespace NorraRia.Datas.Databases.Users.Interfaces
{
    /// <summary>
    /// Taken from the public members of UserSessionCacheRepository.
    /// </summary>
    public interface IUserSessionCacheRepository
    {
        /// <summary>
        /// Entries are keyed by guid, and each gets its own cacheExpiration when stored.
        /// GetSessionDataAsync may return null.
        /// </summary>
        Task<bool> StoreSessionDataAsync(string guid, string userEmail, int userId, string serializedData, TimeSpan cacheExpiration);
        Task<string?> GetSessionDataAsync(string guid);
        Task<bool> DeleteSessionDataAsync(string guid);
        Task<bool> CleanupExpiredEntriesAsync();
    }
}
