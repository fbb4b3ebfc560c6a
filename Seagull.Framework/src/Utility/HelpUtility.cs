using System;
using System.Globalization;
using System.IO;

namespace Seagull.Framework.Utility
{
    public static class HelpUtility
    {
        /// <summary>
        /// Returns the help file for the user's UI language. A relative path is taken from the
        /// application folder. For Help\AdminConsole.chm and the UI culture de-DE, the first of
        /// Help\de-DE\AdminConsole.chm and Help\de\AdminConsole.chm that exists is returned, else
        /// Help\AdminConsole.chm itself.
        /// </summary>
        public static string GetLocalizedHelpFilePath(string helpFilePath)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, helpFilePath);
            for (CultureInfo culture = CultureInfo.CurrentUICulture; culture.Name.Length > 0; culture = culture.Parent)
            {
                string localizedPath = Path.Combine(Path.GetDirectoryName(path), culture.Name, Path.GetFileName(path));
                if (File.Exists(localizedPath))
                    return localizedPath;
            }
            return path;
        }
    }
}
