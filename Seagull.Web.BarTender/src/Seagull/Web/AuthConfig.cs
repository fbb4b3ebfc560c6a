using Seagull.Web.BarTender.Database;
using System.Web.Security;

namespace Seagull.Web
{
    /// <summary>
    /// This class is where we configure our authentication.
    /// </summary>
    public static class AuthConfig
    {
        /// <summary>
        /// Left empty, so no external login providers are registered.
        /// </summary>
        public static void RegisterAuth()
        {
        }
    }
}
