using System.Configuration;

namespace Seagull.Framework.Extensions
{
    /// <summary>
    /// Reads typed values from the appSettings section of the application's configuration file.
    /// </summary>
    public static class AppConfigExtensions
    {
        /// <summary>
        /// Returns the appSettings value of the key converted to T, or the default value when the
        /// key is absent or empty. Called as AppConfigExtensions.Get("Key", 5) or "Key".Get&lt;int&gt;().
        /// </summary>
        public static T Get<T>(this string key, T defaultValue = default(T))
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? defaultValue : value.ChangeType<T>();
        }
    }
}
