/*
 * Adapts a SAP IDoc file source to the shared DatabaseInterface contract. The constructor sets the
 * connection type and square-bracket field quoting, and stores a provider parameters string. Every
 * connection and data adapter created here receives that string along with the connection string.
 * Column discovery opens a connection and reads its schema table row by row. Forward-only record
 * sets, DISTINCT, command builders and joins are all reported as unavailable, and a WHERE clause
 * is built only after query column info is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Seagull.Framework.Logging;
using Seagull.Data.ClientBase;
using Seagull.Data.Core;
using Seagull.Data.SAPIDocFileClient;
#pragma warning disable 1591

namespace Seagull.Data.Databases
{
    public class SAPIDocFileDatabaseInterface : DatabaseInterface
    {
        public SAPIDocFileDatabaseInterface(
            string connectionString, 
            string credentials, 
            string providerParametersString)
            : base(connectionString, credentials)
        {
            DatabaseType = ConnectionType.SAPIDoc;
            // Field names are quoted with square brackets.
            _fieldStartQuote = "[";
            _fieldEndQuote = "]";

            ConnectionString = connectionString;
            ProviderParametersString = providerParametersString;
        }

        public string ProviderParametersString { get; set; }
        private static Log _log = new Log();

        public override bool SupportsForwardReadOnlyRecordSet
        {
            get { return false; }
        }

        public override bool SupportsDistinctKeyword
        {
            get { return false; }
        }

        public override System.Data.Common.DbCommandBuilder CreateDbCommandBuilder(
            System.Data.Common.DbDataAdapter dbDataAdapter)
        {
            _log.Assert("SAP IDoc provider does not support CommandBuilder.");
            return null;
        }

        public override DbDataAdapter CreateDbDataAdapter(string command)
        {
            SAPIDocFileDbDataAdapter da 
                = new SAPIDocFileDbDataAdapter(ConnectionString, command, ProviderParametersString);

            // Adapter construction errors are copied to ErrorMessage and null is returned, so
            // callers must check the result for null.
            if (string.IsNullOrEmpty(da.ErrorMessage) == false)
            {
                ErrorMessage = da.ErrorMessage;
                return null;
            }
            return da;
        }

        public override DbConnection CreateDbConnection()
        {
            // Both connections and column discovery depend on the provider parameters, so a null
            // value is flagged here before use.
            _log.Assert(ProviderParametersString != null, "ProviderParametersString is null");
            return new SAPIDocFileDbConnection(ConnectionString, ProviderParametersString);
        }

        public override void GetColumnNames(
            string tableName, 
            out List<string> columns, 
            out List<string> dataTypes, 
            out string adoDotNetErrorMessage)
        {
            columns = new List<string>();
            dataTypes = new List<string>();
            adoDotNetErrorMessage = string.Empty;

            using (SAPIDocFileDbConnection cn = CreateDbConnection() as SAPIDocFileDbConnection)
            {
                cn.Open();
                // If opening fails, the connection's file-open error becomes the out message, and
                // columns and dataTypes stay empty.
                if (cn.IsOpen())
                {
                    DataTable dataTable = cn.GetSchema();

                    // Each schema row adds one name and one type, so both lists share indexes.
                    foreach (DataRow row in dataTable.Rows)
                    {
                        columns.Add(row["ColumnName"].ToString());
                        dataTypes.Add(row["DataType"].ToString());
                    }

                    cn.Close();
                }
                else
                {
                    adoDotNetErrorMessage = cn.FileOpenErrorMessage;
                }
            }
        }

        public override JoinMethod GetJoinSupport(out Exception exception)
        {
            exception = null;
            return JoinMethod.NotSupported;
        }

        public override string CreateWhereClause(SqlComponents sqlComponents, out Exception exception)
        {
            exception = null;

            SqlParserComponents parseComponents = sqlComponents as SqlParserComponents;
            // If the column info cannot be set, an empty string means no WHERE clause, and
            // exception holds whatever SetQueryDataColumnInfo reported.
            if (SetQueryDataColumnInfo(parseComponents, out exception))
            {
                return base.CreateWhereClause(sqlComponents, out exception);
            }
            return string.Empty;
        }
    }
}
