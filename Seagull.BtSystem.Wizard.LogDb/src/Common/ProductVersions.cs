using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Seagull.BtSystem.Wizard.LogDb.Common
{
    /// <summary>Operating systems; each value is its VersionID in SqlServerProductManager's table.</summary>
    public enum OSVersions
    {
        Vista = 0,
        VistaSP1 = 1,
        VistaSP2 = 2,
        Windows7 = 3,
        Windows7SP1 = 4,
        Windows8 = 5,
        Windows10 = 6,
        Server2008 = 7,
        Server2008SP1 = 8,
        Server2008SP2 = 9,
        Server2008R2 = 10,
        Server2008R2SP1 = 11,
        Server2012 = 12
    }

    public enum DotNetVersions
    {
        Net10, Net11, Net20, Net20SP1, Net20SP2, Net30, Net30SP1, Net30SP2, Net35, Net35SP1, Net35SP2, Net40, Net45
    }

    public enum SqlServerVersions
    {
        SqlServer2005, SqlServer2008, SqlServer2008R2, SqlServer2008R2SP2, SqlServer2012, SqlServer2012SP1, SqlServer2014
    }

    public enum CompatibilityResult
    {
        SQLServerNotFound,
        OSInsufficient,
        OSSufficient
    }

    /// <summary>Windows updates an OS must have; the name is the update's KB identifier.</summary>
    public enum WindowsPatch
    {
        KB956250 = 0
    }

    public interface IProductVersionInfo
    {
        int VersionID { get; }
        int Major { get; }
        int Minor { get; }
        int ServicePack { get; }
        bool IsServer { get; }
    }

    /// <summary>A product version: major, minor and service pack, whether a server edition, and the patches it needs.</summary>
    public class ProductVersionInfo : IProductVersionInfo
    {
        public ProductVersionInfo(int versionID, int major, int minor, int servicePack)
            : this(versionID, major, minor, servicePack, false, null)
        {
        }

        public ProductVersionInfo(int versionID, int major, int minor, int servicePack, bool isServer)
            : this(versionID, major, minor, servicePack, isServer, null)
        {
        }

        public ProductVersionInfo(int versionID, int major, int minor, int servicePack, bool isServer, List<int> requirements)
        {
            VersionID = versionID;
            Major = major;
            Minor = minor;
            ServicePack = servicePack;
            IsServer = isServer;
            Requirements = requirements ?? new List<int>();
        }

        public int VersionID { get; private set; }
        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int ServicePack { get; private set; }
        public bool IsServer { get; private set; }
        public List<int> Requirements { get; private set; }
        public bool HasRequirements { get { return Requirements.Count > 0; } }

        /// <summary>
        /// The running OS. Its service pack comes from the service pack text ("Service Pack 2");
        /// a server edition is told by the product type Windows keeps, which other systems lack.
        /// </summary>
        public static ProductVersionInfo LoadOsInfo()
        {
            OperatingSystem os = Environment.OSVersion;
            Match sp = Regex.Match(os.ServicePack ?? string.Empty, @"\d+");
            bool isServer = false;
            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\ProductOptions"))
                {
                    string productType = key == null ? null : key.GetValue("ProductType") as string;
                    isServer = productType != null && !productType.Equals("WinNT", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception)
            {
            }
            return new ProductVersionInfo(-1, os.Version.Major, os.Version.Minor, sp.Success ? int.Parse(sp.Value) : 0, isServer);
        }
    }

    /// <summary>What a SQL Server version needs: a .NET version (with its service pack) and one of its operating systems.</summary>
    public class SqlServerRequirements : IProductVersionInfo
    {
        public SqlServerRequirements(SqlServerVersions version, int major, int minor, int servicePack, DotNetVersions requiredDotNet, List<OSVersions> supportedOses)
        {
            VersionID = (int)version;
            Major = major;
            Minor = minor;
            ServicePack = servicePack;
            RequiredDotNetVersion = requiredDotNet;
            Match sp = Regex.Match(requiredDotNet.ToString(), @"SP(\d+)$");
            RequiredDotNetServicePack = sp.Success ? int.Parse(sp.Groups[1].Value) : 0;
            SupportedOses = supportedOses;
        }

        /// <summary>An installer's version: its service pack is read from its product name ("... SP1").</summary>
        public SqlServerRequirements(int major, int minor, string productName)
        {
            VersionID = -1;
            Major = major;
            Minor = minor;
            Match sp = Regex.Match(productName ?? string.Empty, @"\b(?:SP|Service Pack\s*)(\d+)", RegexOptions.IgnoreCase);
            ServicePack = sp.Success ? int.Parse(sp.Groups[1].Value) : 0;
            SupportedOses = new List<OSVersions>();
        }

        public int VersionID { get; private set; }
        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int ServicePack { get; private set; }
        public bool IsServer { get { return false; } }
        public DotNetVersions RequiredDotNetVersion { get; private set; }
        public int RequiredDotNetServicePack { get; private set; }
        public List<OSVersions> SupportedOses { get; private set; }
    }

    /// <summary>
    /// Whether a Windows update is installed, from the update list Windows keeps under
    /// Component Based Servicing; where there is none, no update is found.
    /// </summary>
    public static class WindowsPatchFinder
    {
        public static bool IsKBInstalled(string kb)
        {
            try
            {
                using (var packages = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages"))
                {
                    if (packages == null)
                        return false;
                    foreach (string name in packages.GetSubKeyNames())
                        if (name.IndexOf(kb, StringComparison.OrdinalIgnoreCase) >= 0)
                            return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
