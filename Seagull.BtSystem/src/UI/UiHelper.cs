using System;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Seagull.BtSystem.UI
{
    /// <summary>
    /// The user's interface language, kept in the registry (HKCU Software\Seagull Scientific\System,
    /// value "UICulture"), and the running application's name.
    /// </summary>
    public static class UiHelper
    {
        private const string cnsKey = @"Software\Seagull Scientific\System";
        private const string cnsCultureValue = "UICulture";

        public static string AppName
        {
            get { return Application.ProductName; }
        }

        /// <summary>The stored culture, or null when none is stored.</summary>
        public static CultureInfo CurrentCulture
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(cnsKey))
                {
                    string name = key == null ? null : key.GetValue(cnsCultureValue) as string;
                    return string.IsNullOrEmpty(name) ? null : new CultureInfo(name);
                }
            }
        }

        public static void SetCultureRegistryValue(CultureInfo culture)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(cnsKey))
                key.SetValue(cnsCultureValue, culture.Name);
        }
    }
}
