#region Using

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using Seagull.Data.Core;
using Seagull.Data.ClientBase.Properties;
using Seagull.Framework.Logging;

#endregion

namespace Seagull.Data.ClientBase
{
    /// <summary>
    /// Common handling of data adapters, the exception being
    /// updates, which are not supported by this read-only data.
    /// </summary>
    public abstract class ClientDbDataAdapter : DbDataAdapter
    {
        #region Logging fields

        /// <summary>
        /// Default Seagull log object
        /// </summary>
        private static Log _log = new Log();

        #endregion

        #region Public Constants

        /// <summary>
        /// String identifying the SQL field begin delimiter for an
        /// acceptable select statement.
        /// </summary>
        public const string BeginQuote = "[";

        /// <summary>
        /// String identifying the SQL field end delimiter for an
        /// acceptable select statement.
        /// </summary>
        public const string EndQuote = "]";

        /// <summary>
        /// Data field match string for an acceptable select statement, seen after a field name.
        /// </summary>
        public const string DataStartQuote = "'";

        /// <summary>
        /// Data field match string for an acceptable select statement, seen before a (possibly array) value.
        /// </summary>
        public const string DataEndQuote = "'";

        /// <summary>
        /// End delimiter of an SQL field name, denoted by two "]" characters in succession.
        /// </summary>
        public const string EndQuoteEscaped = "]]";

        #endregion

        #region Protected Fields

        /// <summary>
        /// Internal _data variable for connection string.
        /// </summary>
        protected string _connectionString;

        /// <summary>
        /// Command string to use for filling from specification
        /// </summary>
        protected string _commandString;

        /// <summary>
        /// The _dataTable, subclasses are responsible for filling this.
        /// </summary>
        protected DataTable _dataTable;

        /// <summary>
        /// The _schema table from which the internal_dataTable is created.
        /// </summary>
        protected DataTable _schemaTable;

        /// <summary>
        /// Reusable holder for the string values of a single row.
        /// </summary>
        protected List<string> _rowStrings = new List<string>();

        #endregion

        #region Public Properties

        /// <summary>
        /// The property indicating whether data is accessed in "case
        /// sensitive" mode.
        /// </summary>
        public bool CaseSensitiveQuery { get; set; }

        /// <summary>
        /// Any error message from the most recent operation.
        /// Always starts with a string constant from
        /// <see cref="Properties.Resources"/>, followed by specifics about
        /// the error.
        /// </summary>
        public string ErrorMessage { get; protected set; }

        #endregion

        #region Public Method Overrides

        #region Fill() methods

        /// <summary>
        /// Fill the supplied <see cref="DataSet"/> from this DataAdapter's internal
        /// table if one exists, merging into a table of the same name or
        /// adding a copy of the internal table.
        /// </summary>
        /// <param name="dataSet"><see cref="DataSet"/> object to fill</param>
        /// <returns>The number of rows filled.</returns>
        public override int Fill(DataSet dataSet)
        {
            // Counts only rows this call adds; the merge branch adds whatever the protected Fill
            // reports, the copy branch the copied table's row count.
            int rows = 0;
            if (_dataTable != null)
            {
                // Get any existing table in the dataset of this name
                DataTable copyTable = dataSet.Tables[_dataTable.TableName];
                // A DataSet name lookup returns null rather than throwing when no table matches,
                // which picks the copy branch below.
                if (copyTable != null)
                {
                    // Table by that name exists in the dataset, so do
                    // a merge.
                    rows += Fill(copyTable, null, CommandBehavior.Default);
                }
                else
                {
                    // A copy is added so the caller's data set never shares DataRow objects with
                    // the internal table that later reductions replace.
                    copyTable = _dataTable.Copy();
                    dataSet.Tables.Add(copyTable);
                    rows = copyTable.Rows.Count;
                }
            }
            return rows;
        }

