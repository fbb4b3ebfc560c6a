using System;
using System.IO;

namespace EventSystem.Configuration
{
    /// <summary>
    ///   Where the event system's programs keep their settings and files.
    /// </summary>
    public static class Storage
    {
        public static class Registry
        {
            /// <summary>
            ///   The settings key, under the hive that RegistryUtility's "Root:" (machine) or
            ///   "UserRoot:" (user) tag picks.
            /// </summary>
            public const string RootName = @"Software\EventSystem";
        }

        public static class Directory
        {
            /// <summary>
            ///   The log folder, under the machine's common application data.
            /// </summary>
            public static string Logs
            {
                get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EventSystem", "Logs"); }
            }
        }
    }
}
