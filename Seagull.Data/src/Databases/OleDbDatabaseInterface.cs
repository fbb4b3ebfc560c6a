/*
 * OLE DB interface for general providers: the constructor merges the credentials into the
 * connection string. Unlike the base class's fixed answer, join support is asked of the provider
 * through a short-lived connection and cached.
 */
namespace Seagull.Data.Databases
{
	using System;
	using System.Data.Common;
	using System.Data.OleDb;
	using Seagull.Data.Core;
	using Seagull.Framework;
	using Seagull.Framework.Logging;
	using CommonDatabaseUtility = Seagull.Data.Core.DatabaseUtility;

	public class OleDbDatabaseInterface : OleDbBaseDatabaseInterface
	{
		/// <summary>
		/// None means the lookup has not yet given a result.
		/// </summary>
		private JoinMethod JoinMethodsSupported = JoinMethod.None;
		
		public OleDbDatabaseInterface(string connectionString, string credentials)
			: base(connectionString, credentials)
		{
			this.DatabaseType = ConnectionType.OLEDB;
			this.ConnectionString = CommonDatabaseUtility.GetConnectionStringWithUsernameAndPassword(this.DatabaseType, connectionString, credentials);
		}

		public override JoinMethod GetJoinSupport(out Exception exception)
		{
			exception = null;

			// A None result leaves the cache empty, so the lookup repeats on the next call.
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
