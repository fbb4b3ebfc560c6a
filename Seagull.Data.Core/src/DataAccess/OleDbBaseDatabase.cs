/*
 * Serves as the base of AccessDatabase and ExcelDatabase and finds the literal prefix and suffix
 * for one column. It opens the connection, reads the column's DATA_TYPE from the Columns schema
 * (restricted by table and column name), and closes the connection. It then asks
 * ProviderDataTypesSingleton for the provider's data types and takes LiteralPrefix and
 * LiteralSuffix from the first row whose NativeDataType equals that code. On missing input, an
 * open failure, an empty schema or an unmatched type, both delimiters come back null.
 */
using System;
using System.Data;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using System.Data.Common;

namespace Seagull.Data.Core.DataAccess
    {
    public class OleDbBaseDatabase : Database
        {
        private static Log _log = new Log();

        public OleDbBaseDatabase(ConnectionType connectionType) :
            base(connectionType)
            {
        }

        public override void GetLiteralDelimiters(DbConnection dbConnection, FieldName fieldName, out string startLiteralDelimiter, out string endLiteralDelimiter, out Exception exception)
            {
            exception = null;

            // A null connection or field name returns at once, before any connection is opened.
            if (dbConnection == null || fieldName == null)
                {
                _log.Assert("missing input parameters");
                startLiteralDelimiter = null;
                endLiteralDelimiter = null;
                return;
                }

            // A null entry leaves that restriction open. With no table name, the column is looked
            // up in every table.
            string[] restrictColumns = 
            {
                null, // catalog
                null, //schema
                string.IsNullOrWhiteSpace(fieldName.TableName)?null: fieldName.TableName, // tablename
                fieldName.ColumnName // column name
            };

            try
            {
                dbConnection.Open();
                if (dbConnection.State == System.Data.ConnectionState.Closed)
                {
                    _log.Assert("Could not open connection.");
                    startLiteralDelimiter = null;
                    endLiteralDelimiter = null;
                    return;
                }
            }
            catch (Exception ex)
            {
                _log.Warning (ex.FlattenMessage());
                startLiteralDelimiter = null;
                endLiteralDelimiter = null;
                return;
            }

            // GetSchema runs outside the try, so an exception from it propagates to the caller
            // rather than becoming null delimiters.
            DataTable columnsDataTableSchema = dbConnection.GetSchema("Columns", restrictColumns);

            dbConnection.Close();

            if (columnsDataTableSchema.Rows.Count == 0)
            {
                _log.Info("Column schema returned no rows.");
                startLiteralDelimiter = null;
                endLiteralDelimiter = null;
                return;
            }

            // A DBNull or non-numeric DATA_TYPE makes Convert.ToInt32 throw a FormatException.
            // Example: if it reads 7, the first data-type row whose NativeDataType converts to 7
            // supplies the delimiters.
            int columnType = Convert.ToInt32(columnsDataTableSchema.Rows[0]["DATA_TYPE"].ToString());

            DataTable dataTableDataTypes = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(
                                                    this._connectionType, 
                                                    dbConnection,
                                                    out exception);

            // When no usable table comes back, exception keeps whatever GetDataTypesSchema placed
            // in it.
            if (dataTableDataTypes.IsNullOrEmpty())
            {
                _log.Info("ProviderDataTypesSingleton.GetDataTypesSchema returned null.");
                startLiteralDelimiter = null;
                endLiteralDelimiter = null;
                return;
            }

            foreach (DataRow dataRow in dataTableDataTypes.Rows)
            {
                // The loop returns on the first match, so duplicate type codes resolve to the
                // earliest row.
                if (Convert.ToInt32(dataRow["NativeDataType"].ToString()) == columnType)
                {
                    // `as string` turns DBNull into null, so a missing prefix or suffix is
                    // reported as null.
                    startLiteralDelimiter = dataRow["LiteralPrefix"]  as string;
                    endLiteralDelimiter = dataRow["LiteralSuffix"]  as string;
                    return;
                }
            }

            _log.Assert("Matching types not found.");
            startLiteralDelimiter = null;
            endLiteralDelimiter = null;
        }
    }
}
