using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.Support;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// A maintenance statement run on the System Database: a stored procedure (named at
    /// construction) or plain statements, on the configured connection unless another is given.
    /// </summary>
    internal abstract class BaseDbCommand
    {
        private readonly string m_procedure;
        private string m_connectionString;

        protected BaseDbCommand(string procedure)
        {
            m_procedure = procedure;
            Timeout = 3600;
        }

        /// <summary>Command timeout in seconds; maintenance can take long.</summary>
        public int Timeout { get; set; }

        public string ConnectionString
        {
            get { return string.IsNullOrEmpty(m_connectionString) ? EntityFactory.ConnectionString : m_connectionString; }
            set { m_connectionString = value; }
        }

        public void AssignConnectionString(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public abstract bool Execute();

        /// <summary>Runs the stored procedure with the parameters given (name, value pairs); its return value.</summary>
        protected int ExecuteProcedure(params object[] parameters)
        {
            using (EntityConnection conn = EntityFactory.CreateConnection(ConnectionString, false))
            {
                DbCommand command = conn.Command;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = m_procedure;
                command.CommandTimeout = Timeout;
                for (int i = 0; i + 1 < parameters.Length; i += 2)
                    command.Parameters.Add(new SqlParameter((string)parameters[i], parameters[i + 1] ?? DBNull.Value));
                SqlParameter result = new SqlParameter("@ReturnValue", SqlDbType.Int) { Direction = ParameterDirection.ReturnValue };
                command.Parameters.Add(result);
                conn.Open();
                command.ExecuteNonQuery();
                return result.Value is int ? (int)result.Value : 0;
            }
        }
    }

    internal enum DbMaintenanceCommandType
    {
        Backup,
        BackupDelete,
        PurgeStampsAndDocuments,
        PurgeDesigns
    }

    /// <summary>
    /// Backs the database up to a file, archives and deletes old records, or purges, through the
    /// database's maintenance procedures. The procedures answer 1 when another host holds the
    /// maintenance lock (LockHost names it).
    /// </summary>
    internal class DbMaintenanceCommand : BaseDbCommand
    {
        private const int cnLockFailure = 1;
        private readonly DbMaintenanceCommandType m_type;

        public DbMaintenanceCommand(DbMaintenanceCommandType type)
            : base(type == DbMaintenanceCommandType.Backup ? "[dbo].[SpBackupDatabase]"
                 : type == DbMaintenanceCommandType.BackupDelete ? "[dbo].[SpBackupDeleteDatabase]"
                 : type == DbMaintenanceCommandType.PurgeStampsAndDocuments ? "[dbo].[SpPurgeStampsAndDocuments]" : "[dbo].[SpPurgeDesigns]")
        {
            m_type = type;
            Categories = string.Empty;
        }

        public string DatabaseName { get; set; }
        public string DeviceName { get; set; }
        public bool IsDifferential { get; set; }
        public bool IsTape { get; set; }
        public bool FileSerialized { get; set; }
        public string Categories { get; set; }
        public int OlderThan { get; set; }
        public EMaintenancePeriods OlderThanUnits { get; set; }
        public bool IsLockFailure { get; private set; }
        public string LockHost { get; private set; }

        public override bool Execute()
        {
            string device = DeviceName;
            if (FileSerialized && !string.IsNullOrEmpty(device))
                device = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(device) ?? string.Empty,
                    System.IO.Path.GetFileNameWithoutExtension(device) + DateTime.Now.ToString("_yyyyMMdd_HHmmss") + System.IO.Path.GetExtension(device));
            int result = ExecuteProcedure("@Database", DatabaseName, "@Device", device, "@Differential", IsDifferential, "@Tape", IsTape,
                "@Categories", Categories, "@OlderThan", OlderThan, "@OlderThanUnits", (int)OlderThanUnits,
                "@Purge", m_type == DbMaintenanceCommandType.PurgeStampsAndDocuments || m_type == DbMaintenanceCommandType.PurgeDesigns,
                "@Host", Utils.SimpleHostName);
            IsLockFailure = result == cnLockFailure;
            if (IsLockFailure)
                LockHost = DbMaintenanceOwner.Instance.LockHost;
            return result == 0;
        }
    }

    /// <summary>The server's default backup folder.</summary>
    internal class DbGetBackupPathCommand : BaseDbCommand
    {
        public DbGetBackupPathCommand()
            : base(null)
        {
        }

        public string BackupPath { get; private set; }

        public override bool Execute()
        {
            try
            {
                using (EntityConnection conn = EntityFactory.CreateConnection(ConnectionString, false))
                {
                    DbCommand command = conn.Command;
                    command.CommandText = "SELECT CAST(SERVERPROPERTY('InstanceDefaultBackupPath') AS nvarchar(260))";
                    conn.Open();
                    BackupPath = command.ExecuteScalar() as string ?? string.Empty;
                    return true;
                }
            }
            catch (Exception)
            {
                BackupPath = string.Empty;
                return false;
            }
        }
    }

    /// <summary>
    /// The row of DsMaintenanceOwner that elects one host to run maintenance: its primary host,
    /// the host holding the run lock with its lock and heartbeat times, and whether maintenance is
    /// enabled; also the database server's clock.
    /// </summary>
    internal class DbMaintenanceOwnerCommand
    {
        private const string cnsCreate = "IF OBJECT_ID(N'[DsMaintenanceOwner]') IS NULL BEGIN CREATE TABLE [DsMaintenanceOwner] ([PrimaryHost] nvarchar(256) NULL, [LockHost] nvarchar(256) NULL, [Locked] bit NOT NULL DEFAULT 0, [Enabled] bit NOT NULL DEFAULT 1, [LockTimeUTC] datetime NULL, [HeartbeatUTC] datetime NULL); INSERT INTO [DsMaintenanceOwner] ([Locked]) VALUES (0) END";

        public bool Locked { get; private set; }
        public bool Enabled { get; private set; }
        public string LockHost { get; private set; }
        public string PrimaryHost { get; private set; }
        public DateTime LockTimeUTC { get; private set; }
        public DateTime LockHeartbeatTimeUTC { get; private set; }
        public DateTime DbServerTime { get; private set; }
        public DateTime DbServerTimeUTC { get; private set; }

        private bool Run(string sql, params object[] parameters)
        {
            try
            {
                using (EntityConnection conn = EntityFactory.CreateConnection(false))
                {
                    DbCommand command = conn.Command;
                    command.CommandText = sql;
                    for (int i = 0; i + 1 < parameters.Length; i += 2)
                        command.Parameters.Add(new SqlParameter((string)parameters[i], parameters[i + 1] ?? DBNull.Value));
                    conn.Open();
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            for (int i = 0; i < reader.FieldCount; i++)
                                Take(reader.GetName(i), reader.IsDBNull(i) ? null : reader.GetValue(i));
                        }
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void Take(string column, object value)
        {
            switch (column)
            {
                case "PrimaryHost": PrimaryHost = value as string ?? string.Empty; break;
                case "LockHost": LockHost = value as string ?? string.Empty; break;
                case "Locked": Locked = value != null && (bool)value; break;
                case "Enabled": Enabled = value != null && (bool)value; break;
                case "LockTimeUTC": LockTimeUTC = value == null ? DateTime.MinValue : (DateTime)value; break;
                case "HeartbeatUTC": LockHeartbeatTimeUTC = value == null ? DateTime.MinValue : (DateTime)value; break;
                case "ServerTime": DbServerTime = (DateTime)value; break;
                case "ServerTimeUTC": DbServerTimeUTC = (DateTime)value; break;
            }
        }

        public bool InitializeOwnerTable()
        {
            return Run(cnsCreate);
        }

        public bool ReadInfo()
        {
            return Run("SELECT TOP 1 * FROM [DsMaintenanceOwner]");
        }

        public bool ReadDbServerTime()
        {
            return Run("SELECT GETDATE() AS [ServerTime], GETUTCDATE() AS [ServerTimeUTC]");
        }

        /// <summary>Makes this host the primary maintenance host, if there is none or force is set.</summary>
        public bool BecomePrimary(bool force)
        {
            return Run("UPDATE [DsMaintenanceOwner] SET [PrimaryHost] = @Host WHERE @Force = 1 OR [PrimaryHost] IS NULL OR [PrimaryHost] = @Host; SELECT TOP 1 * FROM [DsMaintenanceOwner]",
                "@Host", Utils.SimpleHostName, "@Force", force) && PrimaryHost == Utils.SimpleHostName;
        }

        public bool EnableMaintenance(bool onOff)
        {
            return Run("UPDATE [DsMaintenanceOwner] SET [Enabled] = @Enabled; SELECT TOP 1 * FROM [DsMaintenanceOwner]", "@Enabled", onOff);
        }

        /// <summary>Takes or releases the run lock; another host's lock is taken only when forced.</summary>
        public bool Lock(bool onOff, bool force)
        {
            return Run("UPDATE [DsMaintenanceOwner] SET [Locked] = @Lock, [LockHost] = @Host, [LockTimeUTC] = GETUTCDATE(), [HeartbeatUTC] = GETUTCDATE() " +
                "WHERE @Force = 1 OR [Locked] = 0 OR [LockHost] = @Host; SELECT TOP 1 * FROM [DsMaintenanceOwner]",
                "@Lock", onOff, "@Host", Utils.SimpleHostName, "@Force", force) && (!onOff || LockHost == Utils.SimpleHostName);
        }

        public bool UpdateHeartbeat()
        {
            return Run("UPDATE [DsMaintenanceOwner] SET [HeartbeatUTC] = GETUTCDATE() WHERE [LockHost] = @Host; SELECT TOP 1 * FROM [DsMaintenanceOwner]",
                "@Host", Utils.SimpleHostName);
        }
    }
}
