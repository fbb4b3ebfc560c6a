/*
 * Maps a ConnectionType to the matching Database subclass and passes the type on to its
 * constructor. TextFile and SAPIDocFile share TextBaseDatabase, and OLEDB and UDL share
 * OleDbBaseDatabase.
 */
using Seagull.Framework.Logging;

namespace Seagull.Data.Core.DataAccess
{
	public class DatabaseFactory
	{
		public static Database CreateDatabase(ConnectionType connectionType)
		{
			switch (connectionType)
			{
				case ConnectionType.SqlServer:

					return new SqlServerDatabase(connectionType);

				case ConnectionType.Access:

					return new AccessDatabase(connectionType);

				case ConnectionType.Excel:

					return new ExcelDatabase(connectionType);

				case ConnectionType.Informix:

					return new InformixDatabase(connectionType);

				case ConnectionType.Oracle:

					return new OracleDatabase(connectionType);

				case ConnectionType.TextFile:
				case ConnectionType.SAPIDocFile:

					return new TextBaseDatabase(connectionType);

				case ConnectionType.DB2:

					return new DB2Database(connectionType);

				case ConnectionType.OLEDB:
				case ConnectionType.UDL:

					return new OleDbBaseDatabase(connectionType);

				case ConnectionType.ODBC:

					return new ODBCDatabase(connectionType);
			}

			// Any value without a case, such as Unknown, Azure, MySQL, Firebird, SqlServerCE,
			// MongoDB or an OR-ed combination of flags, is logged through Log.Assert and yields
			// null, so callers must check the result.
			var log = new Log();

			log.Assert("invalid connection type");

			return null;
		}
	}
}
