/*
 * In-memory ICache keyed by string, with optional expiry per entry. SetAsync records when each
 * entry was stored. GetAsync drops an entry and reports a miss once it is older than the
 * configured duration. Both methods work under one lock, so the value and timestamp dictionaries
 * always hold the same keys.
 */
using System;
using System.Collections.Generic;
using IdentityServer3.Core.Services;
using System.Threading.Tasks;

namespace ProxyIdentityManager
{
    public class ProxyDefaultCache<T> : ICache<T> where T : class
    {
        private readonly Dictionary<string, T> _cache;
        private readonly TimeSpan _duration;
        /// <summary>
        /// Time each key was last set, in UTC; it is read only when a duration is configured.
        /// </summary>
        private readonly Dictionary<string, DateTime> _stored = new Dictionary<string, DateTime>();
        private readonly object _sync = new object();

        public ProxyDefaultCache()
        {
            _cache = new Dictionary<string, T>();
            // A zero duration means entries never expire, because GetAsync checks for expiry only
            // when the duration is above zero.
            _duration = TimeSpan.Zero;
        }

        public ProxyDefaultCache(TimeSpan duration)
        {
            _cache = new Dictionary<string, T>();
            _duration = duration;
        }

        public Task<T> GetAsync(string key)
        {
            T value = null;

            lock (_sync)
            {
                if (!_cache.TryGetValue(key, out value))
                {
                    // global dictionary seems to be "live" as is detectable from multiple servers accessing us
                    // global caches are also possible if actual shared cache is used
                    value = null;
                }
                else if (_duration > TimeSpan.Zero && DateTime.UtcNow - _stored[key] >= _duration)
                {
                    // Expired entries are removed on read. For example, with a five-minute
                    // duration, an entry stored six minutes ago is dropped and null is returned.
                    _cache.Remove(key);
                    _stored.Remove(key);
                    value = null;
                }
            }

            return System.Threading.Tasks.Task.FromResult(value);
        }

        public Task SetAsync(string key, T item)
        {
            lock (_sync)
            {
                // Removing first lets Add succeed for an existing key; the timestamp is then
                // reset, so overwriting an entry restarts its lifetime.
                bool blnRemoved = _cache.Remove(key);        // remove existing if it exists
                _cache.Add(key, item);
                _stored[key] = DateTime.UtcNow;
            }

            // The work is synchronous, so an already-completed task is returned.
            return System.Threading.Tasks.Task.FromResult(0);
        }
    }
}
