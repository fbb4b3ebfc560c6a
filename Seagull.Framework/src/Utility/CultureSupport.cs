using System.Globalization;
using System.Threading;

namespace Seagull.Framework.Utility
{
    public static class CultureSupport
    {
        /// <summary>
        /// Sets the calling thread's UI culture to the user's culture, so that resources read on
        /// this thread, the main one or a worker's, come in the user's language.
        /// </summary>
        public static void UpdateCurrentUICulture()
        {
            Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;
        }
    }
}
