/*
 * Holds the setup of one query against a database connection: selected and loaded tables, joins,
 * ordering, filter text and custom SQL, plus capability flags derived from the connection type.
 * Assigning a different Connection reruns UpdateConnectionRelatedProperties, which refreshes the
 * syntax helper and resets the flags. Column schemas come from an ISchemaEngine in
 * LoadSelectedColumns. Edited widths and types go back to text-file or SAPI connections in
 * TransferColumnProperties. Filters move between DevExpress criteria and provider syntax through
 * the connection's SchemaProvider, and the private Parseables container snapshots the parsed parts
 * so they can be restored or merged back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DevExpress.Data.Filtering;
using TorraTia.DataAccess;
using TorraTia.Extensions;
using TorraTia.Interfaces;
using TorraTia.Properties;
using Seagull.Data.Core;
using Seagull.Data.TextFileClient;
using Seagull.Framework.Extensions;
using Seagull.Framework.Interfaces;
using Seagull.Framework.Logging;
using Seagull.Framework.Utility;
using Seagull.Wpf.Mvvm;

namespace TorraTia.Model
{
    public class RecordSetDescriptor : PropertyNotifierBase
    {
        #region Fields

        private string _name;
        private IDatabaseConnectionDescriptor _connection;
        private List<TableDescriptor> _selectedTables;
        private bool _doFilterReplacements;
        /// <summary>
        /// Snapshot store shared by BackupParseables, RestoreParseables and ResolveParsedTables. It
        /// is created once and reused, so each Backup replaces the previous snapshot.
        /// </summary>
        private Parseables _backupContainer = new Parseables();
        /// <summary>
        /// Starts true, and UpdateConnectionRelatedProperties sets it back to true whenever the
        /// connection changes.
        /// </summary>
        private bool _allowDuplicates = true;

        /// <summary>
        /// Static, so every instance writes to the same log. Invalid inputs throughout the class
        /// are reported through its asserts and then return early rather than throwing.
        /// </summary>
        private static Log _log = new Log();

        #endregion

        #region Properties

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, () => Name); }
        }

        public IDatabaseConnectionDescriptor Connection
        {
            get { return _connection; }
            set
            {
                // Uses reference equality, so assigning the same connection again does not
                // recompute the flags. Assigning null after a real connection still resets the
                // flags, but GetSyntaxHelper then keeps the old SyntaxHelper.
                if (_connection == value)
                {
                    return;
                }

                _connection = value;

                UpdateConnectionRelatedProperties();
            }
        }

        public ConnectionType DbConnectionType
        {
            // Reports None when there is no connection. SupportsColumnMerge therefore treats a
            // missing connection as mergeable.
            get { return _connection == null ? ConnectionType.None : _connection.DbConnectionType; }
        }

        public List<TableDescriptor> SelectedTables
        {
            get { return _selectedTables; }
            set
            {
                // Skips the work when the same list instance is assigned again.
                // SelectedColumnsLoaded is therefore only recomputed when a different list is
                // assigned, not when the current list is changed in place.
                if (_selectedTables == value)
                {
                    return;
                }

                _selectedTables = value;

                if (_selectedTables == null || _selectedTables.Count == 0)
                {
                    SelectedColumnsLoaded = false;
                    return;
                }

                // see if any tables are missing column schemas
                if (_selectedTables.Any(table => table.Columns == null || table.Columns.Count == 0 || string.IsNullOrWhiteSpace(table.Columns[0].DotNetType)))
                {
                    SelectedColumnsLoaded = false;
                }
                else
                {
                    SelectedColumnsLoaded = true;
                }
            }
        }

        public List<JoinDescriptor> JoinConditions { get; set; }

        public List<TableDescriptor> LoadedTables { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "Filter is not a URL")]
        public string Filter { get; set; }

        public bool CaseSensitiveQuery
        {
            get
            {
                // The value is stored on the connection, not here. With no connection it reads
                // false, and the setter below asserts and discards the value.
                return Connection == null ? false : Connection.CaseSensitiveQuery;
            }

            set
            {
                if (Connection == null)
                {
                    _log.Assert("no Connection");
                    return;
                }

                Connection.CaseSensitiveQuery = value;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "Filter is not a URL")]
        public FilterVariables FilterReplacements { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "Filter is not a URL")]
        public bool ReplaceFilterVariables
        {
            get
            {
                // Reports true only when the flag is set and at least one replacement variable
                // exists. For example, after setting it to true with an empty FilterReplacements,
                // the getter still returns false.
                return _doFilterReplacements && FilterReplacements != null && FilterReplacements.Count > 0;
            }

            set
            {
                _doFilterReplacements = value;
            }
        }

        public List<ColumnDescriptor> OrderBy { get; set; }

        public bool AllowDuplicates
        {
            get
            {
                return _allowDuplicates;
            }

            set
            {
                _allowDuplicates = value;
            }
        }

        public bool IsPrimary { get; set; }

        public bool UseCustomSql { get; set; }

        public string CustomSql { get; set; }

        public bool SupportsAllowDuplicates { get; set; }

        public bool SupportsConfigureIgnoreCaseInFilter { get; set; }

        public bool SupportsEditableFieldTypes { get; set; }

        public bool SupportsEditableFieldWidths { get; set; }

        public bool SupportsFileRename
        {
            // Decided by the runtime type of the connection, not by DbConnectionType.
            get { return Connection is IFileBasedConnectionDescriptor; }
        }

        public bool SupportsTableSelection { get; set; }

        public bool SupportsColumnMerge
        {
            get { return DbConnectionType != ConnectionType.TextFile; }
        }

        public bool AreFieldWidthsUseful { get; set; }

        public bool SelectedColumnsLoaded { get; set; }

        public bool HasAnyAliases
        {
            get
            {
                // An empty or missing selection has no aliases. Otherwise the answer is true as
                // soon as any selected table reports an alias.
                if (SelectedTables == null || SelectedTables.Count == 0)
                {
                    return false;
                }

                return SelectedTables.Any(table => table.HasAnyAlias);
            }
        }

        public bool ProviderDataTypesLoaded { get; set; }

        public RecordSetError CurrentError { get; set; }

        public Exception CurrentException { get; set; }

        public string CurrentErrorMessage { get; set; }

        public ISyntaxHelper SyntaxHelper { get; private set; }

        public ColumnAssistant DevExpressFilterAssistant { get; private set; }

        /// <summary>
        /// Set by TransferColumnProperties when the file schema changed and a filter exists; it is
        /// never cleared inside this class.
        /// </summary>
        public bool NeedsFilterUpdate { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Connection is assigned first so the flags and SyntaxHelper exist before the lists are
        /// built. When connection is null, the setter's equality check skips
        /// UpdateConnectionRelatedProperties, so the Supports flags keep their default false
        /// values.
        /// </summary>
        public RecordSetDescriptor(IDatabaseConnectionDescriptor connection)
        {
            Connection = connection;

            GetSyntaxHelper();

            LoadedTables = new List<TableDescriptor>();
            // Assigning an empty list runs the setter, which leaves SelectedColumnsLoaded false.
            SelectedTables = new List<TableDescriptor>();
            OrderBy = new List<ColumnDescriptor>();
            // Created last because the assistant receives this instance and works against its
            // tables.
            DevExpressFilterAssistant = new ColumnAssistant(this);
        }

        /// <summary>
        /// For connections without dynamic refresh, the columns already held are reused when every
        /// selected table has at least one column. Unlike the SelectedTables setter, this check
        /// ignores DotNetType. For example, two tables with 3 and 0 columns fall through to the
        /// schema engine. Dynamic-refresh connections, and the case with no connection, always ask
        /// the schema engine.
        /// </summary>
        public bool LoadSelectedColumns(ISchemaEngine schemaEngine)
        {
            SelectedColumnsLoaded = false;

            // do we already have the columns to use?
            if (Connection != null && (!Connection.SupportsDynamicRefresh))
            {
                if (SelectedTables != null && SelectedTables.Count > 0)
                {
                    SelectedColumnsLoaded = true;
                    foreach (TableDescriptor table in SelectedTables)
                    {
                        if (table.Columns == null || table.Columns.Count == 0)
                        {
                            SelectedColumnsLoaded = false;
                            break;
                        }
                    }
                }

                if (SelectedColumnsLoaded)
                {
                    return true;
                }
            }

            // When SelectedTables is null, LoadColumns asserts and this yields false.
            SelectedColumnsLoaded = LoadColumns(SelectedTables, schemaEngine);

            return SelectedColumnsLoaded;
        }

        /// <summary>
        /// Requires Connection to be non-null, because it is read here without a check. Only
        /// TextFile and SAPI connections receive data; every other type just reaches the
        /// NeedsFilterUpdate step with no schema change.
        /// </summary>
        public void TransferColumnProperties()
        {
            // transfer from SelectedColumns to the connection if needed...
            bool fileSchemaChanged = false;

            switch (Connection.DbConnectionType)
            {
                case ConnectionType.TextFile:
                    {
                        var connectionImpl = Connection as ITextFileConnectionDescriptor;
                        if (connectionImpl == null)
                        {
                            return;
                        }

                        // These connection types expose exactly one table, so the copy is only
                        // made when exactly one table is selected.
                        if (SelectedTables == null || SelectedTables.Count != 1)
                        {
                            _log.Assert("SelectedTables is NULL or has invalid count");
                            return;
                        }

                        if (SupportsEditableFieldWidths)
                        {
                            // Keeps only columns with a positive width and orders them by ordinal.
                            // For example, ordinals 0, 1 and 2 with widths 5, 0 and 8 give
                            // FieldWidth [5, 8].
                            var fieldWidth = SelectedTables[0].Columns.Where(column => column.Width > 0).OrderBy(column => column.Ordinal).Select(column => column.Width);
                            if (fieldWidth != null)
                            {
                                connectionImpl.FieldWidth = fieldWidth.ToList();
                            }
                        }

                        if (SupportsEditableFieldTypes)
                        {
                            // The connection reports whether the field schema actually changed,
                            // and that result drives the filter-update flag below.
                            fileSchemaChanged = connectionImpl.UpdateFieldSchema(SelectedTables[0]);
                        }
                    }
                    break;

                case ConnectionType.SAPI:
                    {
                        var connectionImpl = Connection as ISAPIDocFileConnectionDescriptor;
                        if (connectionImpl == null)
                        {
                            return;
                        }

                        if (SelectedTables == null || SelectedTables.Count != 1)
                        {
                            _log.Assert("SelectedTables is NULL or has invalid count");
                            return;
                        }

                        if (SupportsEditableFieldTypes)
                        {
                            fileSchemaChanged = connectionImpl.UpdateFieldSchema(SelectedTables[0]);
                        }
                    }
                    break;
            }

            // A schema change sets the flag, but the flag is forced to false when there is no
            // filter text. For example, NeedsFilterUpdate true with an empty Filter becomes false.
            NeedsFilterUpdate = (NeedsFilterUpdate || fileSchemaChanged) && !string.IsNullOrWhiteSpace(Filter);
        }

        /// <summary>
        /// Resets every capability flag to its default first, then applies overrides for each
        /// connection type, so no setting carries over from a previous connection.
        /// CaseSensitiveQuery is not reset here; only MongoDB writes to it.
        /// </summary>
        public virtual void UpdateConnectionRelatedProperties()
        {
            GetSyntaxHelper();

            AllowDuplicates = true;
            AreFieldWidthsUseful = true;
            SupportsAllowDuplicates = true;
            SupportsConfigureIgnoreCaseInFilter = false;
            SupportsEditableFieldTypes = false;
            SupportsEditableFieldWidths = false;
            SupportsTableSelection = true;

            if (Connection == null)
            {
                return;
            }

            switch (Connection.DbConnectionType)
            {
                case ConnectionType.MongoDB:
                    // Writes through to the connection via the CaseSensitiveQuery setter.
                    CaseSensitiveQuery = true;
                    break;
                case ConnectionType.SAPI:
                    SupportsAllowDuplicates = false;
                    SupportsConfigureIgnoreCaseInFilter = true;
                    SupportsEditableFieldTypes = true;
                    SupportsTableSelection = false;
                    break;

                case ConnectionType.TextFile:
                    SupportsAllowDuplicates = false;
                    SupportsConfigureIgnoreCaseInFilter = true;
                    SupportsEditableFieldTypes = true;
                    SupportsTableSelection = false;

                    // Assumes every TextFile connection implements ITextFileConnectionDescriptor,
                    // because the result is dereferenced directly.
                    var textFileConnection = Connection as ITextFileConnectionDescriptor;
                    SupportsEditableFieldWidths = textFileConnection.Delimitation == DelimitationType.FieldWidths;
                    // Widths only matter for fixed-width files, so delimited text files turn off
                    // both width flags.
                    AreFieldWidthsUseful = SupportsEditableFieldWidths;

                    break;
            }
        }

        /// <summary>
        /// A candidate clashes with another table's alias or its plain name. The table being edited
        /// is excluded by reference, so it may keep its own name. The comparison is case-sensitive,
        /// and a blank candidate never clashes.
        /// </summary>
        public bool IsTableAliasInUse(string aliasName, TableDescriptor tableInEdit = null)
        {
            if (SelectedTables == null || SelectedTables.Count == 0 || string.IsNullOrWhiteSpace(aliasName))
            {
                return false;
            }

            foreach (TableDescriptor table in SelectedTables)
            {
                if (table != tableInEdit)
                {
                    if (table.Alias == aliasName || table.Name == aliasName)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Column aliases are checked across all selected tables, not only the column's own table.
        /// A candidate matching any other column's name or alias is in use. Every selected table
        /// needs a non-null Columns list.
        /// </summary>
        public bool IsColumnAliasInUse(string aliasName, ColumnDescriptor columnInEdit = null)
        {
            if (SelectedTables == null || SelectedTables.Count == 0 || string.IsNullOrWhiteSpace(aliasName))
            {
                return false;
            }

            foreach (TableDescriptor table in SelectedTables)
            {
                foreach (ColumnDescriptor column in table.Columns)
                {
                    if (column != columnInEdit)
                    {
                        if (column.Alias == aliasName || column.Name == aliasName)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Renames the provider's result columns to their aliases. With useRecordSetParent,
        /// matching uses RecordSetParentedName. Otherwise matching uses ParentChildName when
        /// several tables are selected and the bare Name for a single table. The first matching
        /// descriptor wins. A result with no rows is left untouched even though its columns exist.
        /// </summary>
        public void SetAliasNames(DataTable queryResult, bool useRecordSetParent = false)
        {
            if (queryResult == null || queryResult.Rows == null || queryResult.Rows.Count == 0 || SelectedTables == null || SelectedTables.Count == 0)
            {
                return;
            }

            // if we're here, the provider returned the field names as the full parented name, which isn't what we want -- set alias named now
            // walk the columns returned, find the columnDescriptor, then update the caption and name

            if (!HasAnyAliases)
            {
                return;
            }

            bool multipleTables = SelectedTables.Count > 1;

            foreach (DataColumn column in queryResult.Columns)
            {
                IEnumerable<ColumnDescriptor> found = null;

                if (useRecordSetParent)
                {
                    var matches = SelectedTables.SelectMany(table => table.Columns, (table, columnDescriptor) => new { table, columnDescriptor });
                    found = from match in matches
                            where match.columnDescriptor.RecordSetParentedName == column.ColumnName
                            select match.columnDescriptor;
                }
                else
                {
                    var matches = SelectedTables.SelectMany(table => table.Columns, (table, columnDescriptor) => new { table, columnDescriptor });
                    found = from match in matches
                            where multipleTables ? match.columnDescriptor.ParentChildName == column.ColumnName : match.columnDescriptor.Name == column.ColumnName
                            select match.columnDescriptor;
                }

                if (found == null)
                {
                    _log.Assert("found = null");
                    continue;
                }

                ColumnDescriptor columnDescriptor = found.FirstOrDefault();
                if (columnDescriptor == null)
                {
                    continue;
                }

                // Nothing to rename when neither the column nor its table has an alias.
                if (!columnDescriptor.HasAlias && !columnDescriptor.Parent.HasAlias)
                {
                    continue;
                }

                // With one table and no record-set parent, names carry no table part, so a table
                // alias alone changes nothing. For example, table T aliased t with an unaliased
                // column c keeps the name "c".
                if (!(useRecordSetParent || multipleTables || columnDescriptor.HasAlias))
                {
                    continue;
                }

                if (useRecordSetParent)
                {
                    // Caption and ColumnName are set together so that displayed and programmatic
                    // names stay the same.
                    column.Caption = column.ColumnName = columnDescriptor.RecordSetParentedAlias;
                }
                else
                {
                    column.Caption = column.ColumnName = multipleTables ? columnDescriptor.AliasedParentChildName : columnDescriptor.Alias;
                }
            }
        }

        /// <summary>
        /// Maps result columns to descriptors by position. The counts must match exactly, or the
        /// method asserts and renames nothing. The qualified ParentChildName is used even when only
        /// one table is selected.
        /// </summary>
        public void SetColumnNames(DataTable queryResult, List<ColumnDescriptor> selectedColumns)
        {
            if (queryResult == null || queryResult.Columns == null || selectedColumns == null || queryResult.Columns.Count != selectedColumns.Count)
            {
                _log.Assert("invalid inputs");
                return;
            }

            // if we're here, the provider returned the field names as the ordinal number, which isn't what we want -- set actual names now

            for (int i = 0; i < queryResult.Columns.Count; i++)
            {
                DataColumn column = queryResult.Columns[i];
                column.ColumnName = selectedColumns[i].ParentChildName;
                column.Caption = column.ColumnName;
            }
        }

        /// <summary>
        /// Fills the caller's dictionary. Because Dictionary.Add throws on a duplicate key, a key
        /// already present or two equal aliases raise ArgumentException. useAliasAsKey chooses the
        /// direction. For example, column "price" aliased "p" gives "p" → "price" when it is true
        /// and "price" → "p" when it is false.
        /// </summary>
        public void GetColumnAliasMap(Dictionary<string, string> aliasMap, bool useAliasAsKey, bool useRecordSetParent)
        {
            if (aliasMap == null)
            {
                _log.Assert("invalid inputs");
                return;
            }

            // A false result also covers null or empty SelectedTables, which makes the
            // SelectedTables accesses below safe.
            if (!HasAnyAliases)
            {
                // no changes necessary
                return;
            }

            // create a mapping of actual to alias...
            if (!useRecordSetParent && SelectedTables.Count == 1)
            {
                // single table, single columns
                SelectedTables[0].Columns.ForEach(column =>
                {
                    // Only aliased columns are entered; unaliased columns are left out of the map.
                    if (column.HasAlias)
                    {
                        aliasMap.Add(useAliasAsKey ? column.Alias : column.Name, useAliasAsKey ? column.Name : column.Alias);
                    }
                });

                return;
            }

            // otherwise, use a parented name
            SelectedTables.ForEach(table => table.Columns.ForEach(column =>
                {
                    // Parented names include the table part, so a table alias alone is enough to
                    // produce a different name and an entry.
                    if (column.HasAlias || column.Parent.HasAlias)
                    {
                        // The key and value are the two sides of the same pair, swapped by
                        // useAliasAsKey. The choice between record-set and parent-child forms
                        // follows useRecordSetParent.
                        string key = useAliasAsKey ? (useRecordSetParent ? column.RecordSetParentedAlias : column.AliasedParentChildName) : (useRecordSetParent ? column.RecordSetParentedName : column.ParentChildName);
                        string value = useAliasAsKey ? (useRecordSetParent ? column.RecordSetParentedName : column.ParentChildName) : (useRecordSetParent ? column.RecordSetParentedAlias : column.AliasedParentChildName);
                        aliasMap.Add(key, value);
                    }
                }));
        }

        /// <summary>
        /// Clears the errors, treats a null criteria as valid, then resets the assistant. It walks
        /// the criteria tree with CollectNamesAndValues as the visitor and maps the collected names
        /// to columns. Any exception becomes a single WillNotParse error and a false result. The
        /// collected assistant state stays in place for a later Validate call.
        /// </summary>
        public bool PrepareForDevExpressParseOrValidate(CriteriaOperator filterCriteria, List<FilterColumnError> errors)
        {
            if (errors == null)
            {
                _log.Assert("null error list");
                return false;
            }

            errors.Clear();

            if (object.ReferenceEquals(filterCriteria, null))
            {
                // all ok...
                return true;
            }

            try
            {
                DevExpressFilterAssistant.Reset();

                var criteriaWalker = new DevExpressCriteriaWalker();
                criteriaWalker.OnVisit = DevExpressFilterAssistant.CollectNamesAndValues;
                criteriaWalker.Walk(filterCriteria, DevExpressFilterAssistant);

                DevExpressFilterAssistant.MapColumns();
            }
            catch
            {
                errors.Add(new FilterColumnError(FilterErrorType.WillNotParse, null));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Prepare must run first because Validate works on the names the assistant collected. A
        /// null result can only come from the assistant's Validate. A thrown exception becomes a
        /// WillNotParse error and false.
        /// </summary>
        public bool? ValidateDevExpressWhere(CriteriaOperator filterCriteria, List<FilterColumnError> errors)
        {
            if (errors == null)
            {
                _log.Assert("null error list");
                return false;
            }

            errors.Clear();

            if (object.ReferenceEquals(filterCriteria, null))
            {
                // all ok...
                return true;
            }

            if (!PrepareForDevExpressParseOrValidate(filterCriteria, errors))
            {
                return false;
            }

            // see if it can be converted to the provider's version of the filter
            try
            {
                return DevExpressFilterAssistant.Validate(errors);
            }
            catch
            {
                errors.Add(new FilterColumnError(FilterErrorType.WillNotParse, null));
            }

            return false;
        }

        /// <summary>
        /// Blank input clears the filter. When the connection or schema provider is missing, the
        /// method asserts and leaves the existing Filter unchanged.
        /// </summary>
        public void SetFilterFromDevExpressWhere(string devExpressWhereClause)
        {
            if (string.IsNullOrWhiteSpace(devExpressWhereClause))
            {
                Filter = null;
                return;
            }

            if (Connection == null || Connection.SchemaProvider == null)
            {
                _log.Assert("Connection or SchemaProvider is null");
                return;
            }

            Filter = Connection.SchemaProvider.DevExpressWhereToProviderWhere(this, devExpressWhereClause);
        }

        /// <summary>
        /// Returns null when custom SQL is in use or there is no filter text. A non-blank
        /// filterClause takes priority over the stored Filter.
        /// </summary>
        public string GetDevExpressWhereClause(string filterClause = null)
        {
            if (UseCustomSql || (string.IsNullOrWhiteSpace(Filter) && string.IsNullOrWhiteSpace(filterClause)))
            {
                return null;
            }

            if (Connection == null || Connection.SchemaProvider == null)
            {
                _log.Assert("Connection or SchemaProvider is null");
                return null;
            }

            return Connection.SchemaProvider.ProviderWhereToDevExpressWhere(this, string.IsNullOrWhiteSpace(filterClause) ? Filter : filterClause);
        }

        /// <summary>
        /// Matches the raw and quoted-escaped forms of both name and alias, and the first table in
        /// list order wins. string.Compare with ignoreCase uses the current culture. Blank input or
        /// an empty list asserts and returns null.
        /// </summary>
        public TableDescriptor FindTable(string nameOrAlias, bool fromSelected = true, bool ignoreCase = false)
        {
            List<TableDescriptor> tablesToSearch = fromSelected ? SelectedTables : LoadedTables;
            if (string.IsNullOrWhiteSpace(nameOrAlias) || tablesToSearch == null || tablesToSearch.Count == 0)
            {
                _log.Assert("error");
                return null;
            }

            return tablesToSearch.FirstOrDefault(table =>
            {
                if (string.Compare(nameOrAlias, table.Name, ignoreCase) == 0 || string.Compare(nameOrAlias, table.Alias, ignoreCase) == 0)
                {
                    return true;
                }

                if (string.Compare(nameOrAlias, table.QuotedEscapedName, ignoreCase) == 0 || string.Compare(nameOrAlias, table.QuotedEscapedAlias, ignoreCase) == 0)
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Looks for a loaded table whose name contains, or is contained in, the lookup table's
        /// name or alias, ignoring case. For example, "UserProduct" matches "UserProducts". The
        /// first hit in LoadedTables order is returned.
        /// </summary>
        public TableDescriptor FindNearMatchLoadedTable(TableDescriptor lookupTable)
        {
            if (lookupTable == null)
            {
                _log.Assert("error");
                return null;
            }

            // there are many ways we could go to find this table (i.e. if we imported a .Net or Android model)
            // handle a simple case for now: a table has been imported that is NOT in LoadedTables
            // however, there is a similar table
            // look for a table where we are in the other database case-insensitively
            // so, for instance: UserProduct (.Net import) vs. UserProducts (Database import), but still want to find the JOIN

            if (LoadedTables == null || LoadedTables.Count == 0)
            {
                return null;
            }

            try
            {
                // Any exception raised while comparing is swallowed below, and the method then
                // returns null.
                return LoadedTables.FirstOrDefault(table => table.Name.Contains(lookupTable.Name, StringComparison.CurrentCultureIgnoreCase) ||
                                                        table.Name.Contains(lookupTable.Alias, StringComparison.CurrentCultureIgnoreCase) ||
                                                        lookupTable.Name.Contains(table.Name, StringComparison.CurrentCultureIgnoreCase) ||
                                                        lookupTable.Alias.Contains(table.Alias, StringComparison.CurrentCultureIgnoreCase));
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Resolves a column name that may be qualified with a table. The lookup searches either
        /// the selected or the loaded tables, and SyntaxHelper is fetched on demand. When no parent
        /// is given, the first table in list order that has the column wins.
        /// </summary>
        public ColumnDescriptor FindColumn(string nameOrAlias, TableDescriptor parentTable, bool fromSelected, bool ignoreCase)
        {
            if (string.IsNullOrWhiteSpace(nameOrAlias))
            {
                _log.Assert("empty nameOrAlias");
                return null;
            }

            List<TableDescriptor> tablesToSearch = fromSelected ? SelectedTables : LoadedTables;
            if (tablesToSearch == null || tablesToSearch.Count == 0)
            {
                return null;
            }

            if (SyntaxHelper == null)
            {
                GetSyntaxHelper();
                if (SyntaxHelper == null)
                {
                    _log.Assert("missing SyntaxHelper");
                    return null;
                }
            }

            // The split is only attempted when no column name itself contains the separator. This
            // keeps nested names such as "address.city" on a single column intact.
            if (nameOrAlias.Contains(SyntaxHelper.PathSeparator) && parentTable == null && !ColumnsContainSeparator(tablesToSearch))
            {
                // we have parent and child table (i.e. table.column syntax), not JSON -- confirm the parent table exists, then return the child columns
                // do not confuse this with JSON columns where the name contains the separator, internally
                string[] names = nameOrAlias.Split(new char[] { SyntaxHelper.PathSeparator[0] });

                // Splitting uses only the separator's first character, and only the first two
                // parts are used. For example, "orders.id" gives table "orders" and column "id",
                // while "a.b.c" looks up "b" in table "a". If the table is not found, the full
                // string is searched in every table.
                parentTable = FindTable(names[0], fromSelected, ignoreCase);
                if (parentTable != null && names.Length > 1)
                {
                    // strip out the table, leave name behind
                    nameOrAlias = names[1];
                }
            }

            if (parentTable != null)
            {
                return parentTable.FindColumn(nameOrAlias, ignoreCase);
            }

            // search all tables
            ColumnDescriptor columnDescriptor = null;
            foreach (TableDescriptor table in tablesToSearch)
            {
                columnDescriptor = table.FindColumn(nameOrAlias, ignoreCase);
                if (columnDescriptor != null)
                {
                    break;
                }
            }

            return columnDescriptor;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.Diagnostics.Debug.Assert(System.Boolean,System.String)", Justification = "Debugging only.")]
        public string GetErrorName(RecordSetError error)
        {
            // Only ConnectionError has its own text; every other value falls back to the unknown
            // text.
            switch (error)
            {
                case RecordSetError.ConnectionError: return Resources.RecordSetConnectionError;
            }

            return Resources.UnknownText;
        }

        /// <summary>
        /// Copies the list contents into the snapshot. The descriptor objects themselves are
        /// shared, so later changes made to those objects also appear in the backup.
        /// </summary>
        public void BackupParseables()
        {
            _backupContainer.Backup(SelectedTables, JoinConditions, OrderBy, Filter);
        }

        /// <summary>
        /// Refills the live lists in place and empties the snapshot. A second Restore with no
        /// Backup in between therefore empties SelectedTables, JoinConditions and OrderBy and sets
        /// Filter to null.
        /// </summary>
        public void RestoreParseables()
        {
            // Overwritten by Restore. Only the value passed back through the ref parameter reaches
            // Filter.
            string filter = string.Empty;
            _backupContainer.Restore(SelectedTables, JoinConditions, OrderBy, ref filter);
            Filter = filter;
        }

        // sync newly parsed props back with any tables we've already configured
        public void ResolveParsedTables()
        {
            if (SelectedTables == null || SelectedTables.Count == 0 || _backupContainer.SelectedTables.Count == 0)
            {
                return;
            }

            TableDescriptor table;
            foreach (TableDescriptor selectedTable in _backupContainer.SelectedTables)
            {
                table = FindTable(selectedTable.Name, fromSelected: true, ignoreCase: true);
                if (table == null)
                {
                    table = FindTable(selectedTable.Alias, fromSelected: true, ignoreCase: true);
                }

                if (table != null)
                {
                    table.MergeFrom(selectedTable);
                }
            }
        }

        // attempt to fix up any columns in the JOINs -- call this function AFTER RepairAndMergeTables() (i.e., after new columns have been associated)!
        // consider: this is only a partial fix (of the joins), but fairly complex to repair complete JOIN structures (all the tables)...
        // ignore gratuitous case differences between the JOIN and our new column schema... (Mongo is forever changing and flexible)
        public bool RepairJoinConditions()
        {
            if (JoinConditions == null || JoinConditions.Count == 0 || SelectedTables == null || SelectedTables.Count == 0)
            {
                return true;
            }

            bool success = true;
            bool multipleTables = SelectedTables.Count > 1;
            foreach (JoinDescriptor join in JoinConditions)
            {
                // left
                ColumnDescriptor existingColumn = join.LeftColumn;
                // With several tables the qualified name is passed, so FindColumn splits it and
                // searches only that table. A single table uses the bare name.
                ColumnDescriptor column = FindColumn(multipleTables ? existingColumn.ParentChildName : existingColumn.Name, null, true, true);
                if (column != null)
                {
                    join.LeftColumn = column;
                }
                else
                {
                    success = false;
                    break;
                }

                // right
                existingColumn = join.RightColumn;
                column = FindColumn(multipleTables ? existingColumn.ParentChildName : existingColumn.Name, null, true, true);
                if (column != null)
                {
                    join.RightColumn = column;
                }
                else
                {
                    success = false;
                    break;
                }
            }

            if (!success)
            {
                JoinConditions.Clear();
            }

            return success;
        }

        /// <summary>
        /// The exception reported by the schema engine is discarded, so only the success flag
        /// reaches the caller.
        /// </summary>
        private bool LoadColumns(List<TableDescriptor> tables, ISchemaEngine schemaEngine)
        {
            if (tables == null || schemaEngine == null)
            {
                _log.Assert("invalid inputs");
                return false;
            }

            Exception exception;
            return schemaEngine.UpdateColumns(Connection, tables, out exception);
        }

        /// <summary>
        /// Does nothing without a connection, so any earlier SyntaxHelper is kept.
        /// </summary>
        private void GetSyntaxHelper()
        {
            if (Connection != null)
            {
                SyntaxHelper = Connection.SyntaxHelper;
            }
        }

        private bool ColumnsContainSeparator(List<TableDescriptor> tables)
        {
            if (tables == null || tables.Count == 0)
            {
                return false;
            }

            // True when any table has a column whose name contains the separator. FindColumn uses
            // this to avoid splitting such names.
            return tables.Any(table => table.ColumnsContainSeparator());
        }

        /// <summary>
        /// Holds one snapshot of the parsed query parts. Each list copies the references, not the
        /// descriptors themselves.
        /// </summary>
        private class Parseables
        {
            private List<TableDescriptor> _selectedTables = new List<TableDescriptor>();
            private List<JoinDescriptor> _joinConditions = new List<JoinDescriptor>();
            private List<ColumnDescriptor> _orderBy = new List<ColumnDescriptor>();
            private string _filter;

            public List<TableDescriptor> SelectedTables
            {
                get { return _selectedTables; }
            }

            public void Backup(List<TableDescriptor> tables, List<JoinDescriptor> joins, List<ColumnDescriptor> sorting, string whereClause)
            {
                // Clears first, so only the most recent snapshot is kept.
                Clear();

                if (tables != null)
                {
                    tables.ForEach(table => _selectedTables.Add(table));
                }
                if (joins != null)
                {
                    joins.ForEach(join => _joinConditions.Add(join));
                }

                if (sorting != null)
                {
                    sorting.ForEach(clause => _orderBy.Add(clause));
                }

                _filter = whereClause;
            }

            public void Restore(List<TableDescriptor> tables, List<JoinDescriptor> joins, List<ColumnDescriptor> sorting, ref string whereClause)
            {
                // A null target list is skipped and its snapshot part is discarded by the Clear
                // below.
                if (tables != null)
                {
                    tables.Clear();
                    _selectedTables.ForEach(table => tables.Add(table));
                }

                if (joins != null)
                {
                    joins.Clear();
                    _joinConditions.ForEach(join => joins.Add(join));
                }

                if (sorting != null)
                {
                    sorting.Clear();
                    _orderBy.ForEach(clause => sorting.Add(clause));
                }

                whereClause = _filter;
                // The snapshot is consumed, so ResolveParsedTables after a restore has nothing to
                // merge.
                Clear();
            }

            public void Clear()
            {
                _selectedTables.Clear();
                _joinConditions.Clear();
                _orderBy.Clear();
                _filter = null;
            }
        }

        #endregion
    }
}
