/*
 * Holds two service addresses, a barcode service and an ERP API, copied from app settings by
 * LoadAppSetting when AlviRiaConfig.MicroService is first read.
 */
using System;

namespace VELVOLIO.AlviRia.Configuration.Settings
{
    /// <summary>
    /// 微服務設定
    /// </summary>
    [Serializable]
    public class MicroServiceSetting
    {
        /// <summary>
        /// Backing field for BarcodeUrl; the property adds no logic of its own.
        /// </summary>
        private string _BarcodeUrl;

        /// <summary>
        /// 建構子
        /// </summary>
        public MicroServiceSetting()
        {
        }

        /// <summary>
        /// Barcode条码快取服務網址
        /// </summary>
        public string BarcodeUrl
        {
            get
            {
                return _BarcodeUrl;
            }
            set
            {
                _BarcodeUrl = value;
            }
        }

        /// <summary>
        /// ERP 通用 API
        /// </summary>
        public string ErpApiUrl { get; set; }

        /// <summary>
        /// 載入AppSetting
        /// </summary>
        internal void LoadAppSetting()
        {
            // Both values are assigned unconditionally, so a missing key leaves the property null.
            BarcodeUrl = AlviRiaConfig.GetAppSetting("BarcodeUrl");
            ErpApiUrl = AlviRiaConfig.GetAppSetting("ErpApiUrl");
        }

    }
}
