/*
 * Wraps one static MemoryCache that every Cache instance shares. Set, Get and Remove go straight
 * to it, while TryAdd performs an add-if-absent check under a lock. This is what lets
 * PrimitivaAction reject a repeated transaction key.
 */
using Microsoft.Extensions.Caching.Memory;
using System;
using Microsoft.Extensions.DependencyInjection;


namespace Primitiva.Cache
{
    public class Cache : ICache
    {

        public Cache(IServiceScopeFactory scopeFactory)
        {
            _scopeFactory = scopeFactory;

        }
        
        public void Set(string key, object value, TimeSpan expiration)
        {
            _cache.Set(key, value, expiration);

        }

        public void Set(string key, object value)
        {
            _cache.Set(key, value);

        }

        public bool TryAdd(string key, object value, TimeSpan expiration)
        {
            // Locking on the shared cache keeps the check and the insert together between
            // concurrent TryAdd calls; Set and Remove do not take this lock.
            lock (_cache)
            {
                // An entry stored with a null value reads back as null, so TryAdd treats it as
                // absent and overwrites it.
                if (_cache.Get(key) != null) return false;
                _cache.Set(key, value, expiration);
                return true;
            }
        }

        public object Get(string key)
        {
            return _cache.Get(key);

        }
        private IServiceScopeFactory _scopeFactory;

        /// <summary>
        /// Static, so entries outlive any single Cache instance and are visible to all of them.
        /// </summary>
        private static MemoryCache _cache = new Microsoft.Extensions.Caching.Memory.MemoryCache(new MemoryCacheOptions());
        public void Remove(string key)
        {
            _cache.Remove(key);
        }
    }
}
