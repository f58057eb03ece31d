/*
 * Holds the process-wide configuration as static state: the alviRia/setting section for database
 * names, an in-memory overlay of app-setting keys, and one lazily built object per settings area.
 * App-setting reads go through GetAppSetting, which prefers overlay entries added by AddSetting or
 * LoadExternalAppSettings over the config file's appSettings. Each settings property builds its
 * object on first read by calling that object's LoadAppSetting, which pulls values through
 * GetAppSetting, so overlay entries must be added before that first read to take effect.
 * LoadFromDatabase replaces those objects with JSON rows from dbo.SYSWEBCONFIG. The boolean flags
 * and list properties are re-read on every access.
 */
using System;
using System.IO;
using System.Linq;
using System.Configuration;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace VELVOLIO.AlviRia.Configuration
{
    /// <summary>
    /// AlviRia設定檔
    /// </summary>
    public static class AlviRiaConfig
    {
        /// <summary>
        /// Parsed alviRia/setting section; assigned only by the static constructor and never null
        /// after it runs.
        /// </summary>
        private static AlviRiaSection _alviRiaSection = null;
        /// <summary>
        /// Overlay consulted before ConfigurationManager.AppSettings; it uses the dictionary's
        /// default case-sensitive comparison, so "Smtp" and "SMTP" are separate keys here.
        /// </summary>
        private static IDictionary<string, string> _exteneralAppSetting = null;

        /// <summary>
        /// Defaults shared by both LoadFromDatabase overloads and handed straight to Retryer as its
        /// attempt count and wait.
        /// </summary>
        const int DefaultRetryTimes = 17280;
        const int DefaultWaitSeconds = 5000;

        //=== 緩存
        static VELVOLIO.AlviRia.Configuration.Settings.CacheSetting _cache;
        //=== 開發模式
        static VELVOLIO.AlviRia.Configuration.Settings.DevelopSetting _develop;
        //=== 郵件寄信
        static VELVOLIO.AlviRia.Configuration.Settings.EmailSetting _email;

        //=== 錯誤碼設定
        static VELVOLIO.AlviRia.Configuration.Settings.ErrorCatcherSetting _errorCacher;
        //=== 登入設定
        static VELVOLIO.AlviRia.Configuration.Settings.LoginSetting _login;
        //=== 產品端
        static VELVOLIO.AlviRia.Configuration.Settings.ProductSetting _product;
        //=== 推播
        static VELVOLIO.AlviRia.Configuration.Settings.PushNotifySetting _pushNotify;
        //=== 儲存
        static VELVOLIO.AlviRia.Configuration.Settings.StorageSetting _storage;
        //=== MicroService
        static VELVOLIO.AlviRia.Configuration.Settings.MicroServiceSetting _microService;

        /// <summary>
        /// 建構子
        /// </summary>
        static AlviRiaConfig()
        {
            // A missing section falls back to a new AlviRiaSection, so Database still returns its
            // default names.
            _alviRiaSection = ConfigurationManager.GetSection("alviRia/setting") as AlviRiaSection; //讀取alviRia/setting設定區段
            if (_alviRiaSection == null)
                _alviRiaSection = new AlviRiaSection();
            // Starts empty, so until AddSetting or LoadExternalAppSettings adds a key, every
            // lookup falls through to AppSettings.
            _exteneralAppSetting = new Dictionary<string, string>();
        }

        /// <summary>
        /// 由Database合併設定
        /// </summary>
        /// <param name="retryTimes">重試連線次數</param>
        /// <param name="waitSeconds">重試等待時間，毫秒</param>
        public static void LoadFromDatabase(int retryTimes = DefaultRetryTimes, int waitSeconds = DefaultWaitSeconds)
        {
            // Uses the connection string named by the database element, which is "AlviRia" when
            // the config sets no mainConnStringName.
            string connectionString = ConfigurationManager.ConnectionStrings[Database.MainConnStringName].ConnectionString;
            LoadFromDatabase(connectionString, retryTimes, waitSeconds);
        }

        /// <summary>
        /// 由Database合併設定
        /// </summary>
        /// <param name="connectionString">連線字串</param>
        /// <param name="retryTimes">重試連線次數</param>
        /// <param name="waitSeconds">重試等待時間，毫秒</param>
        public static void LoadFromDatabase(string connectionString, int retryTimes = DefaultRetryTimes, int waitSeconds = DefaultWaitSeconds)
        {
            // The whole lambda is the unit Retryer runs, so each attempt opens a fresh connection
            // and rereads every row; property assignments made by an attempt that fails part way
            // are not undone.
            var retrier = new Retryer(retryTimes, waitSeconds);
            retrier.Execute(() =>
            {
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (var comm = new SqlCommand($"SELECT PF_KEY,PF_VALUE FROM dbo.SYSWEBCONFIG", conn))
                    {
                        // CloseConnection ties the connection to the reader, so closing the reader
                        // also closes conn; the using block still disposes it if reading throws.
                        var reader = comm.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                        while (reader.Read())
                        {
                            string key = reader["PF_KEY"].ToString();
                            string json = reader["PF_VALUE"].ToString();
                            // Keys are compared exactly and case-sensitively, rows with any other
                            // key are skipped, and a key that appears twice leaves the later row's
                            // object in place. Each match replaces the whole settings object
                            // through its setter, discarding the object built earlier from app
                            // settings.
                            if (key == "Cache")
                                Cache = Serializer.JsonHelper.StringToObject<VELVOLIO.AlviRia.Configuration.Settings.CacheSetting>(json);
                            else if (key == "Develop")
                                Develop = Serializer.JsonHelper.StringToObject<VELVOLIO.AlviRia.Configuration.Settings.DevelopSetting>(json);
                            else if (key == "Email")
                                Email = Serializer.JsonHelper.StringToObject<VELVOLIO.AlviRia.Configuration.Settings.EmailSetting>(json);
                            else if (key == "ErrorCatcher")
                                ErrorCatcher = Serializer.JsonHelper.StringToObject<VELVOLIO.AlviRia.Configuration.Settings.ErrorCatcherSetting>(json);
                            else if (key == "Login")
                                Login = Serializer.JsonHelper.StringToObject<VELVOLIO.AlviRia.Configuration.Settings.LoginSetting>(json);
                            else if (key == "Product")
                                Product = Serializer.JsonHelper.StringToObject<VELVOLIO.AlviRia.Configuration.Settings.ProductSetting>(json);
                            else if (key == "PushNotify")
                                PushNotify = Serializer.JsonHelper.StringToObject<VELVOLIO.AlviRia.Configuration.Settings.PushNotifySetting>(json);
                            else if (key == "Storage")
                                Storage = Serializer.JsonHelper.StringToObject<VELVOLIO.AlviRia.Configuration.Settings.StorageSetting>(json);
                            else if (key == "MicroService")
                                MicroService = Serializer.JsonHelper.StringToObject<VELVOLIO.AlviRia.Configuration.Settings.MicroServiceSetting>(json);
                        }
                        reader.Close();
                    }
                }
            });
        }

        /// <summary>
        /// 套用外部應用程式設定檔 - 協助多系統獨立設定
        /// </summary>
        public static void LoadExternalAppSettings(string databaseName)
        {
            // Compared against IgnoredMachines so a host can be excluded from its entry.
            string machine = Environment.MachineName;
            // FileMode.Open requires ExternalAppSettings.json to exist in the application base
            // directory; a missing file throws instead of being skipped.
            using (var reader = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExternalAppSettings.json"), FileMode.Open, FileAccess.Read))
            {
                using (var tr = new StreamReader(reader))
                {
                    string json = tr.ReadToEnd();
                    var setting = VELVOLIO.AlviRia.Serializer.JsonHelper.StringToObject<Settings.ExternalAppSettings>(json);
                    // Names are matched exactly; no match returns without changes, and
                    // SingleOrDefault throws if two entries share the name.
                    var myFTPSetting = setting.Settings.SingleOrDefault(o => o.Name == databaseName);
                    if (myFTPSetting == null)
                        return;
                    if (myFTPSetting.IgnoredMachines != null)
                    {
                        // An exact match on this machine's name also returns without touching the
                        // overlay.
                        if (myFTPSetting.IgnoredMachines.Any(m => m == machine))
                            return;
                    }
                    // When the entry has no SystemNotifierMail, the current value from
                    // GetAppSetting is copied into the overlay instead. Because AddSetting keeps
                    // the first value per key, a later call for a key already added changes
                    // nothing.
                    AddSetting("SystemNotifierMail", myFTPSetting.SystemNotifierMail ?? GetAppSetting("SystemNotifierMail"));
                }
            }
        }

        internal static string GetAppSetting(string key)
        {
            // Overlay first: a key present there wins even when its value is null, which hides any
            // AppSettings entry with the same name.
            if (_exteneralAppSetting.ContainsKey(key))
                return _exteneralAppSetting[key];
            else
                return ConfigurationManager.AppSettings[key];
        }

        public static void AddSetting(string key, string value)
        {
            // First write wins; later calls for the same key are ignored silently, and this class
            // offers no way to replace or remove an entry.
            if (!_exteneralAppSetting.ContainsKey(key))
                _exteneralAppSetting.Add(key, value);
        }

        /// <summary>
        /// 啟用開發模式
        /// </summary>
        public static bool EnabledDevelopMode
        {
            get
            {
                // Boolean.TryParse accepts only true or false text, ignoring case and surrounding
                // whitespace; a missing key (null) or text such as "1" or "yes" gives false. The
                // other Enabled flags below parse the same way.
                string flag = GetAppSetting("EnabledDevelopMode");
                bool rs = false;
                if (Boolean.TryParse(flag, out rs))
                    return rs;
                return false;
            }
        }

        /// <summary>
        /// 啟用遠端參數
        /// </summary>
        public static bool EnabledFromDatabase
        {
            get
            {
                // Neither LoadFromDatabase overload reads this flag.
                string flag = GetAppSetting("EnabledFromDatabase");
                bool rs = false;
                if (Boolean.TryParse(flag, out rs))
                    return rs;
                return false;
            }
        }

        /// <summary>
        /// 啟用郵件通告
        /// </summary>
        public static bool EnabledNotifyMail
        {
            get
            {
                string flag = GetAppSetting("EnabledNotifyMail");
                bool rs = false;
                if (Boolean.TryParse(flag, out rs))
                    return rs;
                return false;
            }
        }

        /// <summary>
        /// 啟用MiniProfiler
        /// </summary>
        public static bool EnabledMiniProfiler
        {
            get
            {
                string flag = GetAppSetting("EnabledMiniProfiler");
                bool rs = false;
                if (Boolean.TryParse(flag, out rs))
                    return rs;
                return false;
            }
        }

        /// <summary>
        /// 管理員電子郵件清單
        /// </summary>
        public static List<string> SystemNotifierMail
        {
            get
            {
                string mails = GetAppSetting("SystemNotifierMail");
                // Splits on both semicolons and commas and drops empty pieces, but does not trim:
                // "ops; dev,,qa" yields "ops", " dev" and "qa". The key must resolve to a non-null
                // string, since Split is called on it directly.
                List<string> mailList = mails.Split(new string[] { ";", "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                return mailList;
            }
        }

        /// <summary>
        /// 掃描組件的命名空間前綴
        /// </summary>
        public static List<string> LoadAssemblyPrefix
        {
            get
            {
                // Same split rule as SystemNotifierMail: "Foo;Bar,Baz" gives three prefixes, and
                // the key must resolve to a string.
                string assemblyPrefix = GetAppSetting("LoadAssemblyPrefix");
                List<string> prefixList = assemblyPrefix.Split(new string[] { ";", "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                return prefixList;
            }
        }

        /// <summary>
        /// 允許重複登入
        /// </summary>
        public static bool EnabledLoginDuplicate
        {
            get
            {
                string flag = GetAppSetting("EnabledLoginDuplicate");
                bool rs;
                if (Boolean.TryParse(flag, out rs))
                    return rs;
                return false;
            }
        }

        /// <summary>
        /// 資料庫設定
        /// </summary>
        public static DatabaseConfig Database
        {
            get
            {
                // Reads straight from the section object, so a DatabaseConfig assigned here is
                // what the parameterless LoadFromDatabase uses to find MainConnStringName.
                return _alviRiaSection.Database;
            }
            set
            {
                _alviRiaSection.Database = value;
            }
        }

        /// <summary>
        /// 緩存設定
        /// </summary>
        public static Settings.CacheSetting Cache
        {
            get
            {
                // Built on first read only, with the constructor's defaults overlaid by
                // app-setting values as they are at that moment; overlay entries added afterwards
                // are not seen until the field is reset. The other settings properties below
                // follow the same pattern.
                if (_cache == null)
                {
                    _cache = new Settings.CacheSetting();
                    _cache.LoadAppSetting();
                }
                return _cache;
            }
            set
            {
                // Stores the given object as-is; assigning null makes the next read rebuild it
                // from app settings. LoadFromDatabase assigns through these setters.
                _cache = value;
            }
        }

        /// <summary>
        /// 開發模式設定
        /// </summary>
        public static Settings.DevelopSetting Develop
        {
            get
            {
                if (_develop == null)
                {
                    _develop = new Settings.DevelopSetting();
                    _develop.LoadAppSetting();
                }
                return _develop;
            }
            set
            {
                _develop = value;
            }
        }

        /// <summary>
        /// 電子郵件設定
        /// </summary>
        public static Settings.EmailSetting Email
        {
            get
            {
                if (_email == null)
                {
                    _email = new Settings.EmailSetting();
                    _email.LoadAppSetting();
                }
                return _email;
            }
            set
            {
                _email = value;
            }
        }

        /// <summary>
        /// 錯誤碼設定
        /// </summary>
        public static Settings.ErrorCatcherSetting ErrorCatcher
        {
            get
            {
                if (_errorCacher == null)
                {
                    _errorCacher = new Settings.ErrorCatcherSetting();
                    _errorCacher.LoadAppSetting();
                }
                return _errorCacher;
            }
            set
            {
                _errorCacher = value;
            }
        }

        /// <summary>
        /// 登入設定
        /// </summary>
        public static Settings.LoginSetting Login
        {
            get
            {
                if (_login == null)
                {
                    _login = new Settings.LoginSetting();
                    _login.LoadAppSetting();
                }
                return _login;
            }
            set
            {
                _login = value;
            }
        }

        /// <summary>
        /// 產品端
        /// </summary>
        public static Settings.ProductSetting Product
        {
            get
            {
                if (_product == null)
                {
                    _product = new Settings.ProductSetting();
                    _product.LoadAppSetting();
                }
                return _product;
            }
            set
            {
                _product = value;
            }
        }

        /// <summary>
        /// 推播
        /// </summary>
        public static Settings.PushNotifySetting PushNotify
        {
            get
            {
                if (_pushNotify == null)
                {
                    _pushNotify = new Settings.PushNotifySetting();
                    _pushNotify.LoadAppSetting();
                }
                return _pushNotify;
            }
            set
            {
                _pushNotify = value;
            }
        }

        /// <summary>
        /// 儲存設定
        /// </summary>
        public static Settings.StorageSetting Storage
        {
            get
            {
                if (_storage == null)
                {
                    _storage = new Settings.StorageSetting();
                    _storage.LoadAppSetting();
                }
                return _storage;
            }
            set
            {
                _storage = value;
            }
        }

        /// <summary>
        /// MicroService
        /// </summary>
        public static Settings.MicroServiceSetting MicroService
        {
            get
            {
                if (_microService == null)
                {
                    _microService = new Settings.MicroServiceSetting();
                    _microService.LoadAppSetting();
                }
                return _microService;
            }
            set
            {
                _microService = value;
            }
        }
    }
}
