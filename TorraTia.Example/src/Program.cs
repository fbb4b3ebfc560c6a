using System;
using System.Windows;
using TorraTia;

namespace TorraTia.Example
{
    /// <summary>
    /// Opens the new-connection wizard with the library's own container; when the user finishes it, prints the
    /// database setup XML of the connection built (the folder of shared connections is the first argument, if any).
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var application = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            var options = new DatabaseConfigurationOptions { UseInternalBootStrapper = true, DatabaseConnectionsPath = args.Length > 0 ? args[0] : null };
            string setupXml;
            if (!new DatabaseConfigurationManager().RunWizard(options, out setupXml))
            {
                return 1;
            }
            Console.WriteLine(setupXml);
            return 0;
        }
    }
}
