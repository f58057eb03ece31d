using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;

namespace VELVOLIO.AlviRia.Caching
{
    /// <summary>
    /// Represents a cache manager that lives as long as the current web request
    /// (HttpContext.Current.Items); with no request it keeps nothing
    /// </summary>
    public class PerRequestCacheManager : ICacheManager
    {
        /// <summary>
        /// The items of the current request, or null outside a request.
        /// </summary>
        private static IDictionary GetItems()
        {
            return HttpContext.Current?.Items;
        }

        public virtual T Get<T>(string key)
        {
            var items = GetItems();
            if (items == null || items[key] == null)
                return default(T);

            return (T)items[key];
        }

        /// <summary>
        /// The entry ends with the request, so cacheTime is not used.
        /// </summary>
        public virtual void Set(string key, object data, int cacheTime)
        {
            var items = GetItems();
            if (items == null || data == null)
                return;

            items[key] = data;
        }

        public virtual bool IsSet(string key)
        {
            var items = GetItems();
            return items != null && items[key] != null;
        }

        public virtual void Remove(string key)
        {
            GetItems()?.Remove(key);
        }

        public virtual void RemoveByPattern(string pattern)
        {
            RemoveByPattern(pattern, null);
        }

        /// <summary>
        /// Same regular expression rules as MemoryCacheManager.RemoveByPattern.
        /// </summary>
        public void RemoveByPattern(string pattern, Action<string, object> removingItemCallBack)
        {
            var items = GetItems();
            if (items == null)
                return;

            var regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var keysToRemove = new List<string>();

            foreach (DictionaryEntry item in items)
                if (item.Key is string key && regex.IsMatch(key))
                {
                    keysToRemove.Add(key);

                    if (removingItemCallBack != null)
                        removingItemCallBack(key, item.Value);
                }

            foreach (string key in keysToRemove)
                items.Remove(key);
        }

        public virtual void Clear()
        {
            RemoveByPattern(".*");
        }
    }
}
