/*
 * Detects which .NET Framework versions are installed on the local machine by reading HKLM
 * registry values and the mscorwks.dll file version. A static table maps each FrameworkVersion to
 * its registry key, optional auxiliary key, value names, minimum version and prerequisite.
 * IsVersionInstalled checks the install flag, then the prerequisite chain recursively, then
 * CheckDotNetVersion, which reads the exact version, records it in the table entry and compares it
 * with the minimum. GetInstalledVersion reads that recorded value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Utility class for determining which versions of the .NET framework are installed.
    /// </summary>
    public static class FrameworkVersionFinder
    {
        #region Constants

        /// <summary>
        /// The value under this key holds the framework install root folder, from which
        /// mscorwks.dll paths are built.
        /// </summary>
        private const string DotNetInstallRootRegKeyName = @"Software\Microsoft\.NETFramework";
        private const string DotNetInstallRootRegValueName = @"InstallRoot";

        private const string DotNet10RegKeyName = @"Software\Microsoft\.NETFramework\Policy\v1.0";
        private const string DotNet11RegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v1.1.4322";
        private const string DotNet20RegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v2.0.50727";
        private const string DotNet30RegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v3.0";
        private const string DotNet35RegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v3.5";
        private const string DotNet40ClientRegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v4\Client";
        private const string DotNet40FullRegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v4\Full";

        /// <summary>
        /// For 1.0 the install check reads a string value with this name under the 1.0 policy key
        /// instead of an Install DWORD.
        /// </summary>
        private const string DotNet10RegValueName = @"3705";
        private const string DotNetStandardInstallRegValueName = @"Install";
        private const string DotNetStandardSPRegValueName = @"SP";
        private const string DotNetStandardVersionRegValueName = @"Version";

        /// <summary>
        /// Only GetServicePackLevel uses this key, reading its Version string to get the 1.0
        /// service pack.
        /// </summary>
        private const string DotNet10SPxMSIRegKeyName = @"Software\Microsoft\Active Setup\Installed Components\{78705f0d-e8db-4b2d-8193-982bdda15ecd}";
        /// <summary>
        /// Read only for 2.0 when the Version value is missing; its number becomes the revision of
        /// the built version.
        /// </summary>
        private const string DotNet20PlusBuildRegValueName = @"Increment";

        /// <summary>
        /// Folder names under the install root; 1.0 and 1.1 use their own, every later version uses
        /// the 2.0 folder.
        /// </summary>
        private const string DotNet10VersionString = "v1.0.3705";
        private const string DotNet11VersionString = "v1.1.4322";
        private const string DotNet20VersionString = "v2.0.50727";
        private const string DotNetMscorwks = "mscorwks.dll";
        #endregion Constants

        #region Data

        /// <summary>
        /// Built once in the static constructor; entries are mutable because CheckDotNetVersion
        /// writes InstalledVersion into them.
        /// </summary>
        private static Dictionary<FrameworkVersion, FrameworkVersionInfo> _frameworkVersions;

        #endregion Data

        #region Construction

        static FrameworkVersionFinder()
        {
            // Seven entries from 1.0 to 4.5. 4.0 and 4.5 share the Client and Full keys and differ
            // only by InitialVersion: a registry version of 4.0.30319.0 passes the first
            // comparison in CheckDotNetVersion for 4.0 but fails it for 4.5's 4.5.50709.0.
            // Prerequisites chain 4.0 and 4.5 to 3.5, 3.5 to 3.0 and 3.0 to 2.0; 1.0, 1.1 and 2.0
            // set none.
            _frameworkVersions = new Dictionary<FrameworkVersion, FrameworkVersionInfo>
            {
                { 
                    FrameworkVersion.Version10, 
                    new FrameworkVersionInfo
                    {
                        RegistryKey         = DotNet10RegKeyName,
                        InstallKey          = DotNet10RegValueName, 
                        VersionKey          = DotNetStandardVersionRegValueName,
                        InitialVersion      = new Version(1, 0, 3705, 0),
                    }
                },
                { 
                    FrameworkVersion.Version11, 
                    new FrameworkVersionInfo
                    {
                        RegistryKey         = DotNet11RegKeyName,
                        InstallKey          = DotNetStandardInstallRegValueName, 
                        VersionKey          = DotNetStandardVersionRegValueName,
                        InitialVersion      = new Version(1, 1, 4322, 573),
                    }
                },
                { 
                    FrameworkVersion.Version20, 
                    new FrameworkVersionInfo
                    {
                        RegistryKey         = DotNet20RegKeyName,
                        InstallKey          = DotNetStandardInstallRegValueName, 
                        VersionKey          = DotNetStandardVersionRegValueName,
                        InitialVersion      = new Version(2, 0, 50727, 42),
                    }
                },
                { 
                    FrameworkVersion.Version30,
                    new FrameworkVersionInfo
                    {
                        RegistryKey         = DotNet30RegKeyName,
                        InstallKey          = DotNetStandardInstallRegValueName, 
                        VersionKey          = DotNetStandardVersionRegValueName,
                        InitialVersion      = new Version(3, 0, 4506, 26),
                        Prerequisite        = FrameworkVersion.Version20,
                    }
                },
                { 
                    FrameworkVersion.Version35,
                    new FrameworkVersionInfo
                    {
                        RegistryKey         = DotNet35RegKeyName,
                        InstallKey          = DotNetStandardInstallRegValueName, 
                        VersionKey          = DotNetStandardVersionRegValueName,
                        InitialVersion      = new Version(3, 5, 21022, 8),
                        Prerequisite        = FrameworkVersion.Version30,
                    }
                },
                { 
                    FrameworkVersion.Version40,
                    new FrameworkVersionInfo
                    {
                        RegistryKey         = DotNet40ClientRegKeyName,
                        AuxiliaryKey        = DotNet40FullRegKeyName,
                        InstallKey          = DotNetStandardInstallRegValueName, 
                        VersionKey          = DotNetStandardVersionRegValueName,
                        InitialVersion      = new Version(4, 0, 30319, 0),
                        Prerequisite        = FrameworkVersion.Version35,
                    }
                },
                { 
                    FrameworkVersion.Version45, 
                    new FrameworkVersionInfo
                    {
                        RegistryKey         = DotNet40ClientRegKeyName,
                        AuxiliaryKey        = DotNet40FullRegKeyName,
                        InstallKey          = DotNetStandardInstallRegValueName, 
                        VersionKey          = DotNetStandardVersionRegValueName,
                        InitialVersion      = new Version(4, 5, 50709, 0),
                        Prerequisite        = FrameworkVersion.Version35,
                    }                    
                },
            };
        }

        #endregion Construction

        #region Methods

        public static bool IsVersionInstalled(FrameworkVersion aFrameworkVersion)
        {
            // Any version missing from the table, such as FrameworkVersion.None, makes the indexer
            // throw KeyNotFoundException.
            FrameworkVersionInfo versionInfo = _frameworkVersions[aFrameworkVersion];

            bool isInstalled = false;
            string stringValue = String.Empty;
            int intValue = 0;

            switch (aFrameworkVersion)
            {
                case FrameworkVersion.Version10:
                    // For 1.0 a readable string value of the right kind is enough; its content is
                    // not checked, so even an empty string counts.
                    isInstalled = GetRegistryValue(RegistryHive.LocalMachine, versionInfo.RegistryKey, versionInfo.InstallKey, RegistryValueKind.String, out stringValue);
                    break;
                case FrameworkVersion.Version40:
                case FrameworkVersion.Version45:
                    // Client is tried first and Full only when the Client read fails, so a Client
                    // key whose Install is 0 reports not installed without looking at Full.
                    if (GetRegistryValue(RegistryHive.LocalMachine, versionInfo.RegistryKey, versionInfo.InstallKey, RegistryValueKind.DWord, out intValue))
                    {
                        isInstalled = (intValue == 1);
                    }
                    // Client profile may be installed without full profile
                    else if (GetRegistryValue(RegistryHive.LocalMachine, versionInfo.AuxiliaryKey, versionInfo.InstallKey, RegistryValueKind.DWord, out intValue))
                    {
                        isInstalled = (intValue == 1);                        
                    }
                    break;
                default:
                    // 1.1, 2.0, 3.0 and 3.5 need an Install DWORD equal to 1; any other value or a
                    // failed read leaves isInstalled false.
                    if (GetRegistryValue(RegistryHive.LocalMachine, versionInfo.RegistryKey, versionInfo.InstallKey, RegistryValueKind.DWord, out intValue))
                    {
                        isInstalled = (intValue == 1);
                    }
                    break;
            }

            if (isInstalled && versionInfo.Prerequisite != FrameworkVersion.None)
            {
                // Recurses down the chain, e.g. 4.5 checks 3.5, which checks 3.0, which checks
                // 2.0; each level also runs CheckDotNetVersion and records its own
                // InstalledVersion.
                isInstalled = isInstalled && IsVersionInstalled(versionInfo.Prerequisite);
            }

            // The version check runs only when the flag and prerequisites passed, since &&
            // short-circuits.
            return isInstalled && CheckDotNetVersion(aFrameworkVersion);
        }

        public static string GetInstalledVersion(FrameworkVersion aFrameworkVersion)
        {
            FrameworkVersionInfo versionInfo = _frameworkVersions[aFrameworkVersion];

            // Versions with no recorded InstalledVersion report their table minimum, not a
            // detected value.
            return (versionInfo.InstalledVersion != null ? versionInfo.InstalledVersion.ToString() : versionInfo.InitialVersion.ToString());
        }

        public static int GetServicePackLevel(FrameworkVersion aFrameworkVersion)
        {
            FrameworkVersionInfo versionInfo = _frameworkVersions[aFrameworkVersion];
            int servicePackLevel = 0;

            try
            {
                switch (aFrameworkVersion)
                {
                    case FrameworkVersion.Version10:
                        string version = String.Empty;

                        // Takes the text after the last comma of the Version string; e.g.
                        // "1,0,100,3" gives 3. A failed parse leaves 0 because TryParse resets its
                        // output.
                        if (GetRegistryValue(RegistryHive.LocalMachine, DotNet10SPxMSIRegKeyName, versionInfo.VersionKey, RegistryValueKind.String, out version))
                        {
                            int commaIndex = version.LastIndexOf(',');
                            if (commaIndex > 0)
                            {
                                int.TryParse(version.Substring(commaIndex + 1), out servicePackLevel);
                            }
                        }
                        break;
                    case FrameworkVersion.Version40:
                    case FrameworkVersion.Version45:
                        // As in the install check, Full is read only when the Client read fails.
                        if (!GetRegistryValue(RegistryHive.LocalMachine, versionInfo.RegistryKey, DotNetStandardSPRegValueName, RegistryValueKind.DWord, out servicePackLevel))
                        {
                            GetRegistryValue(RegistryHive.LocalMachine, versionInfo.AuxiliaryKey, DotNetStandardSPRegValueName, RegistryValueKind.DWord, out servicePackLevel);                            
                        }
                        break;
                    default:
                        // A failed read resets the out parameter to default(int), so the level is
                        // 0.
                        GetRegistryValue(RegistryHive.LocalMachine, versionInfo.RegistryKey, DotNetStandardSPRegValueName, RegistryValueKind.DWord, out servicePackLevel);
                        break;
                }
            }
            catch (IOException)
            {
                // GetValueKind throws IOException for a missing value; that is mapped to level 0
                // here.
                servicePackLevel = 0;
            }

            return servicePackLevel;
        }

        #region private

        /// <summary>
        /// Can return null from the 1.0, 1.1 and 2.0 branches and Version 0.0 when a Version string
        /// is missing; CheckDotNetVersion treats both as not installed.
        /// </summary>
        private static Version GetExactVersion(FrameworkVersion aFrameworkVersion)
        {
            FrameworkVersionInfo versionInfo = _frameworkVersions[aFrameworkVersion];
            string regValue = String.Empty;
            
            switch (aFrameworkVersion)
            {
                case FrameworkVersion.Version10:
                    GetRegistryValue(RegistryHive.LocalMachine, versionInfo.RegistryKey, versionInfo.VersionKey, RegistryValueKind.String, out regValue);

                    if (!String.IsNullOrEmpty(regValue))
                    {
                        int commaIndex = regValue.LastIndexOf(',');
                        
                        if (commaIndex > 0)
                        {
                            // E.g. "1,0,100,7" is cut at the last comma to "1,0,100" and split
                            // into three parts, giving Version 1.0.100; any other part count
                            // returns null.
                            string[] splitResult = regValue.Substring(0, commaIndex).Split(new char[] { ',' });

                            if (splitResult.Length != 3)
                            {
                                return null;
                            }

                            return new Version(
                                Convert.ToInt32(splitResult[0], NumberFormatInfo.InvariantInfo),
                                Convert.ToInt32(splitResult[1], NumberFormatInfo.InvariantInfo),
                                Convert.ToInt32(splitResult[2], NumberFormatInfo.InvariantInfo));
                        }
                    }

                    break;

                case FrameworkVersion.Version11:
                    int installValue = 0;
                    if (GetRegistryValue(RegistryHive.LocalMachine, versionInfo.RegistryKey, versionInfo.InstallKey, RegistryValueKind.DWord, out installValue) && installValue == 1)
                    {
                        // The 1.1 version comes from the key path constant, not a registry value:
                        // splitting on "NDP\v" leaves "1.1.4322" as the second part.
                        string[] splitResult = DotNet11RegKeyName.Split(new string[] { @"NDP\v" }, StringSplitOptions.None);

                        if (splitResult.Length == 2)
                        {
                            return new Version(splitResult[1]);
                        }
                    }

                    break;

                case FrameworkVersion.Version20:
                    try
                    {
                        // When the Version value is missing, GetValueKind throws IOException and
                        // the Increment value is tried instead.
                        return GetDotNetExactVersion(versionInfo.RegistryKey, versionInfo.VersionKey, out regValue);
                    }
                    catch (IOException)
                    {
                        Version buildVersion = GetDotNetExactVersion(versionInfo.RegistryKey, DotNet20PlusBuildRegValueName, out regValue);

                        if (buildVersion.Major > 0 && !String.IsNullOrEmpty(regValue))
                        {
                            string[] splitResult = DotNet20RegKeyName.Split(new string[] { @"NDP\v" }, StringSplitOptions.None);
                            if (splitResult.Length == 2)
                            {
                                splitResult = splitResult[1].Split(new char[] { '.' });
                                if (splitResult.Length == 3)
                                {
                                    return new Version(
                                        Convert.ToInt32(splitResult[0], NumberFormatInfo.InvariantInfo),
                                        Convert.ToInt32(splitResult[1], NumberFormatInfo.InvariantInfo),
                                        Convert.ToInt32(splitResult[2], NumberFormatInfo.InvariantInfo),
                                        buildVersion.Major); 
                                }
                            }
                        }
                    }

                    break;

                case FrameworkVersion.Version40:
                case FrameworkVersion.Version45:
                    // A missing Client Version yields 0.0, whose major is not 4, so the Full key's
                    // Version is returned instead, without a further check.
                    Version version = GetDotNetExactVersion(versionInfo.RegistryKey, versionInfo.VersionKey, out regValue);

                    if (version.Major != 4)
                    {
                        return GetDotNetExactVersion(versionInfo.AuxiliaryKey, versionInfo.VersionKey, out regValue);
                    }
                    else
                    {
                        return version;    
                    }
                    
                default:
                    // 3.0 and 3.5 read their Version string directly.
                    return GetDotNetExactVersion(versionInfo.RegistryKey, versionInfo.VersionKey, out regValue);
            }

            // Reached only when the 1.0, 1.1 or 2.0 fallback paths fail.
            return null;
        }

        /// <summary>
        /// Returns 0.0 when the value is missing or empty. Shorter strings are padded to four
        /// parts, e.g. "3.5.21022" becomes "3.5.21022.0"; the padded text is also handed back
        /// through regValue.
        /// </summary>
        private static Version GetDotNetExactVersion(string key, string value, out string regValue)
        {
            var v = new Version();
            if (GetRegistryValue(RegistryHive.LocalMachine, key, value, RegistryValueKind.String, out regValue)
                && !string.IsNullOrEmpty(regValue))
            {
                
                var valueList = new List<string>(regValue.Split(new char[] {'.'}));
                if (valueList.Count < 4)
                {
                    while (valueList.Count < 4)
                    {
                        valueList.Add("0");
                    }
                    regValue = string.Join(".", valueList.ToArray());
                }

                v = new Version(regValue);
            }

            return v;
        }

        /// <summary>
        /// Opens the local machine hive for reading and returns false when the key is absent, the
        /// value kind differs from kind or the value is null.
        /// </summary>
        private static bool GetRegistryValue<T>(RegistryHive hive, string key, string value, RegistryValueKind kind, out T data)
        {
            // On any false return data stays default(T), 0 for int and null for string, replacing
            // whatever the caller preset.
            data = default(T);

            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(hive, String.Empty))
            {
                if (baseKey == null)
                {
                    return false;
                }

                using (RegistryKey runKey = baseKey.OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if (runKey == null)
                    {
                        return false;
                    }

                    // A missing value name makes GetValueKind throw IOException rather than return
                    // false; the callers that expect this catch IOException.
                    RegistryValueKind valueKind = runKey.GetValueKind(value);
                    if (valueKind != kind)
                    {
                        return false;
                    }

                    object regData = runKey.GetValue(value, null);
                    if (regData == null)
                    {
                        return false;
                    }

                    // ChangeType with the invariant culture turns the boxed registry data into T,
                    // e.g. a DWORD's int for T int.
                    data = (T)Convert.ChangeType(regData, typeof(T), CultureInfo.InvariantCulture);
                }
            }

            return true;
        }

        private static bool CheckDotNetVersion(FrameworkVersion aFrameworkVersion)
        {
            bool versionSatisfied = false;

            // Every version after 1.1 is checked against mscorwks.dll in the 2.0 folder.
            string mscorwksPath = GetMscorwksPath(aFrameworkVersion);
            Version mscorwksVersion = GetExactVersion(aFrameworkVersion);
            if (mscorwksVersion == null || mscorwksVersion.Major == 0)
                return false;
            
            FrameworkVersionInfo versionData = _frameworkVersions[aFrameworkVersion];
            FileVersionInfo fileVersionInfo = null;

            // Recorded before the minimum check, so GetInstalledVersion reports the detected
            // version even when this method returns false.
            versionData.InstalledVersion = mscorwksVersion;

            if (!String.IsNullOrEmpty(mscorwksPath))
            {
                fileVersionInfo = FileVersionInfo.GetVersionInfo(mscorwksPath);
            }

            // Compared component by component; e.g. 3.5.30729.1 >= 3.5.21022.8 because build 30729
            // exceeds 21022.
            versionSatisfied = mscorwksVersion >= versionData.InitialVersion;
            
            // For 1.0 and 1.1 the file's ProductVersion must reach the same minimum; later
            // versions share the 2.0 folder and so only need the 2.0 minimum.
            if (versionSatisfied && fileVersionInfo != null)
            {
                switch (aFrameworkVersion)
                {
                    case FrameworkVersion.Version10:
                    case FrameworkVersion.Version11:
                        versionSatisfied = new Version(fileVersionInfo.ProductVersion) >= versionData.InitialVersion;
                        break;
                    default:
                        versionSatisfied = new Version(fileVersionInfo.ProductVersion) >= _frameworkVersions[FrameworkVersion.Version20].InitialVersion;
                        break;
                }
            }

            return versionSatisfied;
        }

        private static string GetInstallRoot()
        {
            string installRoot = String.Empty;

            // On a failed read installRoot becomes null, not String.Empty, since GetRegistryValue
            // resets its out parameter.
            GetRegistryValue(RegistryHive.LocalMachine, DotNetInstallRootRegKeyName, DotNetInstallRootRegValueName, RegistryValueKind.String, out installRoot);
            
            return installRoot;
        }

        private static string GetMscorwksPath(FrameworkVersion aFrameworkVersion)
        {
            string mscorwksPath = String.Empty;

            switch (aFrameworkVersion)
            {
                case FrameworkVersion.Version10:
                    mscorwksPath = Path.Combine(Path.Combine(GetInstallRoot(), DotNet10VersionString), DotNetMscorwks);
                    break;
                case FrameworkVersion.Version11:
                    mscorwksPath = Path.Combine(Path.Combine(GetInstallRoot(), DotNet11VersionString), DotNetMscorwks);
                    break;
                default:
                    mscorwksPath = Path.Combine(Path.Combine(GetInstallRoot(), DotNet20VersionString), DotNetMscorwks);
                    break;
            }

            return mscorwksPath;
        }

        #endregion private

        #endregion Methods
    }
}
