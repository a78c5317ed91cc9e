/*
 * Cache contract with two kinds of entry: untimed synchronous entries, and asynchronous entries
 * that carry a tag and a lifetime so they can be discarded as a group.
 */
using System;
using System.Threading.Tasks;

namespace Microsoft.Extensions.Caching
{
    public interface ICache
    {
        T Get<T>(string key);

        bool Set<T>(string key, T value);

        Task<T> GetAsync<T>(string key);

        Task<bool> SetAsync<T>(string key, T value, string tag, TimeSpan expire);

        /// <summary>
        /// 清除该标签下的全部缓存
        /// </summary>
        Task<bool> DiscardByTagAsync(string tag);
    }
}
