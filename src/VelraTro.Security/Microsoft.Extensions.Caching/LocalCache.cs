/*
 * Implements ICache in memory. Each entry lives in one concurrent dictionary together with its tag
 * and an absolute UTC expiry, and a read removes an entry lazily once that time has passed.
 * Synchronous Set stores entries with no tag that never expire, and the asynchronous methods run
 * synchronously and return completed tasks.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Extensions.Caching
{
    /// <summary>
    /// 进程内缓存，带过期时间与标签
    /// </summary>
    public class LocalCache : ICache
    {
        private readonly ConcurrentDictionary<string, (object Value, string Tag, DateTime Expire)> _items = new();

        public T Get<T>(string key)
        {
            if (!_items.TryGetValue(key, out var item)) return default;
            // An expiry equal to the current time already counts as expired.
            if (item.Expire > DateTime.UtcNow) return (T)item.Value;

            _items.TryRemove(key, out _);
            return default;
        }

        /// <summary>
        /// With DateTime.MaxValue these entries never expire, and with a null tag only
        /// DiscardByTagAsync(null) removes them.
        /// </summary>
        public bool Set<T>(string key, T value) => Save(key, value, null, DateTime.MaxValue);

        public Task<T> GetAsync<T>(string key) => Task.FromResult(Get<T>(key));

        /// <summary>
        /// Example: an expire of 5 minutes stored at 10:00 UTC expires at 10:05 UTC.
        /// </summary>
        public Task<bool> SetAsync<T>(string key, T value, string tag, TimeSpan expire) => Task.FromResult(Save(key, value, tag, DateTime.UtcNow + expire));

        public Task<bool> DiscardByTagAsync(string tag)
        {
            // Keys are copied to a list before any removal. Expired entries that were never read
            // also match the tag and count toward a true result.
            var keys = _items.Where(x => x.Value.Tag == tag).Select(x => x.Key).ToList();
            keys.ForEach(key => _items.TryRemove(key, out _));
            return Task.FromResult(keys.Count > 0);
        }

        private bool Save(string key, object value, string tag, DateTime expire)
        {
            // Overwrites any existing entry for the key, replacing its value, tag and expiry
            // together.
            _items[key] = (value, tag, expire);
            return true;
        }
    }
}
