/*
 * Adapts the IObjectCache contract onto MemoryCache.Default, so every instance reads and writes
 * the same process-wide store and holds no state of its own. Absolute-time overloads pass the
 * DateTime through DateTimeOffset; TimeSpan overloads measure from the current UTC time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Caching;

namespace Autodesk.Dorvanex.Caching
{
    public class InMemoryCache : IObjectCache, IDisposable
    {
        #region Interface Methods

        /// <summary>
        /// A DateTime of Utc kind converts with zero offset, while Local or Unspecified kinds are
        /// read as local time. Returns false and keeps the stored value when the key already
        /// exists.
        /// </summary>
        public bool Add(string key, object value, DateTime expiration)
        {
            return MemoryCache.Default.Add(key, value, new DateTimeOffset(expiration));
        }

        public bool Add(string key, object value, TimeSpan validFor)
        {
            // For example, a validFor of 10 minutes expires the entry 10 minutes after this call;
            // a span that carries the sum past DateTime.MaxValue throws
            // ArgumentOutOfRangeException.
            return MemoryCache.Default.Add(key, value, new DateTimeOffset(DateTime.UtcNow + validFor));
        }

        public object AddOrGetExisting(string key, object value, DateTime expiration)
        {
            // Returns the value already stored under the key, or null when this call inserted the
            // entry.
            return MemoryCache.Default.AddOrGetExisting(key, value, new DateTimeOffset(expiration));
        }

        public object AddOrGetExisting(string key, object value, TimeSpan validFor)
        {
            return MemoryCache.Default.AddOrGetExisting(key, value, new DateTimeOffset(DateTime.UtcNow + validFor));
        }

        public object Get(string key)
        {
            return MemoryCache.Default.Get(key);
        }

        public T Get<T>(string key) where T : class
        {
            // Null when the key is missing or the stored value is not a T.
            return this.Get(key) as T;
        }

        public IDictionary<string, object> Get(IEnumerable<string> keys)
        {
            return MemoryCache.Default.GetValues(keys);
        }

        public object Remove(string key)
        {
            return MemoryCache.Default.Remove(key);
        }

        public void Set(string key, object value, DateTime expiration)
        {
            // Set replaces any existing entry, where Add would leave it in place.
            MemoryCache.Default.Set(key, value, new DateTimeOffset(expiration));
        }

        public void Set(string key, object value, TimeSpan validFor)
        {
            MemoryCache.Default.Set(key, value, new DateTimeOffset(DateTime.UtcNow + validFor));
        }

        #endregion
        
        #region Implement IDisposable

        /// <summary>
        /// Nothing to release: entries belong to the shared default cache and outlive this
        /// instance.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

    }
}
