using System;
using System.Linq;
using System.Runtime.Caching;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using VELVOLIO.AlviRia.Configuration;

namespace VELVOLIO.AlviRia.Caching
{
    /// <summary>
    /// Represents an in-memory cache manager
    /// </summary>
    public class MemoryCacheManager : ICacheManager
    {
        /// <summary>
        /// Gets or sets the value associated with the specified key.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="key">Cache key</param>
        /// <returns>The cached value associated with the specified key</returns>
        public virtual T Get<T>(string key)
        {
            // A missing key and a stored null both give default(T). A stored value of another type
            // throws at the cast.
            if (Cache[key] == null)
                return default(T);

            return (T)Cache[key];
        }

        /// <summary>
        /// Adds the specified key and object to the cache.
        /// </summary>
        /// <param name="key">Key of cached item</param>
        /// <param name="data">Value of cached item</param>
        /// <param name="cacheTime">Cache time in minutes</param>
        public virtual void Set(string key, object data, int cacheTime)
        {
            // Null data is skipped because MemoryCache does not accept null values.
            if (data == null)
                return;

            var policy = new CacheItemPolicy();
            // Expiry is absolute and is not extended by reads. For example, cacheTime 1440 removes
            // the item one day after Set.
            policy.AbsoluteExpiration = DateTime.Now + TimeSpan.FromMinutes(cacheTime);
            Cache.Set(new CacheItem(key, data), policy);
        }

        /// <summary>
        /// Gets a value indicating whether the value associated with the specified key is cached
        /// </summary>
        /// <param name="key">Key of cached item</param>
        /// <returns>Result</returns>
        public virtual bool IsSet(string key)
        {
            return (Cache.Contains(key));
        }

        /// <summary>
        /// Removes the value with the specified key from the cache
        /// </summary>
        /// <param name="key">Key of cached item</param>
        public virtual void Remove(string key)
        {
            Cache.Remove(key);
        }

        /// <summary>
        /// Removes items by pattern
        /// </summary>
        /// <param name="pattern">String pattern</param>
        public virtual void RemoveByPattern(string pattern)
        {
            RemoveByPattern(pattern, null);
        }

        /// <summary>
        /// Removes items by pattern
        /// </summary>
        /// <param name="pattern">String pattern</param>
        /// <param name="removingItemCallBack">Callback action when item remove</param>
        public void RemoveByPattern(string pattern, Action<string, object> removingItemCallBack)
        {
            // The pattern is a regular expression, not a wildcard. Matching ignores case, and "."
            // matches any character, including in key names. The regex is built and compiled on
            // each call.
            var regex = new Regex(pattern,
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Keys are collected first and removed after the loop. The callback runs for each
            // match before any removal.
            var keysToRemove = new List<String>();

            foreach (var item in Cache)
                if (regex.IsMatch(item.Key))
                {
                    keysToRemove.Add(item.Key);

                    if (removingItemCallBack != null)
                        removingItemCallBack(item.Key, item.Value);
                }

            foreach (string key in keysToRemove)
            {
                Remove(key);
            }
        }

        /// <summary>
        /// Clear all cache data
        /// </summary>
        public virtual void Clear()
        {
            // MemoryCache enumerates a copy of its entries, so removing inside the loop does not
            // break it.
            foreach (var item in Cache)
                Remove(item.Key);
        }

        /// <summary>
        /// Clear all cache data
        /// </summary>
        public void Clear(Action<string, object> removingItemCallBack)
        {
            foreach (var item in Cache)
            {
                if (removingItemCallBack != null) removingItemCallBack.Invoke(item.Key, item.Value);

                Remove(item.Key);
            }
        }

        /// <summary>
        /// Every instance uses MemoryCache.Default. Clear and RemoveByPattern therefore also remove
        /// entries stored there by other code in the process.
        /// </summary>
        protected ObjectCache Cache
        {
            get
            {
                return MemoryCache.Default;
            }
        }
    }
}
