/*
 * Finds the quote strings to put around a literal value for one column on an IBM-style OLE DB
 * connection. The column's numeric DATA_TYPE is read from the Columns schema collection. It is
 * then matched against the SQL_TYPE of each row from the shared provider data-types cache, and
 * that row's LITERAL_PREFIX and LITERAL_SUFFIX become the delimiters. Missing input, a connection
 * that will not open, a schema error, an unknown column or an empty type table each fall back to a
 * single quote.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace Seagull.Data.Core.DataAccess
{
   public class IBMDatabase : Database
   {
      public IBMDatabase(ConnectionType connectionType) : base(connectionType)
      {
      }

      public override void GetLiteralDelimiters(DbConnection dbConnection, FieldName fieldName, out string startLiteralDelimiter,
         out string endLiteralDelimiter, out Exception exception)
      {
         exception = null;

         if (dbConnection == null ||
            fieldName == null)
         {
            _log.Assert("missing input parameters");
            startLiteralDelimiter = "'";
            endLiteralDelimiter = "'";
            return;
         }

         // The four slots follow the Columns restriction order of catalog, schema, table and
         // column. A blank table name becomes null, so the search is not limited to one table.
         string[] restrictions =
            {
               null,
               null,
               (String.IsNullOrWhiteSpace(fieldName.TableName) ? null : fieldName.TableName),
               fieldName.ColumnName
            };

         DataTable schema;
         try
         {
            dbConnection.Open();
            // Open can return without throwing yet leave the connection closed, so the state is
            // checked before the schema is requested.
            if (dbConnection.State == ConnectionState.Closed)
            {
               _log.Assert("Could not open connection.");
               startLiteralDelimiter = "'";
               endLiteralDelimiter = "'";
               return;
            }

            schema = dbConnection.GetSchema("Columns", restrictions);
         }
         catch (Exception e)
         {
            _log.Warning(e.FlattenMessage());
            startLiteralDelimiter = "'";
            endLiteralDelimiter = "'";
            return;
         }
         finally
         {
            // Runs on every exit from the try, including the early return and the catch, so the
            // schema query never leaves the connection open.
            if(dbConnection.State == ConnectionState.Open)
            {
               dbConnection.Close();
            }
         }
         if (schema != null)
         {
            
            // Both sides go through ToString and Convert.ToInt32 so that differing boxed integer
            // types still compare equal. An empty result falls back to a single quote.
            if (schema.Rows.Count == 0)
            {
               _log.Info("Column not found in schema.");
               startLiteralDelimiter = "'";
               endLiteralDelimiter = "'";
               return;
            }
            // Only the first row is used, so if the restrictions match the column in several
            // tables, the first one decides the type.
            var dataType = Convert.ToInt32(schema.Rows[0]["DATA_TYPE"].ToString());
            var dataTypesSchema = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(_connectionType,
               dbConnection, out exception);
            if (dataTypesSchema.IsNullOrEmpty())
            {
               _log.Info("ProviderDataTypesSingleton.GetDataTypesSchema returned null.");
               startLiteralDelimiter = "'";
               endLiteralDelimiter = "'";
               return;
            }
            foreach (DataRow row in dataTypesSchema.Rows)
            {
               if (Convert.ToInt32(row["SQL_TYPE"].ToString()) == dataType)
               {
                  // The as casts give null when the provider stores DBNull for a type with no
                  // literal prefix or suffix.
                  startLiteralDelimiter = row["LITERAL_PREFIX"] as string;
                  endLiteralDelimiter = row["LITERAL_SUFFIX"] as string;
                  return;
               }
            }
         }

         _log.Assert("Matching types not found.");
         // Reached when the schema table is null or no SQL_TYPE matches. Unlike the other
         // fallbacks, this leaves both delimiters null.
         startLiteralDelimiter = null;
         endLiteralDelimiter = null;
      }

      readonly static Log
         _log = new Log();
   }
}
