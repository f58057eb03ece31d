using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using StackExchange.Redis;
using VELVOLIO.AlviRia.Configuration;
using VELVOLIO.AlviRia.Serializer;

namespace VELVOLIO.AlviRia.Caching
{
    /// <summary>
    /// Represents a cache manager on Redis. Values are stored through BinaryHelper, so they must be
    /// serializable.
    /// </summary>
    public class RedisPerRequestCacheManager : ICacheManager
    {
        /// <summary>
        /// One connection per AppDomain, opened on first use with AlviRiaConfig.Cache.RedisConfiguration;
        /// CacheManagerFactory creates a manager per call and they all share it.
        /// </summary>
        private static readonly Lazy<ConnectionMultiplexer> _connection =
            new Lazy<ConnectionMultiplexer>(() => ConnectionMultiplexer.Connect(AlviRiaConfig.Cache.RedisConfiguration));

        protected IDatabase Database
        {
            get { return _connection.Value.GetDatabase(); }
        }

        public virtual T Get<T>(string key)
        {
            byte[] value = Database.StringGet(key);
            return BinaryHelper.Deserialize<T>(value);
        }

        /// <param name="cacheTime">Cache time in minutes</param>
        public virtual void Set(string key, object data, int cacheTime)
        {
            // Null data is skipped, as in MemoryCacheManager.
            if (data == null)
                return;

            Database.StringSet(key, BinaryHelper.Serialize(data), TimeSpan.FromMinutes(cacheTime));
        }

        public virtual bool IsSet(string key)
        {
            return Database.KeyExists(key);
        }

        public virtual void Remove(string key)
        {
            Database.KeyDelete(key);
        }

        public virtual void RemoveByPattern(string pattern)
        {
            RemoveByPattern(pattern, null);
        }

        /// <summary>
        /// The pattern is a regular expression over every key of the database, as in
        /// MemoryCacheManager.RemoveByPattern.
        /// </summary>
        public void RemoveByPattern(string pattern, Action<string, object> removingItemCallBack)
        {
            var regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var keysToRemove = GetKeys().Where(key => regex.IsMatch(key)).ToList();

            foreach (string key in keysToRemove)
            {
                if (removingItemCallBack != null)
                    removingItemCallBack(key, Get<object>(key));

                Remove(key);
            }
        }

        public virtual void Clear()
        {
            foreach (string key in GetKeys().ToList())
                Remove(key);
        }

        private IEnumerable<string> GetKeys()
        {
            var database = Database.Database;
            return _connection.Value.GetEndPoints()
                .SelectMany(endPoint => _connection.Value.GetServer(endPoint).Keys(database))
                .Select(key => (string)key);
        }
    }
}
