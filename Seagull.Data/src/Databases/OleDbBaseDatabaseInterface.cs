/*
 * Base for the OLE DB interfaces: it creates OleDb connections, adapters and command builders from
 * the connection string that each subclass sets. Its join support is a fixed answer of SQL and
 * query joins, given without contacting the provider.
 */
namespace Seagull.Data.Databases
{
	using System;
	using System.Data.Common;
	using System.Data.OleDb;
	using Seagull.Data.Core;
	using Seagull.Framework;
	using Seagull.Framework.Logging;

	public class OleDbBaseDatabaseInterface : SqlDatabaseInterface
	{
		public OleDbBaseDatabaseInterface(string connectionString, string credentials)
			: base(connectionString, credentials)
		{
		}

		public override DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter)
		{
			// The as-cast yields null for any adapter that is not an OleDbDataAdapter.
			return new OleDbCommandBuilder(dbDataAdapter as OleDbDataAdapter);
		}

		public override DbDataAdapter CreateDbDataAdapter(string command)
		{
			return new OleDbDataAdapter(command, this.ConnectionString);
		}

		public override DbConnection CreateDbConnection()
		{
			return new OleDbConnection(this.ConnectionString);
		}

		public override JoinMethod GetJoinSupport(out Exception exception)
		{
			exception = null;
			// No connection is opened, so exception is always null.
			return JoinMethod.Sql | JoinMethod.Query;
		}

		#region Private variables

		/// <summary>
		/// Static variable to set up logging.
		/// </summary>
		private static Log _log = new Log();

		#endregion
	}
}
