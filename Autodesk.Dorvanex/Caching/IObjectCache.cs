using System;
using System.Collections.Generic;

namespace Autodesk.Dorvanex.Caching
{
    /// <summary>
    /// Represents a generic in-memory caching mechanism.
    /// </summary>
    public interface IObjectCache : IDisposable
    {
        /// <summary>
        /// Attempts to add the item <paramref name="value"/> to the cache, associated with the <paramref name="key"/> and the expiration.
        /// </summary>
        /// <param name="key">The unique identity of the cache entry.</param>
        /// <param name="value">The object to insert.</param>
        /// <param name="expiration">The fixed date and time at which the cache entry will expire.</param>
        /// <returns>true if the insertion try succeeds; otherwise false.</returns>
        bool Add(string key, object value, DateTime expiration);

        /// <summary>
        /// Attempts to add the item <paramref name="value"/> to the cache, associated with the <paramref name="key"/> and is valid for the span of time represented by <paramref name="validFor"/>.
        /// </summary>
        /// <param name="key">The unique identity of the cache entry.</param>
        /// <param name="value">The object to insert.</param>
        /// <param name="validFor">The duration from now for how long the item should be valid.</param>
        /// <returns>true if the insertion try succeeds; otherwise false.</returns>
        bool Add(string key, object value, TimeSpan validFor);

        /// <summary>
        /// Inserts the item <paramref name="value"/> into the cache, associated with the <paramref name="key"/> and expiration if it does not already exist.
        /// </summary>
        /// <param name="key">A unique identifier for the cache entry to insert.</param>
        /// <param name="value">The object to insert.</param>
        /// <param name="expiration">The fixed date and time at which the cache entry will expire.</param>
        /// <returns>If the value already exists in the cache, the cached item, otherwise null.</returns>
        object AddOrGetExisting(string key, object value, DateTime expiration);

        /// <summary>
        /// Inserts the item <paramref name="value"/> into the cache, associated with the <paramref name="key"/> and is valid for the span of time represented by <paramref name="validFor"/> if it does not already exist.
        /// </summary>
        /// <param name="key">A unique identifier for the cache entry to insert.</param>
        /// <param name="value">The object to insert.</param>
        /// <param name="validFor">The duration from now for how long the item should be valid.</param>
        /// <returns>If the value already exists in the cache, the cached item, otherwise null.</returns>
        object AddOrGetExisting(string key, object value, TimeSpan validFor);

        /// <summary>
        /// Gets the cache entry associated with <paramref name="key"/>.
        /// </summary>
        /// <param name="key">The unique identifier for the cache entry to get.</param>
        /// <returns>The specific cache entry. The default is null if the entry associated with <paramref name="key"/> does not exist.</returns>
        object Get(string key);

        /// <summary>
        /// Gets the cache entry cast to <typeparamref name="T"/> associated with <paramref name="key"/>.
        /// </summary>
        /// <typeparam name="T">The return type.</typeparam>
        /// <param name="key">The unique identifier for the cache entry to get.</param>
        /// <returns>The <typeparamref name="T"/> cache entry. The default is null if the entry associated with <paramref name="key"/>
        /// does not exist or is not an <typeparamref name="T"/>.</returns>
        T Get<T>(string key) where T : class;

        /// <summary>
        /// Gets cache entries associated with keys in <paramref name="keys"/>.
        /// </summary>
        /// <param name="keys">A collection of keys of the cache entries to get.</param>
        /// <returns>A dictionary of cache entries. If a key doesn't exist, the resulting dictionary will not contain that entry.</returns>
        IDictionary<string, object> Get(IEnumerable<string> keys);

        /// <summary>
        /// Removes a cache entry from the cache.
        /// </summary>
        /// <param name="key">A unique identifier of the cache entry to remove.</param>
        /// <returns>The cache entry that was removed from the cache. If the value in the key parameter does not match any entries in the cache,
        /// the method returns null.</returns>
        object Remove(string key);

        /// <summary>
        /// Sets the cache entry and associated with <paramref name="key"/> and expiration to a given value.
        /// </summary>
        /// <param name="key">The unique identifier to use when storing the cached value.</param>
        /// <param name="value">A reference to the cache entry.</param>
        /// <param name="expiration">The fixed date and time at which the cache entry will expire.</param>
        void Set(string key, object value, DateTime expiration);

        /// <summary>
        /// Sets the cache entry and associated with <paramref name="key"/> and is valid for the span of time represented by <paramref name="validFor"/>.
        /// </summary>
        /// <param name="key">The unique identifier to use when storing the cached value.</param>
        /// <param name="value">A reference to the cache entry.</param>
        /// <param name="validFor">The duration from now for how long the item should be valid.</param>
        void Set(string key, object value, TimeSpan validFor);
    }
}
