/*
 * Oracle interface that uses the managed Oracle client for connections, adapters and command
 * builders. Field names are quoted with double quotes, and the credentials are merged into the
 * connection string. Row limits use a ROWNUM condition in the WHERE clause instead of TOP N. Join
 * support is reported as SQL joins only, without a provider lookup.
 */
namespace Seagull.Data.Databases
{
	using System;
	using System.Data.Common;
	using Oracle.ManagedDataAccess.Client;
	using Seagull.Data.Core;
	using Seagull.Framework;
	using Seagull.Framework.Logging;
	using CommonDatabaseUtility = Seagull.Data.Core.DatabaseUtility;

	public class OracleDatabaseInterface : SqlDatabaseInterface
	{
		public OracleDatabaseInterface(string connectionString, string credentials)
			: base(connectionString, credentials)
		{
			this.DatabaseType = ConnectionType.Oracle;
			this._fieldStartQuote = "\"";
			this._fieldEndQuote = "\"";
			this.ConnectionString = CommonDatabaseUtility.GetConnectionStringWithUsernameAndPassword(this.DatabaseType, connectionString, credentials);
		}

		/// <summary>
		/// Paired with the ROWNUM flag below, since Oracle SQL has no TOP clause.
		/// </summary>
		protected override bool UseTopNToLimitRowsFetched
		{
			get { return false; }
		}

		protected override bool UseWhereRownumToLimitRowsFetched
		{
			get { return true; }
		}

		public override DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter)
		{
			// The as-cast yields null for any adapter that is not an OracleDataAdapter.
			return new OracleCommandBuilder(dbDataAdapter as OracleDataAdapter);
		}

		public override DbDataAdapter CreateDbDataAdapter(string command)
		{
			return new OracleDataAdapter(command, this.ConnectionString);
		}

		public override System.Data.Common.DbConnection CreateDbConnection()
		{
			return new OracleConnection(this.ConnectionString);
		}

		public override JoinMethod GetJoinSupport(out Exception exception)
		{
			exception = null;
			return JoinMethod.Sql;
		}

		public override bool BuildCustomSQLColumnDataFromSchemaTable
		{
			get { return false; }
		}

		#region Private variables

		/// <summary>
		/// Static variable to set up logging.
		/// </summary>
		private static Log _log = new Log();

		#endregion
	}
}
