/*
 * Adds SQL Server specifics. Three readers turn a DateTimeOffset, a TimeSpan or a float column
 * into text, and the literal-delimiter lookup maps a column's type to the prefix and suffix the
 * provider reports. The lookup first asks the Columns schema collection for the named table and
 * column. If that gives no rows, it reads the whole collection and takes the first row whose
 * COLUMN_NAME matches, from any table. The DATA_TYPE name found either way is matched against
 * TypeName in the shared provider data-types cache, and every fallback yields N' and ', the
 * Unicode string literal form.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace Seagull.Data.Core.DataAccess
{
	public class SqlServerDatabase : Database
	{
		public SqlServerDatabase(ConnectionType connectionType) : base(connectionType)
		{
		}

		/// <summary>
		/// Asserts and then guards, so a null or non-SqlClient reader gives an empty string instead
		/// of an exception. The value is formatted with the current culture's default
		/// DateTimeOffset format.
		/// </summary>
		public override string GetDateTimeOffsetAsString(DbDataReader dbDataReader, int column)
		{
			_log.Assert(null != dbDataReader, "null dbDataReader");
			if (null == dbDataReader)
			{
				return "";
			}
			_log.Assert(dbDataReader is SqlDataReader, "dbDataAdapter is not SqlDataAdapter");
			if (!(dbDataReader is SqlDataReader))
			{
				return "";
			}
			return ((SqlDataReader) dbDataReader).GetDateTimeOffset(column).ToString();
		}

	   public override void GetLiteralDelimiters(DbConnection dbConnection, FieldName fieldName,
	      out string startLiteralDelimiter, out string endLiteralDelimiter, out Exception exception)
	   {
	      exception = null;

	      if (dbConnection == null ||
	          fieldName == null)
	      {
	         _log.Assert("missing input parameters");
	         startLiteralDelimiter = "N'";
	         endLiteralDelimiter = "'";
	         return;
	      }

	      // The restriction slots are catalog, owner, table and column. A blank table name becomes
	      // null, so the column can match in any table.
	      string[] restrictions =
	      {
	         null,
	         null,
	         (string.IsNullOrWhiteSpace(fieldName.TableName) ? null : fieldName.TableName),
	         fieldName.ColumnName
	      };

	      DataTable schema;
	      try
	      {
	         dbConnection.Open();
	         // Any failure while opening the connection or running the query lands in the catch
	         // below and gives the Unicode-literal fallback.
	         schema = dbConnection.GetSchema("Columns", restrictions);
	         dbConnection.Close();

	      }
	      catch (Exception e)
	      {
	         _log.Warning(e.FlattenMessage());
	         startLiteralDelimiter = "N'";
	         endLiteralDelimiter = "'";
	         return;
	      }
	      if (schema != null)
	      {
	         // An empty result triggers a second, unrestricted read of the Columns collection,
	         // which is then filtered here by column name alone.
	         if (schema.Rows == null  ||  schema.Rows.Count == 0)
	         {
	            try
	            {
	               dbConnection.Open();
	               schema = dbConnection.GetSchema("Columns");
	               dbConnection.Close();
	            }
	            catch (Exception e)
	            {
	               _log.Warning(e.FlattenMessage());
	               startLiteralDelimiter = "N'";
	               endLiteralDelimiter = "'";
	               return;
	            }
	            // The comparison is ordinal and case-sensitive. When a column name such as Id
	            // exists in several tables, the first row returned wins, whatever table was
	            // requested.
	            var found = schema.Rows.Cast<DataRow>().Where(curRow => curRow["COLUMN_NAME"] as string == fieldName.ColumnName).ToArray();
	            if (found == null  ||   found.Length < 1)
	            {
	               _log.Info("Failed to GetSchema for column \"" + fieldName.ColumnName + "\"");
	               startLiteralDelimiter = "N'";
	               endLiteralDelimiter = "'";
	               return;
	            }
	            var typeName = found[0]["DATA_TYPE"] as string;

	            var dataTypesSchema = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(_connectionType, dbConnection, out exception);
	            if (dataTypesSchema.IsNullOrEmpty())
	            {
	               _log.Info("ProviderDataTypesSingleton.GetDataTypesSchema returned null.");
	               startLiteralDelimiter = "N'";
	               endLiteralDelimiter = "'";
	               return;
	            }

	            // The loop ends at the first row whose TypeName equals the DATA_TYPE found above,
	            // and that row's prefix and suffix are returned.
	            foreach (DataRow row in dataTypesSchema.Rows)
	            {
	               if (row["TypeName"] as string == typeName)
	               {
	                  startLiteralDelimiter = row["LiteralPrefix"] as string;
	                  endLiteralDelimiter = row["LiteralSuffix"] as string;
	                  return;
	               }
	            }
	         }
	         else
	         {
	            // The restricted query found the column, so its first row supplies the type name.
	            var typeName = schema.Rows[0]["DATA_TYPE"] as string;

	            var dataTypesSchema = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(_connectionType, dbConnection, out exception);
	            if (dataTypesSchema.IsNullOrEmpty())
	            {
	               _log.Info("ProviderDataTypesSingleton.GetDataTypesSchema returned null.");
	               startLiteralDelimiter = "N'";
	               endLiteralDelimiter = "'";
	               return;
	            }
	            foreach (DataRow row in dataTypesSchema.Rows)
	            {
	               if (row["TypeName"] as string == typeName)
	               {
	                  startLiteralDelimiter = row["LiteralPrefix"] as string;
	                  endLiteralDelimiter = row["LiteralSuffix"] as string;
	                  return;
	               }
	            }
	         }
	      }

	      // Reached when no TypeName matches in either branch or the schema table is null.
	      _log.Assert("Matching types not found.");
	      startLiteralDelimiter = "N'";
	      endLiteralDelimiter = "'";
	   }

      /// <summary>
      /// Uses the same guard pattern as GetDateTimeOffsetAsString. The TimeSpan is rendered in its
      /// culture-invariant default format, for example 01:30:00 for ninety minutes.
      /// </summary>
      public override string GetTimeSpanAsString(DbDataReader dbDataReader, int column)
		{
			_log.Assert(null != dbDataReader, "null dbDataReader");
			if (null == dbDataReader)
			{
				return "";
			}
			_log.Assert(dbDataReader is SqlDataReader, "dbDataAdapter is not SqlDataAdapter");
			if (!(dbDataReader is SqlDataReader))
			{
				return "";
			}
			return ((SqlDataReader) dbDataReader).GetTimeSpan(column).ToString();
		}

		/// <summary>
		/// Reads the value as SqlSingle, so a database NULL is read without throwing, unlike
		/// GetFloat. The result is the SqlSingle's own text.
		/// </summary>
		public override string GetSingleAsString(DbDataReader dbDataReader, int column)
		{
			_log.Assert(null != dbDataReader, "null dbDataReader");
			if (null == dbDataReader)
			{
				return "";
			}
			_log.Assert(dbDataReader is SqlDataReader, "dbDataAdapter is not SqlDataAdapter");
			if (!(dbDataReader is SqlDataReader))
			{
				return "";
			}
			return ((SqlDataReader) dbDataReader).GetSqlSingle(column).ToString();
		}

		readonly static Log
			_log = new Log();
	}
}
