/*
 * Builds provider-specific SQL text and reads column metadata through ADO.NET. DatabaseInterface
 * holds the connection string and provider type, and lazily resolves identifier quotes and a
 * syntax helper. Subclasses supply the provider's DbConnection, DbDataAdapter and
 * DbCommandBuilder, and four overridable flags choose how row limits are written (TOP, ROWNUM,
 * FETCH FIRST or LIMIT). Both the one-row schema probes and the generated SELECT read those flags.
 * SqlDatabaseInterface assembles a full SELECT: column list, parenthesised join chain, WHERE
 * clause built after per-query column type info is attached, row limit and ORDER BY. Quote
 * characters and the helper are cached on first use, so DatabaseType and ConnectionString must be
 * set before the first quote or helper access.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Seagull.Data.ClientBase;
using Seagull.Data.Core;
using Seagull.Data.XmlSerialization;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Utility;

namespace Seagull.Data.Databases
    {
    /// <summary>
    /// Abstract base for a provider interface. Subclasses implement the connection, adapter and
    /// command-builder factories and may override the row-limit flags and capability properties.
    /// </summary>
    public abstract class DatabaseInterface
        {
        /// <summary>
        /// One logger shared by every instance of this base class. SqlDatabaseInterface declares
        /// its own.
        /// </summary>
        static Log _log = new Log();

        /// <summary>
        /// Sentinel kept in the quote fields until a lookup has run. The getters, SyntaxHelper and
        /// GetIdentifierQuotes all compare against it, so a real quote string must never equal it.
        /// </summary>
        const string UninitializedQuote = "\x01";

        /// <summary>
        /// Set on the first SyntaxHelper read and never cleared, so changing DatabaseType
        /// afterwards does not change the helper in use.
        /// </summary>
        DatabaseSyntaxHelper _databaseSyntaxHelper;

        /// <summary>
        /// Protected so a subclass can preset real quotes. GetIdentifierQuotes skips the provider
        /// lookup only when both fields already differ from the sentinel.
        /// </summary>
        protected string _fieldStartQuote = UninitializedQuote;
        protected string _fieldEndQuote = UninitializedQuote;

        /// <summary>
        /// base class constructor
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="credentials"></param>
        public DatabaseInterface(string connectionString, string credentials)
            {
            }

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <value>
        /// The connection string.
        /// </value>
        public string ConnectionString { get; protected set; }

        /// <summary>
        /// Gets the type of the database.
        /// </summary>
        /// <value>
        /// The type of the database.
        /// </value>
        public ConnectionType DatabaseType { get; protected set; }


        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage { get; protected set; }

        /// <summary>
        /// Gets the field start quote.
        /// </summary>
        /// <value>
        /// The field start quote.
        /// </value>
        public string FieldStartQuoteChar
            {
            get
                {
                // call GetIdentifierQuotes after ConnectionString is set
                if (_fieldStartQuote == UninitializedQuote)
                    GetIdentifierQuotes();
                return _fieldStartQuote;
                }
            }


        /// <summary>
        /// Gets the field end quote.
        /// </summary>
        /// <value>
        /// The field end quote.
        /// </value>
        public string FieldEndQuoteChar
            {
            get
                {
                // call GetIdentifierQuotes after ConnectionString is set
                if (_fieldEndQuote == UninitializedQuote)
                    GetIdentifierQuotes();

                return _fieldEndQuote;
                }
            }



        /// <summary>
        /// Quote for data literals, taken from the syntax helper. If the helper is null, it logs an
        /// assertion and falls back to the factory's shared QuotedHelper.
        /// </summary>
        public virtual string DataStartQuoteChar
            {
            get
                {
                if (SyntaxHelper == null)
                    {
                    _log.Assert("SyntaxHelper is null for provider: {0}", DatabaseType);
                    return DatabaseInterfaceFactory.QuotedHelper.DataStartQuote;
                    }

                return SyntaxHelper.DataStartQuote;
                }
            }

        /// <summary>
        /// End counterpart of DataStartQuoteChar, with the same null fallback.
        /// </summary>
        public virtual string DataEndQuoteChar
            {
            get
                {
                if (SyntaxHelper == null)
                    {
                    _log.Assert("SyntaxHelper is null for provider: {0}", DatabaseType);
                    return DatabaseInterfaceFactory.QuotedHelper.DataEndQuote;
                    }

                return SyntaxHelper.DataEndQuote;
                }
            }


        /// <summary>
        /// Resolved once per instance. A helper registered in
        /// DatabaseInterfaceFactory.SyntaxHelpers for DatabaseType wins. Otherwise one is built
        /// from this instance's identifier quotes, with single quotes for data and the end quote
        /// doubled as the fifth argument. For example, field quotes [ and ] give ]] as that
        /// argument.
        /// </summary>
        private DatabaseSyntaxHelper SyntaxHelper
            {
            get
                {
                // check if we have an existing syntax helper
                if (_databaseSyntaxHelper == null)
                    {
                    if (DatabaseInterfaceFactory.SyntaxHelpers.ContainsKey(DatabaseType))
                        {
                        _databaseSyntaxHelper = DatabaseInterfaceFactory.SyntaxHelpers[DatabaseType];
                        }
                    else
                        {
                        // The quotes must be looked up first; otherwise the sentinel itself would
                        // be passed into the new helper.
                        if (_fieldStartQuote == UninitializedQuote)
                            GetIdentifierQuotes();

                        _databaseSyntaxHelper = new DatabaseSyntaxHelper(_fieldStartQuote, _fieldEndQuote, "'", "'", _fieldEndQuote + _fieldEndQuote);
                        }
                    }
                return _databaseSyntaxHelper;
                }
            }



        /// <summary>
        /// Fills both quote fields. First it asks ProviderIdentifierQuotes using only the type and
        /// connection string. If that returns false, it opens a connection and hands over a command
        /// builder so the provider's own prefix and suffix can be read. Any exception during that
        /// second path is logged and both quotes become the double-quote character. Callers do not
        /// need to check the result; the fields are always set afterwards.
        /// </summary>
        public void GetIdentifierQuotes()
            {
            // Both fields already resolved (by an earlier call or a subclass preset), so no
            // connection is opened.
            if (_fieldStartQuote != UninitializedQuote && _fieldEndQuote != UninitializedQuote)
                return;

            if (!ProviderIdentifierQuotes.GetQuotes(DatabaseType, ConnectionString, out _fieldStartQuote, out _fieldEndQuote))
                {
                // Find quotes using DbCommandBuilder.QuotePrefix and DbCommandBuilder.QuoteSuffix. This
                // doesn't require a select statement and is thus much more efficient than using
                // DbDataAdapter.FillSchema.
                try
                    {
                    // Opens a live connection. A bad connection string or unreachable server
                    // throws here and ends in the fallback below.
                    using (DbConnection dbConnection = CreateDbConnection())
                        {
                        dbConnection.Open();

                        using (DbCommand dbCommand = dbConnection.CreateCommand())
                            {
                            // The adapter gets an empty command text; its SelectCommand is the
                            // fresh command, so the builder is tied to an open connection.
                            DbDataAdapter dbDataAdapter = CreateDbDataAdapter("");
                            dbDataAdapter.SelectCommand = dbCommand;
                            DbCommandBuilder dbCommandBuilder = CreateDbCommandBuilder(dbDataAdapter);

                            // The opened connection's ConnectionString is passed here, not the
                            // property.
                            ProviderIdentifierQuotes.GetQuotes(DatabaseType, dbConnection.ConnectionString, dbCommandBuilder, out _fieldStartQuote,
                                out _fieldEndQuote);
                            }
                        }
                    }
                catch (Exception e)
                    {
                    _log.Warning(e.FlattenMessage());
                    // Fallback when the provider lookup fails; the end quote is set to the same
                    // character.
                    _fieldStartQuote = "\"";
                    _fieldEndQuote = "\"";
                    }
                }
            }


        /// <summary>
        /// Base version only asserts and returns an empty string. SqlDatabaseInterface overrides it
        /// with the real SELECT builder.
        /// </summary>
        public virtual string CreateSelectStatement(SqlComponents statementComponents, out Exception exception)
            {
            exception = null;
            _log.Assert("CreateSelectStatement should be overridden.");
            return string.Empty;
            }

        /// <summary>
        /// Gets the clause text from DatabaseUtility.CreateSimpleWhereClause. Filter variables are
        /// substituted in place only when the text is non-blank, replacement is requested and query
        /// prompts are not ignored. Null components or an empty Queries list log an assertion and
        /// return an empty string. The exception out value is always null here.
        /// </summary>
        public virtual string CreateWhereClause(SqlComponents sqlComponents, out Exception exception)
            {
            exception = null;

            if (sqlComponents == null || sqlComponents.Queries.Count == 0)
                {
                _log.Assert("invalid inputs");
                return string.Empty;
                }

            string whereClause = DatabaseUtility.CreateSimpleWhereClause(sqlComponents);

            // can be null when not SQL in source database
            // can be ignored after invalid parse and prompt to edit
            if (!string.IsNullOrWhiteSpace(whereClause)
                && sqlComponents.ReplaceFilterVariables && !sqlComponents.IgnoreQueryPrompts)
                {
                sqlComponents.FilterVariables.DoReplacements(ref whereClause);
                }

            return whereClause;
            }


        /// <summary>
        /// The four row-limit flags are tested independently wherever a limit is written, so each
        /// true flag adds its own clause; the base selects only TOP N. They apply to
        /// GetColumnNames, SetQueryDataColumnInfo and CreateSelectStatement alike.
        /// </summary>
        protected virtual bool UseTopNToLimitRowsFetched
            {
            get { return true; }
            }

        /// <summary>
        /// When true, a trailing LIMIT clause is added after any ORDER BY.
        /// </summary>
        protected virtual bool UseLimitNToLimitRowsFetched
            {
            get { return false; }
            }


        /// <summary>
        /// When true, a ROWNUM bound goes into the WHERE clause, so the row cap is applied before
        /// ORDER BY in the generated SELECT.
        /// </summary>
        protected virtual bool UseWhereRownumToLimitRowsFetched
            {
            get { return false; }
            }


        /// <summary>
        /// When true, FETCH FIRST n ROWS ONLY is appended after any ORDER BY.
        /// </summary>
        protected virtual bool UseFetchFirstToLimitRowsFetched
            {
            get { return false; }
            }


        /// <summary>
        /// Capability flag with a default of true; nothing in this class reads it.
        /// </summary>
        public virtual bool BuildCustomSQLColumnDataFromSchemaTable
            {
            get { return true; }
            }

        /// <summary>
        /// Wraps a bare name in a TableName with an empty first part and the current field quotes.
        /// Reading those quotes may itself open a connection to look them up.
        /// </summary>
        public virtual void GetColumnNames(string tableName, out List<string> columns, out List<string> dataTypes, out string adoDotNetErrorMessage)
            {
            var fqn = new TableName("", tableName, FieldStartQuoteChar, FieldEndQuoteChar);
            GetColumnNames(fqn, out columns, out dataTypes, out adoDotNetErrorMessage);
            }

        /// <summary>
        /// Reads column names and .NET type names by running a one-row SELECT * against the table
        /// with KeyInfo and reading the reader's schema table. The two lists are filled in
        /// parallel, in result-column order. An empty connection string returns empty lists and no
        /// error message. Open and query failures are never thrown; the message goes to
        /// adoDotNetErrorMessage, and the lists keep whatever was added before the failure.
        /// </summary>
        public virtual void GetColumnNames(TableName tableName, out List<string> columns, out List<string> dataTypes, out string adoDotNetErrorMessage)
            {
            columns = new List<string>();
            dataTypes = new List<string>();
            adoDotNetErrorMessage = string.Empty;

            _log.Assert(!string.IsNullOrEmpty(ConnectionString), "empty connection string");
            if (string.IsNullOrEmpty(ConnectionString))
                return;

            using (DbConnection dbConnection = CreateDbConnection())
                {
                try
                    {
                    dbConnection.Open();

                    using (DbCommand dbCommand = dbConnection.CreateCommand())
                        {
                        dbCommand.Connection = dbConnection;

                        // Oracle doesn't support the SELECT TOP 1.  But, it does support ROWNUM.
                        dbCommand.CommandText = "SELECT ";

                        // With default flags and bracket quotes, this builds SELECT Top 1 * FROM
                        // [dbo].[T]. On a ROWNUM provider it builds SELECT * FROM [dbo].[T] WHERE
                        // ROWNUM <= 1.
                        if (UseTopNToLimitRowsFetched)
                            dbCommand.CommandText += "Top 1 ";

                        dbCommand.CommandText += "* FROM " + tableName.FullyQualifiedWithQuotesEscaped;

                        if (UseWhereRownumToLimitRowsFetched)
                            dbCommand.CommandText += " WHERE ROWNUM <= 1";

                        if (UseFetchFirstToLimitRowsFetched)
                            dbCommand.CommandText += " FETCH FIRST 1 ROWS ONLY";

                        // A space separates Limit from the table name.
                        if (UseLimitNToLimitRowsFetched)
                            dbCommand.CommandText += " Limit 1";

                        try
                            {
                            using (DbDataReader dataReader = dbCommand.ExecuteReader(CommandBehavior.KeyInfo))
                                {
                                // The schema table has one row per result column, whether or not
                                // the table has any data rows.
                                DataTable dataTable = dataReader.GetSchemaTable();

                                foreach (DataRow row in dataTable.Rows)
                                    {
                                    columns.Add(row["ColumnName"].ToString());
                                    // DataType holds a System.Type, so the stored text is its full
                                    // name, such as System.Int32.
                                    dataTypes.Add(row["DataType"].ToString());
                                    }
                                }
                            }
                        catch (Exception e)
                            {
                            // This inner handler covers query execution and schema reading; the
                            // outer one covers opening the connection.
                            adoDotNetErrorMessage = e.Message;
                            }
                        }
                    }
                catch (Exception e)
                    {
                    adoDotNetErrorMessage = e.Message;
                    }
                }
            }

        /// <summary>
        /// The base has no view mapping and returns null rather than an empty dictionary, so
        /// callers must check for null.
        /// </summary>
        public virtual Dictionary<string, string> GetViewMap(DbConnection dbConnection)
            {
            return null;
            }

        /// <summary>
        /// Overload for parser components. It asks the connection's IFieldTypeProvider whether each
        /// query field is a string. It then stores a two-column row in ColumnInfo: prefix and
        /// suffix both hold DataStartQuoteChar for string fields and null otherwise. It returns
        /// false, leaving the queries unchanged, on null input, no queries, or a connection that is
        /// not an IFieldTypeProvider.
        /// </summary>
        protected virtual bool SetQueryDataColumnInfo(SqlParserComponents parserComponents, out Exception exception)
            {
            exception = null;

            if (parserComponents == null)
                {
                _log.Assert("invalid argument");
                return false;
                }

            if (parserComponents.Queries == null || parserComponents.Queries.Count <= 0)
                {
                _log.Assert("no queries");
                return false;
                }

            IFieldTypeProvider fieldTypeProvider = parserComponents.DbConnection as IFieldTypeProvider;
            // Without a provider the string fields cannot be told apart, so no column info is set.
            if (fieldTypeProvider == null)
                {
                _log.Assert("no Field Type Provider");
                return false;
                }

            // This table only supplies the schema for NewRow. Rows are never added to it, and each
            // query keeps a detached row.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn(ProviderDataTypesSingleton.Instance.PrimaryPrefixColumn, typeof(string)));
            dataTable.Columns.Add(new DataColumn(ProviderDataTypesSingleton.Instance.PrimarySuffixColumn, typeof(string)));

            // Create DataColumnInfo
            foreach (QueryData query in parserComponents.Queries)
                {
                DataRow dataRow = dataTable.NewRow();

                // The start quote is used for both prefix and suffix, so with a single-quote
                // helper a string field gets ' on both sides.
                string primaryPrefixSuffixColumn1 = fieldTypeProvider.IsStringField(query.FieldName.FullyQualifiedWithQuotesEscaped)
                                                       ? DataStartQuoteChar : null;

                dataRow[ProviderDataTypesSingleton.Instance.PrimaryPrefixColumn] = primaryPrefixSuffixColumn1;
                dataRow[ProviderDataTypesSingleton.Instance.PrimarySuffixColumn] = primaryPrefixSuffixColumn1;

                query.ColumnInfo = dataRow;
                }

            return true;
            }

        /// <summary>
        /// Copies LastKnownSchemaFieldList into ClientBase FieldData objects, mapping Name to Name
        /// and Type to ShortTypeName in list order. A null list yields an empty list, not null.
        /// </summary>
        protected List<Seagull.Data.ClientBase.FieldData> CreateFieldData()
            {
            List<Seagull.Data.ClientBase.FieldData> fieldList = new List<Seagull.Data.ClientBase.FieldData>();
            if (LastKnownSchemaFieldList == null)
                return fieldList;

            foreach (var fieldData in LastKnownSchemaFieldList)
                {
                Seagull.Data.ClientBase.FieldData fld = new Seagull.Data.ClientBase.FieldData { Name = fieldData.Name, ShortTypeName = fieldData.Type };
                fieldList.Add(fld);
                }

            return fieldList;
            }


        /// <summary>
        /// Provider factories. Every caller in this file wraps the connection from
        /// CreateDbConnection in a using block, so each use is disposed when the call ends.
        /// </summary>
        public abstract DbCommandBuilder CreateDbCommandBuilder(DbDataAdapter dbDataAdapter);

        public abstract DbDataAdapter CreateDbDataAdapter(string command);

        public abstract DbConnection CreateDbConnection();

        /// <summary>
        /// Reports the provider's join support. Any failure goes through the out exception.
        /// </summary>
        public abstract JoinMethod GetJoinSupport(out Exception exception);

        /// <summary>
        /// Capability defaults that providers override. None of them is read within this class.
        /// </summary>
        public virtual bool SupportsUseLastField { get { return false; } }

        public virtual bool SupportsDistinctKeyword { get { return true; } }

        public virtual bool SupportsForwardReadOnlyRecordSet { get { return true; } }

        public virtual bool IsInstalled { get { return true; } }

        /// <summary>
        /// Snapshot of the last known schema, set from outside and read only by CreateFieldData.
        /// </summary>
        public List<Seagull.Data.XmlSerialization.FieldData> LastKnownSchemaFieldList { get; set; }
        }


    /// <summary>
    /// Generic SQL implementation that builds SELECT statements with ANSI join syntax on top of the
    /// base metadata helpers.
    /// </summary>
    public abstract class SqlDatabaseInterface : DatabaseInterface
        {
        static Log _log = new Log();

        public SqlDatabaseInterface(string connectionString, string credentials)
            : base(connectionString, credentials)
            {
        	}

        /// <summary>
        /// Builds SELECT [DISTINCT] [TOP n] columns FROM joins [WHERE …] [ROWNUM bound] [ORDER BY
        /// …] [FETCH FIRST or LIMIT]. For example, a TOP provider with AllowDuplicates false,
        /// TopNRows 10, one table T and fields a and b gives SELECT DISTINCT TOP 10 a, b FROM T,
        /// with the names quoted. It returns an empty string when there are no joins or when
        /// building the WHERE clause reports an exception.
        /// </summary>
        public override string CreateSelectStatement(SqlComponents sqlComponents, out Exception exception)
            {
            exception = null;

            // With no joins there is no FROM source, so no statement is produced.
            if (sqlComponents.Joins.Count() == 0)
                return string.Empty;

            bool isSingleTable = DatabaseUtility.IsSingleTable(sqlComponents.Joins);

            // Build SQL string
            StringBuilder sql = new StringBuilder();

            // AllowDuplicates false is what adds DISTINCT.
            sql.Append(sqlComponents.AllowDuplicates ? "SELECT " : "SELECT DISTINCT ");

            if (UseTopNToLimitRowsFetched)
                {
                // RecordSetData.GetFetchRows will return zero to indicate that we should fetch all rows                
                if (sqlComponents.TopNRows > 0)
                    {
                    sql.Append("TOP ");
                    sql.Append(sqlComponents.TopNRows.ToString() + " ");
                    }
                }

            // Column List
            if (sqlComponents.Fields == null || sqlComponents.Fields.Count == 0)
                {
                sql.Append("*");
                }
            else
                {
                // Changes the caller's sqlComponents.Fields by appending sort fields that are
                // missing from it, so repeat calls see the enlarged list. DISTINCT queries always
                // get the sort columns. Otherwise the provider's data-source information decides,
                // and that lookup may set exception.
                if (sqlComponents.OrderBy.Count != 0)
                    {
                    // Add ORDER BY fields to SELECT statment
                    // ORDER BY field(s) must be added explicitly in the SELECT statement if the action query is not DISTINCT
                    using (DbConnection dbConnection = CreateDbConnection())
                        {
                        bool orderColumnsInSelectList = !(sqlComponents.AllowDuplicates)
                                                        || ProviderDataSourceInformationSingleton.OrderByColumnsInSelect(DatabaseType, dbConnection, out exception);

                        if (orderColumnsInSelectList)
                            {
                            foreach (var sortInfo in sqlComponents.OrderBy)
                                if (!sqlComponents.Fields.Contains(sortInfo.FieldName))
                                    sqlComponents.Fields.Add(sortInfo.FieldName);
                            }
                        }
                    }

                bool firstColumn = true;

                // Names come already formatted and deduplicated, so sort fields that matched an
                // existing field appear once.
                var fieldsToAddToSelectStatement = GetFieldsToAddToSelectStatement(sqlComponents);

                foreach (string fieldName in fieldsToAddToSelectStatement)
                    {
                    if (!firstColumn)
                        sql.Append(", ");
                    else
                        firstColumn = false;

                    sql.Append(fieldName);
                    }
                }

            // FROM 
            sql.Append(" FROM ");
            sql.Append(CreateFromClause(sqlComponents.Joins));

            // WHERE 
            bool useWhereClause = false;

            // Structured queries take priority; the free-text Filter is used only when Queries is
            // empty.
            if (sqlComponents.Queries.Count() > 0)
                {
                useWhereClause = true;
                sql.Append(" WHERE ");
                // Dispatches to the override below, which attaches column type info before
                // building the text. A reported exception makes the whole result an empty string.
                sql.Append(CreateWhereClause(sqlComponents, out exception));

                if (exception != null)
                    return "";
                }
            else if (!string.IsNullOrWhiteSpace(sqlComponents.Filter))
                {
                useWhereClause = true;
                // WHERE Filter - based on where clause entered in the SQL Editor
                sql.Append(" WHERE ");

                var filter = sqlComponents.Filter;

                // Replacements are made on a local copy, so sqlComponents.Filter itself keeps its
                // variables.
                if (sqlComponents.ReplaceFilterVariables)
                    sqlComponents.FilterVariables.DoReplacements(ref filter);

                sql.Append(filter);
                }

            // The ROWNUM bound is joined with AND when a condition already exists. For example,
            // TopNRows 5 with filter x=1 gives WHERE x=1 AND ROWNUM <= 5.
            if (UseWhereRownumToLimitRowsFetched)
                {
                // RecordSetData.GetFetchRows will return zero to indicate that we should fetch all rows                
                if (sqlComponents.TopNRows > 0)
                    {
                    if (useWhereClause)
                        sql.Append(" AND ROWNUM <= ");
                    else
                        sql.Append(" WHERE ROWNUM <= ");

                    sql.Append(sqlComponents.TopNRows.ToString());
                    }
                }

            // ORDER BY
            if (sqlComponents.OrderBy.Count() > 0)
                {
                sql.Append(" ORDER BY ");
                // isSingleTable decides whether the sort columns are table-qualified.
                sql.Append(DatabaseUtility.CreateSortClause(sqlComponents.OrderBy, isSingleTable));
                }

            // FETCH FIRST and LIMIT follow ORDER BY, unlike TOP and ROWNUM.
            if (UseFetchFirstToLimitRowsFetched)
                {
                if (sqlComponents.TopNRows > 0)
                    {
                    sql.Append(" FETCH FIRST ");
                    sql.Append(sqlComponents.TopNRows.ToString());
                    sql.Append(" ROWS ONLY");
                    }
                }

            if (UseLimitNToLimitRowsFetched)
                {
                if (sqlComponents.TopNRows > 0)
                    {
                    sql.Append(" LIMIT ");
                    sql.Append(sqlComponents.TopNRows.ToString());
                    }
                }

            return sql.ToString();
            }

        /// <summary>
        /// Sets the column info of the queries and then creates the where clause.
        /// </summary>
        /// <param name="sqlComponents"></param>
        /// <param name="exception"></param>
        /// <returns></returns>
        public override string CreateWhereClause(SqlComponents sqlComponents, out Exception exception)
            {
            exception = null;

            // If column info cannot be attached, the clause is empty. The exception then holds
            // whatever the data-types lookup reported, which may be null.
            if (SetQueryDataColumnInfo(sqlComponents, out exception))
                return base.CreateWhereClause(sqlComponents, out exception);

            return "";
            }


        /// <summary>
        /// For a single table it uses bare quoted column names, otherwise table-qualified names.
        /// Entries that format to the same text are dropped, keeping first-seen order. It is
        /// virtual so providers can change how columns are written.
        /// </summary>
        protected virtual List<string> GetFieldsToAddToSelectStatement(SqlComponents sqlComponents)
            {
            List<string> fieldsToAddToSelectStatement = new List<string>();
            var isSingleTable = DatabaseUtility.IsSingleTable(sqlComponents.Joins);

            foreach (var fieldName in sqlComponents.Fields)
                {
                string fieldNameToAdd;
                if (isSingleTable)
                    fieldNameToAdd = fieldName.ColumnNameQuotedAndEscaped;
                else
                    fieldNameToAdd = fieldName.TableAndColumnQualifiedWithQuotesEscaped;

                if (!fieldsToAddToSelectStatement.Contains(fieldNameToAdd))
                    fieldsToAddToSelectStatement.Add(fieldNameToAdd);
                }

            return fieldsToAddToSelectStatement;
            }

        /// <summary>
        /// Attaches provider type metadata to each query. It loads the provider's data-types table,
        /// runs a one-row probe SELECT of the query columns, and reads that probe's schema table.
        /// Each result column gets the first data-types row whose ProviderDbType matches the
        /// column's ProviderType; that row goes to the query at the same position. Queries with no
        /// match keep their previous ColumnInfo. The return is false on null input, no queries, an
        /// empty types table, open or execute failure, or schema errors. Missing ProviderDbType or
        /// ProviderType columns only assert, and the method still returns true.
        /// </summary>
        protected virtual bool SetQueryDataColumnInfo(SqlComponents sqlComponents, out Exception exception)
            {
            exception = null;

            if (sqlComponents == null)
                {
                _log.Assert("invalid argument");
                return false;
                }

            if (sqlComponents.Queries == null || sqlComponents.Queries.Count <= 0)
                {
                _log.Assert("no queries");
                return false;
                }

            using (DbConnection dbConnection = CreateDbConnection())
                {                
                DataTable primaryDataTypesTable;

                try
                    {
                    // The connection has not been opened yet when it is handed to the data-types
                    // lookup.
                    primaryDataTypesTable = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(DatabaseType, dbConnection, out exception);

                    if (primaryDataTypesTable.IsNullOrEmpty())
                        {
                        _log.Info("ProviderDataTypesSingleton.GetDataTypesSchema returned null.");
                        return false;
                        }
                    }
                catch (Exception ex)
                    {                    
                    _log.Assert(ex.FlattenMessage());
                    return false;
                    }


                using (DbCommand dbCommand = dbConnection.CreateCommand())
                    {
                    // Get the schema table
                    StringBuilder sql = new StringBuilder(200);
                    sql.Append("SELECT ");

                    if (UseTopNToLimitRowsFetched)
                        sql.Append("TOP 1 ");

                    List<string> tableNames = new List<string>();
                    bool column = false;
                    bool singleTable = DatabaseUtility.IsSingleTable(sqlComponents.Joins);

                    // Resolves the table for each query. A single-table join uses the join's left
                    // table. Otherwise the field's own table is used, or, when that is blank, the
                    // table of a field in Fields with the same name. For example, a query on
                    // Amount with no table and a field Orders.Amount puts Orders in the FROM list.
                    foreach (QueryData queryData in sqlComponents.Queries)
                        {
                        string tableName = queryData.FieldName.TableQuotedAndEscaped;
                        if (singleTable)
                            {
                            tableName = sqlComponents.Joins[0].LeftTable.FullyQualifiedWithQuotesEscaped;
                            }

                        else if (string.IsNullOrWhiteSpace(tableName))
                            {
                            var fields = sqlComponents.Fields;
                            
                            var sqlField = fields.FirstOrDefault(field => field.Name == queryData.FieldName.Name);
                            
                            if (sqlField != null)
                                {
                                tableName = sqlField.TableQuotedAndEscaped;
                                }
                            }

                        // Tables are deduplicated and listed comma-separated in one FROM. Columns
                        // are not deduplicated, so each query keeps its own result column and the
                        // positional matching below lines up.
                        if (!tableNames.Contains(tableName))
                            tableNames.Add(tableName);

                        if (column)
                            sql.Append(",");

                        string selectField;
                        if (singleTable)
                            selectField = queryData.FieldName.ColumnNameQuotedAndEscaped;
                        else
                            selectField = queryData.FieldName.FullyQualifiedWithQuotesEscaped;

                        sql.Append(selectField);
                        column = true;
                        }

                    sql.Append(" FROM ");
                    column = false;

                    foreach (string tableName in tableNames)
                        {
                        if (column)
                            sql.Append(",");

                        sql.Append(tableName);
                        column = true;
                        }

                    if (UseWhereRownumToLimitRowsFetched)
                        sql.Append(" WHERE ROWNUM <= 1");

                    if (UseFetchFirstToLimitRowsFetched)
                        sql.Append(" FETCH FIRST 1 ROWS ONLY");

                    if (UseLimitNToLimitRowsFetched)
                        sql.Append(" Limit 1");

                    dbCommand.CommandText = sql.ToString();
                    dbCommand.Connection = dbConnection;

                    try
                        {
                        // Some providers fail to open without throwing, so the state is checked as
                        // well.
                        dbConnection.Open();

                        if (dbConnection.State == ConnectionState.Closed)
                            {
                            _log.Assert("Could not open connection.");
                            return false;
                            }
                        }
                    catch (Exception e)
                        {
                        _log.Warning(e.FlattenMessage());
                        return false;
                        }

                    DbDataReader reader;

                    try
                        {
                        // CloseConnection makes disposing the reader also close the connection;
                        // the outer using then disposes it.
                        reader = dbCommand.ExecuteReader(CommandBehavior.CloseConnection);
                        }
                    catch (Exception e)
                        {
                        _log.Assert(e.FlattenMessage());
                        return false;
                        }

                    using (reader)
                        {
                        DataTable columnsTable;

                        try
                            {
                            columnsTable = reader.GetSchemaTable();

                            if (primaryDataTypesTable.IsNullOrEmpty())
                                return false;

                            // IndexOf returns -1 when a column is absent, which sends control to
                            // the assertion branch.
                            int indexOfProviderDbTypeDataTypesTable = primaryDataTypesTable.Columns.IndexOf("ProviderDbType");
                            int indexOfProviderTypeColumnColumnsTable = columnsTable.Columns.IndexOf("ProviderType");

                            if (indexOfProviderDbTypeDataTypesTable != -1 && indexOfProviderTypeColumnColumnsTable != -1)
                                {
                                // currentRow ties the schema row index to the index in Queries; it
                                // depends on the probe listing columns in query order.
                                var currentRow = 0;
                                foreach (DataRow columnsRow in columnsTable.Rows)
                                    {
                                    foreach (DataRow primaryDataTypesTableRow in primaryDataTypesTable.Rows)
                                        {
                                        // Type codes are compared as text, and the first matching
                                        // data-types row wins.
                                        if (columnsRow[indexOfProviderTypeColumnColumnsTable].ToString() ==
                                            primaryDataTypesTableRow[indexOfProviderDbTypeDataTypesTable].ToString())
                                            {
                                            sqlComponents.Queries[currentRow].ColumnInfo = primaryDataTypesTableRow;
                                            break;
                                            }
                                        }
                                    currentRow++;
                                    }
                                }
                            else
                                _log.Assert("ProviderDbType and ProviderType not found.");
                            }
                        catch (Exception e)
                            {
                            _log.Assert(e.FlattenMessage());
                            return false;
                            }
                        }
                    }
                }

            return true;
            }


        /// <summary>
        /// Builds the FROM text. When DatabaseUtility.IsSingleTable is true, it returns just the
        /// left table. For N joins it writes N-1 opening parentheses, and each join closes one
        /// until none remain. For example, joins A-B, B-C and C-D give ((A INNER JOIN B ON A.x op
        /// B.x) INNER JOIN C ON C.y op B.y) INNER JOIN D ON D.z op C.z, shown unquoted. An
        /// unrecognised join method or operator returns an empty string for the whole clause.
        /// </summary>
        string CreateFromClause(List<JoinTablesData> joinTablesData)
            {
            // Build FROM list
            if (joinTablesData == null || joinTablesData.Count() == 0)
                return "";


            StringBuilder fromClause = new StringBuilder(200);


            if (DatabaseUtility.IsSingleTable(joinTablesData))
                {
                return joinTablesData[0].LeftTable.FullyQualifiedWithQuotesEscaped;
                }

            // maximum number of outer parentheses needed for ANSI SQL
            // joins - in the case we have more than one join
            int maxClosingParentheses = 0;

            // in the case we need more than one join, we group all of them 
            // in opening parentheses - this can be done by adding maximum 
            // possible number of opening parentheses
            // otherwise joins are not parsed correctly
            // we start with "index" 1 since one join is contained
            // in each of the join tables data item and we do not need
            // parentheses grouping for a single join
            for (int i = 1; i < joinTablesData.Count; i++)
                {
                fromClause.Append("(");
                maxClosingParentheses++;
                }

            var usedTables = new List<string>();

            TableName leftTable = null;
            TableName rightTable = null;
            FieldName leftField = null;
            FieldName rightField = null;

            // used derived join operands to avoid syntax errors
            // like a join of tableA with tableA
            foreach (var tableJoin in joinTablesData)
                {
                //      get operands with joins ordered by used tables
                bool isDerived = GetLeftRightJoinOperands(usedTables, tableJoin, out leftTable, out leftField,
                    out rightTable, out rightField);

                // Only the first join writes its left table ahead of the JOIN keyword; later joins
                // append just the newly joined table.
                if (isDerived)
                    {
                    fromClause.Append(leftTable.FullyQualifiedWithQuotesEscaped);
                    fromClause.Append(" ");
                    }

                // join tables and fields according to Enumeration JoinMethod
                bool joinClauseAdded = true;

                switch (tableJoin.JoinMethod)
                {
                    case JoinMethod.EquiJoin:
                        fromClause.Append("INNER JOIN ");
                        break;
                    case JoinMethod.LeftOuterApplicationMatching:
                        fromClause.Append("LEFT OUTER JOIN ");
                        break;
                    case JoinMethod.RightOuterApplicationMatching:
                        fromClause.Append("RIGHT OUTER JOIN ");
                        break;
                    case JoinMethod.FullOuterApplicationMatching:
                        fromClause.Append("FULL OUTER JOIN ");
                        break;
                    default:
                        return String.Empty;
                }

                // The first join names its other table here; later joins name the table that was
                // not yet used, which after orientation is the left operand.
                if (isDerived)
                    fromClause.Append(rightTable.FullyQualifiedWithQuotesEscaped);
                else
                    fromClause.Append(leftTable.FullyQualifiedWithQuotesEscaped);

                fromClause.Append(" ");

                if (joinClauseAdded)
                    {
                    fromClause.Append("ON ");
                    fromClause.Append(leftTable.FullyQualifiedWithQuotesEscaped);
                    fromClause.Append(".");
                    fromClause.Append(leftField.ColumnNameQuotedAndEscaped);
                    fromClause.Append(" ");
                    switch (tableJoin.JoinOperator)
                        {
                        case DbOperator.Equal:
                            fromClause.Append(DatabaseSupport.OperatorEqual);
                            break;
                        case DbOperator.NotEqual:
                            fromClause.Append(DatabaseSupport.OperatorNotEqual);
                            break;
                        case DbOperator.LessThan:
                            fromClause.Append(DatabaseSupport.OperatorLessThan);
                            break;
                        case DbOperator.GreaterThan:
                            fromClause.Append(DatabaseSupport.OperatorGreaterThan);
                            break;
                        case DbOperator.LessThanEqual:
                            fromClause.Append(DatabaseSupport.OperatorLessThanOrEqual);
                            break;
                        case DbOperator.GreaterThanEqual:
                            fromClause.Append(DatabaseSupport.OperatorGreaterThanOrEqual);
                            break;
                        default:
                            return String.Empty;
                        }
                    fromClause.Append(" ");
                    fromClause.Append(rightTable.FullyQualifiedWithQuotesEscaped);
                    fromClause.Append(".");
                    fromClause.Append(rightField.ColumnNameQuotedAndEscaped);

                    // Only the first N-1 joins close a parenthesis, matching the count opened
                    // above.
                    if (maxClosingParentheses > 0)
                        {
                        // group the joins in additional parentheses 
                        // see above for more details
                        fromClause.Append(") ");
                        maxClosingParentheses--;
                        }
                    }

                }

            return fromClause.ToString();
            }

        /// <summary>
        /// Gets the left right join operands.
        /// </summary>
        /// <param name="usedTables">The used tables.</param>
        /// <param name="joinData">The join data.</param>
        /// <param name="leftTable">The left table.</param>
        /// <param name="leftField">The left field.</param>
        /// <param name="rightTable">The right table.</param>
        /// <param name="rightField">The right field.</param>
        /// <returns></returns>
        bool GetLeftRightJoinOperands(List<string> usedTables, JoinTablesData joinData, out TableName leftTable, out FieldName leftField, out TableName rightTable, out FieldName rightField)
            {
            leftTable = null;
            leftField = null;
            rightTable = null;
            rightField = null;

            if (usedTables == null || joinData == null)
                return false;

            bool tableIsDerived = false;

            leftTable = joinData.LeftTable;
            leftField = joinData.LeftField;
            rightTable = joinData.RightTable;
            rightField = joinData.RightField;

            if (usedTables.Count == 0)
                {
                // first table
                tableIsDerived = true;
                // The right table is recorded here and the left one just below, so the second join
                // can attach to either table of the first.
                usedTables.Add(rightTable.FullyQualifiedWithQuotesEscaped);
                }

            else if (usedTables.Contains(joinData.LeftTable.FullyQualifiedWithQuotesEscaped))
                {
                // table has been used
                leftTable = joinData.RightTable;
                leftField = joinData.RightField;
                rightTable = joinData.LeftTable;
                rightField = joinData.LeftField;
                }

            // Recorded after any swap, so this is the table the caller is about to append.
            usedTables.Add(leftTable.FullyQualifiedWithQuotesEscaped);
            return tableIsDerived;
            }


        }
    }
