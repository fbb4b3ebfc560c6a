/*
 * Sets up the OLE DB base interface for Excel sources, with field names quoted by backticks.
 */
namespace Seagull.Data.Databases
{
	using Seagull.Data.Core;

	public class ExcelOleDbDatabaseInterface : OleDbBaseDatabaseInterface
	{
		public ExcelOleDbDatabaseInterface(string connectionString, string credentials) : base(connectionString, credentials)
		{
			this.DatabaseType = ConnectionType.ExcelOLEDB;
			this._fieldStartQuote = "`";
			this._fieldEndQuote = "`";
			// Stored unchanged, so the credentials argument is not merged into it here.
			this.ConnectionString = connectionString;
		}
	}
}
