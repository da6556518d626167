using System;

namespace Primitiva.Cache
{
    public interface ICache
    {
        // Set the cache entry with default expiry.
        void Set(string key, Object value);

        // Set the cache entry with given expiry.
        void Set(string key, Object value, TimeSpan expiration);

        // Sets the cache entry with given expiry only if none exists, in one step; true if it was set.
        bool TryAdd(string key, Object value, TimeSpan expiration);

        // Gets the cache entry with the given key, if exists, else null.
        Object Get(string key);

        // Removes cache entry with the key, if exists.
        void Remove(string key);
    }
}
