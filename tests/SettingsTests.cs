/*
 * Reads AlviRiaConfig's flags and typed sections back from the test config file and pins their
 * values, so a change to the file or to a parser shows up here. The last test writes
 * ExternalAppSettings.json beside the binaries. It shows that LoadExternalAppSettings replaces
 * SystemNotifierMail only from an entry with the requested Name that does not list the current
 * machine.
 */
using System;
using System.IO;
using VELVOLIO.AlviRia;
using VELVOLIO.AlviRia.Configuration;
using VELVOLIO.AlviRia.Configuration.Settings;
using Xunit;

namespace Backend.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void TypedSectionsAndFlags_ComeFromTheConfigFile()
        {
            // Other tests lean on these values: mail is on for EmailTests, and LoadAssemblyPrefix
            // includes Backend.Tests for the derived-type search.
            Assert.True(AlviRiaConfig.EnabledNotifyMail);
            Assert.False(AlviRiaConfig.EnabledDevelopMode);
            Assert.False(AlviRiaConfig.EnabledFromDatabase);
            Assert.Equal(new[] { "Backend.Tests", "VELVOLIO" }, AlviRiaConfig.LoadAssemblyPrefix);

            // RedisCacheTests switches this provider during its tests and sets Memory again in
            // Dispose.
            Assert.Equal(CacheProvider.Memory, AlviRiaConfig.Cache.CacheProvider);
            Assert.Equal("127.0.0.1:6380", AlviRiaConfig.Cache.RedisConfiguration);
            Assert.Equal(500, AlviRiaConfig.Develop.ExportLimitRecoreds);
            Assert.Equal("https://downloads.example.com", AlviRiaConfig.Develop.DownloadSiteUrl);
            Assert.Equal("noreply@example.com", AlviRiaConfig.Email.SmtpSetting.From);
            Assert.Equal("127.0.0.1", AlviRiaConfig.Email.SmtpSetting.Host);
            Assert.Equal(2525, AlviRiaConfig.Email.SmtpSetting.Port);
            Assert.Equal(SmtpProxies.Smtp, AlviRiaConfig.Email.SmtpProxy);
            Assert.Equal("us-east-1", AlviRiaConfig.Email.SmtpApiSetting.Url);
            // The client post URL is built from the configured Url and Key, with the key as its
            // last segment.
            Assert.Equal("https://errors.example.com/alviriaapi/screenshots/client/k1", AlviRiaConfig.ErrorCatcher.GetClientPostUrl());
            Assert.Equal(LoginModes.DEV, AlviRiaConfig.Login.LoginMode);
            Assert.Equal("site-key", AlviRiaConfig.Login.RecaptchaSiteKey);
            Assert.Equal("Label Desk", AlviRiaConfig.Product.ProductName);
            Assert.Equal("http://", AlviRiaConfig.Product.CompUrlSchema);
            Assert.True(AlviRiaConfig.Product.EnabledExportTask);
            // The same list, in this order, is what LanguageHelper offers in LocalisationTests.
            Assert.Equal(new[] { "en-US", "zh-TW" }, AlviRiaConfig.Product.Languages);
            Assert.Equal("push-app", AlviRiaConfig.PushNotify.AppId);
            Assert.Equal("UseDevelopmentStorage=true", AlviRiaConfig.Storage.StorageConnection);
            Assert.Equal("https://barcode.example.com", AlviRiaConfig.MicroService.BarcodeUrl);
        }

        [Fact]
        public void DatabaseSection_NamesTheConnectionsAndDatabases()
        {
            Assert.Equal("AlviRia", AlviRiaConfig.Database.MainConnStringName);
            Assert.Equal("Replica", AlviRiaConfig.Database.SlaveConnStringName);
            // The indexer is keyed by database name; Plain has no EF metadata, and an unknown name
            // gives null rather than an exception.
            Assert.Equal("LabelPrinterModel", AlviRiaConfig.Database.DatabaseSettings["LabelPrinter"].EfMetadata);
            Assert.True(string.IsNullOrEmpty(AlviRiaConfig.Database.DatabaseSettings["Plain"].EfMetadata));
            Assert.Null(AlviRiaConfig.Database.DatabaseSettings["Unknown"]);
        }

        [Fact]
        public void ErrorCatcherClientPostUrl_NeedsBothUrlAndKey()
        {
            // A setting with only a Url or only a Key gives no URL.
            Assert.Null(new ErrorCatcherSetting { Url = "https://errors.example.com" }.GetClientPostUrl());
            Assert.Null(new ErrorCatcherSetting { Key = "k1" }.GetClientPostUrl());
        }

        [Fact]
        public void LoadExternalAppSettings_AppliesOnlyTheNamedSystemOffTheIgnoredMachines()
        {
            // The Ignored entry lists this machine's name under IgnoredMachines, and the
            // LabelPrinter entry holds two addresses joined by a semicolon.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExternalAppSettings.json"),
                "{\"Settings\":[{\"Name\":\"Ignored\",\"SystemNotifierMail\":\"ignored@example.com\",\"IgnoredMachines\":[\"" + Environment.MachineName + "\"]}," +
                "{\"Name\":\"LabelPrinter\",\"SystemNotifierMail\":\"labels@example.com;night@example.com\"}]}");
            // Before any load, the list comes from the config file.
            Assert.Equal(new[] { "ops@example.com", "dev@example.com", "qa@example.com" }, AlviRiaConfig.SystemNotifierMail);

            // The Ignored entry is skipped on this machine and Absent matches no entry, so neither
            // call changes the list.
            AlviRiaConfig.LoadExternalAppSettings("Ignored");
            AlviRiaConfig.LoadExternalAppSettings("Absent");
            Assert.Equal(new[] { "ops@example.com", "dev@example.com", "qa@example.com" }, AlviRiaConfig.SystemNotifierMail);

            // The named entry replaces the whole list, split at the semicolon into two addresses.
            AlviRiaConfig.LoadExternalAppSettings("LabelPrinter");
            Assert.Equal(new[] { "labels@example.com", "night@example.com" }, AlviRiaConfig.SystemNotifierMail);
        }
    }
}
