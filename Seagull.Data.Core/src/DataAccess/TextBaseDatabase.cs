/*
 * Supplies literal delimiters for text-file style connections. It uses single quotes by default,
 * and no delimiters when the connection can report field types and says the field is not a string.
 */
using System;
using System.Data.Common;

namespace Seagull.Data.Core.DataAccess
{
    public class TextBaseDatabase : Database
    {
        public TextBaseDatabase(ConnectionType connectionType) : base(connectionType)
        {
		}

		//--------------------------------
		// TextBaseDatabase::GetLiteralDelimiters
		//--------------------------------
		public override void GetLiteralDelimiters(DbConnection dbConnection, FieldName fieldName, out string startLiteralDelimiter, out string endLiteralDelimiter, out Exception exception)
		{
			exception = null;

			startLiteralDelimiter = "'";
			endLiteralDelimiter = "'";

			// A connection that does not implement IFieldTypeProvider keeps the single quotes, so
			// string quoting is the fallback.
			var connection = dbConnection as IFieldTypeProvider;

			if (connection != null && !connection.IsStringField(fieldName.FullyQualifiedWithQuotesEscaped))
			{
				startLiteralDelimiter = null;
				endLiteralDelimiter = null;
			}
		}
	}
}
