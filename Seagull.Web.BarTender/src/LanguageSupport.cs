using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Seagull.Web.BarTender
{
    /// <summary>
    /// The languages the portal is translated into: English (the neutral resources) and each culture that has a
    /// satellite resource folder beside the assembly.
    /// </summary>
    public static class LanguageSupport
    {
        public static List<CultureInfo> GetSupportedLanguages()
        {
            var languages = new List<CultureInfo> { CultureInfo.GetCultureInfo("en-US") };
            string binFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string resourceFile = Assembly.GetExecutingAssembly().GetName().Name + ".resources.dll";
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                if (!string.IsNullOrEmpty(culture.Name) && File.Exists(Path.Combine(binFolder, culture.Name, resourceFile)))
                    languages.Add(culture);
            }
            return languages;
        }

        /// <summary>
        /// The supported culture for a browser language ("de-DE;q=0.8"): the same culture, else one of the same
        /// language; null when none is supported.
        /// </summary>
        public static string GetMatchingCulture(string language)
        {
            string name = language.Split(';')[0].Trim();
            List<CultureInfo> supported = GetSupportedLanguages();
            CultureInfo match = supported.FirstOrDefault(c => string.Equals(c.Name, name, System.StringComparison.OrdinalIgnoreCase))
                ?? supported.FirstOrDefault(c => string.Equals(c.TwoLetterISOLanguageName, name.Split('-')[0], System.StringComparison.OrdinalIgnoreCase));
            return match == null ? null : match.Name;
        }

        public static void SetCulture(string culture)
        {
            CultureInfo cultureInfo = CultureInfo.GetCultureInfo(culture);
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }

        /// <summary>The folder name of the help for the current UI language (Content/Help/{language}).</summary>
        public static string GetHelpLanguage()
        {
            return Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "iv" ? "en" : Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
        }
    }

    public static class MobileSupport
    {
        /// <summary>True when the current request comes from a phone's browser.</summary>
        public static bool IsMobilePhone()
        {
            var request = System.Web.HttpContext.Current.Request;
            return request.Browser.IsMobileDevice || (request.UserAgent ?? string.Empty).Contains("Mobi");
        }
    }
}
