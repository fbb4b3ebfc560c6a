/*
 * Keeps a process-wide, thread-safe key/value store in a static ConcurrentDictionary; SetValue
 * overwrites existing keys and Purge empties it.
 */
using System.Collections.Concurrent;

namespace Seagull.Framework.Services.Host
{
    public static class WcfDomainCache
    {
        private static readonly ConcurrentDictionary<string, object> Data = new ConcurrentDictionary<string, object>();

        public static void SetValue(string key, object value)
        {
            Data[key] = value;
        }

        public static object GetValue(string key)
        {
	        object value;
	        // A missing key returns null, like a stored null; TryGetValue tells them apart.
	        if (!Data.TryGetValue(key, out value)) { return null; }
	        return value;
        }

        public static bool TryGetValue(string key, out object value)
        {
            return Data.TryGetValue(key, out value);
        }

        public static void Purge()
        {
            Data.Clear();
        }
    }
}
