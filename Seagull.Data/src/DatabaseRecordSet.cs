/*
 * Loads the rows of one record set's select command and hands them out one record at a time as
 * strings. It reads either through a forward-only DbDataReader on an open connection or through a
 * DataSet filled by a DbDataAdapter. Construction builds the select statement, which is passed
 * through, stripped of prompted queries, or rebuilt to list all columns or only the used fields,
 * with filter variables then substituted. It opens the chosen reader and fills per-column name,
 * type and name-to-index tables. Callers move with Read, GoToRecord or GoToLastRecord, locate
 * columns with FindField (which consults the alias maps built from the record set's alias list)
 * and fetch values with GetString. In forward-only mode, blob columns of each visited record are
 * copied to temp files whose paths GetString returns. Most failures set ErrorCode and ErrorMessage
 * instead of throwing, so callers should check ErrorCode after construction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using Seagull.Data.Core;
using Seagull.Data.Core.DataAccess;
using Seagull.Data.Databases;
using Seagull.Data.XmlSerialization;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Utility;
using Seagull.IO;


namespace Seagull.Data
{
    /// <summary>
    /// Keeps one cursor position shared by both read modes: CurrentRecordNumber starts at -1,
    /// before the first record, and the first successful Read moves it to 0.
    /// </summary>
    public class DatabaseRecordSet
    {
        //---- constructor ----------------------------------------------------------
        public DatabaseRecordSet(DatabaseConnectionData databaseConnectionData, 
                                 RecordSetData recordSetData, 
                                 FilterVariables filterVariables,
                                 RecordSet.DatabaseReadMethod requestedReadMethod, 
                                 bool fetchAllFields, 
                                 bool ignoreQueryPrompts,
                                 List<FieldName> usedFields)
        {
            // Kept so GetStringFromDataReader can lazily create a Database helper for Time,
            // DateTimeOffset and Single columns after the connection data is gone.
            _connectionType = databaseConnectionData != null ? databaseConnectionData.Type : default(ConnectionType);
            Name = recordSetData != null ? recordSetData.Name : null;
            // -1 means no record is current yet; NumRecords stays -1 until a DataSet is filled or
            // GoToLastRecord reaches the end of a forward-only reader.
            CurrentRecordNumber = -1;
            NumRecords = -1;
            NumColumns = 0;
            _filterVariables = filterVariables;
            _fetchAllFields = fetchAllFields;
            _ignoreQueryPrompts = ignoreQueryPrompts;
            // Distinct relies on FieldName equality, so a field listed twice is added to the
            // rebuilt select list only once.
            _usedFields = usedFields == null ? null : usedFields.Distinct().ToList();
            SupportUseLastField = false;

            // These fields are set before the null check so a failed object still answers its
            // properties with consistent defaults.
            ErrorCode = DatabaseErrorCode.NoError;
            if (databaseConnectionData == null || recordSetData == null)
            {
                // Returning here leaves ReadMethod at its default and no reader or DataSet, so
                // later navigation calls fail through their own null checks.
                ErrorCode = DatabaseErrorCode.ConstructionFailed;
                return;
            }

            // Everything that touches the database happens in FinishConstructing, which picks the
            // read mode and may fall back from forward-only to random read.
            FinishConstructing(databaseConnectionData,recordSetData, requestedReadMethod);
        }

        //---- properties -----------------------------------------------------------
        public DatabaseErrorCode ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }
        public string Name { get; private set; }

        public string FieldStartQuoteChar
        {
            get { return _fieldStartQuoteChar; }
        }
        public string FieldEndQuoteChar
        {
            get { return _fieldEndQuoteChar; }
        }
        public int NumColumns { get; private set; }
        public int NumRecords { get; private set; }

        public RecordSet.DatabaseReadMethod ReadMethod { get; private set; }
        public bool SupportUseLastField { get; private set; }
        /// <summary>
        /// Used by GetString in both modes to format DateTime values; when null, DateTime.ToString
        /// uses its general format.
        /// </summary>
        public string DateTimeFormat { get; set; }

        public int CurrentRecordNumber
        {
            get { return _currentRecordNumber; }
            // Every cursor move goes through this setter, which drops the cached row so
            // CurrentRecordDataRow re-fetches the row for the new position.
            private set
            {
                _currentRecordNumber = value;
                _currentRecordDataRow = null;
            }
        }
        /// <summary>
        /// Fetches the row lazily from the first table and caches it; a -1 position, a missing
        /// DataSet or an out-of-range index all yield null because the exception is swallowed.
        /// </summary>
        public DataRow CurrentRecordDataRow
        {
            get
            {
                if (_currentRecordDataRow == null)
                {
                    try
                    {
                        if (_currentRecordNumber >= 0)
                            _currentRecordDataRow = DataSet.Tables[0].Rows[_currentRecordNumber];
                    }
                    catch (Exception) { }
                }

                return _currentRecordDataRow;
            }
        }
        /// <summary>
        /// Null in forward-only mode unless construction fell back to random read.
        /// </summary>
        public DataSet DataSet;
        public DbDataAdapter DbDataAdapter
        {
            get { return _dbDataAdapter; }
        }

        //---- construction ---------------------------------------------------------
        private void ConstructDataSet(DatabaseConnectionData databaseConnectionData, RecordSetData recordSetData)
        {
            if (databaseConnectionData == null || recordSetData == null)
            {
                ErrorCode = DatabaseErrorCode.ConstructionFailed;
                return;
            }

            DataSet = new DataSet();

            // The factory receives the select command as well as the connection data, so the
            // interface type can depend on the command, such as custom SQL.
            var databaseInterface = DatabaseInterfaceFactory.CreateDatabaseInterface(databaseConnectionData, recordSetData.SelectCommand);
            if (databaseInterface == null)
            {
                ErrorCode = DatabaseErrorCode.DatabaseInterfaceCreationFailed;
                return;
            }

            // The quote characters must be set before CreateAliasMapping and
            // CreateSelectStatement, because both pass them to the field-name parser and alias
            // mapping stops early without them.
            _fieldStartQuoteChar = databaseInterface.FieldStartQuoteChar;
            _fieldEndQuoteChar = databaseInterface.FieldEndQuoteChar;
            CreateAliasMapping(recordSetData);
            SupportUseLastField = databaseInterface.SupportsUseLastField;

            Exception exception;
            var selectStatement = CreateSelectStatement(recordSetData.SelectCommand, databaseInterface, out exception);
            if (exception != null)
            {
                ErrorCode = DatabaseErrorCode.DataSetCreationFailed;
                ErrorMessage = exception.FlattenMessage();
                return;
            }

            // The last known schema is handed on only when it has entries, so an empty list never
            // replaces the interface's own.
            if (recordSetData.LastKnownSchemaFieldList != null && recordSetData.LastKnownSchemaFieldList.Count > 0)
                databaseInterface.LastKnownSchemaFieldList = recordSetData.LastKnownSchemaFieldList;

            try
            {
                _dbDataAdapter = databaseInterface.CreateDbDataAdapter(selectStatement);
                if (_dbDataAdapter == null)
                {
                    ErrorCode = DatabaseErrorCode.DataSetCreationFailed;
                    ErrorMessage = databaseInterface.ErrorMessage;
                    return;
                }

                // Any exception from Fill onward reaches the outer catch and becomes
                // DataSetCreationFailed with the flattened message.
                _dbDataAdapter.Fill(DataSet);
                if (DataSet.Tables[0] == null)
                {
                    ErrorCode = DatabaseErrorCode.DataSetCreationFailed;
                    return;
                }

                // In random-read mode the record count is known up front, unlike the forward-only
                // reader.
                NumRecords = DataSet.Tables[0].Rows.Count;

                // For custom SQL on a SQL interface, columns come straight from the filled
                // DataTable columns; every other case parses the select statement to name them.
                _isCustomSql = recordSetData.SelectCommand.Custom && databaseInterface is SqlDatabaseInterface;
                if (_isCustomSql)
                {
                    BuildColumnData();
                }
                else
                {
                    Exception buildException;
                    // Here _dbDataReader is null, so BuildColumnData takes its DataSet branch, or
                    // FillSchema when the statement names no fields.
                    BuildColumnData(selectStatement, recordSetData, databaseInterface, out buildException);
                    if (buildException != null)
                    {
                        ErrorCode = DatabaseErrorCode.DataSetCreationFailed;
                        ErrorMessage = buildException.FlattenMessage();
                    }
                }
            }
            catch (Exception e)
            {
                ErrorCode = DatabaseErrorCode.DataSetCreationFailed;
                ErrorMessage = e.FlattenMessage();
            }
        }
        /// <summary>
        /// Forward-only construction. Returns false only when the interface cannot give a forward
        /// read-only record set, which tells FinishConstructing to fall back to a DataSet. Every
        /// other outcome, success or recorded error, returns true, and no fallback follows.
        /// </summary>
        private bool ConstructDbDataReader(DatabaseConnectionData databaseConnectionData, RecordSetData recordSetData)
        {
            if (databaseConnectionData == null || recordSetData == null)
            {
                ErrorCode = DatabaseErrorCode.ConstructionFailed;
                return true;
            }

            var databaseInterface = DatabaseInterfaceFactory.CreateDatabaseInterface(databaseConnectionData, recordSetData.SelectCommand);
            if (databaseInterface == null)
            {
                ErrorCode = DatabaseErrorCode.DatabaseInterfaceCreationFailed;
                return true;
            }

            // let the caller fall back to a random read record set
            if (!databaseInterface.SupportsForwardReadOnlyRecordSet)
                return false;

            _fieldStartQuoteChar = databaseInterface.FieldStartQuoteChar;
            _fieldEndQuoteChar = databaseInterface.FieldEndQuoteChar;
            CreateAliasMapping(recordSetData);
            SupportUseLastField = databaseInterface.SupportsUseLastField;

            if (recordSetData.LastKnownSchemaFieldList != null && recordSetData.LastKnownSchemaFieldList.Count > 0)
                databaseInterface.LastKnownSchemaFieldList = recordSetData.LastKnownSchemaFieldList;

            try
            {
                // The connection is kept in a field because the reader created below closes it
                // when the reader itself is closed.
                _dbConnection = databaseInterface.CreateDbConnection();
            }
            catch (Exception e)
            {
                ErrorCode = DatabaseErrorCode.DataReaderCreationFailed;
                ErrorMessage = e.Message;
                return true;
            }

            string selectStatement;
            // The command is disposed when this block ends, but the reader it produced stays open
            // and owns the connection.
            using (var dbCommand = _dbConnection.CreateCommand())
            {
                Exception exception;
                selectStatement = CreateSelectStatement(recordSetData.SelectCommand, databaseInterface, out exception);
                if (exception != null)
                {
                    ErrorCode = DatabaseErrorCode.DataReaderCreationFailed;
                    ErrorMessage = exception.FlattenMessage();
                    return true;
                }

                dbCommand.CommandText = selectStatement;
                dbCommand.Connection = _dbConnection;

                try
                {
                    _dbConnection.Open();
                }
                catch (Exception e)
                {
                    ErrorCode = DatabaseErrorCode.DataReaderCreationFailed;
                    ErrorMessage = e.FlattenMessage();
                    return true;
                }

                // Open can return without throwing yet leave the connection closed, so the state
                // is checked explicitly.
                if (_dbConnection.State == ConnectionState.Closed)
                {
                    ErrorCode = DatabaseErrorCode.DataReaderCreationFailed;
                    ErrorMessage = "TODODD: We need a new error message here. This is probably a path issue.";
                    return true;
                }

                _isCustomSql = recordSetData.SelectCommand.Custom && databaseInterface is SqlDatabaseInterface;
                // The view map must be read while the connection is open; FindField later uses it
                // to match table names that custom SQL replaced with view names.
                if (_isCustomSql)
                    _viewMap = databaseInterface.GetViewMap(_dbConnection);

                // CloseConnection makes the reader's Close also close _dbConnection. KeyInfo is
                // added for custom SQL so the schema table carries the base table and column
                // details that BuildColumnData(DataTable) reads.
                var commandBehavior = CommandBehavior.CloseConnection;
                if (_isCustomSql)
                    commandBehavior |= CommandBehavior.KeyInfo;

                try
                {
                    _dbDataReader = dbCommand.ExecuteReader(commandBehavior);
                }
                catch (Exception e)
                {
                    ErrorCode = DatabaseErrorCode.DataReaderCreationFailed;
                    ErrorMessage = e.Message;
                    return true;
                }
            }

            try
            {
                // NumColumns is taken from the schema rows first, since BuildColumnData(DataTable)
                // sizes its arrays from it; the parsed-statement overload may then replace it with
                // the parsed field count.
                var schemaTable = _dbDataReader.GetSchemaTable();
                NumColumns = schemaTable.Rows.Count;
                if (_isCustomSql && databaseInterface.BuildCustomSQLColumnDataFromSchemaTable)
                {
                    BuildColumnData(schemaTable);
                }
                else
                {
                    Exception buildException;
                    // Non-custom statements are parsed to get qualified field names; the reader's
                    // schema table then supplies each column's type by position.
                    BuildColumnData(selectStatement, recordSetData, databaseInterface, out buildException);
                    if (buildException != null)
                    {
                        ErrorCode = DatabaseErrorCode.DataReaderCreationFailed;
                        ErrorMessage = buildException.FlattenMessage();
                    }
                }
            }
            catch (Exception e)
            {
                _log.Assert("exception: " + e.FlattenMessage());
                ErrorMessage = e.Message;
            }

            return true;
        }
        /// <summary>
        /// The requested mode is tried first; ReadMethod is overwritten with RandomRead whenever
        /// the DataSet path runs. For example, a ForwardReadOnly request against an interface
        /// without forward support ends as RandomRead with a filled DataSet.
        /// </summary>
        private void FinishConstructing(DatabaseConnectionData databaseConnectionData, RecordSetData recordSetData, RecordSet.DatabaseReadMethod requestedReadMethod)
        {
            ReadMethod = requestedReadMethod;

            bool useDataSet = true;
            if (ReadMethod == RecordSet.DatabaseReadMethod.ForwardReadOnly)
                useDataSet = !ConstructDbDataReader(databaseConnectionData, recordSetData);

            if (useDataSet)
            {
                ReadMethod = RecordSet.DatabaseReadMethod.RandomRead;
                ConstructDataSet(databaseConnectionData, recordSetData);
            }
        }

        //---- public methods -------------------------------------------------------
        public void Close()
        {
            try
            {
                if (_dbDataReader != null)
                    _dbDataReader.Close();

                if (_dbConnection != null)
                    _dbConnection.Close();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Deletes the oldest blob temp files and keeps those of the last excludeCount records.
        /// With 3 blobs per record, 10 names listed and excludeCount 2, numToDelete is max(0, 10 -
        /// 6) = 4, so the first four files are deleted and dropped from the list and six remain.
        /// </summary>
        public void DeleteBlobFiles(int excludeCount)
        {
            int numToDelete = Math.Max(0, _blobFilenames.Count - (_blobsPerRecord * excludeCount));
            int countdown = numToDelete;

            foreach (string s in _blobFilenames)
            {
                // The countdown is tested before each delete, so exactly numToDelete files are
                // attempted.
                if (countdown-- == 0)
                    break;

                try
                {
                    File.Delete(s);
                }
                catch (Exception e)
                {
                    _log.Assert("exception: " + e.FlattenMessage());
                }
            }

            // A name is removed from the list even when its delete failed, so such files are no
            // longer tracked.
            if (excludeCount == 0)
                _blobFilenames.Clear();
            else
            {
                for (int i = 0; i < numToDelete; i++)
                    _blobFilenames.RemoveAt(0);
            }
        }
        /// <summary>
        /// Looks a field up in _columnIndex, in this order: as given with an empty record set name
        /// replaced by Name; after alias resolution; under the first column's schema and table when
        /// no table is given; as the last-field marker; and through the custom-SQL view map.
        /// </summary>
        public bool FindField(FieldName fieldName, out int fieldNumber)
        {
            fieldNumber = 0;

            // if we don't know our columns at this point, we are in no position to be looking for any
            if (_columnIndex.Count(x => true) == 0)
            {
                _log.Assert("No columns.");
                return false;
            }

            if (string.IsNullOrEmpty(fieldName.ColumnName))
            {
                _log.Assert("FieldName has no column.");
                return false;
            }

            // if no record set name was specified, assume current and then remap the field name since we are using real names
            FieldName useThisFieldName;
            if (string.IsNullOrWhiteSpace(fieldName.RecordSetName))
            {
                // This constructor takes no schema name, so a field given without a record set
                // name is matched without one.
                useThisFieldName = new FieldName(Name, fieldName.TableName, fieldName.ColumnName, fieldName.FieldStartQuoteChar, fieldName.FieldEndQuoteChar);
            }
            else
            {
                useThisFieldName = fieldName;
            }

            FieldName resolvedFieldName;
            // When no alias applies, the field is looked up under the name it came with.
            if (!GetRealFieldName(useThisFieldName, out resolvedFieldName))
                resolvedFieldName = useThisFieldName;

            // try to find it as is
            if (_columnIndex.TryGetValue(resolvedFieldName, out fieldNumber))
                return true;

            // it's either a field that doesn't exist in this record set (wrong table name) or a calculation field, i.e. no table name
            // if no table name was specified, default to the table used by the first column
            if (string.IsNullOrEmpty(resolvedFieldName.TableName))
            {
                // Uses the schema and table of the first entry the dictionary enumerates, which
                // lets a bare column name such as Amount match the record set's main table.
                var candidate = _columnIndex.First();
                resolvedFieldName = new FieldName(resolvedFieldName.RecordSetName, candidate.Key.SchemaName, candidate.Key.TableName, resolvedFieldName.ColumnName, resolvedFieldName.FieldStartQuoteChar, resolvedFieldName.FieldEndQuoteChar);
                if (_columnIndex.TryGetValue(resolvedFieldName, out fieldNumber))
                    return true;
            }

            // if we didn't find it, we've got a problem.
            if (SupportUseLastField && resolvedFieldName.ColumnName == "<use last field>")
            {
                fieldNumber = -1;
                return true;
            }

            // for custom SQL table names may have been replaced with view names, so do our best to find it.
            string viewName;
            // If the table name has a view name in the map, the field is retried under the view.
            if (_isCustomSql && _viewMap != null && resolvedFieldName.TableName != null && _viewMap.TryGetValue(resolvedFieldName.TableName, out viewName))
            {
                var viewFieldName = new FieldName(resolvedFieldName.RecordSetName, resolvedFieldName.SchemaName, viewName, resolvedFieldName.ColumnName, _fieldStartQuoteChar, _fieldEndQuoteChar);
                if (_columnIndex.TryGetValue(viewFieldName, out fieldNumber))
                {
                    // When found, the original name is added as an extra key so the next lookup
                    // hits directly. TryGetValue just missed on that key, so Add does not collide.
                    _columnIndex.Add(resolvedFieldName, fieldNumber);
                    return true;
                }

            }


            return false;
        }
        /// <summary>
        /// Returns the name callers should see for a column. A column alias wins, then a table name
        /// rewritten through _realTableNames, otherwise the parsed name. Out-of-range columns or
        /// missing names log and return null.
        /// </summary>
        public FieldName GetColumnName(int column)
        {
            if (column < 0 || column >= NumColumns)
            {
                _log.Assert("invalid inputs");
                return null;
            }

            if (_fieldNames == null)
            {
                _log.Assert("missing field names");
                return null;
            }

            try
            {
                // the return value is the original real column name, e.g. MSSQL.db2/PER.Empno, but if there are aliases, we want to return
                // the aliased name PER.EmployeeNumber
                FieldName aliasName;
                // _aliasNames is keyed by the real name, so a column read as X.Id with an alias
                // entry Name Num and Target X.Id comes back as the aliased name.
                if (_aliasNames != null && _aliasNames.Count >= 1 && _aliasNames.TryGetValue(_fieldNames[column], out aliasName))
                    return aliasName;

                // Oracle only - the table alias was retained, but now we want the original name
                string realTableName;
                // _realTableNames maps an alias-list Target to that entry's Name, so the table
                // part is swapped while record set, schema and column are kept.
                if (_realTableNames != null && _realTableNames.TryGetValue(_fieldNames[column].TableName, out realTableName))
                {
                    aliasName = new FieldName(_fieldNames[column].RecordSetName, _fieldNames[column].SchemaName, realTableName, _fieldNames[column].ColumnName, _fieldStartQuoteChar, _fieldEndQuoteChar);
                    return aliasName;
                }

                return _fieldNames[column];
            }
            catch (Exception e)
            {
                _log.Assert(e.FlattenMessage());
                return null;
            }
        }
        /// <summary>
        /// Falls back to DbType.String for out-of-range columns and on any exception, so callers
        /// always get a usable type.
        /// </summary>
        public DbType GetColumnType(int column)
        {
            if (column < 0 || column >= NumColumns)
            {
                _log.Assert("invalid inputs");
                return DbType.String;
            }

            try
            {
                return _columnTypes[column];
            }
            catch (Exception e)
            {
                _log.Assert(e.FlattenMessage());
                return DbType.String;
            }
        }
        /// <summary>
        /// Reads one column of the current record as text and returns an empty string on any
        /// failure. In forward-only mode, -1 means the reader's last field. In random-read mode, -1
        /// means the last non-null column.
        /// </summary>
        public void GetString(int column, out string data)
        {
            try
            {
                if (ReadMethod == RecordSet.DatabaseReadMethod.ForwardReadOnly)
                {
                    if (column == -1 && SupportUseLastField)
                        column = _dbDataReader.FieldCount - 1;

                    // A typed read that hits an InvalidCastException returns false, and the value
                    // is read again with a DbType derived from the provider's type name. Only int
                    // and nvarchar are recognised there; every other name is read as String.
                    if (!GetStringFromDataReader(column, _columnTypes[column], out data))
                    {
                        var fieldType = _dbDataReader.GetFieldType(column);
                        var fieldTypeName = _dbDataReader.GetDataTypeName(column);
                        var dbType = GetDbTypeFromTypeNameString(fieldTypeName);
                        GetStringFromDataReader(column, dbType, out data);
                    }
                }
                else if (ReadMethod == RecordSet.DatabaseReadMethod.RandomRead)
                {

                    // Reading before the first Read, or after a failed move, leaves no current
                    // row; that is flagged as RandomReadFailed.
                    if (CurrentRecordDataRow == null)
                    {
                        _log.Assert("null CurrentRecordDataRow");
                        ErrorCode = DatabaseErrorCode.RandomReadFailed;
                        data = "";
                        return;
                    }

                    var row = CurrentRecordDataRow; 
                    // The scan stops at column 1, so with values [a, b, null, null] it picks
                    // column 1. With [a, null, null] the loop runs down to column 0.
                    if (column == -1 && SupportUseLastField)
                    {
                        column = row.ItemArray.Length - 1;
                        for (; column >= 1; column--)
                            if (row[column] != DBNull.Value)
                                break;
                    }

                    var obj = row[column];
                    // DateTime values use DateTimeFormat, as the forward-only path does; DBNull
                    // turns into an empty string through ToString.
                    if (obj is DateTime)
                        data = ((DateTime)obj).ToString(DateTimeFormat);
                    else
                        data = obj != null ? obj.ToString() : "";
                }
                else
                {
                    _log.Assert("unknown ReadMethod");
                    ErrorCode = DatabaseErrorCode.RandomReadFailed;
                    data = "";
                }
            }
            catch (Exception e)
            {
                _log.Assert(e.FlattenMessage());
                ErrorMessage = e.Message;
                data = "";
            }
        }
        /// <summary>
        /// In forward-only mode this consumes the rest of the reader, counting rows. Starting at -1
        /// with 5 rows left, it ends at 4 and sets NumRecords to 5. No blobs are captured while
        /// skipping, and the reader cannot go back afterwards.
        /// </summary>
        public bool GoToLastRecord()
        {
            if (ReadMethod == RecordSet.DatabaseReadMethod.ForwardReadOnly)
            {
                _log.Assert(_dbDataReader != null, "invalid inputs");
                if (_dbDataReader == null)
                    return false;

                try
                {
                    while (_dbDataReader.Read())
                    {
                        CurrentRecordNumber += 1;
                    }

                    NumRecords = CurrentRecordNumber + 1;

                    return true;
                }
                catch (Exception e)
                {
                    _log.Assert(e.FlattenMessage());
                    return false;
                }
            }
            else
            {
                if (DataSet == null || DataSet.Tables.Count < 1)
                {
                    _log.Assert("no tables");
                    return false;
                }

                // An empty table gives -1, which is the before-first position.
                CurrentRecordNumber = DataSet.Tables[0].Rows.Count - 1;
                return true;
            }
        }
        /// <summary>
        /// Moves to a zero-based record number. Forward-only mode can only move ahead: going back
        /// returns false, and running out of rows returns false with the position at the last row
        /// read.
        /// </summary>
        public bool GoToRecord(int recordNumber)
        {
            if (ReadMethod == RecordSet.DatabaseReadMethod.ForwardReadOnly)
            {
                if (_dbDataReader == null)
                {
                    _log.Assert("_dbDataReader is null");
                    return false;
                }

                if (CurrentRecordNumber == recordNumber)
                    return true;

                // forward only read sets only support moving forward
                if (recordNumber < CurrentRecordNumber)
                    return false;

                while (CurrentRecordNumber < recordNumber)
                {
                    if (!_dbDataReader.Read())
                        return false;

                    CurrentRecordNumber += 1;
                }

                // Blobs are captured only for the target record, not for the records skipped on
                // the way.
                CaptureBlobsToTempFiles();

                return true;
            }
            else
            {
                if (DataSet == null || DataSet.Tables.Count < 1)
                {
                    _log.Assert("no tables");
                    return false;
                }

                // Rows.Count must be at least recordNumber + 1. With 3 rows, 2 is accepted and 3
                // is rejected; -1 passes and returns to the before-first position.
                if (DataSet.Tables[0].Rows.Count < recordNumber + 1)
                    return false;

                CurrentRecordNumber = recordNumber;
                return true;
            }
        }
        /// <summary>
        /// A column is a blob when its DbType is Object, which ColumnTypeNameToDbType assigns to
        /// byte-array columns.
        /// </summary>
        public bool IsFieldBlob(int column)
        {
            // handle the case of <use last column>
            if (column == -1)
                return false;

            if (column < 0 || column >= NumColumns)
            {
                _log.Assert("column out of range");
                return false;
            }

            return _columnTypes[column] == DbType.Object;
        }
        /// <summary>
        /// Advances one record. The position is incremented first and decremented again on failure,
        /// so it always stays on the last valid record. With 3 rows at position 2, the index
        /// becomes 3, the 3 &gt; 3 test fails and the position returns to 2.
        /// </summary>
        public bool Read()
        {
            bool success;

            if (ReadMethod == RecordSet.DatabaseReadMethod.ForwardReadOnly)
            {
                // enforce calling open first
                if (_dbDataReader == null)
                {
                    _log.Assert("_dbDataReader is null");
                    return false;
                }
                CurrentRecordNumber += 1;
                success = _dbDataReader.Read();
                if (success)
                    success = CaptureBlobsToTempFiles();
            }
            else
            {
                if (DataSet == null || DataSet.Tables.Count < 1)
                    return false;

                CurrentRecordNumber += 1;
                success = (DataSet.Tables[0].Rows.Count > CurrentRecordNumber);

                // This loop checks that _columnTypes covers every DataTable column, logging once
                // if not; it changes no state.
                for (int colIndex = 0; colIndex < DataSet.Tables[0].Columns.Count; ++colIndex)
                {
                    if (colIndex >= _columnTypes.Length)
                    {
                        _log.Assert("colIndex out of range");
                        break;
                    }
                }
            }

            if (!success)
                CurrentRecordNumber -= 1;

            return success;
        }
        /// <summary>
        /// Forgets the tracked temp file names without deleting the files, so a later
        /// DeleteBlobFiles will not touch them.
        /// </summary>
        public void ReleaseBlobFiles()
        {
            _blobFilenames.Clear();
        }
        /// <summary>
        /// Random read returns to the before-first position. Forward-only mode is a no-op only when
        /// nothing has been read yet; otherwise it logs and the position is unchanged.
        /// </summary>
        public void ResetToBeginning()
        {
            if (ReadMethod == RecordSet.DatabaseReadMethod.RandomRead)
            {
                CurrentRecordNumber = -1;
            }
            else
            {
                if (CurrentRecordNumber == -1)
                {
                    return;
                }

                _log.Assert("unimplemented code");
            }
        }
        /// <summary>
        /// Parses a field string and returns the matching entry from _fieldNames, or null. An empty
        /// record set name is filled with Name, and a different record set name is rejected.
        /// </summary>
        public FieldName ResolveFieldName(string fieldNameString)
        {
            FieldName fieldName;
            if (!DatabaseParser.ParseFieldName(fieldNameString, _fieldStartQuoteChar, _fieldEndQuoteChar, out fieldName) || fieldName == null)
                return null;

            if (string.IsNullOrEmpty(fieldName.RecordSetName))
                fieldName.RecordSetName = Name;
            else if (fieldName.RecordSetName != Name)
                return null;


            if (string.IsNullOrEmpty(fieldName.ColumnName))
                return null;

            if (_fieldNames == null)
                return null;

            // Without a table, the first column with that name is returned whatever its table, so
            // a request for F2 comes back as F1.F2.
            if (string.IsNullOrEmpty(fieldName.TableName))
                // return the caller's request for column F2 as F1.F2
                return _fieldNames.FirstOrDefault(curFieldName => curFieldName.ColumnName == fieldName.ColumnName);

            return _fieldNames.FirstOrDefault(curFieldName => curFieldName.Equals(fieldName));                
        }
        /// <summary>
        /// Runs the stored adapter against the existing DataSet again. NumRecords, the column data
        /// and the cursor are not recomputed.
        /// </summary>
        public void Fill()
        {
            if (_dbDataAdapter == null)
            {
                ErrorCode = DatabaseErrorCode.DatabaseRecordSetMissingDataAdapter;
                return;
            }

            try
            {
                _dbDataAdapter.Fill(DataSet);
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
            }            
        }

        //---- private methods ------------------------------------------------------
        private DbType GetDbTypeFromTypeNameString(string name)        {
            switch (name)
            {
                case "int":
                    return DbType.Int32;
                case "nvarchar":
                    return DbType.String;
            }

            _log.Assert("unexpected type name");
            return DbType.String;
        }
        /// <summary>
        /// Returns false only on InvalidCastException, which is GetString's cue to retry with
        /// another type. Every other outcome returns true, including an out-of-range column, DBNull
        /// and other exceptions, each leaving data empty.
        /// </summary>
        private bool GetStringFromDataReader(int column, DbType dbType, out string data)
        {
            data = string.Empty;

            try
            {
                if (column >= _dbDataReader.FieldCount)
                {
                    _log.Assert("The column requested is greater than the number of columns available");
                    return true;
                }

                if (_dbDataReader.IsDBNull(column))
                {
                    return true;
                }

                switch (dbType)
                {
                    case DbType.Byte:
                        data = _dbDataReader.GetByte(column).ToString();
                        break;

                    case DbType.Boolean:
                        data = _dbDataReader.GetBoolean(column).ToString();
                        break;

                    case DbType.Time:
                        // The Database helper is created once from _connectionType and reused by
                        // the Time, DateTimeOffset and Single cases.
                        if (_database == null)
                            _database = DatabaseFactory.CreateDatabase(_connectionType);
                        if (_database != null)
                            data = _database.GetTimeSpanAsString(_dbDataReader, column);
                        else
                            _log.Assert("unexpected type");
                        break;
                
                    case DbType.DateTimeOffset:
                        if (_database == null)
                            _database = DatabaseFactory.CreateDatabase(_connectionType);
                        if (_database != null)
                            data = _database.GetDateTimeOffsetAsString(_dbDataReader, column);
                        else
                            _log.Assert("unexpected type");
                        break;
                    
                    case DbType.DateTime:
                        data = _dbDataReader.GetDateTime(column).ToString(DateTimeFormat);
                        break;

                    case DbType.Decimal:
                        data = _dbDataReader.GetDecimal(column).ToString();
                        break;

                    case DbType.Double:
                        data = _dbDataReader.GetDouble(column).ToString();
                        break;

                    case DbType.Guid:
                        data = _dbDataReader.GetGuid(column).ToString();
                        break;

                    case DbType.Int16:
                        data = _dbDataReader.GetInt16(column).ToString();
                        break;

                    case DbType.Int32:
                        data = _dbDataReader.GetInt32(column).ToString();
                        break;

                    case DbType.Int64:
                        data = _dbDataReader.GetInt64(column).ToString();
                        break;

                    case DbType.String:
                        data = _dbDataReader.GetString(column);
                        break;

                    case DbType.Object:
                        // A blob column yields the temp file path CaptureBlobsToTempFiles wrote
                        // for the current record, not the bytes.
                        data = _blobFilenamesForCurrentRecord[column];
                        break;

                    case DbType.Single:
                        if (_database == null)
                            _database = DatabaseFactory.CreateDatabase(_connectionType);
                        if (_database != null)
                            data = _database.GetSingleAsString(_dbDataReader, column);
                        else
                        {
                            // backward compatible default
                            _log.Assert("unexpected type");
                            // Without a Database helper, a Single column is read as a Double.
                            data = _dbDataReader.GetDouble(column).ToString();
                        }
                        break;

                    default:
                        _log.Assert("unexpected type");
                        break;
                }
            }
            catch (InvalidCastException e)
            {
                _log.Assert(e.FlattenMessage());
                // this hack will help in the cases where there was a failure and where caller can deal appropriately.
                return false;
            }
            catch (Exception e)
            {
                _log.Error(e.FlattenMessage());
            }

            return true;
        }
        /// <summary>
        /// Names and types columns by parsing the select statement. A field without a table gets
        /// the left table, but only when the statement has exactly one join; a field without a
        /// record set gets the record set's name. Parse failures come back through exception.
        /// </summary>
        private void BuildColumnData(string sqlSelectStatement, RecordSetData recordSetData, DatabaseInterface databaseInterface, out Exception exception)
        {
            exception = null;

            _log.Assert(!string.IsNullOrWhiteSpace(sqlSelectStatement), "invalid inputs");
            _log.Assert(recordSetData != null, "invalid inputs");
            _log.Assert(databaseInterface != null, "invalid inputs");

            _fieldNames = null;
            _columnTypes = null;
            _blobFilenamesForCurrentRecord = null;

            if (string.IsNullOrWhiteSpace(sqlSelectStatement) || recordSetData == null || databaseInterface == null)
                return;

            // The blob count is reset here, and only the data-reader branch and the field-less
            // branch count blobs.
            _blobsPerRecord = 0;

            var sqlParser = new SqlParser();
            using (var dbConnection = databaseInterface.CreateDbConnection())
            {
                var sqlParserComponents = new SqlParserComponents(sqlSelectStatement, dbConnection, databaseInterface.DatabaseType, _fieldStartQuoteChar, _fieldEndQuoteChar,
                    databaseInterface.DataStartQuoteChar, databaseInterface.DataEndQuoteChar, recordSetData.SelectCommand.Custom, databaseInterface.SupportsDistinctKeyword);
                if (!sqlParser.ParseSelectStatement(sqlParserComponents, out exception))
                {
                    _log.Error("ParseSelectStatement failed with: " + sqlSelectStatement);
                    return;
                }

                // With zero or several joins, leftTable is empty, so unqualified fields keep an
                // empty table name.
                var leftTable = sqlParserComponents.Joins.Count == 1 && sqlParserComponents.Joins[0].LeftTable != null ? sqlParserComponents.Joins[0].LeftTable.Name : "";

                if (!(databaseInterface is SqlDatabaseInterface) && !(databaseInterface is TextFileDatabaseInterface) && !(databaseInterface is SAPIDocFileDatabaseInterface))
                {
                    _log.Assert("incorrect database interface");
                    return;
                }                

                if (sqlParserComponents.Fields.Count != 0)
                {
                    // The parsed field count sets NumColumns. The reader branch relies on schema
                    // row i describing parsed field i, so both must list columns in the same
                    // order.
                    NumColumns = sqlParserComponents.Fields.Count;
                    if (_dbDataReader != null)
                    {
                        _fieldNames = new FieldName[NumColumns];
                        _columnTypes = new DbType[NumColumns];
                        _blobFilenamesForCurrentRecord = new string[NumColumns];
                        var schemaTable = _dbDataReader.GetSchemaTable();

                        var i = 0;
                        foreach (var fieldName in sqlParserComponents.Fields)
                        {
                            var tableName = string.IsNullOrEmpty(fieldName.TableName) ? leftTable : fieldName.TableName;
                            var recordSetName = string.IsNullOrEmpty(fieldName.RecordSetName) ? recordSetData.Name : fieldName.RecordSetName;
                            _fieldNames[i] = new FieldName(recordSetName, fieldName.SchemaName, tableName, fieldName.ColumnName, _fieldStartQuoteChar, _fieldEndQuoteChar);

                            // An indexer assignment, so two fields with the same name leave the
                            // later column's index in the map.
                            _columnIndex[_fieldNames[i]] = i;

                            var row = schemaTable.Rows[i];
                            _columnTypes[i] = ColumnTypeNameToDbType(row["DataType"].ToString());
                            if (_columnTypes[i++] == DbType.Object)
                                _blobsPerRecord += 1;
                        }
                    }
                    else if (DataSet != null)
                    {
                        // NumColumns is reset to the DataTable's column count and the arrays are
                        // sized by it, while the loop still walks the parsed fields.
                        var dataTable = DataSet.Tables[0];
                        NumColumns = dataTable.Columns.Count;
                        _fieldNames = new FieldName[NumColumns];
                        _columnTypes = new DbType[NumColumns];

                        var i = 0;
                        foreach (var fieldName in sqlParserComponents.Fields)
                        {
                            var tableName = string.IsNullOrEmpty(fieldName.TableName) ? leftTable : fieldName.TableName;
                            var recordSetName = string.IsNullOrEmpty(fieldName.RecordSetName) ? recordSetData.Name : fieldName.RecordSetName;
                            _fieldNames[i] = new FieldName(recordSetName, fieldName.SchemaName, tableName, fieldName.ColumnName, _fieldStartQuoteChar, _fieldEndQuoteChar);
                            _columnIndex[_fieldNames[i]] = i;
                            var column = dataTable.Columns[i];
                            _columnTypes[i++] = ColumnTypeNameToDbType(column.DataType);
                        }
 
                    }
                    else
                        _log.Assert("no data reader");
                }
                else
                {
                    // $* was passed
                    DataTable schemaTable = null; ;
                    if (_dbDataReader != null)
                    {
                        schemaTable = _dbDataReader.GetSchemaTable();
                    }
                    else if (_dbDataAdapter != null)
                    {
                        var getSchemaDataSet = new DataSet();
                        // FillSchema into a throwaway DataSet gives column metadata without
                        // fetching rows or changing DataSet.
                        var dataTables = _dbDataAdapter.FillSchema(getSchemaDataSet, SchemaType.Source);
                        schemaTable = dataTables[0];
                    }

                    if (schemaTable != null)
                    {
                        NumColumns = schemaTable.Rows.Count;
                        _fieldNames = new FieldName[NumColumns];
                        _columnTypes = new DbType[NumColumns];

                        var i = 0;
                        foreach (DataRow row in schemaTable.Rows)
                        {
                            // Column names come from the schema, and the table is the single-join
                            // left table, or empty.
                            _fieldNames[i] = new FieldName(Name, leftTable, row["ColumnName"].ToString(), _fieldStartQuoteChar, _fieldEndQuoteChar);
                            _columnIndex[_fieldNames[i]] = i;
                            _columnTypes[i] = ColumnTypeNameToDbType(row["DataType"].ToString());
                            if (_columnTypes[i++] == DbType.Object)
                                _blobsPerRecord += 1;
                        }
                    }
                    else
                        _log.Assert("no data reader");
                }
            }
        }
        /// <summary>
        /// Builds column data from a reader schema table for custom SQL. NumColumns must already
        /// hold the schema row count, because the arrays are sized from it before the loop.
        /// </summary>
        private void BuildColumnData(DataTable schemaTable)
        {
            _fieldNames = new FieldName[NumColumns];
            _columnTypes = new DbType[NumColumns];
            _blobFilenamesForCurrentRecord = new string[NumColumns];

            // we only get the column names so asking for table alias is useless (for most databases anyway)
            // we need to run through all the rows of the result set.
            var i = 0;
            foreach (DataRow row in schemaTable.Rows)
            {
                var columnName = (string)row["ColumnName"];
                // for #.Net; SQL queries this does not get us the column alias
                if (columnName.Contains('.'))
                {
                    FieldName parsedName;
                    // A dotted name such as PER.Empno is cut down to Empno only when its parsed
                    // column part equals BaseColumnName.
                    if (DatabaseParser.ParseFieldName(columnName, _fieldStartQuoteChar, _fieldEndQuoteChar, out parsedName) && parsedName != null) 
                        if (parsedName.ColumnName == (string)row["BaseColumnName"])
                            columnName = (string)row["BaseColumnName"];
                }

                string tableName;
                try
                {
                    // BaseTableName may be absent or DBNull; the failed cast is caught and the
                    // table name is left empty.
                    tableName = (string)row["BaseTableName"];
                }
                catch (Exception)
                {
                    tableName = "";
                }
                _fieldNames[i] = new FieldName(Name, tableName, columnName, _fieldStartQuoteChar, _fieldEndQuoteChar);
                _columnIndex[_fieldNames[i]] = i;
                _columnTypes[i] = ColumnTypeNameToDbType(row["DataType"].ToString());
                if (_columnTypes[i++] == DbType.Object)
                    _blobsPerRecord += 1;
            }
        }
        /// <summary>
        /// Builds column data from the filled DataSet for custom SQL. Each table overwrites the
        /// arrays and NumColumns, so the last table decides them, while _columnIndex keeps entries
        /// from every table.
        /// </summary>
        private void BuildColumnData()
        {
            _fieldNames = null;
            _columnTypes = null;
            _blobFilenamesForCurrentRecord = null;

            // we know it's a result set not a file                
            var dataSet = DataSet;
            if (dataSet == null)
            {
                _log.Assert("Null DataSet");
                return;
            }

            var dataTables = dataSet.Tables;
            if (dataTables == null)
            {
                _log.Assert("Null dataTables");
                return;
            }

            foreach (DataTable dataTable in dataTables)
            {
                NumColumns = dataTable.Columns.Count;
                _fieldNames = new FieldName[NumColumns];
                _columnTypes = new DbType[NumColumns];
                _blobFilenamesForCurrentRecord = new string[NumColumns];

                var i = 0;
                foreach (DataColumn column in dataTable.Columns)
                {
                    var columnName = column.ColumnName;                    
                    _fieldNames[i] = new FieldName(Name, dataTable.TableName, columnName, _fieldStartQuoteChar, _fieldEndQuoteChar);
                    _columnIndex[_fieldNames[i]] = i;
                    // DataType.ToString() gives the full type name, such as System.Int32, which is
                    // the form the string overload matches.
                    _columnTypes[i] = ColumnTypeNameToDbType(column.DataType.ToString());
                    if (_columnTypes[i++] == DbType.Object)
                        _blobsPerRecord += 1;
                }
            }
        }
        /// <summary>
        /// For each blob column of the current reader row, copies the value into a new temp file
        /// and records its path for GetString and DeleteBlobFiles. Returns false only when
        /// SkipOLEObjectHeaderInfo rejects the first chunk.
        /// </summary>
        private bool CaptureBlobsToTempFiles()
        {
            if (_blobsPerRecord > 0)
            {
                for (int col = 0; col < _columnTypes.Length; col++)
                {
                    if (_columnTypes[col] == DbType.Object)
                    {
                        _blobFilenamesForCurrentRecord[col] = TempFile.CreateRandomTempFile(null);
                        _blobFilenames.Add(_blobFilenamesForCurrentRecord[col]);

                        // FileMode.Open requires the temp file to exist already; it is opened for
                        // writing from its start.
                        using (var fileStreamWrite = new FileStream(_blobFilenamesForCurrentRecord[col], FileMode.Open, FileAccess.Write))
                        using (var the4GBWriter = new BinaryWriter(fileStreamWrite))
                        {
                            const int bufferSize = 1000;
                            var buffer = new byte[bufferSize];
                            long bytesRead;
                            // The remaining count starts at long.MaxValue, so reads ask for the
                            // full 1000 bytes unless a recognised header supplied a length.
                            long bytesRemainingToBeRead = long.MaxValue;
                            long dataIndex = 0;

                            try
                            {
                                bytesRead = _dbDataReader.GetBytes(col, dataIndex, buffer, 0, bufferSize);
                            }
                            catch (Exception)
                            {
                                // When the first read throws, for example on a null value, the
                                // temp file stays empty and true is returned, and later blob
                                // columns of this row are not captured.
                                return true;
                            }

                            dataIndex += bytesRead;

                            // see if this is a linked or embedded OLE object.  embedding is the default,
                            // but comes with a lot of header information.  here, we try to skip past that.
                            int bytesToWrite = (int)bytesRead;
                            string linkedPath = string.Empty;
                            // Only the first chunk is checked for a known header. Unrecognised
                            // data leaves bytesToWrite equal to bytesRead, so the whole chunk is
                            // written.
                            if (!SkipOLEObjectHeaderInfo(buffer, bytesRead, ref linkedPath, ref bytesToWrite, ref bytesRemainingToBeRead))
                                return false;

                            // A linked object's file is copied into the temp file in place of the
                            // stored bytes, and the method returns, so later blob columns of this
                            // row are not captured.
                            if (!string.IsNullOrEmpty(linkedPath))
                            {
                                using (var linkedStream = System.IO.File.OpenRead(linkedPath))
                                    linkedStream.CopyTo(fileStreamWrite);
                                return true;
                            }

                            // The header is skipped by writing only the chunk's tail. For a bitmap
                            // header with offset 74 and a 1000-byte first read, bytesToWrite is
                            // 1000 - 74 - 4 = 922, written from index 78.
                            the4GBWriter.Write(buffer, (int)bytesRead - bytesToWrite, bytesToWrite);
                            the4GBWriter.Flush();

                            bytesRead = _dbDataReader.GetBytes(col, dataIndex, buffer, 0, (int)Math.Min(bufferSize, bytesRemainingToBeRead));
                            dataIndex += bytesRead;
                            // Full chunks are written whole; a short read marks the end and is
                            // written after the loop.
                            while (bytesRead == bufferSize)
                            {
                                the4GBWriter.Write(buffer);
                                the4GBWriter.Flush();

                                bytesRead = _dbDataReader.GetBytes(col, dataIndex, buffer, 0, (int)Math.Min(bufferSize, bytesRemainingToBeRead));
                                dataIndex += bytesRead;
                                bytesRemainingToBeRead -= bytesRead;
                            }
                            the4GBWriter.Write(buffer, 0, (int)bytesRead);
                            the4GBWriter.Flush();
                        }
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Maps a CLR type by its short name. Unlike the string overload, DateTimeOffset becomes
        /// DateTime here and TimeSpan is not listed. Unknown types log and default to String.
        /// </summary>
        private static DbType ColumnTypeNameToDbType(Type type)
        {
            if (type.Name == "String")
                return DbType.String;
            if (type.Name == "Int32")
                return DbType.Int32;
            if (type.Name == "Double")
                return DbType.Double;
            if (type.Name == "Decimal")
                return DbType.Decimal;
            if (type.Name == "Int64")
                return DbType.Int64;
            if (type.Name == "Int16")
                return DbType.Int16;
            if (type.Name == "Boolean")
                return DbType.Boolean;
            if (type.Name == "UInt16")
                return DbType.UInt16;
            if (type.Name == "UInt32")
                return DbType.UInt32;
            if (type.Name == "UInt64")
                return DbType.UInt64;
            if (type.Name == "Single")
                return DbType.Single;
            if (type.Name == "SByte")
                return DbType.SByte;
            if (type.Name == "Guid")
                return DbType.Guid;
            if (type.Name == "Byte")
                return DbType.Byte;
            if (type.Name == "DateTime")
                return DbType.DateTime;
            if (type.Name == "DateTimeOffset") // handle this as a DateTime for now
                return DbType.DateTime;
            // Oracle
            if (type.Name == "Byte[]")
                return DbType.Object;  // we will capture the type to a file on each record read

            _log.Assert("type unrecognized");
            return DbType.String;
        }
        /// <summary>
        /// Maps a full type name string. TimeSpan and DateTimeOffset get their own DbTypes, which
        /// GetStringFromDataReader formats through the Database helper.
        /// </summary>
        private static DbType ColumnTypeNameToDbType(string name)
        {
            if (name == "System.String")
                return DbType.String;
            if (name == "System.Int32")
                return DbType.Int32;
            if (name == "System.Double")
                return DbType.Double;
            if (name == "System.Decimal")
                return DbType.Decimal;
            if (name == "System.Int64")
                return DbType.Int64;
            if (name == "System.Int16")
                return DbType.Int16;
            if (name == "System.Boolean")
                return DbType.Boolean;
            if (name == "System.UInt16")
                return DbType.UInt16;
            if (name == "System.UInt32")
                return DbType.UInt32;
            if (name == "System.UInt64")
                return DbType.UInt64;
            if (name == "System.Single")
                return DbType.Single;
            if (name == "System.SByte")
                return DbType.SByte;
            if (name == "System.Guid")
                return DbType.Guid;
            if (name == "System.Byte")
                return DbType.Byte;
            if (name == "System.DateTime")
                return DbType.DateTime;
            if (name == "System.TimeSpan")
                return DbType.Time;
            if (name == "System.DateTimeOffset")
                return DbType.DateTimeOffset;
            // Oracle
            if (name == "System.Byte[]")
                return DbType.Object;  // we will capture the type to a file on each record read

            _log.Assert("type unrecognized");
            return DbType.String;
        }
        /// <summary>
        /// Fills the table and column alias maps from the record set's alias list. Two passes are
        /// needed because column aliases look up table aliases. Duplicate names or targets make
        /// Dictionary.Add throw, and the exception leaves the caller.
        /// </summary>
        private void CreateAliasMapping(RecordSetData recordSetData)
        {
            if (recordSetData == null)
            {
                _log.Assert("invalid inputs");
                return;
            }

            if (recordSetData.AliasList == null)
            {
                // nothing to do
                return;
            }

            // grab the table aliases first so that we can get real names
            foreach (var aliasData in recordSetData.AliasList)
            {
                if (aliasData.Type == AliasType.Table)
                {
                    if (_aliasTableNames == null)
                    {
                        _aliasTableNames = new Dictionary<string, string>();
                    }

                    if (_realTableNames == null)
                    {
                        _realTableNames = new Dictionary<string, string>();
                    }

                    // Both table maps are created together, so later code may test one and read
                    // the other.
                    _realTableNames.Add(aliasData.Target, aliasData.Name);
                    _aliasTableNames.Add(aliasData.Name, aliasData.Target);
                }
            }


            if (recordSetData.AliasList.Count() > 0)
            {
                // Column targets are parsed with the quote characters; without them, column
                // aliases are skipped but table aliases stay recorded.
                if (_fieldStartQuoteChar == null || _fieldEndQuoteChar == null)
                {
                    _log.Assert("quote characters missing");
                    return;
                }
            }

            foreach (var aliasData in recordSetData.AliasList)
            {
                if (aliasData.Type == AliasType.Column)
                {
                    if (_aliasNames == null)
                    {
                        _aliasNames = new Dictionary<FieldName, FieldName>();
                    }

                    if (_realColumnNames == null)
                    {
                        _realColumnNames = new Dictionary<FieldName, FieldName>();
                    }

                    FieldName targetFieldName;
                    if (!DatabaseParser.ParseFieldName(aliasData.Target, _fieldStartQuoteChar, _fieldEndQuoteChar, out targetFieldName) || targetFieldName == null)
                    {
                        _log.Assert("ParseFieldName failed");
                        continue;
                    }

                    // expect that we aliased the table too, so, find it
                    string realTableName = null;
                    // Example: a table alias with Name T and Target X, and a column alias with
                    // Name Num and Target X.Id. _aliasNames maps (X, Id) to (T, Num), and
                    // _realColumnNames maps (T, Num) back to (X, Id).
                    var found = _realTableNames != null && _realTableNames.TryGetValue(targetFieldName.TableName, out realTableName);
                    var fieldName = new FieldName(Name, found ? realTableName : targetFieldName.TableName, aliasData.Name, _fieldStartQuoteChar, _fieldEndQuoteChar);
                    var realFieldName = new FieldName(Name, targetFieldName.TableName, targetFieldName.ColumnName, _fieldStartQuoteChar, _fieldEndQuoteChar);
                    _aliasNames.Add(realFieldName, fieldName);
                    _realColumnNames.Add(fieldName, realFieldName);
                }
            }
        }
        /// <summary>
        /// Chooses the statement to run. Custom commands run as written, and non-SQL interfaces
        /// only have prompts stripped when asked. SQL interfaces rebuild the field list to every
        /// column or to the used fields, or otherwise strip prompts or run as written. Filter
        /// variables are then substituted unless prompts are ignored.
        /// </summary>
        private string CreateSelectStatement(SelectCommandData selectCommandData, DatabaseInterface databaseInterface, out Exception exception)
        {
            exception = null;
            string statement;

            var sqlDatabaseInterface = databaseInterface as SqlDatabaseInterface;

            // Custom commands are never rewritten at this point, though filter substitution below
            // still applies to them.
            if (selectCommandData.Custom)
            {
                statement = selectCommandData.Command;
            }
            else if (sqlDatabaseInterface == null)
            {
                // if we are ignoring query prompts and the command is a file and not sql, we will need to modify it
                if (_ignoreQueryPrompts)
                {
                    statement = StripQueryPrompts(selectCommandData.Command, selectCommandData.Custom, databaseInterface, out exception);
                }
                else
                {
                    statement = selectCommandData.Command;
                }
            }
            else
            {
                if (_fetchAllFields)
                {
                    var sqlParser = new SqlParser();
                    using (var dbConnection = databaseInterface.CreateDbConnection())
                    {
                        var sqlParserComponents = new SqlParserComponents(selectCommandData.Command, dbConnection, databaseInterface.DatabaseType, _fieldStartQuoteChar, _fieldEndQuoteChar,
                            databaseInterface.DataStartQuoteChar, databaseInterface.DataEndQuoteChar, selectCommandData.Custom, sqlDatabaseInterface.SupportsDistinctKeyword);
                        if (!sqlParser.ParseSelectStatement(sqlParserComponents, out exception))
                        {
                            statement = selectCommandData.Command;
                            _log.Error("ParseSelectStatement failed with: " + selectCommandData.Command);
                        }
                        else
                        {
                            // tableList keeps a table that appears in several joins from having
                            // its columns added more than once.
                            var tableList = new List<string>();
                            sqlParserComponents.Fields.Clear();
                            foreach (var joinData in sqlParserComponents.Joins)
                            {
                                if (joinData.LeftTable != null && !tableList.Contains(joinData.LeftTable.Name))
                                {
                                    List<string> columnNames;
                                    List<string> types;
                                    string typeNames;
                                    databaseInterface.GetColumnNames(joinData.LeftTable, out columnNames, out types, out typeNames);
                                    foreach (var columnName in columnNames)
                                    {
                                        sqlParserComponents.Fields.Add(new FieldName("", joinData.LeftTable.Schema, joinData.LeftTable.Name, columnName, _fieldStartQuoteChar, _fieldEndQuoteChar));
                                    }
                                    tableList.Add(joinData.LeftTable.Name);
                                }
                                if (joinData.RightTable != null && !tableList.Contains(joinData.RightTable.Name))
                                {
                                    List<string> columnNames;
                                    List<string> types;
                                    string typeNames;
                                    databaseInterface.GetColumnNames(joinData.RightTable, out columnNames, out types, out typeNames);
                                    foreach (var columnName in columnNames)
                                    {
                                        sqlParserComponents.Fields.Add(new FieldName("", joinData.RightTable.Schema, joinData.RightTable.Name, columnName, _fieldStartQuoteChar, _fieldEndQuoteChar));
                                    }
                                    tableList.Add(joinData.RightTable.Name);
                                }
                            }

                            if (_ignoreQueryPrompts)
                            {
                                /*
                                 * when we are asked to ignore prompts, we modify the statement here.  we have to do that because 
                                 * otherwise the database engine would not have the correct information to fetch all the fields.
                                 * in addition, even if we got the columns right, we would be specifying runtime parameters
                                 * that we didn't get a value for, which would also fail.
                                 */
                                sqlParserComponents.IgnoreQueryPrompts = true;
                            }
                            // Filter variables are handed to the statement builder only in the
                            // fetch-all branch.
                            sqlParserComponents.FilterVariables = _filterVariables;
                            statement = sqlDatabaseInterface.CreateSelectStatement(sqlParserComponents, out exception);
                            // An empty rebuilt statement falls back to the command as written.
                            if (string.IsNullOrEmpty(statement))
                            {
                                _log.Assert("CreateSelectStatement failed");
                                statement = selectCommandData.Command;
                            }
                        }
                    }
                }
                else if (_usedFields != null && _usedFields.Count() != 0)
                {
                    var sqlParser = new SqlParser();
                    using (var dbConnection = databaseInterface.CreateDbConnection())
                    {
                        var sqlParserComponents = new SqlParserComponents(selectCommandData.Command, dbConnection, databaseInterface.DatabaseType, _fieldStartQuoteChar, _fieldEndQuoteChar,
                            databaseInterface.DataStartQuoteChar, databaseInterface.DataEndQuoteChar, selectCommandData.Custom, databaseInterface.SupportsDistinctKeyword);
                        if (!sqlParser.ParseSelectStatement(sqlParserComponents, out exception))
                        {
                            _log.Error("ParseSelectStatement failed with: " + selectCommandData.Command);
                            statement = selectCommandData.Command;
                        }
                        else
                        {
                            var columns = new Dictionary<string, List<string>>();
                            sqlParserComponents.Fields.Clear();
                            // Each used field is checked against its table's column list. When the
                            // lookup reports type names, the field is retried under its real name
                            // from the alias maps, and fields without one are skipped. A field is
                            // kept under its own name if that column exists, otherwise under its
                            // real name.
                            foreach (var fieldName in _usedFields)
                            {
                                List<string> columnList = null;
                                List<string> types = null;

                                if (!columns.TryGetValue(fieldName.TableName, out columnList))
                                {
                                    string typeNames;
                                    databaseInterface.GetColumnNames(fieldName.TableName, out columnList, out types, out typeNames);
                                    if (!string.IsNullOrEmpty(typeNames))
                                    {
                                        FieldName realFieldName;
                                        if (!GetRealFieldName(fieldName, out realFieldName))
                                            continue;

                                        if (!columns.TryGetValue(realFieldName.TableName, out columnList))
                                        {
                                            databaseInterface.GetColumnNames(realFieldName.TableName, out columnList, out types, out typeNames);
                                            if (!string.IsNullOrEmpty(typeNames))
                                                continue;
                                        }
                                    }
                                }

                                if (columnList == null)
                                    _log.Assert("no columns");
                                else if (columnList.Contains(fieldName.ColumnName))
                                    sqlParserComponents.Fields.Add(fieldName);
                                else
                                {
                                    FieldName realFieldName;
                                    if (GetRealFieldName(fieldName, out realFieldName) && columnList.Contains(realFieldName.ColumnName))
                                        sqlParserComponents.Fields.Add(realFieldName);
                                }
                            }

                            if (_ignoreQueryPrompts)
                            {
                                /*
                                 * when we are asked to ignore prompts, we modify the statement here.  we have to do that because 
                                 * otherwise the database engine would not have the correct information to fetch all the fields.
                                 * in addition, even if we got the columns right, we would be specifying runtime parameters
                                 * that we didn't get a value for, which would also fail.
                                 */
                                sqlParserComponents.IgnoreQueryPrompts = true;
                            }

                            statement = sqlDatabaseInterface.CreateSelectStatement(sqlParserComponents, out exception);
                            if (string.IsNullOrEmpty(statement))
                            {
                                _log.Assert("CreateSelectStatement failed");
                                statement = selectCommandData.Command;
                            }
                        }
                    }
                }
                else if (_ignoreQueryPrompts)
                {
                    /*
                     * when we are asked to ignore prompts, we modify the statement here.  we have to do that because 
                     * otherwise the database engine would not have the correct information to fetch all the fields.
                     * in addition, even if we got the columns right, we would be specifying runtime parameters
                     * that we didn't get a value for, which would also fail.
                     */
                    statement = StripQueryPrompts(selectCommandData.Command, selectCommandData.Custom, databaseInterface, out exception);
                }
                else
                {
                    statement = selectCommandData.Command;
                }
            }

            // Substitution happens last, so it applies to custom, stripped and rebuilt statements
            // alike; with prompts ignored there is nothing to substitute.
            if (!string.IsNullOrWhiteSpace(statement))
            {
                if (_filterVariables != null && _filterVariables.Count != 0 && !_ignoreQueryPrompts)
                {
                    _filterVariables.DoReplacements(ref statement);
                }
                _log.Trace("Select statement = {0}", statement);
            }

            return statement;
        }
        /// <summary>
        /// Maps a field to its real name: first through the column alias map, then by replacing an
        /// aliased table name via _aliasTableNames. With the aliases above, (T, Num) resolves to
        /// (X, Id), and any column of T becomes the same column of X.
        /// </summary>
        public bool GetRealFieldName(FieldName fieldName, out FieldName realFieldName)
        {
            /*
             * two cases that are being addressed:
             * when we fetch all the columns in a table we end up with FOO.BAR on the left hand side.  If the right hand side fails, we
             * ignore it.  If we succeed, we update the left hand side, so now FOO gets replaced by the real table name, which may be "SYSTEM.FOO"
             * either FOO or SYSTEM.FOO may need to be replaced by an alias, so ORACLE/PER.EMPNO gets replaced by ORACLE/PER.EMPLOYEE_NUMBER
             */
            if (_realColumnNames != null && _realColumnNames.Count > 0 && _realColumnNames.TryGetValue(fieldName, out realFieldName))
                return true;

            string tableName;
            // _realTableNames is tested while _aliasTableNames is read; CreateAliasMapping creates
            // both together, so this holds.
            if (_realTableNames != null && _realTableNames.Count > 0 && fieldName.TableName != null && _aliasTableNames.TryGetValue(fieldName.TableName, out tableName))
            {
                realFieldName = new FieldName(fieldName.RecordSetName, fieldName.SchemaName, tableName, fieldName.ColumnName, fieldName.FieldStartQuoteChar, fieldName.FieldEndQuoteChar);
                return true;
            }

            realFieldName = null;
            return false;
        }
        /// <summary>
        /// Compares the type bytes with the buffer starting at index 20; the buffer must hold at
        /// least 20 plus the type's length bytes.
        /// </summary>
        private static bool IsBlobType(byte[] buffer, byte[] type)
        {
            if (buffer == null || type == null)
            {
                _log.Assert("invalid inputs");
                return false;
            }

            if (type.Length > buffer.Length - 20)
                return false;

            for (var i = 0; i < type.Length; i++)
            {
                if (type[i] != buffer[i + 20])
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Recognises three header labels and moves bytesToWrite and totalBytesRemaining past the
        /// header, or sets linkedPath. Returns false when the header runs past the bytes read, and
        /// true unchanged for anything unrecognised.
        /// </summary>
        private bool SkipOLEObjectHeaderInfo(byte[] buffer, long bytesRead, ref string linkedPath, ref int bytesToWrite, ref long totalBytesRemaining)
        {
            var isOleObject = false;
            var isBitmapImage = false;
            int offset = 20;

            if (IsBlobType(buffer, Encoding.ASCII.GetBytes("Packager Shell Object")))
            {
                isOleObject = true;
                offset = 84;
            }
            else if (IsBlobType(buffer, Encoding.ASCII.GetBytes("Package")))
            {
                isOleObject = true;
                offset = 70;
            }
            else if (IsBlobType(buffer, Encoding.ASCII.GetBytes("Bitmap Image")))
            {
                isOleObject = true;
                isBitmapImage = true;
                offset = 74;
            }

            if (!isOleObject)
                return true;

            if (isBitmapImage)
            {
                // the next 4 bytes hold the length, the data follows them
                bytesToWrite = (int)bytesRead - offset - 4;
                totalBytesRemaining = BitConverter.ToUInt32(buffer, offset) - bytesToWrite;
                return true;
            }

            // skip context
            while (offset < bytesRead && buffer[offset] != 0)
                ++offset;
            ++offset;

            if (offset >= bytesRead)
                return false;

            // skip appname
            while (offset < bytesRead && buffer[offset] != 0)
                ++offset;
            ++offset;

            if (offset >= bytesRead - 8)
                return false;

            // After the link type, 8 bytes are skipped. Values 0x30000 and 0x10000 are handled
            // below; any other value leaves bytesToWrite as the whole chunk.
            var linkType = BitConverter.ToUInt32(buffer, offset);
            offset += 8;
            if (linkType == 0x30000)
            {
                if (offset >= bytesRead - 8)
                    return false;
                var dataLengthInBytes = BitConverter.ToUInt32(buffer, offset);
                // The stored length moves the offset forward, and what is left of the chunk is
                // written.
                offset += (int)dataLengthInBytes;
                bytesToWrite = (int)bytesRead - offset;
                totalBytesRemaining = BitConverter.ToUInt32(buffer, offset) - bytesToWrite;
            }
            else if (linkType == 0x10000)
            {
                offset += 2;
                if (offset >= bytesRead)
                    return false;
                var pathEnd = offset;
                // The path is read as null-terminated ASCII, capped at 260 bytes and at the end of
                // the chunk.
                while (pathEnd < bytesRead && pathEnd < offset + 260 && buffer[pathEnd] != 0)
                    ++pathEnd;
                linkedPath = Encoding.ASCII.GetString(buffer, offset, pathEnd - offset);
            }

            return true;
        }
        /// <summary>
        /// Removes prompted queries from a statement. It returns the input unchanged when parsing
        /// fails or nothing is prompted. SQL interfaces regenerate the statement themselves; others
        /// get a simple SELECT built here.
        /// </summary>
        private string StripQueryPrompts(string selectStatement, bool isCustomSql, DatabaseInterface databaseInterface, out Exception exception)
        {
            exception = null;
            if (selectStatement == null || databaseInterface == null)
            {
                _log.Assert("Missing parameters.");
                return selectStatement;
            }

            var sqlParser = new SqlParser();
            using (var dbConnection = databaseInterface.CreateDbConnection())
            {
                var sqlParserComponents = new SqlParserComponents(selectStatement, dbConnection, databaseInterface.DatabaseType, _fieldStartQuoteChar, _fieldEndQuoteChar,
                    databaseInterface.DataStartQuoteChar, databaseInterface.DataEndQuoteChar, isCustomSql, databaseInterface.SupportsDistinctKeyword);
                if (!sqlParser.ParseSelectStatement(sqlParserComponents, out exception))
                {
                    _log.Error("ParseSelectStatement failed with: " + selectStatement);
                    return selectStatement;
                }

                // Without a prompted query there is nothing to drop, so the statement is returned
                // as given.
                if (sqlParserComponents.Queries == null || sqlParserComponents.Queries.Count == 0 || !sqlParserComponents.Queries.Exists(queryData => queryData.IsPrompted))
                    return selectStatement;

                sqlParserComponents.IgnoreQueryPrompts = true;
                var sqlDatabaseInterface = databaseInterface as SqlDatabaseInterface;
                if (sqlDatabaseInterface != null)
                {
                    sqlParserComponents.IgnoreQueryPrompts = true;
                    var statement = sqlDatabaseInterface.CreateSelectStatement(sqlParserComponents, out exception);
                    if (string.IsNullOrEmpty(statement))
                    {
                        _log.Assert("CreateSelectStatement failed");
                        return selectStatement;
                    }

                    return statement;
                }

                // The rebuilt statement selects the parsed columns, or * when there are none, from
                // the first join's left table, in its string form.
                var update = new StringBuilder();
                update.Append("SELECT ");
                if (sqlParserComponents.Fields == null || sqlParserComponents.Fields.Count == 0)
                {
                    update.Append("* ");
                }
                else
                {
                    var first = true;
                    foreach (var fieldName in sqlParserComponents.Fields)
                    {
                        if (!first)
                        {
                            update.Append(", ");
                        }
                        else
                        {
                            first = false;
                        }
                        update.Append(fieldName.ColumnNameQuotedAndEscaped);
                    }
                }

                update.Append(" FROM ");
                update.Append(sqlParserComponents.Joins[0].LeftTable);
                update.Append(" WHERE ");
                var whereClause = DatabaseUtility.CreateSimpleWhereClause(sqlParserComponents);
                // An empty WHERE clause falls back to the original statement.
                if (string.IsNullOrWhiteSpace(whereClause))
                {
                    _log.Assert("Empty WHERE clause.");
                    return selectStatement;
                }

                update.Append(whereClause);
                // Leaving out a prompt must not lose the sort order.
                if (sqlParserComponents.OrderBy.Count > 0)
                {
                    update.Append(" ORDER BY ");
                    update.Append(DatabaseUtility.CreateSortClause(sqlParserComponents.OrderBy, true));
                }
                return update.ToString();
            }
        }

        //---- private variables ----------------------------------------------------
        private static Log _log = new Log();
        private DataRow _currentRecordDataRow;

        private int _currentRecordNumber = -1;
        private ConnectionType _connectionType;
        private Core.DataAccess.Database _database;
        private FieldName[] _fieldNames;
        private DbType[] _columnTypes;
        /// <summary>
        /// Built by the BuildColumnData overloads and extended by FindField. It is never cleared,
        /// so rebuilding adds to earlier entries.
        /// </summary>
        private Dictionary<FieldName, int> _columnIndex = new Dictionary<FieldName, int>();
        private string _fieldStartQuoteChar;
        private string _fieldEndQuoteChar;
        private readonly FilterVariables _filterVariables;
        private bool _fetchAllFields;
        private bool _ignoreQueryPrompts;
        private List<FieldName> _usedFields = null;
        private bool _isCustomSql;
        private Dictionary<FieldName, FieldName> _aliasNames;
        private Dictionary<FieldName, FieldName> _realColumnNames;
        private Dictionary<string, string> _aliasTableNames;
        private Dictionary<string, string> _realTableNames;
        private DbConnection _dbConnection;
        private DbDataReader _dbDataReader;
        /// <summary>
        /// Indexed by column; only blob columns have paths, and each capture overwrites them.
        /// </summary>
        private string[] _blobFilenamesForCurrentRecord;
        /// <summary>
        /// Counts Object columns per record; DeleteBlobFiles multiplies it by the records to keep.
        /// </summary>
        private int _blobsPerRecord;
        /// <summary>
        /// Every temp file created, oldest first, across all records read; DeleteBlobFiles trims
        /// from the front.
        /// </summary>
        private List<string> _blobFilenames = new List<string>();
        /// <summary>
        /// Filled only for custom SQL in forward-only mode.
        /// </summary>
        private Dictionary<string, string> _viewMap;
        private DbDataAdapter _dbDataAdapter;
    }
}
