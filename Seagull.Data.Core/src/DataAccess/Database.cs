/*
 * Supplies the fallback behaviour for database-specific value formatting and literal-delimiter
 * lookup. Each virtual method logs an assertion and returns either an empty string or a single
 * quote for both delimiters. Subclasses override only what their provider supports. The stored
 * connection type is what they pass to the shared provider data-types cache.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using Seagull.Framework.Logging;

namespace Seagull.Data.Core.DataAccess
{
	public class Database
	{
		public Database(ConnectionType connectionType)
		{
			_connectionType = connectionType;
		}

		/// <summary>
		/// When a subclass does not override this, callers get an empty string rather than an
		/// exception.
		/// </summary>
		public virtual string GetDateTimeOffsetAsString(DbDataReader dbDataReader, int column)
		{
			_log.Assert("GetDateTimeOffsetAsString is not implemented.");
			return "";
		}

		public virtual void GetLiteralDelimiters
			(DbConnection dbConnection, FieldName fieldName, out string startLiteralDelimiter, out string endLiteralDelimiter, out Exception exception)
		{
			exception = null;
			startLiteralDelimiter = "'";
			endLiteralDelimiter = "'";
			_log.Assert("GetLiteralDelimiters is not implemented.");
		}

		public virtual string GetTimeSpanAsString(DbDataReader dbDataReader, int column)
		{
			_log.Assert("GetTimeSpanAsString is not implemented.");
			return "";
		}

		public virtual string GetSingleAsString(DbDataReader dbDataReader, int column)
		{
			_log.Assert("GetSingleAsString is not implemented.");
			return "";
		}

		/// <summary>
		/// Read by subclasses when they ask the provider data-types cache for the type table of
		/// this kind of connection.
		/// </summary>
		protected ConnectionType
			_connectionType;

		static Log
			_log = new Log();
	}
}
