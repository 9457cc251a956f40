// Stand-in for the maker's shared library RALVAVEX.Cache, which can't be had here.
using Microsoft.Extensions.Caching.Memory;

namespace RALVAVEX.Cache
{
    public interface ICacheManager
    {
        /// <summary>
        /// Returns the value cached under key, or caches what acquire gives for the given seconds.
        /// </summary>
        Task<T> GetAsync<T>(string key, Func<Task<T>> acquire, int seconds);
    }

    /// <summary>
    /// Keeps each value in this process's memory.
    /// </summary>
    public class MemoryCacheManager : ICacheManager
    {
        private readonly MemoryCache _cache = new MemoryCache(new MemoryCacheOptions());

        public Task<T> GetAsync<T>(string key, Func<Task<T>> acquire, int seconds)
        {
            return _cache.GetOrCreateAsync(key, entry =>
            {
                entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(seconds);
                return acquire();
            });
        }
    }
}
