/*
 * Reads database metadata and data through ADO.NET for one provider, with the provider-specific
 * collection names, column names, type names and SQL text kept in overridable members. Callers
 * first set SelectedTableTypes, which builds TableTypesFilter. ReadTablesFromSchemaCollection then
 * uses that filter, and ReadColumns builds column descriptors from a schema-only query. ReadData
 * and ReadDataRepairColumnNames fill DataTables through the factory's data adapter. The remaining
 * members turn operators, joins, table types, TOP clauses and filter text into the strings that
 * query building needs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

using Seagull.Data.ClientBase;
using TorraTia.Interfaces;
using TorraTia.Model;
using Seagull.Data.Core;
using Seagull.Data.TextFileClient;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using DevExpress.Data.Filtering;

namespace TorraTia.DataAccess
{
    // same as the SchemaReader in 10.1.10.1, with changes to per provider property names, sql statement text and
    // handling of textfile (because does not support or recognize schemaonly parameter)

    public class DbSchemaProviderBase : IDbSchemaProvider
    {
        ////// ============================== MEMBERS ================================= ////

        private static Log _logger = new Log();

        /// <summary>
        /// do not call PropertyChanged!!
        /// </summary>
        private TableTypes _selectedTableTypes;


        ////// ============================== PROPERTIES ================================= ////

        // allow backing factory object to be set internally
        public ISchemaElementFactory ElementFactory
        {
            // Set only by the constructor; SyntaxHelper and DbConnectionType both depend on it and
            // fall back to null and ConnectionTypeUnknown when it is null.
            get;
            private set;
        }
        public ISyntaxHelper SyntaxHelper
        {
            get
            {
                if (ElementFactory == null)
                {
                    return null;
                }
                // ReadColumns reaches this through DbConnectionType to choose the fixed-length
                // type table, so a factory without a syntax helper makes that lookup use
                // ConnectionTypeUnknown.
                return ElementFactory.SyntaxHelper;
            }
        }
        public DbProviderFactory ProviderFactory
        {
            get;
            private set;
        }
        public TableTypes SelectedTableTypes    // flags, table list dlg loop sets true for selected
        {
            get
            {
                return _selectedTableTypes;
            }
            set
            {
                // Storing the flags and rebuilding the filter together keeps TableTypesFilter in
                // step with the selection, and IsTableTypeSelected reads only the filter.
                _selectedTableTypes = value;
                // A new list replaces the old one on every set, so types that were selected before
                // drop out instead of piling up.
                TableTypesFilter = new List<string>();
                foreach(TableTypes enumValue in Enum.GetValues(typeof(TableTypes)))
                {
                    // None and View_Table never become filter names; every other flag that is set
                    // is turned into its provider type name.
                    switch (enumValue)
                    {
                        case TableTypes.None:
                        case TableTypes.View_Table:
                            // skip
                            continue;
                        default:
                            break;
                    }
                    if (_selectedTableTypes.HasFlag(enumValue) == false)
                    {
                        // skip
                        continue;
                    }
                    // For example, Table | View gives "TABLE" and "VIEW" in the order
                    // Enum.GetValues returns them, and any other set flag without a case in
                    // TableTypeToTypeName adds the "None" text.
                    TableTypesFilter.Add(TableTypeToTypeName(enumValue));
                }
            }
        }

        public List<string> TableTypesFilter
        {
            get;
            set;
        }

        /// <summary>
        /// Maps each comparison operator to its SQL token; a subclass can replace entries for a
        /// database whose syntax differs.
        /// </summary>
        public virtual Dictionary<DbOperator, string> DbOperatorDictionary
        {
            get;
            set;
        }
        // allow per db override
        public virtual string JoinWhere
        {
            // Inserted between the joined table and its condition; the spaces around "on" let it
            // be concatenated without adding separators.
            get;
            set;
        }
        // *, database dependent escape sequence, stay as is, others override return string
        public virtual string ColumnWildcard
        {
            get
            {
                return "*";
            }
        }
        public ConnectionType DbConnectionType
        {
            get
            {
                if(SyntaxHelper == null)
                {
                    return ConnectionType.ConnectionTypeUnknown;
                }
                return SyntaxHelper.DbConnectionType;
            }
        }
        
        /// <summary>
        /// Matched case-insensitively against the provider's TABLE_TYPE values by
        /// TypeNameToTableType and IsTableTypeSelected, and produced by TableTypeToTypeName; a
        /// subclass sets these to its provider's spelling.
        /// </summary>
        protected string _tableTypeName = "TABLE";
        protected string _viewTypeName = "VIEW";
        protected string _systemTableTypeName = "SYSTEM TABLE";
        protected string _systemViewTypeName = "SYSTEM View";
        protected string _none = "None";

        // LING to XML: readonly virtual string TopSelectFormat -- had instead ColumnWildcard public override string get { return ""; } to deal with oracl syntax
        protected string _topSelectFormat = "SELECT TOP {0} * FROM ";
        // LING to XML: readonly virtual string TopSelectPostamble
        protected string _topSelectPostamble = "";

        // LING to XML: readonly virtual string SelectPreamble
        protected string _selectPreamble = "SELECT * FROM ";
        // LING to XML: readonly virtual string SelectPostamble
        protected string _selectPostamble = "";

        // LING to XML: readonly virtual string ListUserDatabasesSql
        protected string ListUserDatabasesSql = "SELECT [Name] FROM sys.sysdatabases WHERE [dbid] > 4";
        // LING to XML: readonly virtual string CountTablesSql
        protected string CountTablesSql = "SELECT COUNT(*) FROM [dbName].INFORMATION_SCHEMA.TABLES";

        // LING to XML: virtual DbColumnTypeColumn
        // virtual means can override these to provider specific metadata column names
        protected virtual string TablesCollectionName { get { return "Tables"; } }
        /// <summary>
        /// The metadata column names that ReadTablesFromSchemaCollection looks up in GetSchema
        /// results and ReadColumns looks up in GetSchemaTable rows; a subclass overrides any name
        /// its provider reports differently.
        /// </summary>
        protected virtual string ColumnsCollectionName { get { return "Columns"; } }
        protected virtual string PrimaryKeyCollectionName { get { return "PrimaryKeys"; } }
        protected virtual string ForeignKeyCollectionName { get { return "Foreign Keys"; } }
        protected virtual string ForeignKeyCollectionNameTwo { get { return "ForeignKeys"; } }
        protected virtual string ForeignKeyColumnCollectionName { get { return "ForeignKeyColumns"; } }

        protected virtual string TableNameColumn { get { return "TABLE_NAME"; } }
        protected virtual string TableSchemaColumn { get { return "TABLE_SCHEMA"; } }
        protected virtual string TableTypeColumn { get { return "TABLE_TYPE"; } }
        protected virtual string OwnerColumn { get { return "OWNER"; } }
        protected virtual string TypeColumn { get { return "TYPE"; } }

        protected virtual string ColumnNameColumn { get { return "ColumnName"; } }
        protected virtual string ColumnKeyColumn { get { return "IsKey"; } }
        protected virtual string ColumnSizeColumn { get { return "ColumnSize"; } }
        protected virtual string ColumnTypeColumn { get { return "DataType"; } }
        protected virtual string DbColumnTypeColumn { get { return "DataTypeName"; } }
        protected virtual string DbProviderTypeColumn { get { return "ProviderType";  } }

        ////// ============================== METHODS ================================= ////
        
        /// LING to XML: CSC abstract DbProviderFactory factory -- just changed to ctor arg property
        /// <param name="providerFactory">used to retrieve the connection string</param>
        public DbSchemaProviderBase(DbProviderFactory providerFactory, ISchemaElementFactory elementfactory)
        {
            // Both are stored before any read method runs: ReadData uses ProviderFactory for its
            // adapter, and the read methods create descriptors through ElementFactory.
            ProviderFactory = providerFactory;
            ElementFactory = elementfactory;

            // client side check for like does not seem to work
            // LING to XML: DbOperatorDictionary -- modified to work for a dictionary vs array
            DbOperatorDictionary = new Dictionary<DbOperator, string>()
            {
                {DbOperator.EQUAL, "="}, {DbOperator.NOT_EQUAL, "<>"}, {DbOperator.LESS_THAN, "<"},
                { DbOperator.GRTR_THAN, ">"}, {DbOperator.LESS_THAN_EQUAL, "<="}, {DbOperator.GRTR_THAN_EQUAL, ">="},
                { DbOperator.LIKE, "LIKE"}, { DbOperator.NOT_LIKE, "NOT LIKE"}

            };
            // Leading and trailing spaces let the join builder place this directly between names.
            JoinWhere = " on ";
        }

        public bool ReadDatabases(DbConnection connection, List<string> databases, out Exception error, bool testSelectRights)
        {
            error = null;
            if (connection == null)
            {
                _logger.Assert("connection is null");
                return false;
            }
            if (databases == null)
            {
                _logger.Assert("database list is null");
                return false;
            }
            // The caller's list is emptied first, so on every false return it is left empty or
            // holding only names that passed.
            databases.Clear();
            try
            {
                using (DbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Column 0 of each row is read as the database name, so a replacement query
                    // must put the name first.
                    cmd.CommandText = ListUserDatabasesSql;
                    string database;
                    using (DbDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows == false)
                        {
                            // A query that returns no rows gives false with an empty list and no
                            // error.
                            return false;
                        }
                        while (dr.Read())
                        {
                            database = dr.GetString(0);
                            // Blank names are skipped so they never reach the count query below.
                            if (String.IsNullOrWhiteSpace(database) == false)
                            {
                                databases.Add(database);
                            }
                        }
                    }
                    // in some cases we do not appear to have select rights on the returned database;
                    if (testSelectRights == false)
                    {
                        // Without the rights test, the result is simply whether any name was read.
                        return databases.Count > 0;
                    }
                    List<string> unselectables = new List<string>();
                    int recs;
                    foreach (string databaseName in databases)
                    {
                        // Every "dbName" in the count SQL is replaced by the name with each "]"
                        // doubled, the SQL Server escape inside brackets; for example, a]b becomes
                        // [a]]b].INFORMATION_SCHEMA.TABLES.
                        string sqlWithDbName = CountTablesSql.Replace("dbName", databaseName.Replace("]", "]]"));
                        // The same command object is reused for each count; the reader above is
                        // already disposed, which matters because many providers allow only one
                        // open reader per connection.
                        cmd.CommandText = sqlWithDbName;
                        try
                        {
                            // A null result, a count of 0 or a value that does not parse as int
                            // all mark the database as unselectable.
                            object result = cmd.ExecuteScalar();
                            if (result == null)
                            {
                                unselectables.Add(databaseName);
                                continue;
                            }
                            recs = 0;
                            if (int.TryParse(result.ToString(), out recs))
                            {
                                if (recs == 0)
                                {
                                    unselectables.Add(databaseName);
                                }
                            }
                            else
                            {
                                unselectables.Add(databaseName);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one database is logged and marks only that database,
                            // and the loop goes on to the next.
                            _logger.Error("ListDatabases, count tables failed: " + ex.Message);
                            if ((String.IsNullOrWhiteSpace(databaseName) == false) && (unselectables.Contains(databaseName) == false))
                            {
                                unselectables.Add(databaseName);
                            }
                        }
                    }
                    // Removal is deferred until after the loop because changing a list while a
                    // foreach walks it throws InvalidOperationException.
                    foreach (string unselectable in unselectables)
                    {
                        databases.Remove(unselectable);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
                // Any failure outside the per-database counts ends the read; the exception goes to
                // the caller through error.
                _logger.Assert("exception: " + ex.FlattenMessage());
                return false;
            }
            return databases.Count > 0;
        }

        public virtual bool ReadTables(DbConnection connection, List<TableDescriptor> tables, out Exception error, bool useFilter)
        {
            error = null;
            // Providers override this; the base version reports nothing and returns false.
            _logger.Assert("method not implemented for provider");
            return false;
        }

        /// <summary>
        /// Reads the tables of the provider's Tables schema collection, by the column names the provider gives
        /// (a provider whose collection has no schema column leaves the owner empty).
        /// </summary>
        protected bool ReadTablesFromSchemaCollection(DbConnection connection, List<TableDescriptor> tables, out Exception error, bool useFilter)
        {
            error = null;
            // tables must not be null; it is cleared before the try, so old entries never mix with
            // new ones.
            tables.Clear();
            try
            {
                DataTable schemaTable = connection.GetSchema(TablesCollectionName);
                // The check is made once for the whole collection, and each descriptor then gets
                // either its schema value or null as owner.
                bool hasSchema = schemaTable.Columns.Contains(TableSchemaColumn);
                foreach (DataRow row in schemaTable.Rows)
                {
                    string typeName = row[TableTypeColumn].ToString();
                    // Filtering applies only when useFilter is true and some type is selected;
                    // otherwise every row is kept.
                    if (useFilter && SelectedTableTypes != TableTypes.None && !IsTableTypeSelected(typeName))
                    {
                        continue;
                    }
                    // Name and owner come from the provider-specific column names, so a subclass
                    // with different metadata columns only overrides those properties.
                    TableDescriptor table = ElementFactory.CreateTableDescriptor(row[TableNameColumn].ToString(), hasSchema ? row[TableSchemaColumn].ToString() : null);
                    // The type name is matched case-insensitively, so "system view" maps to
                    // System_View.
                    table.TableType = TypeNameToTableType(typeName);
                    if (table.TableType == TableTypes.Unknown)
                    {
                        table.TypeName = typeName;
                    }
                    tables.Add(table);
                }
            }
            catch (Exception e)
            {
                error = e;
                return false;
            }
            // True only when at least one table survived the filter; an exception gives false with
            // error set.
            return tables.Count > 0;
        }

        public virtual bool ReadColumns(DbConnection connection, TableDescriptor table, List<ColumnDescriptor> columns,
	        out Exception error)
        {
            error = null;

            if (connection == null)
            {
                _logger.Assert("connection is null");
                return false;
            }
            if (columns == null)
            {
                _logger.Assert("column list is null");
                return false;
            }
            if(ElementFactory == null)
            {
                _logger.Assert("Schema Reader Element Factory is null");
                return false;
            }
            // Emptied before the try, so after a failure the list holds only the columns read
            // before it.
            columns.Clear();

            try
            {
                // uses FillSchema results for missing DbType thru GetSchemaTable, or use specified SQL
                using (DbCommand cmd = connection.CreateCommand())
                {
                    // LING to XML: need descriptor property toselect....full name
                    cmd.CommandText = _selectPreamble + table.QuotedEscapedFullName;
                    // A null table throws when its full name is read and ends in the catch below.
                    cmd.Connection = connection;

                    // Hard exception, getting insufficient memory if select all used.
                    using (DbDataReader dr = cmd.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
                    {
                         // With SchemaOnly and KeyInfo the provider returns metadata and no rows:
                         // one schema row per result column, plus key information.
                         DataTable columnInfo = dr.GetSchemaTable();
                         if (columnInfo == null || columnInfo.Rows == null || columnInfo.Rows.Count < 1)
                         {
                             return false;
                         }

                         // intValue is shared by both parses below; TryParse overwrites it each
                         // time, so nothing carries over between fields or rows.
                         int intValue = 0;
                         object colValue = null;
                         ColumnDescriptor col;
                         foreach (DataRow schemaRow in columnInfo.Rows)
                         {
                             // has an interface w/o circ depen, can create 
                             col = ElementFactory.CreateColumnDescriptor();
                             
                             // Each field is read by its overridable column name; a null value
                             // leaves the descriptor's default in place.
                             colValue = schemaRow.GetColumnValue(ColumnNameColumn);
                             if (colValue != null)
                             {
                                 col.Name = colValue.ToString();
                             }

                             colValue = schemaRow.GetColumnValue(ColumnKeyColumn);
                             if (colValue != null)
                             {
                                 // Compared as text with "True" while ignoring case, so a boolean
                                 // true or the string "true" both set IsKey.
                                 col.IsKey = (String.Compare(colValue.ToString(), true.ToString(), true) == 0);
                             }

                             colValue = schemaRow.GetColumnValue(ColumnSizeColumn);
                             if (colValue != null)
                             {
                                 // Size and provider type are parsed from text, so a value that
                                 // does not parse as an int leaves the field unset.
                                 if (Int32.TryParse(colValue.ToString(), out intValue))
                                 {
                                     col.Width = intValue;
                                 }
                             }

                             colValue = schemaRow.GetColumnValue(ColumnTypeColumn);
                             if (colValue != null)
                             {
                                 col.DotNetType = colValue.ToString();
                             }

                             colValue = schemaRow.GetColumnValue(DbColumnTypeColumn);
                             if(colValue != null)
                             {
                                 col.DbDataType = colValue.ToString();
                             }

                             colValue = schemaRow.GetColumnValue(DbProviderTypeColumn);
                             if (colValue != null)
                             {
                                 if (Int32.TryParse(colValue.ToString(), out intValue))
                                 {
                                     col.ProviderDataType = intValue;
                                 }
                             }

                             // The fixed-length lookup runs only for columns whose .NET type is
                             // System.String, and it uses the provider type code read just above.
                             if (col.DotNetType == typeof(String).FullName)
                             {
                                 // provider does not always return, but we have a table of which known extensions are fixed length
                                 col.IsFixedWidthChar = ProviderDataTypesSingleton.Instance.IsFixedLengthType(DbConnectionType, col.ProviderDataType);
                             }

                             // Columns with blank names are dropped, and each kept column is
                             // linked to its table.
                             if (String.IsNullOrWhiteSpace(col.Name) == false)
                             {
                                 col.Parent = table;
                                 columns.Add(col);
                             }
                         }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
                // The failure is reported through error, yet the return value still reflects any
                // columns gathered before the exception.
                _logger.Assert("exception: " + ex.FlattenMessage());
            }
            return columns.Count > 0;
        }

        public virtual bool ReadForeignKeys(DbConnection connection, string tableName, List<IForeignKeyDescriptor> foreignKeys,
	        out Exception error)
        {
            error = null;
            // The base reads no foreign keys: the list is left untouched and the call reports
            // success.
            return true;
        }

        // ****** Data access
        public DataTable ReadData(DbConnection connection, string tableName, string selectStatement, out Exception error)
        {
            error = null;
            if (connection == null)
            {
                _logger.Assert("connection is null");
                return null;
            }
            // The table takes the caller's name, and it is returned even when error is set, so
            // callers must check error rather than null.
            DataTable dtblResults = new DataTable(tableName);
            try
            {
                //add the select statement to the query
                using (DbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = selectStatement;
                    cmd.Connection = connection;
                    // is n/a for text provider
                    // LING to XML: SupportsDataAdapter --moved to provider; also per db provider deal with column name exceptions
                    using (DbDataAdapter dataAdap = ProviderFactory.CreateDataAdapter())
                    {
                        dataAdap.SelectCommand = cmd;
                        // The data adapter opens and reads through the given command, and the
                        // filled row count drives the check below.
                        int rows = dataAdap.Fill(dtblResults);
                        if(rows == 0 && (dataAdap is ClientDbDataAdapter))
                        {
                            // can hide error, probably needed only for text file to return error message
                            ClientDbDataAdapter dataAdapter = dataAdap as ClientDbDataAdapter;
                            // With zero rows, a client adapter's stored error message is turned
                            // into error while the empty table is still returned.
                            if(string.IsNullOrEmpty(dataAdapter.ErrorMessage) == false)
                            {
                                error = new Exception (dataAdapter.ErrorMessage);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception leaves the table as filled up to that point, possibly empty.
                error = ex;
            }
            return dtblResults;
        }
        public virtual DataTable ReadDataRepairColumnNames(DbConnection connection, string tableName, string selectStatement,
	        bool hasMultipleTables, out Exception error)
        {
            error = null;
            if (connection == null)
            {
                _logger.Assert("connection is null");
                return null;
            }
            DataTable dtblResults = new DataTable(tableName);
            DataTable schemaTable = null;
            try
            {
                //add the select statement to the query
                using (DbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = selectStatement;
                    cmd.Connection = connection;
                    // is n/a for text provider
                    // LING to XML: SupportsDataAdapter --moved to provider; also per db provider deal with column name exceptions
                    using (DbDataAdapter dataAdap = ProviderFactory.CreateDataAdapter())
                    {
                        dataAdap.SelectCommand = cmd;
                        dataAdap.Fill(dtblResults);
                    }

		            // just get column names, not values
		            if(hasMultipleTables == false || dtblResults.Rows == null || dtblResults.Rows.Count == 0)
		            {
			            // data either has one column or no data, so did not need to repair names surrounded by brackets
			            // leave result set be
			            return dtblResults;
		            }
		            // The same select runs a second time, schema only, to get the result's column
		            // metadata for RepairColumnNames.
		            using (DbDataReader dataReader = cmd.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
		            {
			            schemaTable = dataReader.GetSchemaTable();
			            if(schemaTable != null && schemaTable.Rows != null && schemaTable.Rows.Count > 0)
			            {
				            RepairColumnNames(dtblResults, schemaTable);
			            }
		            }
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            return dtblResults;
        }
        public virtual bool RepairColumnNames(DataTable queryResult, DataTable schemaTable)
        {
            // The base keeps the column names as filled and reports success; providers override it
            // to rename columns in queryResult from schemaTable.
            return true;
        }
        // support base interface overrides
        public virtual string DevExpressWhereToProviderWhere(RecordSetDescriptor recordSet, string devExpressWhereClause)
        {
            if(string.IsNullOrWhiteSpace(devExpressWhereClause))
            {
                return null;
            }

            // The parse only validates the text; a clause that does not parse gives null, and the
            // transformer then receives the original string, not the parsed criteria.
            CriteriaOperator criteria = CriteriaOperator.TryParse(devExpressWhereClause);
            if (ReferenceEquals(criteria, null))
            {
                return null;
            }

            DbFilterTransformer filterXformer = new DbFilterTransformer();
            return filterXformer.Execute(recordSet, devExpressWhereClause, TransformDirection.DevExpressToSql);
        }

        public virtual string ProviderWhereToDevExpressWhere(RecordSetDescriptor recordSet, string providerWhereClause)
        {
            if (string.IsNullOrWhiteSpace(providerWhereClause))
            {
                return null;
            }

            DbFilterTransformer filterXformer = new DbFilterTransformer();
            // Unlike the other direction, this text is not parsed first, and any non-blank clause
            // goes straight to the transformer.
            return filterXformer.Execute(recordSet, providerWhereClause, TransformDirection.SqlToDevExpress);
        }

        public virtual string TableTypeToTypeName(TableTypes tableType)
        {
            // Inverse of TypeNameToTableType for the four named types; any other value, including
            // None and combined flags, gives the "None" text.
            switch (tableType)
            {
                case TableTypes.Table:
                    return _tableTypeName;
                case TableTypes.View:
                    return _viewTypeName;
                case TableTypes.System_Table:
                    return _systemTableTypeName;
                case TableTypes.System_View:
                    return _systemViewTypeName;
                default:
                    return _none;
            }
        }

        public virtual TableTypes TypeNameToTableType(string tableTypeName)
        {
            // Comparisons ignore case and run in this order; text that matches none of the four
            // names gives None.
            if (String.Compare(tableTypeName, _tableTypeName, true) == 0)
            {
                return TableTypes.Table;
            }
            else if (String.Compare(tableTypeName, _viewTypeName, true) == 0)
            {
                return TableTypes.View;
            }
            else if (String.Compare(tableTypeName, _systemTableTypeName, true) == 0)
            {
                return TableTypes.System_Table;
            }
            else if (String.Compare(tableTypeName, _systemViewTypeName, true) == 0)
            {
                return TableTypes.System_View;
            }
            else
            {
                return TableTypes.None;
            }
        }

        public virtual string GetSelectPreamble(int recordCount = 0)
        {
            // A positive count uses the TOP form, so 10 gives "SELECT TOP 10 * FROM "; zero or a
            // negative count gives the plain preamble.
            if (recordCount > 0)
            {
                return String.Format(_topSelectFormat, recordCount);
            }
            return _selectPreamble;
        }

        public virtual string GetSelectPostamble(int recordCount = 0)
        {
            if (recordCount > 0)
            {
                // The base postamble is empty, so this gives "" unless a subclass puts the count
                // in its postamble.
                return String.Format(_topSelectPostamble, recordCount);
            }
            return _selectPostamble;
        }

        public virtual string JoinTypeToString(JoinMethod joinType)
        {
            switch (joinType)
            {
                case JoinMethod.InnerJoin:
                    // Each keyword has spaces on both sides so it can sit between two table names.
                    return " INNER JOIN ";
                case JoinMethod.LeftOuterJoin:
                    return " LEFT OUTER JOIN ";
                case JoinMethod.RightOuterJoin:
                    return " RIGHT OUTER JOIN ";
                case JoinMethod.FullOuterJoin:
                    return " FULL OUTER JOIN ";
                case JoinMethod.None:
                default:
                    // None and any unlisted value assert and give an empty string, which leaves
                    // the join text without a keyword.
                    _logger.Assert("type not found");
                    return string.Empty;
            }
        }

        /// <summary>
        /// for live data, ReadTables assigns type from here
        /// </summary>
        /// <param name="tableTypeName"></param>
        /// <returns></returns>
        protected bool IsTableTypeSelected(string tableTypeName)
        {
            if (String.IsNullOrWhiteSpace(tableTypeName))
            {
                return false;
            }
            // TableTypesFilter is built only by the SelectedTableTypes setter, so that setter must
            // have run before this is called.
            foreach (string type in TableTypesFilter)
            {
                // The match ignores case, so "view" matches the filter entry "VIEW".
                if (String.Compare(type, tableTypeName, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
