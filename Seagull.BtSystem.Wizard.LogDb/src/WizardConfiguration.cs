/*
 * Holds the database wizard's settings as one shared instance, reached through Instance, together
 * with static defaults and paths worked out once from the entry assembly's location. Initialize
 * resets the per-run choices. Two name helpers keep an existing server and a newly installed
 * server apart, and InstallNewSqlInstance picks which one the Final* properties report.
 * GetConnectionString builds its connection text from those Final* values. The Bss* members
 * describe a second data source. They are filled by ParseBssConnectionString, and
 * GetActiveMaintenance uses them to choose a maintenance set. The SQL Server MRU list is read from
 * and written to the registry by LoadSQLServerMRUs and SaveSQLServerMRUs.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.Win32;

using Seagull.BtSystem.Network;
using Seagull.BtSystem.DataAccess.SqlClient;
using Seagull.BtSystem.UI;
using Seagull.BtSystem.Support;
using Seagull.BtSystem.BtStringResources;

using Seagull.Framework.Utility;

namespace Seagull.BtSystem.Wizard.LogDb
{
    /// <summary>
    /// The WizardConfiguration encapsulates configurable and default
    /// values used within the DatabaseWizard, particularly the user's selections
    /// of data service to use and how to use it.
    /// </summary>
    /// 
    internal sealed class WizardConfiguration
    {
        #region static readonly values

        internal static readonly string INITIAL_CATALOG = "initial catalog";
        internal static readonly string DATA_SOURCE = "data source";
        internal static readonly string USERID = "user id";
        internal static readonly string INTEGRATED_SECURITY = "integrated security";
        internal static readonly string SSPI = "SSPI";
        internal static readonly string PASSWORD = "password";

        internal static readonly string WINDOWS_AUTHENTICATION = "Windows";
        internal static readonly string SQL_AUTHENTICATION = "SQL";
        internal static readonly string INSTALL_SQL_EXPRESS = "InstallSQLExpress";
        internal static readonly string LOCALHOST = "localhost";

        internal static readonly string SQLEXPRESS_EXE = "SQLEXPR32_x86_ENU.exe";
        internal static readonly string SQLEXPRESS_EXE64 = "SQLEXPR_x64_ENU.exe";

        static private readonly string m_windowsUser = Environment.UserDomainName + System.IO.Path.DirectorySeparatorChar + Environment.UserName;
        /// <summary>
        /// Returns the current Windows user
        /// </summary>
        static internal string WindowsUser
        {
            get { return WizardConfiguration.m_windowsUser; }
        }

        /// <summary>
        /// Returns the default AS SQL Instance Name
        /// </summary>
        static private readonly string m_defaultInstanceName = BtStrings.IDS_BARTENDER;
        static internal string DefaultInstanceName
        {
            get { return WizardConfiguration.m_defaultInstanceName; }
        }

        /// <summary>
        /// Returns the default database name
        /// </summary>
        static private readonly string m_defaultDBName = BtStrings.IDS_SYSTEM_DATABASE_DB_NAME;
        static internal string DefaultDBName
        {
            get { return WizardConfiguration.m_defaultDBName; }
        }
        /// <summary>
        /// Returns the default AS SQL Server Name
        /// </summary>
        static private readonly string m_defaultServerName = Environment.MachineName;
        static internal string DefaultServerName
        {
            get { return WizardConfiguration.m_defaultServerName; }
        }
        /// <summary>
        /// Returns the program filepath of the main BarTender assembly
        /// </summary>
        static private readonly string m_programPath = string.Empty;
        static internal string ProgramPath
        {
            get { return WizardConfiguration.m_programPath; }
        }

        /// <summary>
        /// Returns the program file path to the database directory where other
        /// install utilities, such as the SQL Express installer is located
        /// </summary>
        static private readonly string m_databasePath = string.Empty;
        static internal string DatabasePath
        {
            get { return WizardConfiguration.m_databasePath; }
        }

        /// <summary>
        /// Returns the full path of the SQL DB creation file
        /// </summary>
        static private readonly string m_createDBSqlFile = string.Empty;
        static internal string CreateDBSqlFile
        {
            get { return WizardConfiguration.m_createDBSqlFile; }
        }

        /// <summary>
        /// Returns the full path of the SQL DB upgrade file
        /// </summary>
        static private readonly string m_upgradeDBSqlFile = string.Empty;
        static internal string UpgradeDBSqlFile
        {
            get { return WizardConfiguration.m_upgradeDBSqlFile; }
        }

        /// <summary>
        /// Returns the default AS backup path
        /// </summary>
        static private readonly string m_defaultLogPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Seagull\\System\\";
        static internal string DefaultLogPath
        {
            get { return WizardConfiguration.m_defaultLogPath; }
        }

        /// <summary>
        /// The Data Source name for the MSDE or SQL Server instance can be separated
        /// by trailing slashes (Machine\Instance)
        /// This array of chars is used with a Trim to separate that trailing trash
        /// </summary>
        static private readonly char[] m_dataSourceTrimChars = { System.IO.Path.DirectorySeparatorChar, ' ' };
        static internal char[] DataSourceTrimChars
        {
            get { return WizardConfiguration.m_dataSourceTrimChars;   }
        }

        /// <summary>
        /// Declared above m_Instance, so it is already set when the instance field initializers
        /// assign it to m_bssHost. Static fields are initialized in the order they appear in the
        /// text.
        /// </summary>
        static private readonly Peer m_defaultPeer = new Peer( Support.Utils.LocalMachineName );
        static internal Peer DefaultPeer
        {
            get { return m_defaultPeer; }
        }

        /// <summary>
        /// Read by the static constructor to find the program directory, so the Location used there
        /// is that of the process's entry assembly, not of this library.
        /// </summary>
        static private readonly Assembly m_programAssembly = Assembly.GetEntryAssembly();
        static internal Assembly ProgramAssembly
        {
            get { return m_programAssembly; }
        }

        /// <summary>
        /// Major version numbers are compared against SqlInstallerVersionMajor.
        /// SQLServer2008R2VersionMinor is the minor number that, with major 10, marks the R2
        /// release.
        /// </summary>
        static public readonly int SQLServer2005Version = 9;
        static public readonly int SQLServer2008Version = 10;
        static public readonly int SQLServer2008R2VersionMinor = 50;
        static public readonly int SQLServer2012Version = 11;
        static public readonly int SQLServer2014Version = 12;

        #endregion

        /// <summary>
        /// Registry base path shared by the MRU load and save methods. MRUKeyPath below is passed
        /// to the registry helper together with this base path.
        /// </summary>
        static public readonly string RegistryPath = @"Software\Seagull Scientific\System\DbWizard";

        static private readonly string MRUKeyPath = @"UserRoot:MRU";
        static private readonly string SQLServerKey = "SQL Server Name";

        /// <summary>
        /// Created during static field initialization, which runs before the static constructor
        /// body. So the instance constructor and the instance field initializers must only use
        /// statics declared above this line, not the paths set in the static constructor.
        /// </summary>
        private static WizardConfiguration m_Instance = new WizardConfiguration();

        private Logger m_Logger;

        //*******************************************************
        // Static constructor - Resolves the program and database
        // paths from the entry assembly.
        //*******************************************************
        static WizardConfiguration()
        {
            // Readonly statics may be assigned here because this is the static constructor. These
            // values replace the empty-string initializers, so ProgramPath, DatabasePath and the
            // SQL file paths are only complete after it runs.
            m_programPath = System.IO.Path.GetDirectoryName( ProgramAssembly.Location );
            // DatabasePath ends with a separator, so file names are simply appended. For program
            // directory dir this gives dir\Database\, and the create file becomes
            // dir\Database\CreateDB.sql.
            m_databasePath = m_programPath + System.IO.Path.DirectorySeparatorChar + "Database" + System.IO.Path.DirectorySeparatorChar;
            m_createDBSqlFile = m_databasePath + "CreateDB.sql";
            m_upgradeDBSqlFile = m_databasePath + "UpgradeDB.sql";
        }

        //*******************************************************
        // Constructor - Creates a new instance of the
        // WizardConfiguration class.
        //*******************************************************
        private WizardConfiguration()
        {
            // Only the logger and an empty MRU list are set here. All wizard choices are left at
            // their defaults until Initialize runs.
            m_Logger = Logger.Instance;

            // SQL MRU
            SQLServerMRUList = new List<ServerSelectionInfo>();
        }

        //*******************************************************
        // Initialize - Initializes the object
        //*******************************************************
        internal void Initialize()
        {
            // Resets only the per-run choices and flags. The Bss* settings, UICulture, the MRU
            // list, the installer version numbers, Facets and the upgrade flags keep whatever
            // values they had before.
            SilentMode = false;
            UpgradeOnlyMode = false;
            PassiveMode = false;

            SetupAttempted = false;
            SetupSuccess = false;

            DoBackup = true;

            m_initializationErrMsg = null;
            m_initializationErrors = null;

            InstallNewSqlInstance = true;
            SqlInstallerPath = string.Empty;
            SqlInstallerExists = false;

            AllowRemoteSqlConnections = true;

            // New helpers replace the old ones, so any server or instance names set earlier
            // through the Existing* or New* properties are dropped and both start from the machine
            // name and the default instance name.
            m_DataSourceNameHelper = new SqlDSNameHelper( DefaultServerName, DefaultInstanceName );
            m_newDataSourceNameHelper = new SqlDSNameHelper(DefaultServerName, DefaultInstanceName);

            SqlInstallAttempted = false;
            SqlInstallSuccess = false;
            SqlInstanceUpgrade = false;
            SqlInstanceInstalled = false;

            CreateNewDatabase = false;
            // All three database names start out the same, so FinalDatabaseName returns the
            // default name whichever mode flag is set.
            ExistingDatabaseName = DefaultDBName;
            NewDatabaseName = DefaultDBName;
            SchemaDatabaseName = DefaultDBName;
            DatabaseExists = false;
            DatabaseServerLoginError = false;
            SqlAuthenticationType = ESqlAuthenticationType.Windows;
            UserName = string.Empty;
            Password = string.Empty;
            DatabaseServerConnected = false;
            CreateSchemaOnly = false;
        }

        /// <summary>
        /// Tries three locations in order and stops at the first file that exists: the caller's
        /// path when one is given, then the 32-bit installer name and then the 64-bit name, both in
        /// DatabasePath. If sPath is empty it relies on SqlInstallerExists already being false, as
        /// Initialize leaves it; otherwise the earlier path is kept.
        /// </summary>
        internal void InitializeSqlServerInstallerPath( string sPath )
        {
            // Check if an alternate path to the SQL Express Installer has been provided
            if ( !string.IsNullOrEmpty(sPath) )
            {
                SqlInstallerPath   = sPath;
                SqlInstallerExists = System.IO.File.Exists( SqlInstallerPath );
            }

            // Default to Program Database directory - Base
            if ( !SqlInstallerExists )
            {
                // Only reached when no caller path was given or that file was missing.
                // SqlInstallerPath is overwritten even when this candidate does not exist either.
                SqlInstallerPath = DatabasePath + SQLEXPRESS_EXE;
                SqlInstallerExists = System.IO.File.Exists( SqlInstallerPath );
            }

            // Default to Program Database directory - x64
            if ( !SqlInstallerExists )
            {
                SqlInstallerPath = DatabasePath + SQLEXPRESS_EXE64;
                SqlInstallerExists = System.IO.File.Exists( SqlInstallerPath );
            }

            // Runs after the search, so the version numbers match whichever candidate was found.
            // If none was found the numbers are left unchanged.
            UpdateInstallerMajorAndMinorVersionNumbers();
        }

        internal void UpdateInstallerMajorAndMinorVersionNumbers()
        {
            // With no installer the numbers keep their earlier values, 0 by default. With 0, every
            // IsSQLServer*OrGreater property reports false.
            if ( !SqlInstallerExists )
            {
                return;
            }

            try
            {
                // Takes the product version from the file's version resource. Any failure is
                // swallowed, and the previous major and minor values stay in place.
                FileVersionInfo fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(SqlInstallerPath);
                SqlInstallerVersionMajor = fileVersion.ProductMajorPart;
                SqlInstallerVersionMinor = fileVersion.ProductMinorPart;
            }
            catch { } 
        }

        //*******************************************************
        // Instance - Returns the singleton WizardConfiguration object
        //*******************************************************
        static internal WizardConfiguration Instance
        { 
            // Every caller shares this one object, so values set in one wizard step are seen by
            // every later step.
            get { return m_Instance; }
        }

        private CultureInfo m_UICulture;
        internal CultureInfo UICulture 
        {
            get { return m_UICulture; }
            set { m_UICulture = value; }
        }

        private bool m_bSilentMode;
        internal bool SilentMode 
        { 
            get { return m_bSilentMode; }
            set { m_bSilentMode = value; }
        }

        internal bool ForcedInteractiveMode { get; set; }

        private bool m_UpgradeOnlyMode;
        internal bool UpgradeOnlyMode 
        {
            get { return m_UpgradeOnlyMode; }
            set { m_UpgradeOnlyMode = value; }
        }

        private bool m_PassiveMode;
        internal bool PassiveMode 
        { 
            get { return m_PassiveMode; }
            set { m_PassiveMode = value; }
        }

        // flag indicating whether setup was attempted
        private bool m_bSetupAttempted;
        internal bool SetupAttempted 
        { 
            get { return m_bSetupAttempted; }
            set { m_bSetupAttempted = value; }
        }
        
        // flag indicating if anything should be rolled back
        private bool m_SetupSuccess;
        internal bool SetupSuccess 
        { 
            get { return m_SetupSuccess; }
            set { m_SetupSuccess = value; }
        }

        /// <summary>
        /// Null means no initialization error was recorded. Initialize clears this and
        /// InitializationErrors together.
        /// </summary>
        private System.Nullable<SeagullMessage.MsgNum> m_initializationErrMsg = null;
        internal System.Nullable<SeagullMessage.MsgNum> InitializationErrorMsg 
        { 
            get { return m_initializationErrMsg; }
            set { m_initializationErrMsg = value; }
        }
        
        private String[] m_initializationErrors;
        internal String[] InitializationErrors 
        { 
            get { return m_initializationErrors; }
            set { m_initializationErrors = value; }
        }

        // flag indicating if want to install a new SQL instance
        internal bool InstallNewSqlInstance { get; set; }

        // path to SQL Express (optional)
        internal string SqlInstallerPath { get; set; }

        // flag indicating if SQL Express installer exists
        internal bool SqlInstallerExists { get; set; }

        // Product Major / Minor Version of SQL Server Express to use
        private int m_sqlInstallerVersionMajor = 0;
        internal int SqlInstallerVersionMajor
        {
            get { return m_sqlInstallerVersionMajor; }
            set { m_sqlInstallerVersionMajor = value; }
        }

        private int m_sqlInstallerVersionMinor = 0;
        internal int SqlInstallerVersionMinor
        {
            get { return m_sqlInstallerVersionMinor; }
            set { m_sqlInstallerVersionMinor = value; }
        }

        // Simplified Flag for SQL Server Version
        internal bool IsSQLServer2008OrGreater
        {
            get
            {
                return this.SqlInstallerVersionMajor >= SQLServer2008Version;
            }
        }

        // Simplified Flag for SQL Server Version
        internal bool IsSQLServer2008R2OrGreater
        {
            get
            {
                // Any major version of 11 or more counts as R2 or later. Without this check a
                // major of 11 would fail the test below, which requires major to be exactly 10.
                if (IsSQLServer2012OrGreater)
                {
                    return true;
                }

                // Example: major 10 with minor 50 gives true, major 10 with minor 0 gives false,
                // and major 9 gives false whatever the minor number.
                return ( SqlInstallerVersionMajor == SQLServer2008Version && this.SqlInstallerVersionMinor >= SQLServer2008R2VersionMinor );
            }
        }

        // Simplified Flag for SQL Server Version
        internal bool IsSQLServer2012OrGreater
        {
            get
            {
                return this.SqlInstallerVersionMajor >= SQLServer2012Version;
            }
        }

        internal bool IsSQLServer2014OrGreater
        {
            get
            {
                return this.SqlInstallerVersionMajor >= SQLServer2014Version;
            }
        }

        // flag indicating whether the remote connections should be allowed
        internal bool AllowRemoteSqlConnections { get; set; }

        // represent existing SQL Server instance
        private SqlDSNameHelper m_DataSourceNameHelper = new SqlDSNameHelper( DefaultServerName, DefaultInstanceName );
        /// <summary>
        /// These three properties read and write the shared helper. Setting FullName changes the
        /// parts that ServerName and InstanceName return as the helper defines them.
        /// </summary>
        internal string ExistingDataSourceServerName 
        { 
            get { return m_DataSourceNameHelper.ServerName; }
            set { m_DataSourceNameHelper.ServerName = value; }
        }
        internal string ExistingDataSourceInstanceName 
        { 
            get { return m_DataSourceNameHelper.InstanceName; }
            set { m_DataSourceNameHelper.InstanceName = value; }
        }
        internal string ExistingDataSourceName 
        { 
            get { return m_DataSourceNameHelper.FullName; }
            set { m_DataSourceNameHelper.FullName = value; }
        }


        // represent newly installed SQL Server instance
        private SqlDSNameHelper m_newDataSourceNameHelper = new SqlDSNameHelper( DefaultServerName, DefaultInstanceName );
        internal string NewDataSourceServerName 
        { 
            get { return m_newDataSourceNameHelper.ServerName; }
            set { m_newDataSourceNameHelper.ServerName = value; }
        }
        internal string NewDataSourceInstanceName 
        { 
            get { return m_newDataSourceNameHelper.InstanceName; }
            set { m_newDataSourceNameHelper.InstanceName = value; }
        }
        internal string NewDataSourceName
        { 
            get { return m_newDataSourceNameHelper.FullName; } 
            set { m_newDataSourceNameHelper.FullName = value; }
        }

        // represents the SQL Server instance finally installed at the endpoint - 
        // either newly installed SQLExpress, or previously existing SQL Server
        internal string FinalDataSourceServerName
        {
            get
            {
                // Picks the new-install helper when InstallNewSqlInstance is true and the
                // existing-server helper otherwise. FinalDataSourceInstanceName and
                // FinalDataSourceName below follow the same rule, so the three always describe the
                // same server.
                return ( InstallNewSqlInstance? m_newDataSourceNameHelper.ServerName: m_DataSourceNameHelper.ServerName );
            }
        }
        internal string FinalDataSourceInstanceName
        {
            get
            {
                return ( InstallNewSqlInstance? m_newDataSourceNameHelper.InstanceName: m_DataSourceNameHelper.InstanceName );
            }
        }
        internal string FinalDataSourceName
        {
            get
            {
                // Uses FullGenericLocalName rather than FullName. This value goes into
                // GetConnectionString and is compared in GetActiveMaintenance.
                return ( InstallNewSqlInstance? m_newDataSourceNameHelper.FullGenericLocalName: m_DataSourceNameHelper.FullGenericLocalName );
            }
        }

        //flag indicating whether a SQL Install was attempted
        internal bool SqlInstallAttempted { get; set; }

        // flag indicating if SQL needs install/replacement
        internal bool SqlInstallSuccess { get; set; }

        internal bool SqlInstanceUpgrade { get; set; }

        // flag indicating whether a SQL instance gets installed or not.
        internal bool SqlInstanceInstalled { get; set; }

        // indicating whether a new database should be created or not
        internal bool CreateNewDatabase { get; set; }

        internal bool CreateSchemaOnly { get; set; }

        // represent the database name to create or use on the server
        internal string ExistingDatabaseName { get; set; }
        internal string NewDatabaseName { get; set; }
        internal string SchemaDatabaseName { get; set; }

        // flag indicating the database that the final data service will use exists
        internal bool DatabaseExists { get; set; }

        // represents the final database name being created or used by a data service
        internal string FinalDatabaseName
        {
            get
            {
                // CreateNewDatabase wins over CreateSchemaOnly. If both are true NewDatabaseName
                // is returned, and if neither is true ExistingDatabaseName is used.
                if (CreateNewDatabase)
                {
                    return NewDatabaseName;
                }
                if (CreateSchemaOnly)
                {
                    return SchemaDatabaseName;
                }
                return ExistingDatabaseName;
            }
        }

        // flag indicating that there was a database server login error
        internal bool DatabaseServerLoginError { get; set; }

        // sql server database facet
        internal DatabaseFacets Facets { get; set; }

        // flag indicating the type of authentication to use when connecting
        internal ESqlAuthenticationType SqlAuthenticationType { get; set; }
        
        // optional credentials information
        internal string UserName { get; set; }
        internal string Password { get; set; }

        // flag indicating whether a connection was able to be established
        // with the database server
        internal bool DatabaseServerConnected { get; set; }

        // SQL MRU
        // For saving and restoring from what was found on a SQL Server Connect attempt
        internal List<ServerSelectionInfo> SQLServerMRUList { get; private set; }

        // DB Connection Failed message
        // Do NOT show the message box when connection failed
        // Creation of log tables does it. Pass the message back to the caller.
        internal bool NeedDelayedConnectionFailedMessage { get; set; }

        /// <summary>
        /// Starts as the shared DefaultPeer object, so BssHostIsRemote is false until a non-local
        /// host is assigned.
        /// </summary>
        private Peer m_bssHost = DefaultPeer;
        internal Peer BssHost 
        {
            get { return m_bssHost; }
            set
            {
                // A null peer or a peer without a name is refused with ArgumentException, and the
                // current host stays as it was.
                if ( value != null &&  value.Name != null )
                {
                    // A name equal to localhost, ignoring case, or to the DNS host name stands for
                    // this machine. It is stored as the shared DefaultPeer so the remote check
                    // compares names the same way for every local spelling.
                    if (IsLocalNetworkHost(value.Name))
                    {
                        m_bssHost = WizardConfiguration.DefaultPeer;
                    }
                    else
                    {
                        m_bssHost = value;
                    }
                }
                else
                {
                    throw new System.ArgumentException();
                }
            }
        }


        /// <summary>
        /// Separate from the existing and new helpers. It is filled from a parsed connection string
        /// and is only compared with the final source in GetActiveMaintenance.
        /// </summary>
        private SqlDSNameHelper m_bssDataSourceNameHelper = new SqlDSNameHelper( DefaultServerName, DefaultInstanceName );
        internal string BssDataSourceServerName 
        { 
            get { return m_bssDataSourceNameHelper.ServerName; }
            set { m_bssDataSourceNameHelper.ServerName = value; }
        }
        internal string BssDataSourceInstanceName 
        { 
            get { return m_bssDataSourceNameHelper.InstanceName; }
            set { m_bssDataSourceNameHelper.InstanceName = value; }
        }
        internal string BssDataSourceName 
        { 
            get { return m_bssDataSourceNameHelper.FullName; }
            set { m_bssDataSourceNameHelper.FullName = value;}
        }

        private string m_bssDatabase;
        internal string BssDatabase 
        { 
            get { return m_bssDatabase; }
            set { m_bssDatabase = value; }
        }

        private string m_bssUsername;
        internal string BssUsername 
        { 
            get { return m_bssUsername; }
            set { m_bssUsername = value; }
        }

        private string m_bssPassword;
        internal string BssPassword 
        { 
            get { return m_bssPassword; }
            set { m_bssPassword = value; }
        }

        private ESqlAuthenticationType m_bssAuthentication;
        internal ESqlAuthenticationType BssAuthentication 
        { 
            get { return m_bssAuthentication; }
            set { m_bssAuthentication = value; }
        }

        private DataServiceMaintenance m_maintenanceSettings;
        internal DataServiceMaintenance MaintenanceSettings
        {
            get
            {
                // Built on first read with one default task and Enable set to true. Setting the
                // property to null makes the next read build a fresh default.
                if (m_maintenanceSettings == null)
                {
                    m_maintenanceSettings = new DataServiceMaintenance();
                    DataServiceMaintenanceTasksTask maintenanceTask = new DataServiceMaintenanceTasksTask();
                    m_maintenanceSettings.Tasks = new DataServiceMaintenanceTasksTask[] { maintenanceTask };
                    m_maintenanceSettings.Enable = true;
                }

                return m_maintenanceSettings;
            }
            set
            {
                m_maintenanceSettings = value;
            }
        }

        private DataServiceMaintenance m_bssMaintenance;
        internal DataServiceMaintenance BssMaintenance
        {
            get { return m_bssMaintenance; }
            set { m_bssMaintenance = value; }
        }

        private bool m_bBssDatabaseSetup;
        internal bool BssSystemDbIsSetup 
        { 
            get { return m_bBssDatabaseSetup; }
            set { m_bBssDatabaseSetup = value; }
        }

        internal bool BssHostIsRemote
        {
            get
            {
                // Compared without regard to case against the default peer's name. A host stored
                // by the setter as DefaultPeer therefore always counts as local.
                return !StringUtility.EqualInvariantCultureIgnoreCase( BssHost.Name, WizardConfiguration.DefaultPeer.Name );
            }
        }

        internal bool BssDBIsLocal
        {
            get
            {
                // The local test comes from the helper and looks only at the server-name part of
                // the Bss data source.
                return SqlDSNameHelper.IsLocalSQLServer( BssDataSourceServerName );
            }
        }

        // flag to indicate whether the schema needs to upgraded
        internal bool UpgradeRequired { get; set; }

        // flag to indicate whether the upgrade is backwards compatible
        internal bool UpgradeIsBackwardsCompatible { get; set; }

        // flag to indicate whether backup and upgrade is chosen when doing an upgrade
        internal bool DoUpgrade { get; set; }

        // flag to indicate whether a backup of the current data is to be done
        internal bool DoBackup { get; set; }

        internal string GetConnectionString( bool bSpecifyDatabase )
        {
            // The generic builder stores the keys exactly as given and joins the pairs with
            // semicolons. It quotes a value only when the value needs it.
            DbConnectionStringBuilder connectionBuilder = new DbConnectionStringBuilder();

            // Uses the Final* name, so the result follows InstallNewSqlInstance and not a
            // particular helper.
            connectionBuilder[WizardConfiguration.DATA_SOURCE] = this.FinalDataSourceName;

            // Windows authentication writes only integrated security and leaves out any stored
            // UserName or Password. Any other authentication type writes user id and password,
            // even when they are empty.
            if ( this.SqlAuthenticationType == ESqlAuthenticationType.Windows )
            {
                connectionBuilder[WizardConfiguration.INTEGRATED_SECURITY] = WizardConfiguration.SSPI;
            }
            else
            {
                connectionBuilder[WizardConfiguration.USERID] = this.UserName;
                connectionBuilder[WizardConfiguration.PASSWORD] = this.Password;
            }

            // Example: with Windows authentication and true, the result is "data
            // source=S;integrated security=SSPI;initial catalog=D", where S is FinalDataSourceName
            // and D is FinalDatabaseName. With false the initial catalog pair is left out, which
            // is useful before the database exists.
            if ( bSpecifyDatabase )
            {
                connectionBuilder[WizardConfiguration.INITIAL_CATALOG] = this.FinalDatabaseName;
            }

            return connectionBuilder.ConnectionString;
        }

        internal bool ParseBssConnectionString( string sConnection )
        {
            bool bParsedSuccessfully = false;

            try
            {
                // Reads a connection string back into the Bss* fields. Keys are matched without
                // regard to case, but only the exact key names above are recognized, because the
                // generic builder knows no synonyms.
                DbConnectionStringBuilder connectionBuilder = new DbConnectionStringBuilder();

                // A malformed string throws here, before any field is changed. The catch then
                // makes the method return false.
                connectionBuilder.ConnectionString = sConnection;

                if (connectionBuilder.ContainsKey(WizardConfiguration.DATA_SOURCE))
                {
                    // Goes through the property so the helper splits the full name into server and
                    // instance parts. The fields below are assigned directly.
                    this.BssDataSourceName = connectionBuilder[WizardConfiguration.DATA_SOURCE] as string;
                }

                if (connectionBuilder.ContainsKey(WizardConfiguration.INITIAL_CATALOG))
                {
                    m_bssDatabase = connectionBuilder[WizardConfiguration.INITIAL_CATALOG] as string;
                }

                // The key only has to be present for Windows authentication to be chosen; its
                // value is never read, so even "false" selects Windows, and the stored username
                // and password are cleared.
                if (connectionBuilder.ContainsKey(WizardConfiguration.INTEGRATED_SECURITY))
                {
                    m_bssAuthentication = ESqlAuthenticationType.Windows;
                    m_bssUsername = string.Empty;
                    m_bssPassword = string.Empty;
                }
                else
                {
                    m_bssAuthentication = ESqlAuthenticationType.SqlServer;
                    // Without a user id, the username and password stay as they were before. A
                    // password is only read when a user id is present.
                    if (connectionBuilder.ContainsKey(WizardConfiguration.USERID))
                    {
                        m_bssUsername = connectionBuilder[WizardConfiguration.USERID] as string;
                        if (connectionBuilder.ContainsKey(WizardConfiguration.PASSWORD))
                        {
                            m_bssPassword = connectionBuilder[WizardConfiguration.PASSWORD] as string;
                        }
                    }
                }

                bParsedSuccessfully = true;
            }
            catch
            {
            }

            // True means the text was parsed, not that it held any particular key. A string with
            // no known keys still returns true and changes nothing.
            return bParsedSuccessfully;
        }

        internal bool IsNonExpiredProfessional()
        {
            // Refreshes the licensing registry information before each check, so repeated calls
            // take in changes made while the wizard is running.
            BarTenderLicensingRegistryInfo.Refresh();
            return ( BarTenderLicensingRegistryInfo.IsPro() && !BarTenderLicensingRegistryInfo.IsExpiredTrial() );
        }

        internal bool IsAutomationEditionOrBetterOrNonExpiredTrial()
        {
            BarTenderLicensingRegistryInfo.Refresh();
            // A qualifying edition or a valid trial passes, but an expired trial always fails
            // because of the final condition.
            return ( ( BarTenderLicensingRegistryInfo.IsAutomationEdition() || BarTenderLicensingRegistryInfo.IsEnterpriseAutomationEdition() || BarTenderLicensingRegistryInfo.IsValidTrial() ) && !BarTenderLicensingRegistryInfo.IsExpiredTrial() );
        }

        internal bool IsValidDatabaseName( string sName )
        {
            // Delegates entirely to the shared validator, so this instance's state plays no part
            // in the result.
            return DatabaseNameValidator.IsValid( sName );
        }

        internal DataServiceMaintenance GetActiveMaintenance()
        {
            DataServiceMaintenance maintenance = null;

            // Plain string equality, so case matters. The final name is tested against both the
            // full Bss name and its generic local form, because FinalDataSourceName is itself in
            // generic local form.
            if ( FinalDataSourceName == BssDataSourceName || FinalDataSourceName == m_bssDataSourceNameHelper.FullGenericLocalName )
            {
                maintenance = BssMaintenance;
            }

            // Also reached when the names match but BssMaintenance was never set.
            // MaintenanceSettings then supplies its lazily built default.
            if ( maintenance == null )
            {
                maintenance = MaintenanceSettings;
            }

            return maintenance;
        }

        internal bool IsLocalNetworkHost( string sHostName )
        {
            // The literal localhost matches in any letter case. The DNS comparison below is exact
            // and case-sensitive.
            if ( StringUtility.EqualInvariantCultureIgnoreCase(LOCALHOST, sHostName) )
            {
                return true;
            }

            return ( sHostName == System.Net.Dns.GetHostName() );
        }

        internal void LoadSQLServerMRUs()
        {
            // Cleared first so the list holds only what the registry has now. If the key or value
            // is missing, the list ends up empty.
            SQLServerMRUList.Clear();

            using ( RegistryKey sqlServerMRUKey = RegistryUtility.OpenKeyReadOnly(RegistryPath, MRUKeyPath) )
            {
                if ( sqlServerMRUKey != null )
                {
                    string[] sqlServers = sqlServerMRUKey.GetValue(SQLServerKey) as string[];
                    if ( sqlServers != null && sqlServers.Length > 0 )
                    {
                        foreach ( string serverString in sqlServers )
                        {
                            ServerSelectionInfo serverInfo = new ServerSelectionInfo();
                            // Entries that FromString rejects are skipped without notice, so the
                            // list can be shorter than the stored array.
                            if ( serverInfo.FromString(serverString) )
                            {
                                SQLServerMRUList.Add(serverInfo);
                            }
                        }
                    }
                }
            }
        }

        internal void SaveSQLServerMRUs()
        {
            // With an empty list nothing is written, so whatever value the registry already holds
            // is kept.
            if ( SQLServerMRUList.Count == 0 )
            {
                return ;
            }

            List<string> servers = new List<string>();
            foreach ( ServerSelectionInfo serverInfo in SQLServerMRUList )
            {
                servers.Add(serverInfo.ToString());
            }

            using ( RegistryKey sqlServerMRUKey = RegistryUtility.CreateKey(RegistryPath, MRUKeyPath) )
            {
                // A string array is stored as a multi-string registry value, the same form
                // LoadSQLServerMRUs reads back with its string[] cast.
                sqlServerMRUKey.SetValue(SQLServerKey, servers.ToArray());
            }
        }

        internal void AddOrUpdateSQLServerMRU( ServerSelectionInfo serverInfo )
        {
            // A match by Equals is updated in place through CopyFrom and keeps its position. It is
            // not moved to the front.
            foreach ( ServerSelectionInfo existingInfo in SQLServerMRUList )
            {
                if ( existingInfo.Equals(serverInfo) )
                {
                    existingInfo.CopyFrom(serverInfo);
                    return;
                }
            }

            // Trims from the end until at most 10 entries remain, and the insert then brings the
            // count to at most 11. Example: 12 entries become 10, then 11.
            while ( SQLServerMRUList.Count > 10 )
            {
                SQLServerMRUList.RemoveAt(SQLServerMRUList.Count-1);
            }
            // New entries go to index 0, so the list runs from newest to oldest and the trimming
            // above removes the oldest.
            SQLServerMRUList.Insert(0, serverInfo);
        }

        internal void DetectSQLExpressInstanceInstalled()
        {
            // This method only ever sets SqlInstanceInstalled to true. A failed or negative
            // detection leaves the previous value unchanged.
            bool SQLInstanceIsInstalled = false;

            try
            {
                RegistryKey lm = Registry.LocalMachine;

                RegistryKey sqlServerKey = lm.OpenSubKey("SOFTWARE\\Microsoft\\Microsoft SQL Server\\BARTENDER");

                // The value read from this key has the form prefix plus version, a dot, then the
                // instance label. The checks below split it into those parts.
                RegistryKey instanceNames = lm.OpenSubKey("SOFTWARE\\Microsoft\\Microsoft SQL Server\\Instance Names\\SQL");

                // e.g. "MSSQL10_50.BARTENDER"
                //     "MSSQL11.BARTENDER"
                string instanceName = (string)instanceNames.GetValue("BARTENDER");

                // Splitting on the dot gives the version part at index 0 and the instance label at
                // index 1.
                string[] instanceNameParts = instanceName.Split(new char[]{'.'});

                string expectedFirstPart = "MSSQL";
                string expectedSecondPart = "BARTENDER";

                // The length check guarantees that the five-character prefix and the two version
                // digits read below both exist.
                if ( instanceNameParts[1] == expectedSecondPart && instanceNameParts[0].Length > 6 )
                {
                
                    string msqlString = instanceNameParts[0].Substring(0, 5);
                    if ( msqlString == expectedFirstPart )
                    {
                        // Takes the two characters after the prefix. For "MSSQL11" this is "11",
                        // which gives 11 and passes the check. For "MSSQL10_50" it is "10", which
                        // fails.
                        string numeric = instanceNameParts[0].Substring(5, 2);

                        // Non-numeric characters make this throw. Like any other exception in this
                        // block, it is logged by the catch and detection is abandoned.
                        int nMajor = System.Convert.ToInt32(numeric);

                        if ( nMajor >= WizardConfiguration.SQLServer2012Version )
                        {
                            // For SQL Express 2012 & beyond the instance counts as installed
                            SQLInstanceIsInstalled = true;
                        }
                    }
                }

                // Reached only after the value has already been read and split, so this check
                // controls whether the flag is set, not whether the key was used.
                if ( instanceNames != null )
                {
                    if ( SQLInstanceIsInstalled )
                    {
                        SqlInstanceInstalled = true;
                    }
                }
            }
            catch ( System.Exception e )
            {
                // Only the exception message is logged, and the wizard goes on with
                // SqlInstanceInstalled unchanged.
                m_Logger.Error(e.Message);
            }
        }
    }
}
