/*
 * Loads a text file into a cached internal table on demand and copies rows from it into callers'
 * DataTables. Fill calls LazyInitializeTables, which reuses the cache when nothing relevant
 * changed. Otherwise it checks the connection, opens a reader, parses the command into fields,
 * filter, order and limit, then loads and reduces the rows. On failure it sets ErrorMessage and
 * leaves the table null, so Fill returns zero.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Seagull.Framework.Extensions;
using Seagull.Data.ClientBase;
using Seagull.Data.Core;
using Seagull.IO;

namespace Seagull.Data.TextFileClient
{
    public class TextFileDbDataAdapter : ClientDbDataAdapter
    {
        /// <summary>
        /// Schema handed to each connection that this adapter builds from a connection string; it
        /// stays null when the parameterless constructor is used.
        /// </summary>
        private List<FieldData> _lastKnownSchema = null;

        public TextFileDbDataAdapter() : base() { }

        public TextFileDbDataAdapter(string connectionString, string command, string providerParameters, List<FieldData> lastKnownSchema) : this()
        {
            _lastKnownSchema = lastKnownSchema;
            LazyInitializeTables(connectionString, command, providerParameters);
        }

        protected void LazyInitializeTables(string connectionString, string command, string providerParameters)
        {
            var conn = new TextFileDbConnection(connectionString, providerParameters, _lastKnownSchema);
            CaseSensitiveQuery = conn.CaseSensitiveQuery;
            LazyInitializeTables(conn, command);
        }

        protected override void LazyInitializeTables(IDbConnection connection, string command)
        {
            // Keeps the flag from the previous load so the cache test below can tell whether case
            // sensitivity changed along with the connection.
            var fileDbCase = CaseSensitiveQuery;
            var conn = connection as TextFileDbConnection;
            if (conn != null)
            {
                CaseSensitiveQuery = conn.CaseSensitiveQuery;
            }
            // The cached table is reused only when both the command text and case sensitivity
            // match the last load; the connection string is recorded but not compared.
            if (_dataTable != null &&
                _commandString == command && 
                fileDbCase == CaseSensitiveQuery)
            {
                return;
            }
            // Cleared first so that every early return below leaves Fill with no table and zero
            // rows.
            _dataTable = null;
            _connectionString = connection.ConnectionString;
            _commandString = command;

            var fileDbConnection = connection as TextFileDbConnection;
            if (fileDbConnection == null ||
                fileDbConnection.ConnectionStringErrorCode !=
                TextFileDbConnectionStringBuilder.TextFileDbConnectionStringErrorCode.None)
            {
                ErrorMessage = "Text File Db Connection String Error - Programming Error";
                return;
            }
            var reader = new TextFileDbDataReader(fileDbConnection);
            if (!fileDbConnection.IsOpen())
            {
                ErrorMessage = fileDbConnection.FileOpenErrorMessage;
                return;
            }
            List<string> fieldList;
            string filterCommandString;
            string orderCommandString;
            int limitNumber;
            Exception parsingError;

            if (!ParseCommandString(connection, ConnectionType.TextFileDb, out fieldList, out filterCommandString, out orderCommandString,
                out limitNumber, out parsingError))
            {
                if (parsingError != null)
                {
                    ErrorMessage = parsingError.FlattenMessage();
                }
                // The reader opened the file; nothing will read it now.
                reader.Close();
                return;
            }


            if (fieldList == null || fieldList.Count == 0)
            {
                // With no field list, filter or ordering, a positive limit is met by loading just
                // that many rows; for example, a limit of 10 reads 10 rows and skips the reduction
                // step.
                if (string.IsNullOrEmpty(filterCommandString) && string.IsNullOrEmpty(orderCommandString) && limitNumber > 0)
                {
                    LoadInternalTable(fileDbConnection, reader, limitNumber);
                    return;
                }
            }
            // In every other case all rows are loaded, then narrowed by the field list, filter,
            // ordering and limit.
            LoadInternalTable(fileDbConnection, reader, Int32.MaxValue);
            ReduceInternalTable(fieldList, filterCommandString, orderCommandString, limitNumber);
        }

        protected override int Fill(DataTable[] dataTables, int startRecord, int maxRecords, IDbCommand command, CommandBehavior behavior)
        {
            LazyInitializeTables(command.Connection, command.CommandText);
            if (_dataTable == null)
            {
                return 0;
            }
            if (maxRecords == 0)
            {
                // Zero means no cap, and subtracting startRecord keeps startRecord + maxRecords
                // from overflowing; for example, a startRecord of 5 gives a bound of exactly
                // Int32.MaxValue.
                maxRecords = Int32.MaxValue - startRecord;
            }
            int count = 0;
            foreach (var dt in dataTables)
            {
                // A table is filled when it is unnamed or shares the internal table's name, and
                // each such table receives the same rows; the count adds up across tables, so from
                // start 0 two unnamed tables and 3 rows return 6.
                if (string.IsNullOrWhiteSpace(dt.TableName) || dt.TableName == _dataTable.TableName)
                {
                    InitializeEmptyTable(dt);
                    for (int i = startRecord; i < startRecord + maxRecords && i < _dataTable.Rows.Count; i++)
                    {
                        AppendRow(dt, i);
                        count++;
                    }
                }
            }
            return count;
        }
    }
}
