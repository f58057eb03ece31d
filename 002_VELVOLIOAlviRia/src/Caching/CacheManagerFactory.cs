using VELVOLIO.AlviRia.Configuration;

namespace VELVOLIO.AlviRia.Caching
{
    /// <summary>
    /// Represents factory for instantiating cache manager
    /// </summary>
    public static class CacheManagerFactory
    {
        /// <summary>
        /// A single shared instance, used whenever the provider is not Redis.
        /// </summary>
        static readonly MemoryCacheManager _memoryCacheManager;

        static CacheManagerFactory()
        {
            _memoryCacheManager = new MemoryCacheManager();
        }

        public static ICacheManager Create()
        {
            // The provider is checked on every call. Redis gets a new manager per call, memory
            // always gets the shared one.
            if (AlviRiaConfig.Cache.CacheProvider == CacheProvider.Redis) return new RedisPerRequestCacheManager();
            return _memoryCacheManager;
        }

        /// <summary>
        /// Get a cache manager that is implemented internally without any other implementation
        /// </summary>
        /// <returns></returns>
        public static MemoryCacheManager GetMemoryCache()
        {
            return _memoryCacheManager;
        }
    }
}
