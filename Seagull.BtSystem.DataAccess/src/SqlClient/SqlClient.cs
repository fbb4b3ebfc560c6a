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

    /// <summary>Bytes used and reserved by the System Database's parts and the sizes of its files; null when unread.</summary>
    [Serializable]
    public class DatabaseSizeInfo
    {
        public long? MessagesUsedBytes { get; set; }
        public long? MessagesReservedBytes { get; set; }
        public long? TemplateDataUsedBytes { get; set; }
        public long? TemplateDataReservedBytes { get; set; }
        public long? DocumentUsedBytes { get; set; }
        public long? DocumentReservedBytes { get; set; }
        public long? LabelImageUsedBytes { get; set; }
        public long? LabelImageReservedBytes { get; set; }
        public long? LibrarianUsedBytes { get; set; }
        public long? LibrarianReservedBytes { get; set; }
        public long? MaestroUsedBytes { get; set; }
        public long? MaestroReservedBytes { get; set; }
        public long? GlobalDataUsedBytes { get; set; }
        public long? GlobalDataReservedBytes { get; set; }
        public long? IntegrationsUsedBytes { get; set; }
        public long? IntegrationsReservedBytes { get; set; }
        public long? PrintJobUsedBytes { get; set; }
        public long? PrintJobReservedBytes { get; set; }
        public long? DatabaseSizeBytes { get; set; }
        public long? TransLogSizeBytes { get; set; }
    }

    /// <summary>
    /// Reads the System Database's sizes from SQL Server: the space of each table, classed into the
    /// database's parts by the table's name, and the sizes of its data and log files. The print
    /// jobs are their template data, documents and label images together.
    /// </summary>
    public class SqlClassifier
    {
        private const string cnsSizeQuery =
            "SELECT t.name, SUM(s.used_page_count) * 8192, SUM(s.reserved_page_count) * 8192 FROM sys.dm_db_partition_stats s " +
            "JOIN sys.tables t ON t.object_id = s.object_id GROUP BY t.name; " +
            "SELECT type, SUM(CAST(size AS bigint)) * 8192 FROM sys.database_files GROUP BY type";

        // Name prefixes of each part's tables, in the order Messages, TemplateData, Document, LabelImage,
        // Librarian, Maestro, GlobalData, Integrations; other tables belong to no part.
        private static readonly string[][] s_parts =
        {
            new[] { "Message", "Applications", "Servers", "StringResources" },
            new[] { "BtPrintJob", "BtLabelData" },
            new[] { "BtFormat", "BtObject" },
            new[] { "BtLabelImage" },
            new[] { "Lib" },
            new[] { "Pm", "Printers" },
            new[] { "Global" },
            new[] { "Integration" }
        };

        private readonly string m_connectionString;

        public SqlClassifier(string connectionString)
        {
            m_connectionString = connectionString;
        }

        /// <summary>The part (index into the order above) a table belongs to; -1 for none.</summary>
        public static int Classify(string table)
        {
            for (int i = 0; i < s_parts.Length; i++)
                if (s_parts[i].Any(prefix => table.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                    return i;
            return -1;
        }

        /// <summary>Fills info; false, with info unchanged, when the database cannot be read.</summary>
        public bool ReadDbSizeInfo(DatabaseSizeInfo info)
        {
            var used = new long[s_parts.Length];
            var reserved = new long[s_parts.Length];
            long? data = null, log = null;
            try
            {
                using (var connection = new SqlConnection(m_connectionString))
                using (var command = new SqlCommand(cnsSizeQuery, connection))
                {
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int part = Classify(reader.GetString(0));
                            if (part >= 0)
                            {
                                used[part] += reader.GetInt64(1);
                                reserved[part] += reader.GetInt64(2);
                            }
                        }
                        reader.NextResult();
                        while (reader.Read())
                        {
                            if (reader.GetByte(0) == 0)
                                data = reader.GetInt64(1);
                            else if (reader.GetByte(0) == 1)
                                log = reader.GetInt64(1);
                        }
                    }
                }
            }
            catch (SqlException)
            {
                return false;
            }
            info.MessagesUsedBytes = used[0];
            info.MessagesReservedBytes = reserved[0];
            info.TemplateDataUsedBytes = used[1];
            info.TemplateDataReservedBytes = reserved[1];
            info.DocumentUsedBytes = used[2];
            info.DocumentReservedBytes = reserved[2];
            info.LabelImageUsedBytes = used[3];
            info.LabelImageReservedBytes = reserved[3];
            info.LibrarianUsedBytes = used[4];
            info.LibrarianReservedBytes = reserved[4];
            info.MaestroUsedBytes = used[5];
            info.MaestroReservedBytes = reserved[5];
            info.GlobalDataUsedBytes = used[6];
            info.GlobalDataReservedBytes = reserved[6];
            info.IntegrationsUsedBytes = used[7];
            info.IntegrationsReservedBytes = reserved[7];
            info.PrintJobUsedBytes = used[1] + used[2] + used[3];
            info.PrintJobReservedBytes = reserved[1] + reserved[2] + reserved[3];
            info.DatabaseSizeBytes = data;
            info.TransLogSizeBytes = log;
            return true;
        }
    }
}
