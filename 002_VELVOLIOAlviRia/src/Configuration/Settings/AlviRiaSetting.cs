/*
 * Holds serializable settings groups that fill themselves from the application's configuration.
 * EmailSetting copies the standard SMTP mail section in its constructor. The other classes have an
 * internal LoadAppSetting that reads named app-setting keys through AlviRiaConfig.GetAppSetting.
 * String settings are assigned as returned. Boolean and enum settings change only when the text
 * parses, so constructor defaults or earlier values survive a missing or malformed key.
 * LoginSetting.LoginMode is also overridden on read while develop mode is on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Linq;

namespace VELVOLIO.AlviRia.Configuration.Settings
{
    [Serializable]
    public class EmailSetting
    {
        public EmailSetting()
        {
            SmtpSetting = new SmtpSetting();

            // The section is read once, at construction. Later edits to the configuration reach
            // only new instances.
            var section = (System.Net.Configuration.SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");

            // Without an smtp section, SmtpSetting stays a blank object with null strings, Port 0
            // and EnabledSsl false, rather than null.
            if (section == null)
                return;

            SmtpSetting.From = section.From;
            SmtpSetting.Port = section.Network.Port;
            SmtpSetting.Host = section.Network.Host;
            SmtpSetting.UserName = section.Network.UserName;
            SmtpSetting.Password = section.Network.Password;
            SmtpSetting.EnabledSsl = section.Network.EnableSsl;
        }

        public SmtpSetting SmtpSetting { set; get; }

        public SmtpProxies SmtpProxy { set; get; }

        public SmtpApiSetting SmtpApiSetting { set; get; }

        /// <summary>
        /// Each call builds a fresh SmtpApiSetting, dropping any values assigned to the previous
        /// one. SmtpProxy, by contrast, is only overwritten on a successful parse.
        /// </summary>
        internal void LoadAppSetting()
        {
            SmtpApiSetting = new SmtpApiSetting();
            SmtpApiSetting.Url = AlviRiaConfig.GetAppSetting("SmtpApiSetting.Url");
            SmtpApiSetting.Key = AlviRiaConfig.GetAppSetting("SmtpApiSetting.Key");
            SmtpApiSetting.Secret = AlviRiaConfig.GetAppSetting("SmtpApiSetting.Secret");

            SmtpProxies smtpProxyValue = SmtpProxies.Smtp;
            // Enum.TryParse is case-sensitive here, so a misspelled or missing value leaves
            // SmtpProxy as it was. It also accepts numeric text.
            if (Enum.TryParse<SmtpProxies>(AlviRiaConfig.GetAppSetting("SmtpProxy"), out smtpProxyValue)) SmtpProxy = smtpProxyValue;
        }
    }

    [Serializable]
    public class ErrorCatcherSetting
    {
        public string Url { set; get; }

        public string Key { set; get; }

        public string Secret { set; get; }

        internal void LoadAppSetting()
        {
            // The three values are stored exactly as GetAppSetting returns them, with no trimming
            // or defaulting. GetClientPostUrl therefore treats blank values as unset.
            Url = AlviRiaConfig.GetAppSetting("ErrorCatcherUrl");
            Key = AlviRiaConfig.GetAppSetting("ErrorCatcherKey");
            Secret = AlviRiaConfig.GetAppSetting("ErrorCatcherSecret");
        }

        /// <summary>
        /// Returns null unless both Url and Key are non-blank. A trailing slash on Url is trimmed
        /// to avoid a double slash: Url "base/" and Key "k1" give
        /// "base/alviriaapi/screenshots/client/k1".
        /// </summary>
        public string GetClientPostUrl()
        {
            if (string.IsNullOrWhiteSpace(this.Url) || string.IsNullOrWhiteSpace(this.Key))
                return null;

            return string.Format("{0}/alviriaapi/screenshots/client/{1}", this.Url.TrimEnd('/'), this.Key);
        }
    }

    [Serializable]
    public class LoginSetting
    {
        /// <summary>
        /// Backing store for LoginMode. It keeps the configured mode even while the getter reports
        /// DEV for develop mode.
        /// </summary>
        private LoginModes loginModes;

        public LoginSetting()
        {
            LoginMode = LoginModes.DEV;
        }

        /// <summary>
        /// While AlviRiaConfig.EnabledDevelopMode is true this always reads DEV. The stored value
        /// is kept and shows again once develop mode is off.
        /// </summary>
        public LoginModes LoginMode
        {
            get
            {
                if (AlviRiaConfig.EnabledDevelopMode) return LoginModes.DEV;
                return loginModes;
            }
            set
            {
                loginModes = value;
            }
        }

        public string RecaptchaSecretKey { set; get; }

        public string RecaptchaSiteKey { set; get; }

        internal void LoadAppSetting()
        {
            RecaptchaSecretKey = AlviRiaConfig.GetAppSetting("RecaptchaSecretKey");
            RecaptchaSiteKey = AlviRiaConfig.GetAppSetting("RecaptchaSiteKey");

            LoginModes loginModeValue = LoginModes.DEV;
            // If "LoginMode" fails to parse, the constructor's DEV or a previously loaded mode is
            // kept. A parsed value goes through the setter and so is stored even when develop mode
            // currently masks it.
            if (Enum.TryParse<LoginModes>(AlviRiaConfig.GetAppSetting("LoginMode"), out loginModeValue)) LoginMode = loginModeValue;
        }
    }

    [Serializable]
    public class ProductSetting
    {
        /// <summary>
        /// May hold null, because LoadAppSetting assigns null when the "Languages" key yields no
        /// text. The Languages getter repairs that lazily.
        /// </summary>
        private List<string> languages;
        public ProductSetting()
        {
            ProductStep = ProductSteps.DEV;
            Languages = new List<string>();
            CompUrlSchema = "http://";
        }

        /// <summary>
        /// Product name
        /// </summary>
        public string ProductName { set; get; }

        /// <summary>
        /// Company url schema. Default: 'http://'
        /// </summary>
        public string CompUrlSchema { set; get; }

        /// <summary>
        /// Enabled multi-languages. Default: False
        /// </summary>
        public bool EnabledMultiLang { set; get; }

        /// <summary>
        /// List of languages
        /// </summary>
        public List<string> Languages
        {
            set
            {
                languages = value;
            }
            get
            {
                // A null list is replaced by an empty one on first read, so callers can enumerate
                // Languages without a null check.
                if (languages == null) languages = new List<string>();
                return languages;
            }
        }

        /// <summary>
        /// Enabled email signatures. Default: False
        /// </summary>
        public bool EnabledEmailSignature { set; get; }

        /// <summary>
        /// Enabled export task. Default: False
        /// </summary>
        public bool EnabledExportTask { set; get; }

        /// <summary>
        /// Enabled user location. Default: False
        /// </summary>
        public bool EnabledUserLocation { set; get; }

        /// <summary>
        /// Enabled user sales rep. Default: False
        /// </summary>
        public bool EnabledUserSalesRep { set; get; }

        /// <summary>
        /// Enabled user division. Default: False
        /// </summary>
        public bool EnabledUserDivision { set; get; }

        /// <summary>
        /// Config product step. Default: 'DEV'
        /// </summary>
        public ProductSteps ProductStep { set; get; }

        /// <summary>
        /// Load all app setting
        /// </summary>
        internal void LoadAppSetting()
        {
            ProductName = AlviRiaConfig.GetAppSetting("ProductName");
            if (AlviRiaConfig.GetAppSetting("CompUrlSchema") != null)
                CompUrlSchema = AlviRiaConfig.GetAppSetting("CompUrlSchema");

            bool enableMultiValue;
            // Boolean.TryParse accepts "true" or "false" in any case, with surrounding spaces. Any
            // other text, or a missing key, leaves the flag at its current value, false for a new
            // instance. The same pattern covers the other flags below.
            if (Boolean.TryParse(AlviRiaConfig.GetAppSetting("EnabledMultiLang"), out enableMultiValue)) EnabledMultiLang = enableMultiValue;
            bool enableEmailSignatureValue;
            if (Boolean.TryParse(AlviRiaConfig.GetAppSetting("EnabledEmailSignature"), out enableEmailSignatureValue)) EnabledEmailSignature = enableEmailSignatureValue;

            ProductSteps productStepValue;
            // If "ProductStep" does not parse, the constructor's DEV or an earlier loaded step
            // stays in place.
            if (Enum.TryParse<ProductSteps>(AlviRiaConfig.GetAppSetting("ProductStep"), out productStepValue)) ProductStep = productStepValue;

            bool enableExportTask;
            if (Boolean.TryParse(AlviRiaConfig.GetAppSetting("EnabledExportTask"), out enableExportTask)) EnabledExportTask = enableExportTask;

            bool enableUserLocation;
            if (Boolean.TryParse(AlviRiaConfig.GetAppSetting("EnabledUserLocation"), out enableUserLocation)) EnabledUserLocation = enableUserLocation;

            bool enableUserSalesRep;
            if (Boolean.TryParse(AlviRiaConfig.GetAppSetting("EnabledUserSalesRep"), out enableUserSalesRep)) EnabledUserSalesRep = enableUserSalesRep;

            bool enableUserDivision;
            if (Boolean.TryParse(AlviRiaConfig.GetAppSetting("EnabledUserDivision"), out enableUserDivision)) EnabledUserDivision = enableUserDivision;

            // Entries are split on commas with empty entries dropped but not trimmed. "en, fr,,de"
            // gives "en", " fr" and "de". A missing key assigns null, which the getter turns into
            // an empty list.
            Languages = AlviRiaConfig.GetAppSetting("Languages")?.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }

    [Serializable]
    public class SmtpSetting
    {
        public int ID { set; get; }
        [Required]
        public string From { set; get; }
        [Required]
        public string Host { set; get; }
        [Required]
        public Int32 Port { set; get; }
        [Required]
        public string UserName { set; get; }
        [Required]
        public string Password { set; get; }
        public bool EnabledSsl { set; get; }
    }

    [Serializable]
    public class SmtpApiSetting
    {
        public string Url { set; get; }
        public string Key { set; get; }
        public string Secret { set; get; }
    }

    [Serializable]
    public class StorageSetting
    {
        public string StorageConnection { set; get; }

        internal void LoadAppSetting()
        {
            // Only the "AzureStorageConnection" app setting is read. Its text is stored unchanged
            // as the connection string.
            StorageConnection = AlviRiaConfig.GetAppSetting("AzureStorageConnection");
        }
    }
}
