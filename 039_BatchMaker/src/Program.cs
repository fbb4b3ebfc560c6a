using System;
using System.Globalization;

namespace BatchMaker
{
    /// <summary>
    /// The program's start as far as this part holds it: its general preferences. "/Language=culture"
    /// changes the interface language (kept for the next start); the language in use is printed.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            foreach (string arg in args)
            {
                if (arg.StartsWith("/Language=", StringComparison.OrdinalIgnoreCase))
                    GeneralPreferences.CurrentCulture = new CultureInfo(arg.Substring("/Language=".Length));
            }
            Console.WriteLine(GeneralPreferences.CurrentCulture.Name);
            return 0;
        }
    }
}
