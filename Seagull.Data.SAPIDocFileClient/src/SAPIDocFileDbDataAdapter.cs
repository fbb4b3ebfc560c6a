/*
 * Loads an SAP IDoc file through SAPIDocFileDbConnection into a cached internal table and copies
 * its rows into caller tables on Fill. LazyInitializeTables rebuilds that cache only when the
 * command text or case sensitivity changes: it opens a reader, parses the command, then either
 * loads a limited number of rows directly or loads everything and reduces it by fields, sort,
 * where and limit. After the failure paths shown, ErrorMessage may be set and _dataTable stays
 * null, so Fill returns 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Seagull.Data.ClientBase;
using Seagull.Data.Core;
using Seagull.Framework.Extensions;

namespace Seagull.Data.SAPIDocFileClient
{
    public class SAPIDocFileDbDataAdapter : ClientDbDataAdapter
    {
        public SAPIDocFileDbDataAdapter()
            : base()
        {
        }

        public SAPIDocFileDbDataAdapter(string connectionString, string command, string providerParametersString)
            : base()
        {
            LazyInitializeTables(connectionString, command, providerParametersString);
        }

        /// <summary>
        /// Builds a connection from the given strings and adopts its CaseSensitiveQuery before
        /// delegating to the connection overload.
        /// </summary>
        protected void LazyInitializeTables(string connectionString, string commandstring, string providerParametersString)
        {
            var sapIDocFileDbConnection = new SAPIDocFileDbConnection(connectionString, providerParametersString);
            CaseSensitiveQuery = sapIDocFileDbConnection.CaseSensitiveQuery;

            LazyInitializeTables(sapIDocFileDbConnection, commandstring);
        }

        protected override void LazyInitializeTables(System.Data.IDbConnection connection, string command)
        {
            // The previous setting is kept so that a change in case sensitivity invalidates the
            // cache even when the command is the same.
            var oldCaseSensitive = CaseSensitiveQuery;

            var sapIDocFileDbConnection = connection as SAPIDocFileDbConnection;
            if (sapIDocFileDbConnection != null)
            {
                CaseSensitiveQuery = sapIDocFileDbConnection.CaseSensitiveQuery;
            }
            // Cache hit: a table already exists for the same command and the same case setting.
            if (_dataTable != null && _commandString == command && oldCaseSensitive == CaseSensitiveQuery)
            {
                return;
            }

            _dataTable = null;
            _connectionString = connection.ConnectionString;

            _commandString = command;

            SAPIDocFileDbConnection _dbConnection = connection as SAPIDocFileDbConnection;

            if (_dbConnection.ConnectionStringErrorCode != SAPIDocFileDbConnectionStringBuilder.SAPIDocFileDbConnectionStringErrorCode.None)
            {
                ErrorMessage = "SAP IDoc File Db Connection String Error - Programming Error";
                return;
            }

            var dbCommand = new SAPIDocFileDbCommand(_commandString);
            // Constructing the reader opens the connection if it is not open and applies the IDoc
            // field rules, which is why IsOpen is checked only after this.
            var dataReader = new SAPIDocFileDbDataReader(_dbConnection, dbCommand);

            if (!_dbConnection.IsOpen())
            {
                ErrorMessage = _dbConnection.FileOpenErrorMessage;
                return;
            }

            List<string> queryFields;
            string sortOption;
            string whereOption;
            int readLimit;
            Exception exception;
            if (!ParseCommandString(connection, ConnectionType.File, out queryFields, out sortOption, out whereOption, out readLimit, out exception))
            {
                if (exception != null)
                {
                    ErrorMessage = exception.FlattenMessage();
                }

                // The reader opened the file; nothing will read it now.
                dataReader.Close();
                return;
            }
            // With no field list, no sort, no filter and a positive limit, only readLimit records
            // are loaded and nothing is reduced; for example a limit of 10 reads 10 records. Every
            // other case reads the whole file and lets ReduceInternalTable trim it.
            if ((queryFields == null)
                || (queryFields.Count == 0))
            {
                if (String.IsNullOrEmpty(sortOption)
                    && String.IsNullOrEmpty(whereOption)
                    && readLimit > 0)
                {
                    LoadInternalTable(_dbConnection, dataReader, readLimit);
                    return;
                }
            }

            LoadInternalTable(_dbConnection, dataReader, int.MaxValue);

            ReduceInternalTable(queryFields, sortOption, whereOption, readLimit);
        }

        protected override int Fill(DataTable[] dataTables, int startRecord, int maxRecords, IDbCommand command, CommandBehavior behavior)
        {
            LazyInitializeTables(command.Connection, command.CommandText);

            // Zero means no limit; subtracting startRecord keeps startRecord + maxRecords from
            // overflowing, e.g. startRecord 5 gives MaxValue - 5, so the sum is exactly MaxValue.
            if (maxRecords == 0)
            {
                maxRecords = Int32.MaxValue - startRecord;
            }

            if (_dataTable == null)
            {
                return 0;
            }

            int returnValue = 0;
            foreach (var table in dataTables)
            {
                // Only unnamed tables or tables named like the cached one are filled; returnValue
                // adds rows across all of them, so two unnamed tables of 3 rows each return 6.
                if (string.IsNullOrWhiteSpace(table.TableName) ||
                    table.TableName == _dataTable.TableName)
                {
                    InitializeEmptyTable(table);
                    for (int i = startRecord; (i < (startRecord + maxRecords)) && (i < _dataTable.Rows.Count); i++, returnValue++)
                    {
                        AppendRow(table, i);
                    }
                }
            }
            return returnValue;
        }
    }
}