        /// <summary>
        /// Overrides the base DataAdapter's method.
        /// </summary>
        /// <param name="dataSet">DataSet</param>
        /// <param name="schemaType">Type of requested schema</param>
        /// <returns>Array of tables filled.</returns>
        public override DataTable[] FillSchema(DataSet dataSet, SchemaType schemaType)
        {
            // Always returns a one-element array; the element stays null when no schema is loaded,
            // so callers must check it.
            var returnTable = new DataTable[1];
            if (_schemaTable != null)
            {
                // Copied because a DataTable can belong to only one DataSet, and the internal
                // schema table is kept for later use.
                returnTable[0] = _schemaTable.Copy();
                dataSet.Tables.Add(returnTable[0]);
            }
            return returnTable;
        }

        /// <summary>
        /// Fill the supplied <see cref="DataTable"/> from this DataAdapter's internal
        /// table if one exists, else load the internal table and then copy it
        /// into the supplied <see cref="DataTable"/>.
        /// </summary>
        /// <param name="dataTable"><see cref="DataTable"/> to fill</param>
        /// <param name="command">Possible command object that specifies query or tables.
        /// Note that in this case we're OK with a null command.</param>
        /// <param name="behavior">Any command behavior.  No table merge support in this implementation.</param>
        /// <exception cref="IndexOutOfRangeException">If the specified start record or
        /// max records are out of range of the available data, or if offsets/lengths are out of range
        /// of the associated parameter data.</exception>
        /// <returns>The number of rows filled.</returns>
        protected override int Fill(DataTable dataTable, IDbCommand command, CommandBehavior behavior)
        {
            if (command != null)
            {
                // The subclass loads only if nothing is loaded yet, so a second Fill with
                // different command text reuses the first result.
                LazyInitializeTables(command.Connection, command.CommandText);
            }
            if (_dataTable == null)
            {
                return 0;
            }
            // Columns are added only if the target has no rows and no columns; an existing target
            // keeps its own schema and rows are appended to it.
            InitializeEmptyTable(dataTable);
            for (int i = 0; i < _dataTable.Rows.Count; i++)
            {
                AppendRow(dataTable, i);
            }
            // Accepting changes marks the appended rows Unchanged, so the data set does not report
            // them as pending inserts.
            dataTable.AcceptChanges();
            // Returns the internal row count, which equals the rows appended only when every
            // AppendRow call succeeded.
            return _dataTable.Rows.Count;
        }
        
        /// <summary>
        /// Fill the supplied <see cref="DataSet"/> from this DataAdapter's internal
        /// table if one exists, else load the internal table and then copy it into
        /// the supplied <see cref="DataSet"/>, starting at the startRecord specified.
        /// </summary>
        /// <param name="dataSet">The <see cref="DataSet"/> to fill.</param>
        /// <param name="startRecord">Starting record number at which to fill.</param>
        /// <param name="maxRecords">Maximum records to fill.</param>
        /// <param name="srcTable">Name of the source table to fill.</param>
        /// <param name="command">Possible command object that specifies tables or queries.
        /// Note that in this case we're OK with a null command.</param>
        /// <param name="behavior">Any command behavior.  No table merge support provided in this implementation.</param>
        /// <exception cref="IndexOutOfRangeException">If the specified start record or
        /// max records are out of range of the available data, or if offsets/lengths are out of range
        /// of the associated parameter data.</exception>
        /// <returns>The number of rows affected in all DataTable objects.</returns>
        protected override int Fill(
            DataSet dataSet, int startRecord, int maxRecords, string srcTable, IDbCommand command, CommandBehavior behavior)
        {
            if (command != null)
            {
                LazyInitializeTables(command.Connection, command.CommandText);
            }
            if (_dataTable == null)
            {
                return 0;
            }
            if (maxRecords == 0)
            {
                // Zero means no limit; subtracting startRecord keeps startRecord + maxRecords from
                // overflowing int, e.g. start 10 gives a limit of int.MaxValue - 10.
                maxRecords = int.MaxValue - startRecord;
            }
            // The lookup uses the data table's name while a new table takes the schema table's
            // name; both come from the same schema table in LoadInternalTable.
            DataTable existingTable = dataSet.Tables[_dataTable.TableName];
            if (existingTable != null)
            {
                InitializeEmptyTable(existingTable);
            }
            else
            {
                // _schemaTable is dereferenced here, so this path assumes a schema exists whenever
                // _dataTable does.
                existingTable = new DataTable(_schemaTable.TableName);
                InitializeEmptyTable(existingTable);
                dataSet.Tables.Add(existingTable);
            }
            int rows = 0;
            // The upper bound stops at whichever comes first, the requested window or the rows
            // available; a startRecord past the end fills nothing and returns 0.
            for (int i = startRecord; i < (startRecord + maxRecords) && i < _dataTable.Rows.Count; i++)
            {
                AppendRow(existingTable, i);
                rows++;
            }
            existingTable.AcceptChanges();
            return rows;
        }

