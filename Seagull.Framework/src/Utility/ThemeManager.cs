/*
 * Stores the user's display theme name in the registry through RegistryUtility and maps it to DX
 * skin and DX WPF theme names. CurrentTheme reads the stored value on every access and falls back
 * to DefaultTheme "Blue"; both mapping properties derive from it.
 */
using System;
using Microsoft.Win32;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Static utility for managing display themes
    /// </summary>
    public static class ThemeManager
    {
        #region Constants

        private static string[] _themes = { "Modern", "Silver", "Blue", "Luna" };

        private const string _registryRoot = @"SOFTWARE\Seagull Scientific";

        public static string DefaultTheme { get { return "Blue"; } }
        public static string[] Themes { get { return _themes; } }

        public static string CurrentTheme
        {
            get
            {
                using (RegistryKey key = RegistryUtility.OpenKey(_registryRoot, "UserRoot:Common", false))
                {
                    if (key != null)
                    {
                        // DefaultTheme is passed as the default value for the Theme entry.
                        return RegistryUtility.GetString(key, "Theme", DefaultTheme);
                    }
                }

                return DefaultTheme;
            }
            set
            {
                // Null or empty values are ignored; any other string is saved as given, without
                // checking it against Themes.
                if (String.IsNullOrEmpty(value))
                {
                    return;
                }

                using (RegistryKey key = RegistryUtility.CreateKey(_registryRoot, "UserRoot:Common"))
                {
                    RegistryUtility.SaveString(key, "Theme", value);
                }
            }
        }

        private static string GetDXSkinName(string theme)
        {
            switch (theme)
            {
                case "Modern":
                    return "Office 2013";
                case "Silver":
                    return "Office 2010 Silver";
                case "Blue":
                    return "Office 2010 Blue";
                case "Luna":
                    return "Blue";
                // Unknown names get the "Blue" skin, the same as "Luna", while the theme "Blue"
                // maps to "Office 2010 Blue".
                default:
                    return "Blue";
            }

        }

        public static string CurrentDXSkinName
        {
            get
            {
                return GetDXSkinName(CurrentTheme);
            }
        }
    
        public static string CurrentDXWpfThemeName
        {
            get
            {
                switch (CurrentTheme)
                {
                    case "Blue":
                        return ("Office2010Blue");
                    case "Modern":
                        return("Office2013");
                    case "Silver":
                        return("Office2010Silver");
                    case "Luna":
                        return("Office2010Blue");
                    // "Blue", "Luna" and any unknown name all give "Office2010Blue", so an unknown
                    // stored theme renders like the default.
                    default:
                        return "Office2010Blue";
                }
            }
        }
        #endregion Constants
    }
}
