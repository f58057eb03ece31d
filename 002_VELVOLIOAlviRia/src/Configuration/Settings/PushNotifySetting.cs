/*
 * Holds push-notification credentials and cluster name, copied from app settings by LoadAppSetting
 * when AlviRiaConfig.PushNotify is first read, or replaced by a PushNotify row from
 * LoadFromDatabase.
 */
using System;

namespace VELVOLIO.AlviRia.Configuration.Settings
{
    /// <summary>
    /// 推播設定
    /// </summary>
    [Serializable]
    public class PushNotifySetting
    {
        /// <summary>
        /// AppId
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// AppKey
        /// </summary>
        public string AppKey { get; set; }

        /// <summary>
        /// AppSecret
        /// </summary>
        public string AppSecret { get; set; }

        /// <summary>
        /// Cluster
        /// </summary>
        public string Cluster { get; set; }

        /// <summary>
        /// 載入AppSetting
        /// </summary>
        internal void LoadAppSetting()
        {
            // The app-setting keys carry a Push prefix that the property names drop; each is
            // assigned unconditionally, so a missing key gives null.
            AppId = AlviRiaConfig.GetAppSetting("PushAppId");
            AppKey = AlviRiaConfig.GetAppSetting("PushAppKey");
            AppSecret = AlviRiaConfig.GetAppSetting("PushAppSecret");
            Cluster = AlviRiaConfig.GetAppSetting("PushCluster");
        }
    }
}
