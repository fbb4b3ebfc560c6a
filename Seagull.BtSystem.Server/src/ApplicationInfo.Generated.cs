/*
 * Holds one application's name, version string and four numeric version parts, plus its database
 * ID; MatchAll compares two of them. ApplicationCache builds one from FindId's arguments as the
 * search target and one from each ApplicationsEntity row, then returns the ID of the row that
 * matches.
 */
using System;

using Seagull.BtSystem;

namespace Seagull.BtSystem.Server
{
    internal class ApplicationInfo
    {
        /// <summary>
        /// Starts at Int32.MinValue, the same value ApplicationCache.FindId returns for no match,
        /// so an item never given a row's ID reads as invalid.
        /// </summary>
        int m_ID = Int32.MinValue;
        public int ID { get { return m_ID; } set { m_ID = value; } }

        string m_name = String.Empty;
        public string Name { get { return m_name; } set { m_name = value; } }

        string m_version = String.Empty;
        public string Version { get { return m_version; } set { m_version = value; } }

        int m_versionId;
        public int VersionId { get { return m_versionId; } set { m_versionId = value; } }

        int m_versionMajor;
        public int VersionMajor { get { return m_versionMajor; } set { m_versionMajor = value; } }

        int m_versionMinor;
        public int VersionMinor { get { return m_versionMinor; } set { m_versionMinor = value; } }

        int m_versionBuild;
        public int VersionBuild { get { return m_versionBuild; } set { m_versionBuild = value; } }

        public ApplicationInfo()
        {
        }

        public ApplicationInfo(String name, String version, int versionId, int versionMajor, int versionMinor, int versionBuild)
        {
            m_name = name;
            m_version = version;
            m_versionId = versionId;
            m_versionMajor = versionMajor;
            m_versionMinor = versionMinor;
            m_versionBuild = versionBuild;
       }

        /// <summary>
        /// Name and Version are compared with string Equals, so case matters. ID is left out, so a
        /// target built without an ID can still match a cached row.
        /// </summary>
        public bool MatchAll(ApplicationInfo info)
        {
            if (this.m_name.Equals(info.m_name) &&
                this.m_version.Equals(info.m_version) &&
                this.m_versionId == info.m_versionId &&
                this.m_versionMajor == info.m_versionMajor &&
                this.m_versionMinor == info.m_versionMinor &&
                this.m_versionBuild == info.m_versionBuild)
            {
                return true;
            }
            return false;
        }
    }
}
