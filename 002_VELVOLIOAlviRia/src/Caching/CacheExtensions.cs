using System;
using System.Runtime.Caching;

namespace VELVOLIO.AlviRia.Caching
{
    /// <summary>
    /// Extensions
    /// </summary>
    public static class CacheExtensions
    {
        /// <summary>
        /// Default cache time. Default: 1440 mins (1 day)
        /// </summary>
        public const int DefaultCacheTime = 1440;

        /// <summary>
        /// Get a cached item. If it's not in the cache yet, then load and cache it
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheManager"></param>
        /// <param name="key">Cache key</param>
        /// <param name="acquire">Function to load item if it's not in the cache yet</param>
        /// <returns>Cached item</returns>
        public static T Get<T>(this ICacheManager cacheManager, string key, Func<T> acquire)
        {
            // Caches for DefaultCacheTime, 1440 minutes.
            return Get<T>(cacheManager, key, DefaultCacheTime, acquire);
        }

        /// <summary>
        /// Get a cached item. If it's not in the cache yet, then load and cache it
        /// </summary>
        /// <typeparam name="T">Type of cached item</typeparam>
        /// <param name="cacheManager"></param>
        /// <param name="key">Cache key</param>
        /// <param name="cacheTime">Cache time in minutes</param>
        /// <param name="acquire">Function to load item if it's not in the cache yet</param>
        /// <returns>Cached item</returns>
        public static T Get<T>(this ICacheManager cacheManager, string key, int cacheTime, Func<T> acquire)
        {
            // IsSet and Get are separate calls. If the entry expires between them, Get runs
            // instead of acquire.
            if (cacheManager.IsSet(key))
            {
                try
                {
                    return cacheManager.Get<T>(key);
                }
                catch
                {
                    // A failed read, such as a value not castable to T, falls back to acquire. The
                    // result is not re-cached and the stored entry stays.
                    return acquire();
                }
            }
            else
            {
                var result = acquire();
                // MemoryCacheManager does not store null results, so acquire runs again on the
                // next call for that key.
                cacheManager.Set(key, result, cacheTime);
                return result;
            }
        }
    }
}
