/*
 * Runs the cache, mail and FTP services against real local servers. RedisCacheTests switches the
 * global cache provider to Redis for each test and back to Memory afterwards. EmailTests sends
 * through EmailService and then polls the Maildir for the delivered message by its subject.
 * FtpTests uploads through FtpClientService and checks both the file on disk and the progress
 * events. These tests share global AlviRiaConfig state, and the assembly-wide setting that turns
 * off parallel runs keeps them from overlapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using StackExchange.Redis;
using VELVOLIO.AlviRia;
using VELVOLIO.AlviRia.Caching;
using VELVOLIO.AlviRia.Configuration;
using VELVOLIO.AlviRia.Configuration.Settings;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// L4 on the redis-server that tests/run.sh starts on 127.0.0.1:6380.
    /// </summary>
    public class RedisCacheTests : IDisposable
    {
        public RedisCacheTests()
        {
            // Set for each test instance, so CacheManagerFactory.Create hands out the Redis
            // manager while this class's tests run.
            AlviRiaConfig.Cache.CacheProvider = CacheProvider.Redis;
        }

        public void Dispose()
        {
            // Memory is the value SettingsTests expects to read.
            AlviRiaConfig.Cache.CacheProvider = CacheProvider.Memory;
        }

        [Fact]
        public void RedisCache_SharesValuesBetweenManagersAndExpiresInMinutes()
        {
            // Clearing first means a key left by an earlier run cannot satisfy the lookup without
            // the loader.
            var cache = Assert.IsType<RedisPerRequestCacheManager>(CacheManagerFactory.Create());
            cache.Clear();
            int loads = 0;

            var loaded = cache.Get("L4.redis.smtp", 2, () => { loads++; return new SmtpSetting { Host = "mail.example.com", Port = 25 }; });
            // A second manager reads what the first stored, so its loader never runs, and it
            // returns a different object with the same contents, hence NotSame.
            var again = CacheManagerFactory.Create().Get("L4.redis.smtp", 2, () => { loads++; return new SmtpSetting(); });
            Assert.Equal(1, loads);
            Assert.Equal("mail.example.com", again.Host);
            Assert.NotSame(loaded, again);

            // The TTL is read straight from Redis: the 2 passed above means minutes, so the TTL
            // must sit between 100 seconds and two minutes, which allows for the time already
            // spent.
            var ttl = ConnectionMultiplexer.Connect(AlviRiaConfig.Cache.RedisConfiguration).GetDatabase().KeyTimeToLive("L4.redis.smtp");
            Assert.InRange(ttl.Value, TimeSpan.FromSeconds(100), TimeSpan.FromMinutes(2));

            // A null value is not stored, and reading the missing key as int gives the default 0.
            cache.Set("L4.redis.none", null, 2);
            Assert.False(cache.IsSet("L4.redis.none"));
            Assert.Equal(0, cache.Get<int>("L4.redis.none"));
        }

        [Fact]
        public void RedisCache_RemovesByPatternWithItsCallbackAndClears()
        {
            var cache = CacheManagerFactory.Create();
            cache.Set("L4.redis.order.1", "o1", 5);
            cache.Set("L4.redis.order.2", "o2", 5);
            cache.Set("L4.redis.user.1", "u1", 5);

            var removed = new Dictionary<string, object>();
            // The pattern is a regular expression matched regardless of case (ORDER matches
            // order); the callback gets each removed key with its value, and the user key is left
            // alone.
            cache.RemoveByPattern(@"^L4\.redis\.ORDER\.", (key, value) => removed.Add(key, value));
            Assert.Equal(new Dictionary<string, object> { ["L4.redis.order.1"] = "o1", ["L4.redis.order.2"] = "o2" }, removed);
            Assert.True(cache.IsSet("L4.redis.user.1"));

            cache.Remove("L4.redis.user.1");
            Assert.False(cache.IsSet("L4.redis.user.1"));
            cache.Set("L4.redis.user.2", "u2", 5);
            cache.Clear();
            Assert.False(cache.IsSet("L4.redis.user.2"));
        }
    }

    /// <summary>
    /// L11 on the SMTP server that tests/run.sh starts on 127.0.0.1:2525, keeping each message in
    /// the Maildir $TEST_MAIL_DIR.
    /// </summary>
    public class EmailTests
    {
        /// <summary>
        /// This is the Maildir's new subfolder; with TEST_MAIL_DIR unset it becomes a relative
        /// folder named new.
        /// </summary>
        static readonly string MailDir = Path.Combine(Environment.GetEnvironmentVariable("TEST_MAIL_DIR") ?? "", "new");

        static string[] Received(string subject)
        {
            var stopAt = DateTime.UtcNow.AddSeconds(10);
            string[] found;
            // Re-reads every file every 200 ms until one has a Subject line containing the text or
            // 10 seconds pass; an empty array after the deadline lets Assert.Single fail.
            while ((found = Directory.GetFiles(MailDir).Select(File.ReadAllText).Where(m => m.Contains("Subject: " + subject)).ToArray()).Length == 0 && DateTime.UtcNow < stopAt)
                Thread.Sleep(200);
            return found;
        }

        [Fact]
        public void Send_DeliversTheHtmlMessageFromTheConfiguredSender()
        {
            var service = new EmailService();
            // A null setting means the configured one; the CR LF in the subject is dropped on
            // sending, so the search below looks for the joined text.
            var message = service.NewMailMessage(null, "L11 labels\r\nprinted", "<p>3 labels <b>printed</b></p>");
            message.To.Add("ops@example.com");

            service.Send(null, message);

            var mail = Assert.Single(Received("L11 labelsprinted"));
            // The sender comes from the configured SmtpSetting.
            Assert.Contains("From: noreply@example.com", mail);
            Assert.Contains("To: ops@example.com", mail);
            Assert.Contains("text/html", mail);
            Assert.Contains("<p>3 labels <b>printed</b></p>", mail);
        }

        [Fact]
        public async Task SendAsync_UsesACustomSmtpSettingInsteadOfTheConfiguredOne()
        {
            var service = new EmailService();
            var custom = new SmtpSetting { From = "labels@example.com", Host = "127.0.0.1", Port = 2525 };
            var message = service.NewMailMessage(custom, "L11 custom", "body");
            message.To.Add("ops@example.com");

            await service.SendAsync(custom, message);
            Assert.Contains("From: labels@example.com", Assert.Single(Received("L11 custom")));

            // Port 1 has no listener, so the synchronous Send surfaces SmtpException.
            var unreachable = new SmtpSetting { From = "labels@example.com", Host = "127.0.0.1", Port = 1 };
            Assert.Throws<SmtpException>(() => service.Send(unreachable, service.NewMailMessage(unreachable, "L11 unreachable", "body")));
        }

        [Fact]
        public void Send_WithNotifyMailOffSendsNothing()
        {
            // AlviRiaConfig keeps the first value of a setting for good, so the switch is made in an
            // AppDomain of its own.
            var domain = AppDomain.CreateDomain("notify-off", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The callback is static so that it can run in the other AppDomain; it sends once
                // synchronously and once asynchronously.
                domain.DoCallBack(SendWithNotifyMailOff);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
            // Gives any message that did go out time to land before the negative check.
            Thread.Sleep(1000);
            Assert.DoesNotContain(Directory.GetFiles(MailDir).Select(File.ReadAllText), mail => mail.Contains("Subject: L11 off"));
        }

        static void SendWithNotifyMailOff()
        {
            // Set before anything in this AppDomain reads the flag.
            AlviRiaConfig.AddSetting("EnabledNotifyMail", "false");
            var service = new EmailService();
            var message = service.NewMailMessage(null, "L11 off", "body");
            message.To.Add("ops@example.com");
            service.Send(null, message);
            service.SendAsync(null, message).Wait();
        }
    }

    /// <summary>
    /// L12 on the FTP server that tests/run.sh starts on 127.0.0.1:2121 over $TEST_FTP_DIR.
    /// </summary>
    public class FtpTests
    {
        [Fact]
        public void UploadFile_ArrivesWholeAndReportsProgressTo100()
        {
            // Random with a fixed seed keeps the data the same on every run.
            var data = new byte[2_500_000];
            new Random(12).NextBytes(data);
            // The target folder must exist under the FTP root before the upload.
            Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("TEST_FTP_DIR"), "labels"));
            var client = new FtpClientService("127.0.0.1", "labels", "labels", port: 2121);
            var progress = new List<UploadProgressChangedLibArgs>();
            client.UploadProgressChanged += (sender, e) => progress.Add(e);

            client.UploadFile(new MemoryStream(data), "labels", "batch.bin");

            Assert.Equal(data, File.ReadAllBytes(Path.Combine(Environment.GetEnvironmentVariable("TEST_FTP_DIR"), "labels", "batch.bin")));
            Assert.All(progress, e => Assert.Equal(TransmissionState.Uploading, e.TransmissionState));
            // The percentages are fixed for this exact length; 100 is reported twice at the end,
            // and the last event's BytesSent equals the whole length.
            Assert.Equal(new[] { 41, 83, 100, 100 }, progress.Select(e => e.Procent));
            Assert.Equal(data.Length, progress.Last().BytesSent);
        }

        [Fact]
        public void UploadFile_ToAnUnreachableServerThrowsWithoutRetrying()
        {
            var client = new FtpClientService("127.0.0.1", "labels", "labels", port: 1);
            var progress = new List<UploadProgressChangedLibArgs>();
            client.UploadProgressChanged += (sender, e) => progress.Add(e);

            var error = Assert.Throws<WebException>(() => client.UploadFile(new MemoryStream(new byte[10]), "labels", "x.bin"));
            // ConnectFailure shows the attempt stopped at connecting; no progress event fires, and
            // CurrentRetryTime stays at 1.
            Assert.Equal(WebExceptionStatus.ConnectFailure, error.Status);
            Assert.Empty(progress);
            Assert.Equal(1, client.CurrentRetryTime);
        }
    }
}
