/*
 * Reads the rows of one database record set described by serialized setup data, keeps the rows
 * that pass a detection method, and can write changes back to the database afterwards. Callers
 * build it from setup XML or a setup object, set DetectionMethod and optionally CancelToken and
 * WriteMessageAction, then may call UpdateSelectStatement, then GetDataSet, then UpdateRecords.
 * PrimaryRecordSet and PrimaryDatabaseInterface are created on first use and cached. The read
 * method is fixed when PrimaryRecordSet is first built, and DataSetToUpdate carries the matched
 * raw rows from GetDataSet to UpdateRecords. Database work can run on a delegate thread so that a
 * cancellation token can end the wait.
 */
namespace Seagull.Integrations.Integrations
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Management.Automation;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Seagull.Data;
    using Seagull.Data.Core;
    using Seagull.Data.Databases;
    using static Seagull.Data.RecordSet;
    using Seagull.Data.XmlSerialization;
    using Seagull.Data.XmlSerialization.XmlSerializationUtility;
    using Seagull.Framework.Serialization;
    using Seagull.Integrations.Properties;
    using Seagull.Librarian.LocationSetup;
    using static Seagull.Data.XmlSerialization.XmlSerializationUtility.DatabaseSetupDataExtension;

    public class SeagullDataRecordSet : IDisposable
    {
        #region Public Members

        #region Interface WriteMessageDelegate

        /// <summary>
        /// Receives a format string and its arguments unformatted; WriteMessage passes both through
        /// as they are.
        /// </summary>
        public delegate void WriteMessageDelegate(ActionMessageLevel messageLevel, string message, params object[] args);

        #endregion Interface WriteMessageDelegate

        #region Property CancelToken

        /// <summary>
        /// When null, AsyncFunctionInvoke runs work inline on the calling thread. When set, the
        /// caller waits for either completion or cancellation, and cancellation throws
        /// OperationCanceledException.
        /// </summary>
        public CancellationToken? CancelToken { get; set; }

        #endregion Property CancelToken

        #region Property DbDetectionMethodAction

        /// <summary>
        /// Null keeps every row and disables updates. This value also decides the read method when
        /// PrimaryRecordSet is first accessed, so set it before that access.
        /// </summary>
        public DbDetectionMethod DetectionMethod { get; set; }

        #endregion Property DbDetectionMethodAction

        #region Property WriteMessageAction

        public WriteMessageDelegate WriteMessageAction { get; set; }

        #endregion Property WriteMessageAction

        /// <summary>
        /// Reads the current command from the setup data, so it shows any rewrite made by
        /// UpdateSelectStatement.
        /// </summary>
        public string SelectCommandText => PrimaryRecordSetData.SelectCommand.Command;

        #region Property PrimaryRecordSet

        public RecordSet PrimaryRecordSet
        {
            get
            {
                if (_primaryRecordSet != null)
                {
                    return _primaryRecordSet;
                }

                // ReadOnStart is chosen when updates will follow, and NeedUpdateRecords checks for
                // it. The value is fixed here and is never recomputed afterwards.
                _readMethod = GetReadMethod(DetectionMethod);

                // The setup data is serialized at this point, so the record set captures the
                // select command as it is now. A later command change does not reach this cached
                // instance. Only the needed fields are fetched, query prompts are skipped, and
                // dates use the class's ISO-style format.
                _primaryRecordSet = AsyncFunctionInvoke(() =>
                {
                    var locationManager = new DotNetLocationManager();
                    var databaseConnectionsDirectory = locationManager.GetLocation(
                        "BarTender",
                        "Database Connections");
                    return new RecordSet(
                        Serializer.ToString(_dbSetupData),
                        new RecordSetOptions
                        {
                            FetchAllFields = false,
                            IgnoreQueryPrompts = true,
                            ReadMethod = _readMethod,
                            DateTimeFormat = _ISO8601Format,
                            DatabaseConnectionsPath = databaseConnectionsDirectory
                        });
                });

                return _primaryRecordSet;
            }
        }

        #endregion Property PrimaryRecordSet

        #region Property PrimaryDatabaseInterface

        public DatabaseInterface PrimaryDatabaseInterface
        {
            get
            {
                // Built once from the connection data that matches the primary record set's
                // connection. The error code and message returned by the lookup are not inspected;
                // only a null interface is treated as failure.
                if (_primaryDatabaseInterface == null)
                {
                    DatabaseErrorCode errorCode;
                    string errorMessage;

                    var databaseConnectionData = XmlSerializationUtility.GetDatabaseConnectionData(
                        PrimaryRecordSetData.Connection,
                        _dbSetupData.DatabaseConnections,
                        String.Empty,
                        out errorCode,
                        out errorMessage);

                    _primaryDatabaseInterface = DatabaseInterfaceFactory.CreateDatabaseInterface(databaseConnectionData, PrimaryRecordSetData.SelectCommand);

                    if (_primaryDatabaseInterface == null)
                    {
                        throw new InvalidIntegrationActionException(Resources.Msg_DatabaseIntegration_InvalidDatabaseInterface, PrimaryRecordSetData.SelectCommand);
                    }
                }

                return _primaryDatabaseInterface;
            }
        }

        #endregion Property PrimaryDatabaseInterface

        #endregion Public Members

        #region Constructor & Destructor & Dispose

        /// <summary>
        /// Parse failures surface from CreateDatabaseSetupData as
        /// InvalidIntegrationActionException. Multi-record-set setups are rejected because every
        /// other member works on record set 0 only.
        /// </summary>
        public SeagullDataRecordSet(string databaseSetupDataXml)
        {
            _dbSetupData = CreateDatabaseSetupData(databaseSetupDataXml);
            if (_dbSetupData.GetPrimaryRecordSetData() is MultiRecordSetData)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_DatabaseIntegration_UnsupportedMultipleDatabase);
            }
        }

        public SeagullDataRecordSet(DatabaseSetupData databaseSetupData)
        {
            if (databaseSetupData == null)
            {
                throw new ArgumentNullException();
            }

            _dbSetupData = databaseSetupData;
            if (_dbSetupData.GetPrimaryRecordSetData() is MultiRecordSetData)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_DatabaseIntegration_UnsupportedMultipleDatabase);
            }
        }

        /// <summary>
        /// Closes the record set only if PrimaryRecordSet was ever accessed; the cached database
        /// interface is left as it is.
        /// </summary>
        public void Dispose()
        {
            if (_primaryRecordSet != null)
            {
                _primaryRecordSet.Close();
            }
        }

        #endregion Constructor & Destructor & Dispose

        #region Public Methods

        /// <summary>
        /// Pushes the detection condition into the SQL WHERE clause. The method parses the current
        /// command, inserts the new condition first, regenerates the SQL, re-parses it as a check,
        /// and then stores it. It returns false for custom SQL, for a null or all-records method,
        /// on parse failure, on an unmapped field, or on any exception. An unknown method type
        /// throws before the try block. Call it before PrimaryRecordSet is first accessed so that
        /// the rewritten command is serialized into the record set.
        /// </summary>
        public bool UpdateSelectStatement()
        {
            if (PrimaryRecordSetData.SelectCommand.Custom)
            {
                return false;
            }

            if (DetectionMethod == null || DetectionMethod is AllRecordsDbDetectionMethod)
            {
                return false;
            }

            var sqlParserComponents = ParseSQL(PrimaryRecordSetData.SelectCommand.Command, PrimaryRecordSetData.SelectCommand.Custom);
            if (sqlParserComponents == null)
            {
                return false;
            }

            var fieldName = MapRealFieldName(DetectionMethod.FieldName);
            if (fieldName == null)
            {
                return false;
            }

            // With existing conditions, And narrows them. With no existing conditions, the new
            // condition stands alone and Or is passed.
            var logicOperator = sqlParserComponents.Queries.Count > 0
                ? LogicalOperator.And
                : LogicalOperator.Or;
            QueryData query;

            string defaultLastValue;
            if (DetectionMethod is FieldIncreasingDbDetectionMethod)
            {
                // Keeps rows whose field is greater than the stored last value. For example, a
                // DefaultLastValue of 100 yields a condition of the form field > 100.
                defaultLastValue = (DetectionMethod as FieldIncreasingDbDetectionMethod).DefaultLastValue.ToString();
                query = new QueryData(
                    "(", ")", fieldName, String.Empty, defaultLastValue, String.Empty,
                    DbOperator.GreaterThan, logicOperator);
            }
            else if (DetectionMethod is FieldTimestampDbDetectionMethod)
            {
                // The timestamp is rendered in the same millisecond ISO-style format that the
                // record set uses for dates.
                defaultLastValue = (DetectionMethod as FieldTimestampDbDetectionMethod).DefaultLastValue.ToString(_ISO8601Format);

                query = new QueryData(
                    "(", ")", fieldName, String.Empty, defaultLastValue, String.Empty,
                    DbOperator.GreaterThan, logicOperator);
            }
            else if (DetectionMethod is FieldValueChangeDbDetectionMethod)
            {
                // Value-change detection keeps rows whose field equals the configured Value.
                var value = (DetectionMethod as FieldValueChangeDbDetectionMethod).Value.ToString();
                query = new QueryData(
                    "(", ")", fieldName, String.Empty, value, String.Empty,
                    DbOperator.Identical, logicOperator);
            }
            else
            {
                throw new InvalidOperationException();
            }

            try
            {
                // detection method未必有匹配的字段（比如如果标签上使用Text属性连接了一个数据源的Id，加载的是打印机中保存的Text属性）
                // 但当前设计的结构是得先修改查询语句，然后再获取字段列表
                // 会导致这里修改失败，因此为了避免这个问题，需要尽量保证detection method有匹配的字段
                sqlParserComponents.Queries.Insert(0, query);

                // Captures the inner text of an escape of the form {ts X}, so that the replacement
                // further down leaves only X.
                var timestampPattern = new Regex(@"(\{ts )(.*?)(\})");

                string newSelectCommand;
                Exception exception;
                // The exception output is ignored; an empty or null statement counts as failure.
                newSelectCommand = PrimaryDatabaseInterface.CreateSelectStatement(sqlParserComponents, out exception);
                if (String.IsNullOrEmpty(newSelectCommand))
                {
                    return false;
                }

                // AccessOleDbCommandInterface自动添加了Timestamp
                // 如果直接设置，Sql解析器会发生异常
                newSelectCommand = timestampPattern.Replace(newSelectCommand, "$2");

                // Re-parsing acts as validation only. On failure the stored command stays
                // unchanged and false is returned.
                sqlParserComponents = ParseSQL(newSelectCommand, PrimaryRecordSetData.SelectCommand.Custom);
                if (sqlParserComponents == null)
                {
                    return false;
                }

                PrimaryRecordSetData.SelectCommand.Command = newSelectCommand;
                WriteMessage(ActionMessageLevel.Trace, "Update select statement to:{0}", PrimaryRecordSetData.SelectCommand.Command);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the schema table filled with matching rows, with columns renamed to display
        /// names. It fetches the schema and the field list, then reads rows one at a time and
        /// filters each by IsMatchRow on the detection column. When updates are needed, it copies
        /// each kept raw row into DataSetToUpdate. The detection method's last value advances only
        /// if at least one row was kept.
        /// </summary>
        public DbRecordSet GetDataSet()
        {
            // GetSchema also fills _fields, which the rest of this method and UpdateRecords depend
            // on.
            DataTable primaryDbSchemaTable = AsyncFunctionInvoke(() => PrimaryRecordSet.GetSchema(out _fields));

            if (primaryDbSchemaTable == null)
            {
                WriteMessage(ActionMessageLevel.Error, "DataTable is empty");
                return null;
            }

            var dataRecordSet = new DbRecordSet();
            dataRecordSet.Tables.Add(primaryDbSchemaTable);

            // Returns a table with no rows, and DataSetToUpdate keeps whatever value an earlier
            // call set.
            if (_fields == null || _fields.Count == 0)
            {
                WriteMessage(ActionMessageLevel.Error, "Fields information is empty");
                return dataRecordSet;
            }

            var primaryDbRecordSet = PrimaryRecordSet.GetDatabaseRecordSet(0);

            // Clone copies only the schema, so DataSetToUpdate starts empty and receives only
            // matched rows. Otherwise it is reset, and UpdateRecords then reports that updating is
            // not supported.
            if (NeedUpdateRecords && primaryDbRecordSet.DataSet != null && primaryDbRecordSet.DataSet.Tables.Count > 0)
            {
                DataSetToUpdate = primaryDbRecordSet.DataSet.Clone();
            }
            else
            {
                DataSetToUpdate = null;
            }

            // Without a detection method, column 0 is used but every row matches anyway. If a
            // field-based method's field is not found, the index is -1 and no rows are read at
            // all. An all-records method still reads every row in that case, testing each against
            // an empty string.
            var detectionFieldIndex = DetectionMethod != null ? FindFieldIndex(DetectionMethod.FieldName, _fields) : 0;
            if (detectionFieldIndex >= 0 || DetectionMethod is AllRecordsDbDetectionMethod || DetectionMethod == null)
            {
                var index = 0;
                var primaryDbRecord = PrimaryRecordSet.ReadNextRow(primaryDbSchemaTable, _fields);
                while (primaryDbRecord != null)
                {
                    var value = detectionFieldIndex >= 0 ? primaryDbRecord[detectionFieldIndex].ToString() : String.Empty;
                    if (DetectionMethod == null || DetectionMethod.IsMatchRow(value))
                    {
                        dataRecordSet.Tables[0].Rows.Add(primaryDbRecord);

                        if (DataSetToUpdate != null)
                        {
                            // The index counts every row read, matched or not, so it tracks the
                            // row's position in the underlying data set. For example, if rows 0
                            // and 2 match, rows 0 and 2 are imported.
                            var dbRecord = PrimaryRecordSet.GetDatabaseRecordSet(0).DataSet.Tables[0].Rows[index];
                            DataSetToUpdate.Tables[0].ImportRow(dbRecord);
                        }
                    }

                    primaryDbRecord = PrimaryRecordSet.ReadNextRow(primaryDbSchemaTable, _fields);
                    ++index;
                }
            }

            // For a single source table, the result table is named after the first field's table.
            var singleTable = SeagullDataHelper.IsSingleTable(_fields);
            for (var i = 0; i < _fields.Count; i++)
            {
                var fieldName = _fields[i].ShallowCopy();

                if (singleTable)
                {
                    fieldName.RelevantPart = RelevantFieldNamePart.ColumnName;
                    if (i == 0)
                    {
                        dataRecordSet.Tables[0].TableName = fieldName.TableName;
                    }
                }
                else
                {
                    fieldName.RelevantPart = RelevantFieldNamePart.TableAndColumnName;
                }

                // Columns are matched to _fields by position, so the schema table must have at
                // least as many columns as there are fields.
                dataRecordSet.Tables[0].Columns[i].ColumnName = _fields[i].DisplayNameWithoutBrackets;
            }

            // If no rows matched, the stored last value is left as it was.
            if (DetectionMethod != null && dataRecordSet != null && dataRecordSet.Tables.Count > 0
                && dataRecordSet.Tables[0].Rows.Count > 0)
            {
                DetectionMethod.UpdateDefaultLastValue();
            }

            return dataRecordSet;
        }

        /// <summary>
        /// Applies post-processing writes for the rows that the last GetDataSet call kept. An
        /// all-records method optionally copies those rows into another table and then deletes them
        /// from the source. A value-change method sets the detection field to NewValue on each kept
        /// row and saves the rows through the data adapter. Other methods do nothing.
        /// </summary>
        public void UpdateRecords()
        {
            if (!NeedUpdateRecords)
            {
                return;
            }

            // DataSetToUpdate is null if GetDataSet was not called, or if the underlying data set
            // had no tables.
            if (DataSetToUpdate == null)
            {
                WriteMessage(ActionMessageLevel.Error, Resources.Msg_DatabaseIntegration_UpdatingRecordsNotSupported);
                return;
            }

            if (DetectionMethod is AllRecordsDbDetectionMethod)
            {
                UpdateAllRecords(DetectionMethod as AllRecordsDbDetectionMethod);
            }
            else if (DetectionMethod is FieldValueChangeDbDetectionMethod)
            {
                // Field rewrites are saved through a generated command builder, which this code
                // limits to a single table.
                if (!SeagullDataHelper.IsSingleTable(_fields))
                {
                    throw new InvalidIntegrationActionException(Resources.Msg_DatabaseIntegration_UpdatingRecordsNotSupportedForJoinedTables);
                }

                var fvcDetectionMethod = (DetectionMethod as FieldValueChangeDbDetectionMethod);
                // The position in the record set's field names is used as the column position in
                // DataSetToUpdate; if the field is not found, no values change but the save below
                // still runs.
                var index = FindFieldIndex(fvcDetectionMethod.FieldName, PrimaryRecordSet.GetFieldNames());
                if (index >= 0)
                {
                    foreach (DataRow record in DataSetToUpdate.Tables[0].Rows)
                    {
                        var columnType = record.Table.Columns[index].DataType;
                        record.BeginEdit();
                        // NewValue is converted to the column's type. For example, a value of "1"
                        // in an Int32 column is stored as the integer 1, and a value that cannot
                        // be converted throws.
                        record[index] = Convert.ChangeType(fvcDetectionMethod.NewValue, columnType);
                        record.EndEdit();
                    }
                }

                UpdateDataSet(DataSetToUpdate, PrimaryRecordSet.GetDatabaseRecordSet(0).DbDataAdapter);
            }
        }

        /// <summary>
        /// Deserialization errors are swallowed here and reported together with empty input as
        /// invalid connection information, with the raw text attached.
        /// </summary>
        public static DatabaseSetupData CreateDatabaseSetupData(string connectionInfo)
        {
            DatabaseSetupData databaseSetupData = null;
            try
            {
                databaseSetupData = Serializer.FromString<DatabaseSetupData>(connectionInfo);
            }
            catch
            {
            }

            if (databaseSetupData == null || databaseSetupData.RecordSets == null || databaseSetupData.RecordSets.Count == 0)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_DatabaseIntegration_InvalidConnectionInfo, connectionInfo);
            }

            return databaseSetupData;
        }

        #endregion Public Methods

        #region Private Methods

        private delegate object AsyncFunctionDelegate();

        /// <summary>
        /// Joins quoted, escaped column names with ", ". For example, fields A and B become
        /// "&lt;quoted A&gt;, &lt;quoted B&gt;".
        /// </summary>
        private string GetFieldList(IEnumerable<FieldName> fieldNames)
        {
            StringBuilder list = new StringBuilder();
            foreach (var field in fieldNames)
            {
                if (list.Length > 0)
                {
                    list.Append(", ");
                }

                list.Append(field.ColumnNameQuotedAndEscaped);
            }

            return list.ToString();
        }

        private string GetParameterList(List<FieldName> fieldNames)
        {
            const string format = "@p{0}";
            var list = new StringBuilder();

            for (var i = 1; i <= fieldNames.Count; i++)
            {
                if (list.Length > 0)
                {
                    list.Append(", ");
                }

                list.AppendFormat(format, i);
            }

            return list.ToString();
        }

        /// <summary>
        /// Maps each field to its physical column where the record set can resolve one, and
        /// otherwise keeps the field itself. The order and count of fields stay the same.
        /// </summary>
        private List<FieldName> GetRealFieldNames(List<FieldName> fields)
        {
            var output = new List<FieldName>();
            FieldName realFieldName;
            foreach (var field in fields)
            {
                PrimaryRecordSet.GetDatabaseRecordSet(0).GetRealFieldName(field, out realFieldName);
                if (realFieldName != null)
                {
                    output.Add(realFieldName);
                }
                else
                {
                    output.Add(field);
                }
            }

            return output;
        }

        /// <summary>
        /// When CopyToTable is set, the method creates the target table from the source columns,
        /// re-adds the primary key, and inserts every kept row. In all cases it then deletes the
        /// kept rows from the source table.
        /// </summary>
        private void UpdateAllRecords(AllRecordsDbDetectionMethod allRecordsMethod)
        {
            if (allRecordsMethod == null)
            {
                throw new ArgumentNullException();
            }

            if (allRecordsMethod.CopyToTable)
            {
                DataColumn[] primaryKey = null;
                // Also returns the source's primary key columns, which are reused for the new
                // table.
                var containsIdentityColumn = SeagullDataHelper.HasIdentityColumn(PrimaryRecordSet.GetDatabaseRecordSet(0).DbDataAdapter, out primaryKey);
                using (DbConnection dbConnection = PrimaryDatabaseInterface.CreateDbConnection())
                {
                    dbConnection.Open();

                    // 在SQL语句的select域中有AS操作符时，_fields可能不包含真正的物理列信息，使用GetRealFieldNames解决这个问题
                    var fieldNames = GetRealFieldNames(_fields);

                    var allFields = GetFieldList(fieldNames);
                    // The first field's table is the copy source. The target keeps the same column
                    // definition but uses the configured table name.
                    var originFieldName = fieldNames[0];
                    var destinationFieldName = originFieldName.ShallowCopy();
                    destinationFieldName.TableName = allRecordsMethod.Table;

                    using (DbCommand createSchemaCommand = dbConnection.CreateCommand())
                    {
                        // Copy original table's schema to the new table, to_table may be removed
                        var commmandFormat = "SELECT {0} into {1} FROM {2} WHERE 1=0";
                        // Because WHERE 1=0 is never true, SELECT INTO creates a table with the
                        // source columns and no rows.
                        createSchemaCommand.CommandText = String.Format(commmandFormat, allFields,
                            destinationFieldName.TableQuotedAndEscaped, originFieldName.TableQuotedAndEscaped);

                        // We want to make sure to_table does not exist.
                        try
                        {
                            createSchemaCommand.ExecuteNonQuery();

                            // Add primary key back
                            if (primaryKey != null && primaryKey.Length > 0)
                            {
                                // Key columns are matched to fields by column name, ignoring case.
                                var primaryKeyFieldNames = fieldNames.Where(item => Array.Find(
                                    primaryKey, x =>
                                    {
                                        const bool ignoreCase = true;
                                        return String.Compare(x.ColumnName, item.ColumnName, ignoreCase) == 0;
                                    }) != null);

                                // This will throw an exception if to_table is missing a primary key.
                                createSchemaCommand.CommandText = String.Format("ALTER TABLE {0} ADD CONSTRAINT pk_{1} PRIMARY KEY ({2})",
                                    destinationFieldName.TableQuotedAndEscaped,
                                    Regex.Replace(destinationFieldName.TableName ?? String.Empty, @"\W", "_"),
                                    GetFieldList(primaryKeyFieldNames));

                                try
                                {
                                    createSchemaCommand.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    WriteMessage(ActionMessageLevel.Trace, "Failed to execute '{0}'. Details: {1}", createSchemaCommand.CommandText, ex.Message);
                                }
                            }
                        }
                        catch
                        {
                            // It's okay if to_table already exists
                        }
                    }

                    foreach (DataRow record in DataSetToUpdate.Tables[0].Rows)
                    {
                        var insertCommand = dbConnection.CreateCommand();
                        if (containsIdentityColumn)
                        {
                            // Identity insert is switched on so that the source identity values
                            // are copied as they are.
                            var insterFormat = "SET IDENTITY_INSERT {0} ON;INSERT INTO {0} ({1}) VALUES ({2})";
                            insertCommand.CommandText = String.Format(insterFormat, destinationFieldName.TableQuotedAndEscaped,
                                allFields, GetParameterList(fieldNames));
                        }
                        else
                        {
                            var interfcaeFormat = "INSERT INTO {0} ({1}) VALUES ({2})";
                            insertCommand.CommandText = String.Format(interfcaeFormat, destinationFieldName.TableQuotedAndEscaped,
                                allFields, GetParameterList(fieldNames));
                        }

                        for (var j = 0; j < DataSetToUpdate.Tables[0].Columns.Count; j++)
                        {
                            var insertParameter = insertCommand.CreateParameter();
                            // Parameters are bound by column position. This assumes the data set's
                            // column order matches the order of fieldNames used to build the
                            // placeholders.
                            insertParameter.ParameterName = String.Format("p{0}", j + 1);
                            insertParameter.DbType = PrimaryRecordSet.GetDatabaseRecordSet(0).GetColumnType(j);
                            // SQL Server parameters of type Object are sent as VarBinary.
                            if (insertParameter is SqlParameter && insertParameter.DbType == DbType.Object)
                            {
                                var sqlInsertParameter = insertParameter as SqlParameter;
                                sqlInsertParameter.SqlDbType = SqlDbType.VarBinary;
                            }

                            insertParameter.Value = record[j];
                            insertCommand.Parameters.Add(insertParameter);
                        }

                        // The command text is the same for every row, so only the first row's text
                        // is traced.
                        if (record == DataSetToUpdate.Tables[0].Rows[0])
                        {
                            const string fmt = "Execute insert command:{0}";
                            WriteMessage(ActionMessageLevel.Trace, fmt, insertCommand.CommandText);
                        }

                        insertCommand.ExecuteNonQuery();
                    }
                }
            }

            // Remove all records from the original table
            foreach (DataRow row in DataSetToUpdate.Tables[0].Rows)
            {
                row.Delete();
            }

            UpdateDataSet(DataSetToUpdate, PrimaryRecordSet.GetDatabaseRecordSet(0).DbDataAdapter);
        }

        /// <summary>
        /// Returns the record-set column number of a field or -1. It first tries fields whose full
        /// name or column name matches, ignoring case, and resolves them through FindField. It then
        /// tries an alias whose name matches exactly and compares the alias target with each
        /// column's table-qualified display name.
        /// </summary>
        private int FindFieldIndex(string fieldName, List<FieldName> fields)
        {
            FieldKey columnFieldKey = null;

            foreach (var field in fields)
            {
                const bool ignoreCase = true;
                if (String.Compare(field.ToString(), fieldName, ignoreCase) != 0
                    && String.Compare(field.ColumnName, fieldName, ignoreCase) != 0)
                {
                    continue;
                }

                if (PrimaryRecordSet.FindField(field, out columnFieldKey))
                {
                    return columnFieldKey.ColumnNumber;
                }
            }

            if (PrimaryRecordSetData.Aliases != null)
            {
                // Unlike the loop above, the alias name is compared case-sensitively and alias
                // type is not checked.
                var alias = PrimaryRecordSetData.Aliases.FirstOrDefault(x => x.Name == fieldName);
                for (var i = 0; i < PrimaryRecordSet.NumColumns && alias != null; i++)
                {
                    var columnField = PrimaryRecordSet.GetDatabaseRecordSet(0).GetColumnName(i);
                    if (columnField != null)
                    {
                        columnField = columnField.ShallowCopy();
                        columnField.RelevantPart = RelevantFieldNamePart.TableAndColumnName;
                        if (columnField.DisplayName == alias.Target)
                        {
                            return i;
                        }
                    }
                }
            }

            return -1;
        }

        private void UpdateDataSet(DataSet dataSet, DbDataAdapter dbDataAdapter)
        {
            // Creating the command builder attaches generated commands to the adapter; a null
            // builder means the database cannot support updates.
            AsyncFunctionInvoke<object>(() =>
            {
                var dbCommandBuilder = PrimaryDatabaseInterface.CreateDbCommandBuilder(dbDataAdapter);

                if (dbCommandBuilder == null)
                {
                    throw new InvalidIntegrationActionException(Resources.Msg_DatabaseIntegration_UpdatingRecordsNotSupported);
                }

                dbDataAdapter.Update(dataSet);

                return null;
            });
        }

        /// <summary>
        /// With a token, the delegate runs through BeginInvoke while the caller waits on either its
        /// completion or cancellation. On cancellation this throws without stopping the delegate.
        /// Otherwise EndInvoke returns the result or rethrows the delegate's exception.
        /// </summary>
        private T AsyncFunctionInvoke<T>(Func<T> asyncDelegate)
        {
            if (!this.CancelToken.HasValue)
            {
                return asyncDelegate();
            }

            var result = asyncDelegate.BeginInvoke(null, null);
            WaitHandle.WaitAny(new[] { result.AsyncWaitHandle, this.CancelToken.Value.WaitHandle });

            this.CancelToken.Value.ThrowIfCancellationRequested();
            return asyncDelegate.EndInvoke(result);
        }

        private void WriteMessage(ActionMessageLevel level, string formatString, params object[] args)
        {
            if (this.WriteMessageAction != null)
            {
                this.WriteMessageAction(level, formatString, args);
            }
        }

        /// <summary>
        /// Returns parsed components for the command, or null if there is no interface or parsing
        /// fails. The connection is handed to the parser and disposed when parsing ends.
        /// </summary>
        private SqlParserComponents ParseSQL(string searchCommand, bool isCustom)
        {
            if (PrimaryRecordSetData == null || PrimaryDatabaseInterface == null)
            {
                return null;
            }

            var sqlParser = new SqlParser();

            // do not create an instance of this through its default constructor as its properties are not
            // very descriptive on what they need to be set to, so choosing to use the constructor below
            using (var connection = PrimaryDatabaseInterface.CreateDbConnection())
            {
                var sqlParserComponents = new SqlParserComponents(
                    searchCommand,
                    connection,
                    PrimaryDatabaseInterface.DatabaseType,
                    PrimaryDatabaseInterface.FieldStartQuoteChar,
                    PrimaryDatabaseInterface.FieldEndQuoteChar,
                    PrimaryDatabaseInterface.DataStartQuoteChar,
                    PrimaryDatabaseInterface.DataEndQuoteChar,
                    isCustom,
                    PrimaryDatabaseInterface.SupportsDistinctKeyword);
                Exception parseException;
                if (sqlParser.ParseSelectStatement(sqlParserComponents, out parseException))
                {
                    return sqlParserComponents;
                }

                return null;
            }
        }

        /// <summary>
        /// Resolves a detection field name to a FieldName, first following a field-type alias with
        /// the same name to its target. If parsing fails, the whole string becomes the column name,
        /// with empty table and owner parts. An empty name returns null.
        /// </summary>
        private FieldName MapRealFieldName(string fieldName)
        {
            FieldName fieldNameToOutput;

            if (String.IsNullOrEmpty(fieldName))
            {
                return null;
            }

            if (PrimaryRecordSetData.Aliases != null)
            {
                var alias = PrimaryRecordSetData.Aliases.FirstOrDefault(x => x.Type == AliasType.Field && x.Name == fieldName);
                if (alias != null)
                {
                    fieldName = alias.Target;
                }
            }

            if (!DatabaseParser.ParseFieldName(
                fieldName,
                PrimaryDatabaseInterface.FieldStartQuoteChar,
                PrimaryDatabaseInterface.FieldEndQuoteChar,
                out fieldNameToOutput) || fieldNameToOutput == null)
            {
                return new FieldName(String.Empty, String.Empty, fieldName, PrimaryDatabaseInterface.FieldStartQuoteChar, PrimaryDatabaseInterface.FieldEndQuoteChar);
            }

            fieldNameToOutput.RelevantPart = RelevantFieldNamePart.TableAndColumnName;
            return fieldNameToOutput;
        }

        #endregion Private Methods

        #region Other Members

        /// <summary>
        /// Millisecond precision with a literal T separator; it is used both for record set dates
        /// and for timestamp conditions.
        /// </summary>
        private const string _ISO8601Format = "yyyy-MM-ddTHH:mm:ss.fff";

        private DatabaseSetupData _dbSetupData;
        private List<FieldName> _fields;

        /// <summary>
        /// Remains ReadOnFirstUse until PrimaryRecordSet is first built, so NeedUpdateRecords is
        /// false before that point.
        /// </summary>
        private DatabaseReadMethod _readMethod = DatabaseReadMethod.ReadOnFirstUse;
        private RecordSet _primaryRecordSet;
        private DatabaseInterface _primaryDatabaseInterface;
        #endregion Other Members

        #region Properties

        private DataSet DataSetToUpdate { get; set; }

        /// <summary>
        /// Updates need rows read at start so that matched raw rows can be copied by index during
        /// GetDataSet.
        /// </summary>
        private bool NeedUpdateRecords => DetectionMethod != null && _readMethod == DatabaseReadMethod.ReadOnStart;

        private RecordSetData PrimaryRecordSetData => _dbSetupData.GetPrimaryRecordSetData();

        #endregion Properties

        private static DatabaseReadMethod GetReadMethod(DbDetectionMethod detectionMethod)
        {
            var readMethod = DatabaseReadMethod.ReadOnFirstUse;
            // The && binds tighter than ||, so value-change detection needs
            // UpdateFieldAfterProcessing, while all-records detection always qualifies.
            if (detectionMethod is AllRecordsDbDetectionMethod || detectionMethod is FieldValueChangeDbDetectionMethod
                && (detectionMethod as FieldValueChangeDbDetectionMethod).UpdateFieldAfterProcessing)
            {
                readMethod = DatabaseReadMethod.ReadOnStart;
            }

            return readMethod;
        }
    }
}
