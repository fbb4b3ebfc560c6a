/*
 * OLE DB interface for UDL sources; the connection string is stored as given, with no credentials
 * merged in.
 */
namespace Seagull.Data.Databases
{
	using Seagull.Data.Core;

	public class UDLDatabaseInterface : OleDbBaseDatabaseInterface
	{
		public UDLDatabaseInterface(string connectionString, string credentials)
			: base(connectionString, credentials)
		{
			this.DatabaseType = ConnectionType.UDL;
			this.ConnectionString = connectionString;
		}
	}
}
