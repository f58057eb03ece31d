/*
 * Holds the cache provider choice and Redis connection text, defaulting to the in-memory provider
 * and filled from app settings by LoadAppSetting when AlviRiaConfig.Cache is first read.
 */
using VELVOLIO.AlviRia.Serializer;
using System;

namespace VELVOLIO.AlviRia.Configuration.Settings
{
    /// <summary>
    /// Cache設定
    /// </summary>
    [Serializable]
    public class CacheSetting
    {
        /// <summary>
        /// 建構子
        /// </summary>
        public CacheSetting()
        {
            CacheProvider = CacheProvider.Memory;
        }

        /// <summary>
        /// 快取提供者
        /// </summary>
        public CacheProvider CacheProvider { get; set; }

        /// <summary>
        /// Redis連線字串
        /// </summary>
        public string RedisConfiguration { get; set; }

        /// <summary>
        /// 載入AppSetting
        /// </summary>
        internal void LoadAppSetting()
        {
            CacheProvider cacheProvider;
            // A missing or unparsable CacheProvider value keeps Memory; names are matched
            // case-sensitively, and a numeric string parses too.
            if (Enum.TryParse(AlviRiaConfig.GetAppSetting("CacheProvider"), out cacheProvider))
                CacheProvider = cacheProvider;
            RedisConfiguration = AlviRiaConfig.GetAppSetting("RedisConfiguration");
        }
    }
}