        #endregion

        #endregion // Public Method Overrides

        #region Protected Methods and Properties

        #region Internal Table Methods

        /// <summary>
        /// Load the internal schema and data tables, if not already loaded,
        /// for the given connection and command text.
        /// </summary>
        /// <param name="connection"><see cref="IDbConnection"/> object.</param>
        /// <param name="command">Command text we're operating with.</param>
        protected abstract void LazyInitializeTables(IDbConnection connection, string command);

        /// <summary>
        /// Given a <see cref="DataTable"/>, initialize it
        /// with the schema this parser is currently using.
        /// If the table already has columns, significant schema
        /// changes are ignored.
        /// </summary>
        /// <param name="dataTable">dataTable to initialize</param>
        protected void InitializeEmptyTable(DataTable dataTable)
        {
            if (_schemaTable != null)
            {
                // Only add columns if there aren't any columns and rows in dataTable already,
                // avoid schema changes.
                if (dataTable.Rows.Count == 0 && dataTable.Columns.Count == 0)
                {
                    foreach (DataRow row in _schemaTable.Rows)
                    {
                        // Each schema row supplies a column name and a Type; a DataType entry that
                        // is not a Type becomes null through the "as" cast.
                        dataTable.Columns.Add(new DataColumn(row["ColumnName"].ToString(), row["DataType"] as Type));
                    }
                    dataTable.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Used to load the internal table for schema and data information.
        /// </summary>
        /// <param name="connection">Database connection object</param>
        /// <param name="reader">Database reader object</param>
        /// <param name="numberOfRows">How many rows to load</param>
        /// <returns>Number of rows affected</returns>
        protected int LoadInternalTable(DbConnection connection, DbDataReader reader, int numberOfRows)
        {
            // The schema comes from the connection, not the reader, so the reader's field order
            // must match the connection's schema rows.
            _schemaTable = connection.GetSchema();
            if (_schemaTable == null)
            {
                return 0;
            }
            // The data table takes the schema's name so later Fill calls can find the matching
            // table in a DataSet by name.
            _dataTable = new DataTable(_schemaTable.TableName);
            // Set before rows are added; DataView filters and sorts built on this table follow
            // this case setting.
            _dataTable.CaseSensitive = CaseSensitiveQuery;
            InitializeEmptyTable(_dataTable);

            int rows = 0;
            try
            {
                // The row limit is checked before Read, so no extra row is consumed once
                // numberOfRows is reached.
                while (rows < numberOfRows && reader.Read())
                {
                    rows++;
                    _rowStrings.Clear();
                    // Fields beyond either the reader's field count or the schema's row count are
                    // dropped, so a short row leaves its trailing columns null.
                    for (int i = 0; i < reader.FieldCount && i < _schemaTable.Rows.Count; i++)
                    {
                        _rowStrings.Add(reader.GetString(i));
                    }
                    // The reused list is copied to an array because Rows.Add takes the values as
                    // an object array.
                    _dataTable.Rows.Add(_rowStrings.ToArray());
                }
                _dataTable.AcceptChanges();
                // The reader is closed only on success; on an exception it is left as it is.
                reader.Close();
            }
            catch (Exception e)
            {
                // Any read failure discards every loaded row and reports zero, so partial data is
                // never kept.
                ErrorMessage = e.Message;
                _dataTable = null;
                rows = 0;
            }
            return rows;
        }

        /// <summary>
        /// Append specified row to the input data table.
        /// </summary>
        /// <param name="dataTable">destination data table</param>
        /// <param name="index">0: based row number of _internalTable, the source.</param>
        protected void AppendRow(DataTable dataTable, int index)
        {
            if (_dataTable == null)
            {
                return;
            }
            // Throws IndexOutOfRangeException for an index outside the internal table; callers
            // keep the index below the internal row count.
            DataRow row = _dataTable.Rows[index];
            _rowStrings.Clear();
            // All values are turned into strings before they are added, so the destination columns
            // receive string input whatever their declared type.
            foreach (object item in row.ItemArray)
            {
                // Treat NULL and DBNull as null strings, since we only support
                // string type data values.
                if (item == null || item.GetType() == typeof(DBNull))
                {
                    _rowStrings.Add(null);
                }
                else if (item is string)
                {
                    _rowStrings.Add(item as String);
                }
                else
                {
                    _rowStrings.Add(item.ToString());
                }
            }
            dataTable.Rows.Add(_rowStrings.ToArray());
        }

        /// <summary>
        /// Analyze the current "CommandText" string
        /// and extract the field names, whereClause, orderByClause, and topN
        /// value.  The data adapter must then scrub the data it has to return.
        /// </summary>
        /// <param name="dbConnection">Database connection needed for validation</param>
        /// <param name="connectionType">What type of connection it is, for determining what conversions are needed</param>
        /// <param name="fieldList">Returned list of fields to return, empty list
        /// if all fields to be returned.</param>
        /// <param name="whereClause">Where clause, if any, to apply</param>
        /// <param name="orderByClause">OrderBy clause, if any, to apply</param>
        /// <param name="topN">Maximum number of rows returned; always zero, meaning all rows.</param>
        /// <param name="exception">Exception which causes parse failure.</param>
        /// <returns>Boolean flag, true for success</returns>
        protected bool ParseCommandString(
            IDbConnection dbConnection, ConnectionType connectionType, out List<string> fieldList, 
            out string whereClause, out string orderByClause, out int topN, out Exception exception)
        {
            exception = null;
            fieldList = new List<string>();
            whereClause = null;
            orderByClause = null;
            topN = 0;

            if (!string.IsNullOrWhiteSpace(_commandString))
            {
                // A new parser holder is built per call, so no parse state carries over between
                // commands.
                var parser = new SqlParser();
                var parserHolder = new SqlParserComponents(
                    _commandString, dbConnection, connectionType, BeginQuote, EndQuote, DataStartQuote, DataEndQuote,
                    true, false);
                if (!parser.ParseSelectStatement(parserHolder, out exception))
                {
                    // Can't process this command, must give up on what it is supposed to do...
                    var stringBuilder = new System.Text.StringBuilder();
                    stringBuilder.Append(Resources.ParsingSelectStatementError);
                    // The message is the resource text, the parser index where parsing stopped,
                    // then the failure-point text.
                    stringBuilder.Append(parserHolder.ParserIndex);
                    // An unlisted failure point adds no extra text, leaving only the prefix and
                    // index.
                    switch (parserHolder.FailurePoint)
                    {
                        case SqlParserFailurePoint.ThrownException:
                            stringBuilder.Append(Resources.ThrownExceptionError);
                            break;
                        case SqlParserFailurePoint.WhereClause:
                            stringBuilder.Append(Resources.WhereClauseError);
                            break;
                        case SqlParserFailurePoint.SelectKeyword:
                            stringBuilder.Append(Resources.SelectKeywordError);
                            break;
                        case SqlParserFailurePoint.OrderByClause:
                            stringBuilder.Append(Resources.OrderByClauseError);
                            break;
                        case SqlParserFailurePoint.FromClause:
                            stringBuilder.Append(Resources.FromClauseError);
                            break;
                        case SqlParserFailurePoint.FieldNames:
                            stringBuilder.Append(Resources.FieldNamesError);
                            break;
                        case SqlParserFailurePoint.EndStatement:
                            stringBuilder.Append(Resources.EndOfStatementError);
                            break;
                    }
                    if (!string.IsNullOrWhiteSpace(parserHolder.ParserErrorMessage))
                    {
                        // The parser's own detail, if any, goes on a new line after the summary.
                        stringBuilder.AppendLine();
                        stringBuilder.Append(parserHolder.ParserErrorMessage);
                    }
                    ErrorMessage = stringBuilder.ToString();
                    // On failure the out values keep their defaults: an empty field list, null
                    // clauses and a topN of zero.
                    return false;
                }

                foreach (FieldName t in parserHolder.Fields)
                {
                    fieldList.Add(t.ColumnName);
                }
                if (parserHolder.Queries.Count > 0)
                {
                    DataTable holder = null;
                    foreach (QueryData t in parserHolder.Queries)
                    {
                        // Changes through q are seen by parserHolder when the where clause is
                        // built, so QueryData is assumed to be a reference type.
                        QueryData q = t;
                        // A literal on the left makes the field name unused, so it is cleared.
                        if (!string.IsNullOrWhiteSpace(q.LeftLiteral))
                        {
                            q.FieldName = null;
                        }
                        else
                        {
                            // The data doesn't use a table name component in SQL query syntax,
                            // so we simply clear any table name specification in the where clause before attempting
                            // a match.
                            q.FieldName.TableName = "";
                        }
                        // A single one-row holder is shared by every query, so each condition sees
                        // the same literal prefix and suffix.
                        if (holder == null)
                        {
                            holder = new DataTable();
                            holder.Columns.Add("LiteralPrefix", typeof(string));
                            holder.Columns.Add("LiteralSuffix", typeof(string));
                            holder.Rows.Add(DataStartQuote, DataEndQuote);
                        }
                        q.ColumnInfo = holder.Rows[0];
                    }
                    // Field quotes are cleared so the where clause names columns plainly, as a
                    // DataView RowFilter expects.
                    parserHolder.FieldEndQuote = "";
                    parserHolder.FieldStartQuote = "";
                    whereClause = DatabaseUtility.CreateSimpleWhereClause(parserHolder);
                }
                if (parserHolder.OrderBy.Count > 0)
                {
                    // Now perform a sort.
                    orderByClause = DatabaseUtility.CreateSortClause(parserHolder.OrderBy, true);
                }
            }
            return true;
        }
    
        /// <summary>
        /// Reduce internal table if necessary for the input query parameters.
        /// </summary>
        /// <param name="fieldList">Field list, which may be empty</param>
        /// <param name="whereClause">Where clause, which may be null</param>
        /// <param name="orderByClause">Order by clause, which may be null</param>
        /// <param name="topN">Maximum rows returned, which may be zero</param>
        protected void ReduceInternalTable(List<string> fieldList, string whereClause, string orderByClause, int topN)
        {
            if (_schemaTable == null)
            {
                return;
            }
            bool filterChange = FilterOnFields(fieldList);
            if (filterChange)
            {
                // The schema edits are committed so the removed rows disappear for good and are
                // not counted as pending deletes.
                _schemaTable.AcceptChanges();
            }
            // The table is rebuilt only when something would change; an int.MaxValue limit counts
            // as no limit.
            if (filterChange || !string.IsNullOrEmpty(whereClause) || !string.IsNullOrEmpty(orderByClause) ||
                (topN > 0 && topN != int.MaxValue))
            {
                if (topN <= 0)
                {
                    // A limit of zero or below means all rows.
                    topN = int.MaxValue;
                }
                var newTable = new DataTable(_schemaTable.TableName);
                // The new table takes its columns from the already reduced schema, so only the
                // selected fields and their order remain.
                InitializeEmptyTable(newTable);
                var filter = new DataView(_dataTable);
                if (!string.IsNullOrEmpty(orderByClause))
                {
                    // Setting Sort before RowFilter does not change the result; the view shows the
                    // filtered rows in sorted order.
                    filter.Sort = orderByClause;
                }
                if (!string.IsNullOrEmpty(whereClause))
                {
                    // A malformed filter expression throws here, out of this method.
                    filter.RowFilter = whereClause;
                }
                for (var index = 0; index < filter.Count && index < topN; index++)
                {
                    var row = filter[index].Row;
                    // Values are taken by column name rather than position, since the reduced
                    // schema order may differ from the source row's.
                    var objectRow = new object[_schemaTable.Rows.Count];
                    for (var i = 0; i < _schemaTable.Rows.Count; i++)
                    {
                        // The first schema column is read as the column name, which matches the
                        // "ColumnName" column used elsewhere.
                        var columnName = _schemaTable.Rows[i][0] as string;
                        objectRow[i] = row[columnName];
                    }
                    newTable.Rows.Add(objectRow);
                }
                // Replaces the internal table, so later Fill calls return only the reduced rows.
                _dataTable = newTable;
            }
        }

        /// <summary>
        /// Given a list of specific fields, reduce the schema
        /// table to reflect those and remove any extraneous fields.
        /// </summary>
        /// <param name="fieldNames">list of fields</param>
        /// <returns>true if schema table had changes with which the data table must be reconciled.</returns>
        protected bool FilterOnFields(List<string> fieldNames)
        {
            if (fieldNames == null || fieldNames.Count == 0)
            {
                return false;
            }
            // If the counts differ, schema rows not in the list are removed; working from the end
            // keeps the remaining indices valid while removing.
            bool rowCountChange = fieldNames.Count != _schemaTable.Rows.Count;
            if (rowCountChange)
            {
                for (int i = _schemaTable.Rows.Count - 1; i >= 0; i--)
                {
                    string key = _schemaTable.Rows[i][0] as string;
                    // Schema rows without a name are never removed.
                    if (!string.IsNullOrEmpty(key) && !fieldNames.Contains(key))
                    {
                        _schemaTable.Rows.RemoveAt(i);
                    }
                }
            }
            // Now check the results to see if we're still out of sync
            bool change = false;
            // Compares position by position to see whether the kept fields already follow the
            // requested order.
            for (int i = 0; i < fieldNames.Count && !change; i++)
            {
                // A list naming more fields than the schema holds, e.g. a requested field that
                // matched no column, counts as a mismatch.
                if (i >= _schemaTable.Rows.Count)
                {
                    change = true;
                    break;
                }
                string columnName = _schemaTable.Rows[i][0] as string;
                if (!string.IsNullOrEmpty(columnName) && columnName != fieldNames[i])
                {
                    change = true;
                }
            }
            if (!change)
            {
                // No further schema changes needed, already in same order.
                return rowCountChange;
            }
            // Whole schema rows are copied out, so the table can be cleared and refilled in the
            // requested order.
            var rows = new List<List<object>>();
            foreach (string field in fieldNames)
            {
                for (int index = 0; index < _schemaTable.Rows.Count; index++)
                {
                    DataRow dataRow = _schemaTable.Rows[index];
                    string fieldName = dataRow[0] as string;
                    // A field named twice in the list gives its schema row twice, and then the row
                    // count check below can still pass.
                    if (fieldName == field)
                    {
                        var schemaRow = new List<object>();
                        for (int cols = 0; cols < _schemaTable.Columns.Count; cols++)
                        {
                            schemaRow.Add(dataRow[cols]);
                        }
                        rows.Add(schemaRow);
                    }
                }
            }
            // Only applies if the caller has specified valid field names and they were matched
            if (rows.Count == fieldNames.Count)
            {
                _schemaTable.Rows.Clear();
                rows.ForEach(row => _schemaTable.Rows.Add(row.ToArray()));
            }
            return true;
        }
        #endregion

        #endregion
    }
}
