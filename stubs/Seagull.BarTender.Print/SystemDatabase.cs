// Stand-in for the SDK's System Database and Librarian access (Seagull.BarTender.SystemDatabase,
// Seagull.BarTender.Librarian). The System Database is the one the host's configuration names: the connection
// string "SystemDatabase" of the program's (or web site's) config file. No Librarian vault is installed here.
using System;
using System.Configuration;

namespace Seagull.BarTender.SystemDatabase
{
    public class SystemDatabaseConnection
    {
        public const string ConfigurationName = "SystemDatabase";

        /// <summary>
        /// The connection string of the configured System Database, as "name=SystemDatabase" so that the data layer takes
        /// its provider from the same configuration entry. Throws when no System Database is configured.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                if (ConfigurationManager.ConnectionStrings[ConfigurationName] == null)
                    throw new InvalidOperationException("No System Database is configured.");
                return "name=" + ConfigurationName;
            }
        }
    }
}

namespace Seagull.BarTender.Librarian
{
    public class LibrarianFile
    {
        public void SaveToFile(string path)
        {
            throw new InvalidOperationException("No Librarian is installed.");
        }
    }

    public class Library
    {
        /// <summary>A file of the Librarian vault (lib://...); there is no vault on this machine.</summary>
        public LibrarianFile GetFile(string path)
        {
            throw new InvalidOperationException("No Librarian is installed: " + path);
        }
    }
}
