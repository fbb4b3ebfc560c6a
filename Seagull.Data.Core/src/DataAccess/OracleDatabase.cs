/*
 * Finds the literal delimiters for one Oracle column by reading its DATATYPE name from the Columns
 * schema collection. That name is matched against the TypeName of each row in the shared provider
 * data-types cache, and the matching row's LiteralPrefix and LiteralSuffix are returned. Missing
 * input, an unknown column, an empty type table or no matching type name all give a single quote
 * on both sides.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace Seagull.Data.Core.DataAccess
{
   public class OracleDatabase : Database
   {
      public OracleDatabase(ConnectionType connectionType) : base(connectionType)
      {
      }

      public override void GetLiteralDelimiters(DbConnection dbConnection, FieldName fieldName, out string startLiteralDelimiter,
         out string endLiteralDelimiter, out Exception exception)
      {
         exception = null;

         if(dbConnection == null ||
            fieldName == null)
         {
            _log.Assert("missing input parameters");
            startLiteralDelimiter = "'";
            endLiteralDelimiter = "'";
            return;
         }

         // Three slots here: the first is left open, the second narrows to the table when one is
         // named, and the third names the column.
         string[] restrictions =
            {
               null,
               (String.IsNullOrWhiteSpace(fieldName.TableName) ? null : fieldName.TableName),
               fieldName.ColumnName
            };

         // The connection is opened only for the schema query and is closed before the data-types
         // cache is consulted, so the cache receives the closed connection.
         dbConnection.Open();
         var schema = dbConnection.GetSchema("Columns", restrictions);
         dbConnection.Close();

         // Uses the first matching row. If the column is not found, the single quote is used.
         if (schema.Rows.Count == 0)
         {
            startLiteralDelimiter = "'";
            endLiteralDelimiter = "'";
            return;
         }
         var typeName = schema.Rows[0]["DATATYPE"] as string;
         var dataTypesSchema = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(_connectionType, dbConnection, out exception);
         if (dataTypesSchema.IsNullOrEmpty())
         {
            _log.Info("ProviderDataTypesSingleton.GetDataTypesSchema returned null.");
            startLiteralDelimiter = "'";
            endLiteralDelimiter = "'";
            return;
         }
         foreach (DataRow row in dataTypesSchema.Rows)
         {
            // Strings compare with ordinal, case-sensitive equality, so the Columns collection and
            // the data-types table must spell the type name identically.
            if (row["TypeName"] as string == typeName)
            {
               startLiteralDelimiter = row["LiteralPrefix"] as string;
               endLiteralDelimiter = row["LiteralSuffix"] as string;
               return;
            }
         }

         _log.Assert("Matching types not found.");
         startLiteralDelimiter = "'";
         endLiteralDelimiter = "'";
      }

      readonly static Log
         _log = new Log();
   }
}
