/*
 * Holds process-wide server facts: a lifecycle state that any thread can set, and version numbers
 * and an instance Guid fixed when the type is first used. The version values come from the running
 * executable's file version info. Together with InstanceGuid, they stamp each entry written by
 * DbTraceListener.
 */
using System;

namespace Seagull.BtSystem.Server
{
    public static class ServerState
    {
        public enum States
        {
            Starting,       // starting
            Running,        // running
            Stopping        // stopping
        }

        private static States state;        // server state
        private static object lockObject = new Object();  // object used for locking

        /// <summary>
        /// A static property that returns the server state, value from the States enumeration.
        /// </summary>
        public static States State
        {
            get
            {
                return state;
            }
            set
            {
                // Writes are serialized on lockObject; reads take no lock.
                lock (lockObject)
                {
                    state = value;
                }
            }
        }

        static readonly string m_version = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion;
        public static string Version { get { return m_version; } }

        static int m_versionId = 1;
        public static int VersionId { get { return m_versionId; } }

        static int m_versionMajor = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.FileMajorPart;
        public static int VersionMajor { get { return m_versionMajor; } }

        static int m_versionMinor = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.FileMinorPart;
        public static int VersionMinor { get { return m_versionMinor; } }

        static int m_versionBuild = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.FileBuildPart;
        public static int VersionBuild { get { return m_versionBuild; } }

        /// <summary>
        /// A new value is created each time the process starts, so log entries from different runs
        /// can be told apart.
        /// </summary>
        static Guid m_instanceGuid = Guid.NewGuid();
        public static Guid InstanceGuid { get { return m_instanceGuid; } }
    }
}
