/*
 * Holds development-tool options: a download site address, a settings-transfer API address and an
 * export row limit, filled from app settings by LoadAppSetting when AlviRiaConfig.Develop is first
 * read.
 */
using System;

namespace VELVOLIO.AlviRia.Configuration.Settings
{
    /// <summary>
    /// 開發工具設定
    /// </summary>
    [Serializable]
    public class DevelopSetting
    {
        private string downloadSiteUrl;

        /// <summary>
        /// 建構子
        /// </summary>
        public DevelopSetting()
        {
            // 1_0000 is 10000 written with a digit separator; it is kept unless
            // ExportLimitRecoreds parses as an int.
            ExportLimitRecoreds = 1_0000;
        }

        /// <summary>
        /// 限制匯出資料筆數
        /// </summary>
        public int ExportLimitRecoreds { get; set; }

        /// <summary>
        /// 下載駐地網址
        /// </summary>
        public string DownloadSiteUrl
        {
            get
            {
                // Checked on every read, not when the value is stored: with develop mode on,
                // callers see an empty string while the stored address stays intact.
                if (AlviRiaConfig.EnabledDevelopMode)
                    return "";
                return downloadSiteUrl;
            }
            set
            {
                downloadSiteUrl = value;
            }
        }

        /// <summary>
        /// 設定檔轉移API
        /// </summary>
        public string SettingTrasferApi { get; set; }

        /// <summary>
        /// 載入AppSetting
        /// </summary>
        internal void LoadAppSetting()
        {
            DownloadSiteUrl = AlviRiaConfig.GetAppSetting("DownloadSiteUrl");
            SettingTrasferApi = AlviRiaConfig.GetAppSetting("SettingTrasferApi");
            int exportLimitRecoreds;
            if (int.TryParse(AlviRiaConfig.GetAppSetting("ExportLimitRecoreds"), out exportLimitRecoreds))
                ExportLimitRecoreds = exportLimitRecoreds;
        }
    }
}
