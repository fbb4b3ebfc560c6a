namespace Seagull.Framework.Utility
{
    using System;
    using System.Runtime.Caching;

    /// <summary>
    /// Process-wide cache of objects by key, each kept until its absolute expiry time.
    /// </summary>
    public static class SeagullMemoryCache
    {
        /// <summary>
        /// The cached object, or default(T) when the key is absent, expired or holds another type.
        /// </summary>
        public static T Get<T>(string key)
        {
            object value = MemoryCache.Default.Get(key);
            return value is T ? (T)value : default(T);
        }

        /// <summary>
        /// Stores the object under the key until the expiry time, replacing an earlier entry.
        /// </summary>
        public static void Add(object value, string key, DateTime expiry)
        {
            MemoryCache.Default.Set(key, value, new DateTimeOffset(expiry));
        }

        public static void Remove(string key)
        {
            MemoryCache.Default.Remove(key);
        }
    }
}
