/*
 * Supplies ODBC connections, data adapters and command builders, all built from one connection
 * string into which the constructor merges the given credentials. Join support is asked of the
 * provider through a connection opened just for that query, and the answer is then cached on the
 * instance.
 */
namespace Seagull.Data.Databases
{
	using System;
	using System.Data.Common;
	using System.Data.Odbc;
	using Seagull.Data.Core;
	using Seagull.Framework;
	using Seagull.Framework.Logging;
	using CommonDatabaseUtility = Seagull.Data.Core.DatabaseUtility;

	public class ODBCDatabaseInterface : SqlDatabaseInterface
	{
		/// <summary>
		/// JoinMethod.None marks the cache as not yet filled.
		/// </summary>
		private JoinMethod JoinMethodsSupported = JoinMethod.None;
		
		public ODBCDatabaseInterface(string connectionString, string credentials) : base(connectionString, credentials)
		{
			this.DatabaseType = ConnectionType.ODBC;
			this.ConnectionString = CommonDatabaseUtility.GetConnectionStringWithUsernameAndPassword(this.DatabaseType, connectionString, credentials);
		}

		public override DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter)
		{
			// The as-cast yields null when the adapter passed in is not an OdbcDataAdapter.
			return new OdbcCommandBuilder(dbDataAdapter as OdbcDataAdapter);
		}

		public override DbDataAdapter CreateDbDataAdapter(string command)
		{
			return new OdbcDataAdapter(command, this.ConnectionString);
		}

		public override DbConnection CreateDbConnection()
		{
			return new OdbcConnection(this.ConnectionString);
		}
				
		public override JoinMethod GetJoinSupport(out Exception exception)
		{
			exception = null;

			// A None result is never cached, so the next call queries again; on cached calls
			// exception stays null.
			if(this.JoinMethodsSupported == JoinMethod.None)
			{
				using(DbConnection dbConnection = this.CreateDbConnection())
				{
					this.JoinMethodsSupported = ProviderDataSourceInformationSingleton.GetJoinSupport(this.DatabaseType, dbConnection, out exception);
				}
			}

			return this.JoinMethodsSupported;
		}
	}
}
