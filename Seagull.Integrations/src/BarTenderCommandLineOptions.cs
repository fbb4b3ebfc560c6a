/*
 * Holds a command line string with three option groups for documents, printing and database
 * connection; the constructor creates each group, so none of them starts out null.
 */
using Seagull.Framework.Logging;

namespace Seagull.Integrations
{
    public class BarTenderCommandLineOptions
    {
        public BarTenderCommandLineOptions()
        {
            Documents = new CommandLineDocuments();
            Printing = new CommandLinePrinting(); 
            DatabaseConnection = new CommandLineDatabaseConnection();
        }

        /// <summary>
        /// The constructor does not set this, so it stays null until assigned.
        /// </summary>
        public string CommandLine { get; set; }

        public CommandLineDocuments Documents { get; set; }

        public CommandLinePrinting Printing { get; set; }

        public CommandLineDatabaseConnection DatabaseConnection { get; set; }
    }
}
