using System;
using System.Globalization;

namespace BatchMaker
{
    /// <summary>
    /// The program's start as far as this part holds it: its general preferences. "/Language=culture"
    /// changes the interface language (kept for the next start); the language in use is printed, or,
    /// for a language it does not know, the reason, and the exit code is -1.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            foreach (string arg in args)
            {
                if (!arg.StartsWith("/Language=", StringComparison.OrdinalIgnoreCase))
                    continue;
                try
                {
                    GeneralPreferences.CurrentCulture = new CultureInfo(arg.Substring("/Language=".Length));
                }
                catch (CultureNotFoundException ex)
                {
                    Console.Error.WriteLine(arg + ": " + ex.Message);
                    return -1;
                }
            }
            Console.WriteLine(GeneralPreferences.CurrentCulture.Name);
            return 0;
        }
    }
}
