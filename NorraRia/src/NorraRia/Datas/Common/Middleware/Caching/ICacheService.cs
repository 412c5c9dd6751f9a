

namespace NorraRia.Datas.Common.Middleware.Caching
{
    /// <summary>
    /// Taken from the public members of CacheService.
    /// </summary>
    public interface ICacheService
    {
        bool TryGetValue<TKey, TValue>(string cacheName, TKey key, out TValue value);
        /// <summary>
        /// MediaService calls this without an expiration, so its cached folder paths get the
        /// implementation's default lifetime.
        /// </summary>
        void Set<TKey, TValue>(string cacheName, TKey key, TValue value, TimeSpan? expiration = null);
        void Remove<TKey>(string cacheName, TKey key);
        void ClearCache(string cacheName);
        void CleanupExpiredEntries();
        Dictionary<string, int> GetCacheStats();
    }
}
