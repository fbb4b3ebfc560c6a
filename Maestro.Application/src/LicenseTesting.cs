using Microsoft.Win32;
using Seagull.Framework.Utility;
using EventSystem.Configuration;

namespace Maestro.Application
{
    /// <summary>
    /// The edition a tester picks in the licence-testing dialog, with whether the dialog shows at
    /// start. It is only stored: the panes' licence checks do not read it.
    /// </summary>
    public static class LicenseTesting
    {
        public enum LicenseEdition
        {
            defaultLicense,
            basic,
            automationEdition,
            professional,
            enterpriseAutomationEdition
        }

        private const string ValueName = "License Testing";

        /// <summary>
        /// "showAtStart,edition", e.g. "True,professional".
        /// </summary>
        public static string CreateKeyValue(bool showAtStart, LicenseEdition edition)
        {
            return showAtStart.ToString() + "," + edition.ToString();
        }

        public static void SaveLicenseString(string keyValue)
        {
            using (RegistryKey key = RegistryUtility.CreateKey(Storage.Registry.RootName, "UserRoot:Settings"))
                key.SetValue(ValueName, keyValue);
        }

        /// <summary>
        /// Splits the stored string into its two values; false when nothing is stored.
        /// </summary>
        public static bool LoadLicenseString(out string[] licenseValues)
        {
            licenseValues = null;
            using (RegistryKey key = RegistryUtility.OpenKeyReadOnly(Storage.Registry.RootName, "UserRoot:Settings"))
            {
                string value = key == null ? null : key.GetValue(ValueName) as string;
                if (string.IsNullOrEmpty(value))
                    return false;
                licenseValues = value.Split(',');
                return licenseValues.Length == 2;
            }
        }
    }
}
