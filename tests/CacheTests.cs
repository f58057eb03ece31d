/*
 * Tests two cache managers. The first is the memory cache returned by CacheManagerFactory, where
 * loaders run only on a miss, entries expire after their minutes, and removal by pattern reports
 * each removed entry. The second is PerRequestCacheManager, which keeps nothing unless
 * HttpContext.Current is set. The per-request checks run in a separate AppDomain and pass their
 * outcome back as one pipe-joined string stored in that domain's data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using VELVOLIO.AlviRia.Caching;
using Xunit;

namespace Backend.Tests
{
    public class CacheTests
    {
        [Fact]
        public void MemoryCache_GetLoadsOnceAndRemovesByPatternAndClears()
        {
            var cache = CacheManagerFactory.Create();
            // Create hands out the same instance as GetMemoryCache, so its entries are shared. The
            // keys here therefore carry an "L4." prefix.
            Assert.Same(CacheManagerFactory.GetMemoryCache(), cache);
            int loads = 0;

            // The loader runs only on a miss, and its value is stored, so the second loader is
            // never called.
            Assert.Equal("v1", cache.Get("L4.order.1", () => { loads++; return "v1"; }));
            Assert.Equal("v1", cache.Get("L4.order.1", () => { loads++; return "v2"; }));
            Assert.Equal(1, loads);

            // A null result is not stored, so the loader runs on every call: loads goes from 1 to
            // 2 to 3.
            Assert.Null(cache.Get<string>("L4.none", () => { loads++; return null; }));
            Assert.Null(cache.Get<string>("L4.none", () => { loads++; return null; }));
            Assert.Equal(3, loads);

            // The entry holds the string "v1", so asking for an int gives the loader's 7. The
            // string is kept, as the removed entries below show "v1".
            Assert.Equal(7, cache.Get("L4.order.1", () => 7));

            cache.Set("L4.order.2", "v2", 10);
            cache.Set("L4.user.1", "u1", 10);
            var removed = new Dictionary<string, object>();
            // The key is matched against this regular expression without regard to case, so
            // "^l4\.ORDER\." matches "L4.order.1". Each removed key and value is passed to the
            // callback.
            cache.RemoveByPattern(@"^l4\.ORDER\.", (key, value) => removed.Add(key, value));
            Assert.Equal(new Dictionary<string, object> { ["L4.order.1"] = "v1", ["L4.order.2"] = "v2" }, removed);
            Assert.False(cache.IsSet("L4.order.2"));
            Assert.True(cache.IsSet("L4.user.1"));

            cache.Clear();
            Assert.False(cache.IsSet("L4.user.1"));
        }

        [Fact]
        public void MemoryCache_EntriesExpireAfterTheirMinutes()
        {
            var cache = new MemoryCacheManager();
            // Zero minutes makes the entry expire at once.
            cache.Set("L4.expired", "x", 0);
            cache.Set("L4.kept", "x", 1);

            Assert.False(cache.IsSet("L4.expired"));
            Assert.True(cache.IsSet("L4.kept"));
            cache.Remove("L4.kept");
            Assert.False(cache.IsSet("L4.kept"));
        }

        [Fact]
        public void PerRequestCache_KeepsItemsForTheRequestOnlyAndNothingOutsideOne()
        {
            // With no current request, Set keeps nothing and Get gives null.
            var outside = new PerRequestCacheManager();
            outside.Set("k", "v", 10);
            Assert.False(outside.IsSet("k"));
            Assert.Null(outside.Get<string>("k"));

            // Setting HttpContext.Current makes Mono's System.Web take over the configuration system
            // of its AppDomain, so the request runs in an AppDomain of its own.
            var domain = AppDomain.CreateDomain("request", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(InsideARequest);
                // The string decodes as: "v" for k, 2 entries removed, order.1 gone, k present
                // before Clear, and k gone after it.
                Assert.Equal("v|2|False|True|False", domain.GetData("result"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        static void InsideARequest()
        {
            // Gives the cache a current request to keep its items in, built with empty paths and a
            // throwaway response writer.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            var cache = new PerRequestCacheManager();
            cache.Set("k", "v", 10);
            cache.Set("order.1", 1, 10);
            cache.Set("order.2", 2, 10);
            int removed = 0;
            cache.RemoveByPattern("^order", (key, value) => removed++);
            string result = cache.Get<string>("k") + "|" + removed + "|" + cache.IsSet("order.1");
            bool beforeClear = cache.IsSet("k");
            cache.Clear();
            // The string is stored in the domain's data and read back by the calling domain.
            AppDomain.CurrentDomain.SetData("result", result + "|" + beforeClear + "|" + cache.IsSet("k"));
        }
    }
}
