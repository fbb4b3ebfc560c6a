using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;

namespace Seagull.BtSystem.DataAccess.SqlClient
{
    /// <summary>
    /// The System Database's schema on SQL Server: version 1 creates its tables. The applied
    /// versions are kept in the table DbSchemaVersion.
    /// </summary>
    public class SqlUpdateScripts : IDbUpdateScripts
    {
        private readonly Dictionary<int, List<DbUpdateSql>> m_updates = new Dictionary<int, List<DbUpdateSql>>
        {
            { 1, new List<DbUpdateSql>
                {
                new DbUpdateSql("CREATE TABLE [Applications] ([ApplicationID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(450) NULL, [Version] nvarchar(450) NULL, [VersionId] int NULL, [VersionMajor] int NULL, [VersionMinor] int NULL, [VersionBuild] int NULL)", false),
                new DbUpdateSql("CREATE TABLE [BtFormats] ([FormatID] int IDENTITY(1,1) PRIMARY KEY, [FormatGUID] uniqueidentifier NULL, [ChecksumAll] int NULL, [ChecksumPageSetup] int NULL, [ChecksumPCMActions] int NULL, [ChecksumPCMScript] int NULL, [ChecksumPrintMethod] int NULL, [ChecksumRegionalSettings] int NULL, [BTVersion] nvarchar(450) NULL, [FileNameID] int NULL, [BaseFileNameID] int NULL, [Flags] int NULL, [ModifiedDateTime] datetime NULL, [Revision] int NULL)", false),
                new DbUpdateSql("CREATE TABLE [BtFormatBlobs] ([BlobID] int IDENTITY(1,1) PRIMARY KEY, [FormatGUID] uniqueidentifier NULL, [ChecksumAll] int NULL, [Blob] varbinary(max) NULL)", false),
                new DbUpdateSql("CREATE TABLE [BtFormatFileNames] ([FileNameID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(450) NULL, [SecondaryKey] varbinary(20) NULL)", false),
                new DbUpdateSql("CREATE TABLE [BtObjectChecksums] ([ObjectChecksumID] int IDENTITY(1,1) PRIMARY KEY, [FormatID] int NULL, [ObjectNameID] int NULL, [ObjectTypeStringID] int NULL, [Value] int NULL)", false),
                new DbUpdateSql("CREATE TABLE [BtObjectNames] ([ObjectNameID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(450) NULL, [SecondaryKey] varbinary(20) NULL)", false),
                new DbUpdateSql("CREATE TABLE [BtPrintJobNames] ([PrintJobNameID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(450) NULL, [SecondaryKey] varbinary(20) NULL)", false),
                new DbUpdateSql("CREATE TABLE [DsMaintenancePlans] ([PlanID] int IDENTITY(1,1) PRIMARY KEY, [Categories] int NULL, [DeviceName] nvarchar(450) NULL, [DoBackup] bit NULL, [DoPurge] bit NULL, [OlderThan] int NULL, [OlderThanUnits] int NULL, [SerializeFiles] bit NULL)", false),
                new DbUpdateSql("CREATE TABLE [DsScheduledTasks] ([TaskID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(450) NULL, [PlanID] int NULL, [Recurrence] int NULL, [ScheduledDayOfWeek] int NULL, [ScheduledTimeOfDay] datetime NULL, [NextScheduledTime] datetime NULL, [LastAttemptedTime] datetime NULL, [LastSuccessfulTime] datetime NULL, [LastAttemptPassed] bit NULL, [ErrorMessage] nvarchar(max) NULL)", false),
                new DbUpdateSql("CREATE TABLE [MessageLog] ([MessageID] int IDENTITY(1,1) PRIMARY KEY, [GUID] uniqueidentifier NULL, [Number] int NULL, [EventDateTime] bigint NULL, [UTC] bigint NULL, [InstanceId] int NULL, [InstanceGUID] uniqueidentifier NULL, [SeverityStringID] int NULL, [CategoryStringID] int NULL, [ResponseStringID] int NULL, [ApplicationID] int NULL, [ServerID] int NULL, [MessageStringID] int NULL)", false),
                new DbUpdateSql("CREATE TABLE [MessageStrings] ([StringId] int IDENTITY(1,1) PRIMARY KEY, [Text] nvarchar(450) NULL, [SecondaryKey] varbinary(20) NULL)", false),
                new DbUpdateSql("CREATE TABLE [Printers] ([PrinterID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(450) NULL, [Model] nvarchar(450) NULL, [Host] nvarchar(450) NULL, [Port] nvarchar(450) NULL, [Comment] nvarchar(450) NULL, [ComputerId] int NULL)", false),
                new DbUpdateSql("CREATE TABLE [SystemData] ([DataID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(450) NULL, [Value] varbinary(max) NULL, [ModifiedTime] bigint NULL)", false),
                new DbUpdateSql("CREATE TABLE [Test] ([Id] int IDENTITY(1,1) PRIMARY KEY, [Value] smallint NULL)", false),
                new DbUpdateSql("CREATE TABLE [StringResources] ([StringID] int IDENTITY(1,1) PRIMARY KEY, [Category] int NULL, [Text] nvarchar(450) NULL)", false),
                new DbUpdateSql("CREATE TABLE [Servers] ([ServerID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(256) NULL)", false),
                }
            }
        };

