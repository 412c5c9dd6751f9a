/*
 * Holds named in-memory caches: an outer dictionary keyed by cache name, each holding an inner
 * dictionary of entries with the data, an absolute expiry time and the type it was stored under.
 * Set picks the expiry from its argument, else from the per-name default table, else from the
 * "default" one hour. Expired entries are removed lazily when TryGetValue meets them, or in bulk
 * by CleanupExpiredEntries. All data lives in this instance's memory only.
 */
using System.Collections.Concurrent;
using NorraRia.Datas.Common.Middleware.Caching;

namespace NorraRia.Datas.Common.Middleware.Caching
{
    public class CacheService : ICacheService
    {
        /// <summary>
        /// Keys are stored as object, so lookups rely on boxed equality: an entry set with int key
        /// 5 is not found with long key 5.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<object, CacheEntry>> _caches = new();
        /// <summary>
        /// Seeded in the constructor; Set adds an entry for any unknown cache name, copying the
        /// "default" value the first time that name is used.
        /// </summary>
        private readonly ConcurrentDictionary<string, TimeSpan> _defaultExpirations = new();

        public CacheService()
        {
            // Configuration par défaut
            _defaultExpirations["MediaPaths"] = TimeSpan.FromHours(1);
            _defaultExpirations["MediaMetadata"] = TimeSpan.FromMinutes(30);
            // Expiration par défaut : 24h pour toutes les caches TVT (sauf si explicitement spécifié)
            _defaultExpirations["TVT.Sessions"] = TimeSpan.FromHours(24);
            _defaultExpirations["TVT.PPCStates"] = TimeSpan.FromHours(24);
            _defaultExpirations["TVT.SyncGroups"] = TimeSpan.FromHours(24);
            _defaultExpirations["TVT.MasterDBVersions"] = TimeSpan.FromHours(24);
            _defaultExpirations["TVT.Configuration"] = TimeSpan.FromHours(24);
            _defaultExpirations["TVT.Licenses"] = TimeSpan.FromHours(24);
            _defaultExpirations["TVT.SyncMaster"] = TimeSpan.FromHours(24);
            _defaultExpirations["TVT.SyncClasses"] = TimeSpan.FromHours(24);
            _defaultExpirations["TVT.EVWData"] = TimeSpan.FromHours(24);
            _defaultExpirations["default"] = TimeSpan.FromHours(1);
        }

        /// <summary>
        /// Returns false for a missing cache, missing key, expired entry or incompatible type; only
        /// a hit assigns value.
        /// </summary>
        public bool TryGetValue<TKey, TValue>(string cacheName, TKey key, out TValue value)
        {
            value = default;

            if (!_caches.TryGetValue(cacheName, out var cache))
                return false;

            if (!cache.TryGetValue(key, out var cacheEntry))
                return false;

            // Vérifier l'expiration
            if (DateTime.Now > cacheEntry.Expiration)
            {
                cache.TryRemove(key, out _);
                return false;
            }

            // A stored null never matches this pattern; the type check below then lets it count as
            // a hit, e.g. Set<string> with null followed by TryGetValue<string> returns true with
            // null.
            if (cacheEntry.Data is TValue directValue)
            {
                value = directValue;
                return true;
            }

            // Si le type stocké est null ou incompatible, retourne false
            try
            {
                // Vérifier si le cast est possible
                if (typeof(TValue).IsAssignableFrom(cacheEntry.DataType))
                {
                    value = (TValue)cacheEntry.Data;
                    return true;
                }
            }
            catch
            {
                // En cas d'erreur de cast, retourner false
            }

            return false;
        }

        /// <summary>
        /// A null key is silently ignored, while a null value is stored like any other.
        /// </summary>
        public void Set<TKey, TValue>(string cacheName, TKey key, TValue value, TimeSpan? expiration = null)
        {
            // Accepter les valeurs null (utile pour caches de références optionnelles)
            if (key == null)   
                return;

            var cache = _caches.GetOrAdd(cacheName, _ => new ConcurrentDictionary<object, CacheEntry>());

            // Example: with no expiration argument, "TVT.Sessions" expires 24 hours from now and
            // an unknown name one hour; an explicit five minutes applies to this entry only.
            var expirationTime = expiration ?? _defaultExpirations.GetOrAdd(cacheName, _ => _defaultExpirations["default"]);

            var cacheEntry = new CacheEntry
            {
                Data = value, // Peut être null
                Expiration = DateTime.Now.Add(expirationTime),
                DataType = typeof(TValue)
            };

            // Overwrites any existing entry, which also restarts its expiry.
            cache[key] = cacheEntry;
        }

        public void Remove<TKey>(string cacheName, TKey key)
        {
            if (key == null)
                return;

            if (_caches.TryGetValue(cacheName, out var cache))
            {
                cache.TryRemove(key, out _);
            }
        }

        public void ClearCache(string cacheName)
        {
            // Drops the whole named cache; the next Set recreates it empty, and its default
            // expiration stays.
            _caches.TryRemove(cacheName, out _);
        }

        public void CleanupExpiredEntries()
        {
            var now = DateTime.Now;

            foreach (var cacheEntry in _caches)
            {
                var cache = cacheEntry.Value;
                // Expired keys are collected into a list first and removed afterwards, instead of
                // removing them while enumerating the inner dictionary.
                var keysToRemove = cache.Where(kvp => now > kvp.Value.Expiration)
                                       .Select(kvp => kvp.Key)
                                       .ToList();

                foreach (var key in keysToRemove)
                {
                    cache.TryRemove(key, out _);
                }
            }
        }

        /// <summary>
        /// Counts include expired entries that have not yet been removed.
        /// </summary>
        public Dictionary<string, int> GetCacheStats()
        {
            var stats = new Dictionary<string, int>();

            foreach (var cacheEntry in _caches)
            {
                stats[cacheEntry.Key] = cacheEntry.Value.Count;
            }

            return stats;
        }

        /// <summary>
        /// The stored DataType is the TValue used in Set, which TryGetValue uses to accept null
        /// data.
        /// </summary>
        private class CacheEntry
        {
            public object Data { get; set; }
            public DateTime Expiration { get; set; }
            public Type DataType { get; set; }
        }
    }
}
