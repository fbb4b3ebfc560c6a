namespace Seagull.Framework.Utility
{
    #region Usings

    using System;

    #endregion

    /// <summary>
    /// Encapsulate versionning data about target framework.
    /// </summary>
    public class FrameworkVersionInfo
    {
        #region Properties

        /// <summary>
        /// Registry key path relative to the Windows® registry Root key.
        /// </summary>
        public string RegistryKey { get; set; }

        /// <summary>
        /// Registry key path to check if a product is installed (relative to the <see cref="P:RegistryKey" />).
        /// </summary>
        public string InstallKey { get; set; }

        /// <summary>
        /// Registry Key to read the framework version (relative to the FrameworkKey).
        /// </summary>
        public string VersionKey { get; set; }

        /// <summary>
        /// Initial version number issued from Seagull.
        /// </summary>
        public Version InitialVersion { get; set; }

        /// <summary>
        /// Read in the registry (VersionKey) version number.
        /// </summary>
        public Version InstalledVersion { get; set; }

        /// <summary>
        /// Currently compiled frame work version employed in configurations settings.
        /// </summary>
        public FrameworkVersion Prerequisite { get; set; }

        /// <summary>
        /// Key to retrieve auxilliary file to test version.
        /// </summary>
        public string AuxiliaryKey { get; set; }

        #endregion
    }
}