        public int MinSchemaVersion { get { return DbSchemaVersion.ExpectedSchemaVersion; } }

        public IEnumerable<int> SchemaVersions { get { return m_updates.Keys.OrderBy(v => v); } }

        public bool TryGetUpdates(int schemaVersion, out List<DbUpdateSql> updates)
        {
            return m_updates.TryGetValue(schemaVersion, out updates);
        }

        public string UpdateTableCreationScript
        {
            get { return "IF OBJECT_ID(N'[DbSchemaVersion]') IS NULL CREATE TABLE [DbSchemaVersion] ([Version] int NOT NULL, [Build] nvarchar(50) NULL, [Applied] datetime NOT NULL DEFAULT GETDATE())"; }
        }

        /// <summary>Records a version; {0} is the version number.</summary>
        public string UpdateTableInsertScript
        {
            get { return "INSERT INTO [DbSchemaVersion] ([Version]) VALUES ({0})"; }
        }

        public string UpdateTableReadScript
        {
            get { return "SELECT TOP 1 [Version], [Build] FROM [DbSchemaVersion] ORDER BY [Version] DESC"; }
        }
    }

    /// <summary>SQL Server naming rules.</summary>
    public class SqlAssistant
    {
        /// <summary>A name made safe to stand in a statement: bracketed, with closing brackets doubled.</summary>
        public string ConformEntityName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            if (name.StartsWith("[") && name.EndsWith("]"))
                return name;
            return "[" + name.Replace("]", "]]") + "]";
        }
    }

    /// <summary>A SQL Server data source name: server and instance.</summary>
    public class SqlDSNameHelper
    {
        public SqlDSNameHelper()
        {
        }

        public SqlDSNameHelper(string serverName, string instanceName)
        {
            ServerName = serverName;
            InstanceName = instanceName;
        }

        public string ServerName { get; set; }

        public string InstanceName { get; set; }

        /// <summary>The full name with this machine's name given as "(local)", the same on every machine.</summary>
        public string FullGenericLocalName
        {
            get
            {
                string server = IsLocalSQLServer(ServerName) ? "(local)" : ServerName;
                return string.IsNullOrEmpty(InstanceName) ? server : server + "\\" + InstanceName;
            }
        }

        public static bool IsLocalSQLServer(string serverName)
        {
            return !string.IsNullOrEmpty(serverName) && MsSqlSearcher.IsLocalServer(serverName);
        }

        public string FullName
        {
            get { return string.IsNullOrEmpty(InstanceName) ? ServerName : ServerName + "\\" + InstanceName; }
            set
            {
                string name = value ?? string.Empty;
                int slash = name.IndexOf('\\');
                ServerName = slash < 0 ? name : name.Substring(0, slash);
                InstanceName = slash < 0 ? string.Empty : name.Substring(slash + 1);
            }
        }
    }

    /// <summary>Finds out where a SQL Server data source runs.</summary>
    public static class MsSqlSearcher
    {
        /// <summary>True when the data source's server is this machine.</summary>
        public static bool IsLocalServer(string dataSource)
        {
            var helper = new SqlDSNameHelper { FullName = dataSource };
            string server = (helper.ServerName ?? string.Empty).Trim();
            if (server.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase))
                server = server.Substring(4);
            int comma = server.IndexOf(',');
            if (comma >= 0)
                server = server.Substring(0, comma);
            if (server == "." || server == "(local)" || server.Equals("localhost", StringComparison.OrdinalIgnoreCase)
                || server.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                return true;
            try
            {
                IPAddress[] local = Dns.GetHostAddresses(Dns.GetHostName());
                return Dns.GetHostAddresses(server).Any(a => IPAddress.IsLoopback(a) || local.Contains(a));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
