using System.Collections.Generic;

namespace VELVOLIO.AlviRia.Configuration.Settings
{
    /// <summary>
    /// 外部應用程式設定
    /// </summary>
    public class ExternalAppSettings
    {
        /// <summary>
        /// 設定集合
        /// </summary>
        public List<ExternalAppSetting> Settings { get; set; }
    }

    /// <summary>
    /// 外部應用程式設定項目
    /// </summary>
    public class ExternalAppSetting
    {
        /// <summary>
        /// 專案名稱
        /// </summary>
        public string Name { set; get; }

        /// <summary>
        /// 通知信箱
        /// </summary>
        public string SystemNotifierMail { set; get; }

        /// <summary>
        /// 忽略的環境
        /// </summary>
        public List<string> IgnoredMachines { set; get; }
    }
}
