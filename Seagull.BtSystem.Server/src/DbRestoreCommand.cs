/*
 * Restores a SQL Server database from a backup file, or only puts it back into multi-user mode, by
 * sending one batch over a connection to master. Execute resolves the database name, using the
 * configured default and conforming it through SqlAssistant, and requires a device path. It then
 * clears the connection pool, runs the batch, and polls DbMaintenanceOwner.LockMaintenance until
 * it succeeds. It returns false only when the name or the device is missing; SQL errors from the
 * batch propagate to the caller.
 */
using System;
using System.Data.SqlClient;

using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.DataAccess.Diagnostics;

namespace Seagull.BtSystem.Server
{
	internal class DbRestoreCommand : BaseDbCommand
	{
		private const string cnsMasterDatabase = "master";
		private const string cnsAlterDatabase = "ALTER DATABASE ";
		private const string cnsRestoreDatabase = "RESTORE DATABASE ";
		private const string cnsSingleUser = " SET SINGLE_USER WITH ROLLBACK IMMEDIATE";
		private const string cnsMultiUser = " SET MULTI_USER";

		/// <summary>
		/// Set through ResetMultiUserMode; when true, Execute sends only the SET MULTI_USER
		/// statement instead of the restore batch.
		/// </summary>
		private bool m_bIsMultiUser = false;

		/// <summary>
		/// Reused between calls; each Prepare method empties it before appending.
		/// </summary>
		System.Text.StringBuilder m_builder = new System.Text.StringBuilder();
		string m_sDatabase = string.Empty;
		string m_sDevice = string.Empty;

		#region Public Properties

		public string DatabaseName
		{
			get { return m_sDatabase; }
			set { m_sDatabase = value; }
		}

		public string DeviceName
		{
			get { return m_sDevice; }
			set { m_sDevice = value; }
		}

		public bool ResetMultiUserMode
		{
			set { m_bIsMultiUser = value; }
		}

		#endregion

		public DbRestoreCommand()
			: base("[dbo].[SpRestoreDatabase]")
		{
		}

		#region Public Methods

		public override bool Execute()
		{
			if (!InitDefaultDatabaseName())
			{
				return false;
			}
			// The device path is required even when only multi-user mode is requested.
			if(string.IsNullOrEmpty(m_sDevice))
			{
				return false;
			}

			DbProviderProperties properties = DbProviderProperties.Instance;
			// The connection goes to master because a database cannot be restored by a session
			// that is using it.
			string sConnectionString = properties.ConnectionStringForDatabase(cnsMasterDatabase);

			// Drops this process's pooled connections before the batch changes the database's user
			// mode.
			EntityFactory.ClearConnectionPool();

			using (EntityConnection conn = EntityFactory.CreateConnection(sConnectionString, false))
			{
				System.Data.Common.DbCommand dbCommand = conn.Command;
				dbCommand.CommandTimeout = Timeout;

				if (m_bIsMultiUser)
				{
					dbCommand.CommandText = PrepareMultiUserCommand();
				}
				else
				{
					dbCommand.CommandText = PrepareRestoreCommand();
				}

				conn.Open();

				dbCommand.ExecuteNonQuery();

				conn.Close();
			}

			DbMaintenanceOwner owner = DbMaintenanceOwner.Instance;
			// wait maximum 30 seconds while database is not accesible for other connections
			for(int i=0;i<6;i++)
			{
				try
				{
					System.Threading.Thread.Sleep(5000);
					owner.LockMaintenance(false, true);
				} 
				catch
				{
					continue; // try several times
				}
				break;
			}

			return true;
		}

		#endregion

		#region Private & Protected Methods

		private bool InitDefaultDatabaseName()
		{
			// check external database name has been set
			if (String.IsNullOrEmpty(m_sDatabase))
			{
				m_sDatabase = DbProviderProperties.Instance.DatabaseName;
			}

			// conform name to table and field rule
			if (!string.IsNullOrEmpty(m_sDatabase))
			{
				// Conforming runs on both supplied and default names, so the name used in the SQL
				// is always the conformed form.
				m_sDatabase = EntityFactory.SqlAssistant.ConformEntityName(m_sDatabase);
			}

			return !string.IsNullOrEmpty(m_sDatabase);
		}

		private string PrepareRestoreCommand()
		{
			m_builder.Remove(0, m_builder.Length);

			// For example, database Db and device C:\b's.bak give "ALTER DATABASE Db SET
			// SINGLE_USER WITH ROLLBACK IMMEDIATE;RESTORE DATABASE Db FROM DISK =
			// 'C:\b''s.bak';ALTER DATABASE Db SET MULTI_USER;". Rolling back other sessions gives
			// RESTORE exclusive access, and doubling the quote keeps the path inside the T-SQL
			// literal.
			m_builder.Append(cnsAlterDatabase + m_sDatabase + cnsSingleUser + ";");
			m_builder.Append(cnsRestoreDatabase + m_sDatabase + " FROM DISK = '" + m_sDevice.Replace("'", "''") + "';");
			m_builder.Append(cnsAlterDatabase + m_sDatabase + cnsMultiUser + ";");

			return m_builder.ToString();
		}

		private string PrepareMultiUserCommand()
		{
			m_builder.Remove(0, m_builder.Length);

			m_builder.Append(cnsAlterDatabase + m_sDatabase + cnsMultiUser);

			return m_builder.ToString();
		}

		#endregion
	}
}
