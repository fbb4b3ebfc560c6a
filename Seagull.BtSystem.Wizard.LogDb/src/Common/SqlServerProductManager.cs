/*
 * Decides whether a SQL Server installer can run on this machine by comparing its version with
 * static tables of known operating systems and SQL Server releases. TestCompatibility reads the
 * installer file's version and records the resulting requirements in ServerRequirements. It then
 * loads the running OS's version and passes both to TestVersionCompatibility. That method finds
 * the matching SQL Server entry and checks its required .NET version and service pack. It then
 * works through a chain of OS checks: exact table matches, required patches, Major bounds taken
 * from the first and last supported OS, and fallbacks for releases newer than any in the table.
 * Table lookups compare only Major, Minor, ServicePack and IsServer, so each entry needs a unique
 * combination of those four to be found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using Seagull.Framework.Utility;

namespace Seagull.BtSystem.Wizard.LogDb.Common
{
    /// <summary>
    /// Keeps track of supported OSes and Prerequisites.
    /// To modify, simply change the appropriate data in the static field initializers.
    /// </summary>
    public static class SqlServerProductManager
    {
        /// <summary>
        /// TestVersionCompatibility finds these entries by version numbers and reads each entry's
        /// VersionID back as an OSVersions value. That ID therefore has to match the entry's key
        /// for the supported-OS lists to recognise it. An entry's Requirements are treated as
        /// WindowsPatch values that must all be installed.
        /// </summary>
        private static readonly Dictionary<OSVersions, IProductVersionInfo> _opSystems = new Dictionary<OSVersions, IProductVersionInfo>()  
        {
            { OSVersions.Vista,         new ProductVersionInfo(0,       6, 0, 0) },

            { OSVersions.VistaSP1,      new ProductVersionInfo(1,       6, 0, 1) },

            { OSVersions.VistaSP2,      new ProductVersionInfo(2,       6, 0, 2) },

            { OSVersions.Server2008,    new ProductVersionInfo(7,       6, 0, 0, true, new List<int> {0 }) },

            { OSVersions.Server2008SP1, new ProductVersionInfo(8,       6, 0, 1, true, new List<int> {0 }) },

            { OSVersions.Server2008SP2, new ProductVersionInfo(9,       6, 0, 2, true, new List<int> {0 }) },

            { OSVersions.Server2008R2,  new ProductVersionInfo(10,      6, 1, 0, true) },

            { OSVersions.Server2008R2SP1, new ProductVersionInfo(11,    6, 1, 1, true) },

            { OSVersions.Windows7,      new ProductVersionInfo(3,       6, 1, 0) },

            { OSVersions.Windows7SP1,   new ProductVersionInfo(4,       6, 1, 1) },

            { OSVersions.Windows8,      new ProductVersionInfo(5,       6, 2, 0) },

            { OSVersions.Windows10,     new ProductVersionInfo(6,       10, 0, 0) },

            { OSVersions.Server2012,    new ProductVersionInfo(12,      6, 2, 0, true) }
        };

        private static readonly Dictionary<DotNetVersions, IProductVersionInfo> _dotNetVersions = new Dictionary<DotNetVersions, IProductVersionInfo>()
        {
            {DotNetVersions.Net10,      new ProductVersionInfo(0,       1, 0, 0) },

            {DotNetVersions.Net11,      new ProductVersionInfo(0,       1, 2, 0) },

            {DotNetVersions.Net20,      new ProductVersionInfo(2,       2, 0, 0) },  

            {DotNetVersions.Net20SP1,   new ProductVersionInfo(3,       2, 0, 1) }, 

            {DotNetVersions.Net20SP2,   new ProductVersionInfo(4,       2, 0, 2) }, 

            {DotNetVersions.Net30,      new ProductVersionInfo(5,       3, 0, 0) }, 

            {DotNetVersions.Net30SP1,   new ProductVersionInfo(6,       3, 0, 1) }, 

            {DotNetVersions.Net30SP2,   new ProductVersionInfo(7,       3, 0, 2) }, 

            {DotNetVersions.Net35,      new ProductVersionInfo(8,       3, 5, 0) }, 

            {DotNetVersions.Net35SP1,   new ProductVersionInfo(9,       3, 5, 1) }, 

            {DotNetVersions.Net35SP2,   new ProductVersionInfo(10,      3, 5, 2) }, 

            {DotNetVersions.Net40,      new ProductVersionInfo(11,      4, 0, 0) }, 

            {DotNetVersions.Net45,      new ProductVersionInfo(12,      4, 5, 0) }
        };

        /// <summary>
        /// Matched against the installer's version through GetProduct. Each SupportedOses list is
        /// read as ordered: its first entry sets the lowest accepted Major and its last entry the
        /// highest. New OSes therefore belong in Major order, and a list must not be empty.
        /// </summary>
        private static readonly Dictionary<SqlServerVersions, IProductVersionInfo> _sqlServers = new Dictionary<SqlServerVersions, IProductVersionInfo>()
        {
            {SqlServerVersions.SqlServer2005,       new SqlServerRequirements(SqlServerVersions.SqlServer2005, 
                                                                                9, 0, 0, 
                                                                                DotNetVersions.Net20, 
                                                                                new List<OSVersions>() 
                                                                                {
                                                                                    OSVersions.VistaSP2 
                                                                                })},

            {SqlServerVersions.SqlServer2008,       new SqlServerRequirements(SqlServerVersions.SqlServer2008, 
                                                                                10, 0, 0,
                                                                                DotNetVersions.Net20SP2,
                                                                                new List<OSVersions>() {
                                                                                    OSVersions.Vista,
                                                                                    OSVersions.Server2008,
                                                                                    OSVersions.Server2008R2,
                                                                                    OSVersions.Windows7,
                                                                                    OSVersions.Windows8,
                                                                                    OSVersions.Server2012
                                                                                })},

            {SqlServerVersions.SqlServer2008R2,     new SqlServerRequirements(SqlServerVersions.SqlServer2008R2, 
                                                                                10, 50, 0, 
                                                                                DotNetVersions.Net35SP1, 
                                                                                new List<OSVersions>() {
                                                                                    OSVersions.VistaSP2,
                                                                                    OSVersions.Server2008SP2,
                                                                                    OSVersions.Server2008R2,
                                                                                    OSVersions.Windows7,
                                                                                    OSVersions.Windows8,
                                                                                    OSVersions.Server2012
                                                                                })},

            {SqlServerVersions.SqlServer2008R2SP2,     new SqlServerRequirements(SqlServerVersions.SqlServer2008R2SP2, 
                                                                                10, 52, 0, 
                                                                                DotNetVersions.Net35SP1, 
                                                                                new List<OSVersions>() {
                                                                                    OSVersions.VistaSP2,
                                                                                    OSVersions.Server2008SP2,
                                                                                    OSVersions.Server2008R2,
                                                                                    OSVersions.Windows7,
                                                                                    OSVersions.Windows8,
                                                                                    OSVersions.Server2012
                                                                                })},

            {SqlServerVersions.SqlServer2012,     new SqlServerRequirements(SqlServerVersions.SqlServer2012, 
                                                                                11, 0, 0, 
                                                                                DotNetVersions.Net35SP1, 
                                                                                new List<OSVersions>() {
                                                                                    OSVersions.VistaSP2,
                                                                                    OSVersions.Server2008SP2,
                                                                                    OSVersions.Server2008R2SP1,
                                                                                    OSVersions.Windows7SP1,
                                                                                    OSVersions.Windows8,
                                                                                    OSVersions.Server2012
                                                                                })},

            {SqlServerVersions.SqlServer2012SP1,    new SqlServerRequirements(SqlServerVersions.SqlServer2012SP1,
                                                                                11, 0, 1, 
                                                                                DotNetVersions.Net35SP1, 
                                                                                new List<OSVersions>() {
                                                                                    OSVersions.VistaSP2,
                                                                                    OSVersions.Server2008SP2,
                                                                                    OSVersions.Server2008R2SP1,
                                                                                    OSVersions.Windows7SP1,
                                                                                    OSVersions.Windows8,
                                                                                    OSVersions.Server2012
                                                                                })},

            {SqlServerVersions.SqlServer2014,       new SqlServerRequirements(SqlServerVersions.SqlServer2014, 
                                                                                12, 0, 0, 
                                                                                DotNetVersions.Net35SP1,
                                                                                new List<OSVersions>() {
                                                                                    OSVersions.Server2008SP2,
                                                                                    OSVersions.Server2008R2SP1,
                                                                                    OSVersions.Windows7SP1,
                                                                                    OSVersions.Windows8,
                                                                                    OSVersions.Server2012
                                                                                })},
        };
        /// <summary>
        /// Set only by TestCompatibility, from the installer it last examined. It keeps that value
        /// until the next call and is null before the first one.
        /// </summary>
        public static SqlServerRequirements ServerRequirements { get; private set; }

        public static CompatibilityResult TestCompatibility(string SQLServerInstallerPath)
        {
            // A null or empty path and a path to a missing file both give SQLServerNotFound. That
            // is the same result as an installer whose version is not in _sqlServers.
            if (string.IsNullOrEmpty(SQLServerInstallerPath))
            {
                return CompatibilityResult.SQLServerNotFound;
            }

            FileInfo f = new FileInfo(SQLServerInstallerPath);
            if (!f.Exists)
            {
                return CompatibilityResult.SQLServerNotFound;
            }

            FileVersionInfo ver = FileVersionInfo.GetVersionInfo(SQLServerInstallerPath);
            // Only the product major part, minor part and product name of the file's version
            // resource reach the lookup; build and revision numbers play no part.
            ServerRequirements = new SqlServerRequirements(ver.ProductMajorPart, ver.ProductMinorPart, ver.ProductName);
            ProductVersionInfo os = ProductVersionInfo.LoadOsInfo();

            return TestVersionCompatibility(ServerRequirements, os);
        }

        /// <summary>
        /// Returns at the first check that decides, so the order of the checks below sets which
        /// rule wins. For example, an OS past the Server2012 Major passes before its table entry or
        /// patches are looked at.
        /// </summary>
        public static CompatibilityResult TestVersionCompatibility(SqlServerRequirements sqlServer, ProductVersionInfo operatingSystem)
        {
            SqlServerRequirements reqs = GetProduct(_sqlServers, sqlServer) as SqlServerRequirements;
            if (reqs == null)
            {
                return CompatibilityResult.SQLServerNotFound;
            }

            // Service-pack variants collapse to their base framework version here, so the service
            // pack is checked separately below. A missing framework is reported as OSInsufficient
            // rather than as a distinct result.
            Framework.Utility.FrameworkVersion version = GetFrameworkVersion(reqs.RequiredDotNetVersion);
            bool isInstalled = FrameworkVersionFinder.IsVersionInstalled(version);

            if (!isInstalled)
            {
                return CompatibilityResult.OSInsufficient;
            }

            // A required service pack of zero skips the query, so any installed service pack level
            // is accepted.
            if (reqs.RequiredDotNetServicePack > 0)
            {
                int servicePack = FrameworkVersionFinder.GetServicePackLevel(version);
                if (servicePack < reqs.RequiredDotNetServicePack)
                {
                    return CompatibilityResult.OSInsufficient;
                }
            }

            //Start by doing a simple way to filter out all future versions of Operating Systems compatible with more advanced servers than we are used to checking
            if (operatingSystem.Major > _opSystems[OSVersions.Server2012].Major)
            {
                return CompatibilityResult.OSSufficient;
            }

            //First, inspect whether we have the exact OS in our list of supported OSes or if we are referring to a more modern OS than those with designated requirements.
            ProductVersionInfo os = GetProduct(_opSystems, operatingSystem) as ProductVersionInfo;
            if (os != null)
            {
                // A listed OS whose HasRequirements is false passes at once. For example, a
                // machine matching the VistaSP2 entry passes for SqlServer2012, whose list
                // contains VistaSP2.
                if (reqs.SupportedOses.Contains((OSVersions)os.VersionID) && !os.HasRequirements)
                {
                    return CompatibilityResult.OSSufficient;
                }
                else if (os.Major < _opSystems[reqs.SupportedOses[0]].Major)
                {
                    return CompatibilityResult.OSInsufficient;
                }
                else if (os.HasRequirements)
                {
                    // Every listed patch must be installed, and the first missing one fails the
                    // check. A patched OS that passes but is not in the release's list falls
                    // through to the Major comparison.
                    foreach (int req in os.Requirements)
                    {
                        // Each requirement integer is cast to WindowsPatch, and that enum's name
                        // is what WindowsPatchFinder.IsKBInstalled receives.
                        WindowsPatch reqPatch = (WindowsPatch)req;
                        if (!WindowsPatchFinder.IsKBInstalled(reqPatch.ToString()))
                        {
                            return CompatibilityResult.OSInsufficient;
                        }
                    }

                    if (reqs.SupportedOses.Contains((OSVersions)os.VersionID))
                    {
                        return CompatibilityResult.OSSufficient;
                    }
                }

                // Reached by a known OS that neither passed nor failed above. It passes only if
                // its Major is above that of the list's last entry; otherwise the fallback scan
                // below decides.
                if (os.Major > _opSystems[reqs.SupportedOses[reqs.SupportedOses.Count - 1]].Major)
                {
                    return CompatibilityResult.OSSufficient;
                }
            }

            //A couple safety checks to ensure that the OS is in our list of Supported OSes that we simply aren't familiar with.
            List<ProductVersionInfo> versions = GetProductsForVersion(_opSystems, operatingSystem.Major, operatingSystem.IsServer);
            if (versions.Count == 0)
            {
                return CompatibilityResult.OSInsufficient;
            }
            else
            {
                // Starts at 0, so when every known Minor for this Major is 0, an OS with Minor 1
                // or higher passes below.
                int largestMinorVersion = 0;
                foreach (IProductVersionInfo version2 in versions)
                {
                    if (operatingSystem.Minor == version2.Minor)
                    {
                        // A higher service pack on the same Minor counts as newer than a known
                        // release, so it passes when that release is supported. An equal service
                        // pack does not.
                        if (operatingSystem.ServicePack > version2.ServicePack && reqs.SupportedOses.Contains((OSVersions)((ProductVersionInfo)version2).VersionID))
                        {
                            return CompatibilityResult.OSSufficient;
                        }
                    }

                    largestMinorVersion = System.Math.Max(largestMinorVersion, version2.Minor);
                }

                //This is a safety check in case we aren't familiar with the OperatingSystem in general.
                if (operatingSystem.Minor > largestMinorVersion)
                {
                    return CompatibilityResult.OSSufficient;
                }
            }

            return CompatibilityResult.OSInsufficient;
        }

        /// <summary>
        /// Linear scan that returns the first entry whose Major, Minor, ServicePack and IsServer
        /// all equal toFind's, or null if none do. VersionID and requirements are not compared, and
        /// of two equal entries the one enumerated first wins.
        /// </summary>
        private static IProductVersionInfo GetProduct<TKey>(IDictionary<TKey, IProductVersionInfo> dictionary, IProductVersionInfo toFind)
        {
            foreach (KeyValuePair<TKey, IProductVersionInfo> pair in dictionary)
            {
                if (pair.Value.Major == toFind.Major && pair.Value.Minor == toFind.Minor && pair.Value.ServicePack == toFind.ServicePack && pair.Value.IsServer == toFind.IsServer)
                {
                    return pair.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every entry with the given Major and server flag, whatever its Minor or service
        /// pack. It returns an empty list, never null, when nothing matches.
        /// </summary>
        private static List<ProductVersionInfo> GetProductsForVersion<TKey>(IDictionary<TKey, IProductVersionInfo> dictionary, int majorVersion, bool isServer)
        {
            List<ProductVersionInfo> versions = new List<ProductVersionInfo>();
            foreach (KeyValuePair<TKey, IProductVersionInfo> pair in dictionary)
            {
                if (pair.Value.Major == majorVersion && pair.Value.IsServer == isServer)
                {
                    versions.Add(pair.Value as ProductVersionInfo);
                }

            }

            return versions;
        }

        /// <summary>
        /// Maps each DotNetVersions value to the framework version whose install is checked,
        /// dropping the service pack part: Net20, Net20SP1 and Net20SP2 all give Ver_2_0. Values
        /// not listed give None.
        /// </summary>
        private static Seagull.Framework.Utility.FrameworkVersion GetFrameworkVersion(DotNetVersions dotNetVersion)
        {
            switch (dotNetVersion)
            {
                case DotNetVersions.Net10:
                    return Framework.Utility.FrameworkVersion.Ver_1_0;
                case DotNetVersions.Net11:
                    return Framework.Utility.FrameworkVersion.Ver_1_1;
                case DotNetVersions.Net20:
                case DotNetVersions.Net20SP1:
                case DotNetVersions.Net20SP2:
                    return Framework.Utility.FrameworkVersion.Ver_2_0;
                case DotNetVersions.Net30:
                case DotNetVersions.Net30SP1:
                case DotNetVersions.Net30SP2:
                    return Framework.Utility.FrameworkVersion.Ver_3_0;
                case DotNetVersions.Net35:
                case DotNetVersions.Net35SP1:
                case DotNetVersions.Net35SP2:
                    return Framework.Utility.FrameworkVersion.Ver_3_5;
                case DotNetVersions.Net40:
                    return Framework.Utility.FrameworkVersion.Ver_4_0;
                case DotNetVersions.Net45:
                    return Framework.Utility.FrameworkVersion.Ver_4_5;
                default:
                    return Framework.Utility.FrameworkVersion.None;
            }
        }
    }
}
