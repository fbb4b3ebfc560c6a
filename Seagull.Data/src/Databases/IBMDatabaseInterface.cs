#region Using Directives

using System;
using System.Linq;
using Seagull.Data.Core;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;


using Seagull.Data.ClientBase;
using Seagull.Data.XmlSerialization;

using System.Data.Common;

using IBM.Data.DB2;

using System.Runtime.InteropServices;


#endregion, Using Directives

namespace Seagull.Data.Databases
{
    #region DLL Imports
    /// <summary>
    /// Base class for databases accessed through the IBM Data Server driver
    /// </summary>
    public class IBMDatabaseInterface : SqlDatabaseInterface
    {
        #region Local DLL Imports
        /// <summary>
        /// DLL Imports
        /// </summary>
        /// <param name="dllToLoad"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);
        /// <summary>
        /// With CharSet.Auto this binds to GetModuleHandleW on Windows NT. It returns IntPtr.Zero
        /// when the named module is not loaded in this process.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr GetModuleHandle(String moduleName);
        #endregion Local DLL Imports

        #region Constructors

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="connectionString">see ConnectionString property</param>
        /// <param name="credentials">see Credentials property</param>
        public IBMDatabaseInterface(string connectionString, string credentials)
            : base(connectionString, credentials)
        {

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Create the database command builder for this database.
        /// </summary>
        public override DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter)
        {
            // If the adapter is not a DB2DataAdapter, the "as" cast passes null to the builder.
            return new DB2CommandBuilder(dbDataAdapter as DB2DataAdapter);
        }

        /// <summary>
        /// Create the database adapter for this database.
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public override DbDataAdapter CreateDbDataAdapter(string command)
        {
            // The DB2 types are only touched after the installed check, so a missing driver gives
            // null here rather than an assembly load failure.
            if (IsInstalled == false)
            {
                return null;
            }
            return new DB2DataAdapter(command, this.ConnectionString);
        }

        /// <summary>
        /// Create the database connection for this database.
        /// </summary>
        /// <returns></returns>
        public override DbConnection CreateDbConnection()
        {
            if (IsInstalled == false)
            {
                return null;
            }
            return new DB2Connection(this.ConnectionString);
        }

        /// <summary>
        /// How join multiple tables
        /// </summary>
        public override JoinMethod GetJoinSupport(out Exception exception)
        {
            // CreateDbConnection returns null when the driver is missing, and "using" accepts a
            // null value. The singleton then receives a null connection.
            using (DbConnection connection = CreateDbConnection())
            {
                exception = null;
                return ProviderDataSourceInformationSingleton.GetJoinSupport(DatabaseType, connection, out exception);
            }
        }
        #endregion Public Methods

        #region Properties

        /// <summary>
        /// Should TOP N be used to limit the number of rows fetched from the database?
        /// Access, FoxPro
        /// </summary>
        protected override bool UseTopNToLimitRowsFetched
        {
            // All four row-limit flags are false in this base class. Each subclass turns on only
            // the syntax its own dialect accepts.
            get { return false; }
        } // UseTopNToLimitRowsFetched

        /// <summary>
        /// Should LIMIT n be used to limit the number of rows fetched from the database?
        /// Informix
        /// </summary>
        protected override bool UseLimitNToLimitRowsFetched
        {
            get { return false; }
        } // UseLimitNToLimitRowsFetched

        /// <summary>
        /// Should WHERE ROWNUM be used to limit the number of rows fetched from the database?
        /// Oracle
        /// </summary>
        protected override bool UseWhereRownumToLimitRowsFetched
        {
            get { return false; }
        } // UseWhereRownumToLimitRowsFetched

        /// <summary>
        /// Should FETCH FIRST n ROWS ONLY be used to limit the number of rows fetched from the database?
        /// DB2
        /// </summary>
        protected override bool UseFetchFirstToLimitRowsFetched
        {
            get { return false; }
        } // UseFetchFirstToLimitRowsFetched

        /// <summary>
        /// True if the GetDataSchema can be used to retrieve ProviderDbType and ProviderType.
        /// </summary>
        public override bool BuildCustomSQLColumnDataFromSchemaTable
        {
            get { return false; }
        }

        /// <summary>
        /// Is the IBM Data Server driver installed
        /// </summary>
        public static bool IsIBMDataServerDriverInstalled
        {
            get
            {
                // The result is cached in static fields, so the probe runs only once per process.
                // Installing the driver later is not noticed until the process restarts.
                if (IsIBMDataServerDriverInstalledValid)
                {
                    return IsIBMDataServerDriverInstalledValue;
                }

                // If the assembly is already loaded in the process, the driver counts as installed
                // and the PATH is not searched.
                // kernel32 and the "Path" variable exist only on Windows; elsewhere (Mono) the
                // module counts as not loaded and the search path as empty.
                bool moduleLoaded;
                try { moduleLoaded = GetModuleHandle("IBM.Data.DB2.dll") != IntPtr.Zero; }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) { moduleLoaded = false; }
                if (moduleLoaded)
                    IsIBMDataServerDriverInstalledValue = true;
                else
                {
                    string pathVariable = Environment.GetEnvironmentVariable("Path") ?? string.Empty;
                    string[] pathVariableSplit = pathVariable.Split(new char[] { ';' });
                    // Check for .NET framework directories
                    foreach (string path in pathVariableSplit)
                    {
                        // Empty entries come from ";;" or a trailing ";" in PATH and are skipped.
                        if (!string.IsNullOrEmpty(path))
                        {
                            string filePath;
                            // Create Full Path
                            if (path[path.Length - 1] == '\\')
                            {
                                // For example, "C:\IBM\bin\" becomes
                                // "C:\IBM\bin\netf40\IBM.Data.DB2.dll". The trailing-slash check
                                // avoids a doubled separator.
                                filePath = path + @"netf40\IBM.Data.DB2.dll";
                            }
                            else
                            {
                                filePath = path + @"\netf40\IBM.Data.DB2.dll";
                            }

                            // If the file exists, the driver is installed
                            if (System.IO.File.Exists(filePath))
                            {
                                IsIBMDataServerDriverInstalledValue = true;
                                break;
                            }
                        }
                    }
                }
                // The valid flag is set only after the value is final. Without a lock, two threads
                // may both run the probe, but both write the same result.
                IsIBMDataServerDriverInstalledValid = true;
                return IsIBMDataServerDriverInstalledValue;
            }
        }

        #endregion Properties

        #region Public Properties
        #endregion Public Properties

        #region Private And Protected Properties

        #endregion Private And Protected Properties

        #region Private And Protected Members

        /// <summary>
        /// Log object
        /// </summary>
        static Log _log = new Log();

        /// <summary>
        /// Is the IBM Data Server driver installed?
        /// </summary>
        public override bool IsInstalled
        {
            // The instance property delegates to the process-wide cached static check.
            get { return IsIBMDataServerDriverInstalled; }
        }

        /// <summary>
        /// Has the IBM Data Server driver check been made
        /// </summary>
        private static bool IsIBMDataServerDriverInstalledValid = false;

        /// <summary>
        /// Is the IBM Data Server driver installed
        /// </summary>
        private static bool IsIBMDataServerDriverInstalledValue = false;

        #endregion Private And Protected Members
    }
    #endregion DLL Imports
}
