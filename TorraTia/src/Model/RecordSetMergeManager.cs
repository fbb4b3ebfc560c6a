/*
 * Compares an existing record set descriptor with one pointed at a new connection, merges the old
 * one's settings into the new one, and builds or fills descriptors for SAP IDoc file connections.
 * CompareRecordSets checks inputs and tests both connections through the schema engine. It then
 * loads the new set's tables and rebuilds its selection in MatchSelectedTables, and gives its
 * verdict through MatchSelectedColumns; NearMatch is the only result meaning the two are
 * compatible. MergeRecordSets is the follow-up step: it copies the name, custom SQL, filter,
 * aliases, sort order, last known schema and join conditions, and it expects the new set's
 * selected tables to already pair with the old ones, as CompareRecordSets arranges. All methods
 * change the descriptors they are given in place; apart from the engine, the only shared state is
 * a static logger.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Seagull.Framework;
using Seagull.Framework.Logging;
using Seagull.Data;
using Seagull.Data.Core;
using TorraTia.Interfaces;

namespace TorraTia.Model
{
    /// <summary>
    /// Holds no per-call state, so one instance can serve repeated comparisons; public methods
    /// report bad input through _logger.Assert and return early with a neutral result.
    /// </summary>
    internal class RecordSetMergeManager
    {
        /// <summary>
        /// Used by CompareRecordSets and the private matchers to test connections and list tables
        /// and columns; if it is null, those paths return BadParameter. ResolveSelectedTables takes
        /// its own engine instead.
        /// </summary>
        private ISchemaEngine _engine;

        private const string InvalidInputsMessage = "invalid input parameters";

        public RecordSetMergeManager(ISchemaEngine engine)
        {
            _engine = engine;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failing one decides the result: BadParameter,
        /// DatabaseTypeMismatch, connection failures, SAP file mismatch, table mismatch, then
        /// column mismatch. Along the way the new descriptor's LoadedTables, SelectedTables and
        /// columns may be filled or replaced, even when the result is not NearMatch.
        /// </summary>
        public RecordSetComparison CompareRecordSets(RecordSetDescriptor oldRecordSet, RecordSetDescriptor newRecordSet)
        {
            if (oldRecordSet == null || oldRecordSet.Connection == null ||
                newRecordSet == null || newRecordSet.Connection == null || _engine == null)
            {
                _logger.Assert(InvalidInputsMessage);
                return RecordSetComparison.BadParameter;
            }

            // Only the two connections' types are compared here; a different type ends the
            // comparison before either connection is tested.
            if (oldRecordSet.Connection.DbConnectionType != newRecordSet.Connection.DbConnectionType)
            {
                return RecordSetComparison.DatabaseTypeMismatch;
            }

            Exception e;
            bool oldConnectionSuccess = _engine.TestConnection(oldRecordSet.Connection, out e, false);
            bool newConnectionSuccess = _engine.TestConnection(newRecordSet.Connection, out e, false);

            // When both tests fail, the result is NoConnection regardless of what either set has
            // selected.
            if (!oldConnectionSuccess && !newConnectionSuccess)
            {
                return RecordSetComparison.NoConnection;
            }

            // A failed old connection is tolerated when the old set still holds a selection,
            // because only its stored SelectedTables and their columns are compared later; with no
            // selection there is nothing to compare against.
            if (!oldConnectionSuccess)
            {
                if (oldRecordSet.SelectedTables == null || oldRecordSet.SelectedTables.Count == 0)
                {
                    return RecordSetComparison.NoOriginalConnection;
                }
            }

            if (!newConnectionSuccess)
            {
                return RecordSetComparison.NoNewConnection;
            }

            // For SAP IDoc files, the two connections must describe the same IDoc. A
            // NoOriginalConnection answer (old file no longer exists) is still let through to the
            // table and column checks.
            if (newRecordSet.DbConnectionType == ConnectionType.SAPIDocFile)
            {
                RecordSetComparison connectionMatch = this.MatchSAPConnections(oldRecordSet.Connection, newRecordSet.Connection);
                if (connectionMatch != RecordSetComparison.NearMatch && connectionMatch != RecordSetComparison.NoOriginalConnection)
                {
                    return RecordSetComparison.SchemaMismatch;
                }
            }

            // Records whether the table list was fetched during this call; only then are old
            // tables auto-selected in the new set below.
            bool loadedTables = false;
            if (newRecordSet.LoadedTables == null || newRecordSet.LoadedTables.Count == 0)
            {
                List<TableDescriptor> tables;
                if (!_engine.ListTables(newRecordSet.Connection, out tables, out e))
                {
                    return RecordSetComparison.NoNewConnection;
                }
                newRecordSet.LoadedTables = tables;
                loadedTables = true;
            }

            // MatchSelectedTables may clear and refill newRecordSet.SelectedTables; any result
            // other than NearMatch is passed straight back.
            RecordSetComparison selectedTablesMatch = this.MatchSelectedTables(oldRecordSet.SelectedTables, newRecordSet);
            if (selectedTablesMatch != RecordSetComparison.NearMatch)
            {
                return selectedTablesMatch;
            }

            if (loadedTables)
            {
                // add all tables found in second schema that were in the original, 
                // but aren't yet selected in the new one -- avoids the user having to 
                // match his selections every time he switches platforms for one database
                if (newRecordSet.Connection.SupportsDynamicRefresh || newRecordSet.SelectedTables.Count == 0)
                {
                    // Each freshly loaded table is added when the old set has a table of that name
                    // and the new selection does not yet contain one, looked up with FindTable.
                    foreach (TableDescriptor loaded in newRecordSet.LoadedTables)
                    {
                        if (oldRecordSet.FindTable(loaded.Name, true, false) != null &&
                            newRecordSet.FindTable(loaded.Name, true, false) == null)
                        {
                            newRecordSet.SelectedTables.Add(loaded);
                        }
                    }

                    // Columns are refreshed for the enlarged selection so that the column check
                    // below sees the added tables; a failure here is reported as a lost new
                    // connection.
                    if (!_engine.UpdateColumns(newRecordSet.Connection, newRecordSet.SelectedTables, out e))
                    {
                        return RecordSetComparison.NoNewConnection;
                    }
                }
            }

            // The final verdict depends on whether every old selected column name exists in the
            // paired new table.
            return this.MatchSelectedColumns(oldRecordSet.SelectedTables, newRecordSet);
        }

        /// <summary>
        /// Expects the new set's selected tables to already pair with the old ones, as
        /// CompareRecordSets leaves them after a NearMatch. Settings that can't be matched in the
        /// new schema are dropped, and each drop is logged.
        /// </summary>
        public void MergeRecordSets(RecordSetDescriptor oldRecordSet, RecordSetDescriptor newRecordSet)
        {
            if (oldRecordSet == null || newRecordSet == null || newRecordSet.Connection == null || newRecordSet.Connection.SchemaProvider == null)
            {
                _logger.Assert(InvalidInputsMessage);
                return;
            }

            // The old name is kept only when the new set has none of its own, so a name already
            // typed for the new set wins.
            if (String.IsNullOrWhiteSpace(newRecordSet.Name) && !String.IsNullOrWhiteSpace(oldRecordSet.Name))
            {
                newRecordSet.Name = oldRecordSet.Name;
            }

            // A custom SQL record set carries only its SQL text; every remaining step (filter,
            // aliases, sorting, joins) is skipped.
            if (oldRecordSet.UseCustomSql)
            {
                newRecordSet.UseCustomSql = true;
                newRecordSet.CustomSql = oldRecordSet.CustomSql;
                return;
            }

            // pass these settings along without worry because they are not dependent on schema
            newRecordSet.AllowDuplicates = oldRecordSet.AllowDuplicates;
            newRecordSet.ReplaceFilterVariables = oldRecordSet.ReplaceFilterVariables;
            newRecordSet.FilterReplacements = oldRecordSet.FilterReplacements;

            // Runs before aliases and joins; for Access it rewrites table names inside the filter
            // text.
            this.TransferFilter(oldRecordSet, newRecordSet);

            // tables are matched, so each table in the original RecordSet will 
            // have a matching table in the new RecordSet
            if (oldRecordSet.Connection.DbConnectionType == ConnectionType.SQLAccess)
            {
                // Access record sets are handled as one table, so the first selected table on each
                // side is paired without comparing names.
                this.TransferAliases(oldRecordSet.SelectedTables[0], newRecordSet.SelectedTables[0]);
            }
            else
            {
                // Other databases pair tables by exact name. The break stops at the first old
                // table with no partner, so aliases of the old tables after it are not
                // transferred.
                foreach (TableDescriptor oldRecordSetTable in oldRecordSet.SelectedTables)
                {
                    TableDescriptor newRecordSetTable = newRecordSet.SelectedTables.FirstOrDefault(
                            selected => selected.Name == oldRecordSetTable.Name);

                    if (newRecordSetTable == null)
                    {
                        _logger.Assert("no matching table");
                        break;
                    }

                    this.TransferAliases(oldRecordSetTable, newRecordSetTable);
                }
            }

            // Sort columns are appended to any list the new set already has. Columns not found in
            // the new tables are silently dropped, so the sort order can get shorter but never
            // gains new keys.
            if (oldRecordSet.OrderBy != null)
            {
                if (newRecordSet.OrderBy == null)
                {
                    newRecordSet.OrderBy = new List<ColumnDescriptor>();
                }

                foreach (ColumnDescriptor oldSortColumn in oldRecordSet.OrderBy)
                {
                    ColumnDescriptor newSortColumn = this.FindColumn(oldSortColumn, newRecordSet);
                    if (newSortColumn != null)
                    {
                        newRecordSet.OrderBy.Add(newSortColumn);
                    }
                }
            }

            // The schema last seen on the old connection is handed on to the new connection as it
            // is.
            newRecordSet.Connection.LastKnownSchema = oldRecordSet.Connection.LastKnownSchema;

            // Joins come last, so an early return here leaves every earlier transfer in place.
            if (oldRecordSet.JoinConditions == null)
            {
                return;
            }

            if (newRecordSet.Connection == null || newRecordSet.Connection.SchemaProvider == null)
            {
                _logger.Assert("no connection or SchemaProvider");
                return;
            }
            
            // The new connection's factory builds the join descriptors, so they are of the kind
            // the new schema provider creates.
            ISchemaElementFactory elementFactory = newRecordSet.Connection.SchemaProvider.ElementFactory;

            if (elementFactory == null)
            {
                _logger.Assert("no SchemaElementFactory");
                return;
            }

            if (newRecordSet.JoinConditions == null)
            {
                newRecordSet.JoinConditions = new List<JoinDescriptor>();
            }

            // Each old join is rebuilt from the matching new columns and their parent tables,
            // keeping its operator and join type. A join whose left or right column can't be found
            // is skipped rather than added half-built. Example: old join Orders.CustId =
            // Customers.Id becomes a join between the new Orders and Customers columns of the same
            // names.
            foreach (JoinDescriptor oldCondition in oldRecordSet.JoinConditions)
            {
                ColumnDescriptor leftColumn = this.FindColumn(oldCondition.LeftColumn, newRecordSet);
                if (leftColumn == null || leftColumn.Parent == null)
                {
                    _logger.Assert("left join column not found in new RecordSet");
                    continue;
                }

                ColumnDescriptor rightColumn = this.FindColumn(oldCondition.RightColumn, newRecordSet);
                if (rightColumn == null || rightColumn.Parent == null)
                {
                    _logger.Assert("right join column not found in new RecordSet");
                    continue;
                }

                // The parent is cast with as, so a parent of any other type becomes a null table
                // in the created join.
                TableDescriptor leftTable = leftColumn.Parent as TableDescriptor;
                TableDescriptor rightTable = rightColumn.Parent as TableDescriptor;

                newRecordSet.JoinConditions.Add(elementFactory.CreateJoinDescriptor(leftTable, leftColumn, rightTable, rightColumn, oldCondition.Operator, oldCondition.JoinType));
            }
        }

        /// <summary>
        /// Swaps the selected table objects for the matching freshly loaded ones, drops those that
        /// no longer exist, and falls back to near matches and then to the first loaded table so
        /// the selection is not left empty. The finally block calls ResolveParsedTables on every
        /// exit, including the early returns and any exception, whenever recordSet is not null.
        /// </summary>
        public void ResolveSelectedTables(RecordSetDescriptor recordSet, ISchemaEngine schemaEngine)
        {
            try
            {
                if (recordSet == null || schemaEngine == null)
                {
                    _logger.Assert("null parameter");
                    return;
                }

                if (recordSet.SelectedTables == null)
                {
                    recordSet.SelectedTables = new List<TableDescriptor>();
                }

                // Tables are listed only when none are loaded yet; if listing fails the method
                // returns with the selection untouched (apart from ResolveParsedTables).
                if (recordSet.LoadedTables == null || recordSet.LoadedTables.Count == 0)
                {
                    Exception exception;
                    List<TableDescriptor> tables;
                    if (!schemaEngine.ListTables(recordSet.Connection, out tables, out exception))
                    {
                        return;
                    }
                    recordSet.LoadedTables = tables;
                }

                // With no selection at all, the first loaded table is chosen and nothing else is
                // matched.
                if (recordSet.SelectedTables.Count == 0 && recordSet.LoadedTables.Count > 0)
                {
                    recordSet.SelectedTables.Add(recordSet.LoadedTables[0]);
                    return;
                }

                // Each selected table is looked up with FindTable: tables it finds are queued in
                // swapIn, and tables it can't find are queued in swapOut for removal.
                List<TableDescriptor> swapIn = new List<TableDescriptor>();
                List<TableDescriptor> swapOut = new List<TableDescriptor>();
                foreach (TableDescriptor selected in recordSet.SelectedTables)
                {
                    TableDescriptor loaded = recordSet.FindTable(selected.Name, false, true);
                    if (loaded == null)
                    {
                        swapOut.Add(selected);
                    }
                    else
                    {
                        swapIn.Add(loaded);
                    }
                }

                // Removal happens after the loop because changing SelectedTables while the foreach
                // walks it would throw InvalidOperationException.
                swapOut.ForEach(table => { recordSet.SelectedTables.Remove(table); });

                foreach (TableDescriptor loaded in swapIn)
                {
                    // The entry FindTable returns for the name is removed and the loaded table
                    // appended, so replaced tables move to the end of the list in swapIn order.
                    TableDescriptor removedTable = recordSet.FindTable(loaded.Name, true, true);

                    if (removedTable != null)
                    {
                        recordSet.SelectedTables.Remove(removedTable);
                        recordSet.SelectedTables.Add(loaded);
                    }
                }

                // Near matches are tried only when every previously selected table was dropped;
                // one surviving table ends the method.
                if (recordSet.SelectedTables.Count > 0)
                {
                    return;
                }

                // Each dropped table is offered to FindNearMatchLoadedTable, and every match found
                // is selected.
                List<TableDescriptor> nearMatches = new List<TableDescriptor>();
                foreach (TableDescriptor table in swapOut)
                {
                    TableDescriptor match = recordSet.FindNearMatchLoadedTable(table);
                    if (match != null)
                    {
                        nearMatches.Add(match);
                    }
                }

                nearMatches.ForEach(match => { recordSet.SelectedTables.Add(match); });

                // Last resort: selection {A, B} against loaded tables {X}, with no near matches,
                // ends with X as the only selected table.
                if (recordSet.SelectedTables.Count < 1 && recordSet.LoadedTables.Count > 0)
                {
                    recordSet.SelectedTables.Add(recordSet.LoadedTables[0]);
                    return;
                }
            }
            finally
            {
                if (recordSet != null)
                {
                    recordSet.ResolveParsedTables();
                }
            }
        }

        /// <summary>
        /// Replaces whatever was selected with a single table named after the connection's
        /// TableName and aliased "SAP", with one column per selected field. An empty field list
        /// still returns true, leaving the table with no added columns and SelectedColumnsLoaded
        /// unchanged.
        /// </summary>
        public bool SAPIDocConnectionToRecordSet(ISAPIDocFileConnectionDescriptor connection, RecordSetDescriptor recordSet, List<SAPIDocField> selected)
        {
            if (connection == null || connection.SchemaProvider == null || connection.SchemaProvider.ElementFactory == null || recordSet == null || selected == null)
            {
                _logger.Assert(InvalidInputsMessage);
                return false;
            }

            if (recordSet.SelectedTables == null)
            {
                recordSet.SelectedTables = new List<TableDescriptor>();
            }

            recordSet.SelectedTables.Clear();

            ISchemaElementFactory elementFactory = connection.SchemaProvider.ElementFactory;

            TableDescriptor iDocTable = elementFactory.CreateTableDescriptor(connection.TableName, null);
            iDocTable.Alias = "SAP";

            // The factory's table may come without a column list; one is created so fields can be
            // appended below.
            if (iDocTable.Columns == null)
            {
                iDocTable.Columns = new List<ColumnDescriptor>();
            }
            recordSet.SelectedTables.Add(iDocTable);

            if (selected.Count == 0)
            {
                return true;
            }

            foreach (SAPIDocField field in selected)
            {
                // Each column takes its name from the field's CompoundName, together with the
                // field's alias and .NET type, and points back to the IDoc table as its parent.
                ColumnDescriptor column = elementFactory.CreateColumnDescriptor();

                column.Parent = iDocTable;
                column.Name = field.CompoundName;
                column.Alias = field.Alias;
                column.DotNetType = field.DotNetType;

                iDocTable.Columns.Add(column);
            }

            recordSet.SelectedColumnsLoaded = true;

            return true;
        }

        /// <summary>
        /// Reads the used fields from the interface's connection and provider-parameter strings and
        /// copies their types onto matching columns in both the loaded and the selected tables.
        /// Nothing changes when the interface is not an SAP IDoc file interface or it lists no used
        /// fields.
        /// </summary>
        public void SAPIDocDatabaseInterfaceFieldInfoToRecordSet(Seagull.Data.Databases.DatabaseInterface databaseInterface, RecordSetDescriptor recordSet)
        {
            if (databaseInterface == null || recordSet == null)
            {
                _logger.Assert(InvalidInputsMessage);
                return;
            }

            Seagull.Data.Databases.SAPIDocFileDatabaseInterface sapDatabaseInterface = databaseInterface as Seagull.Data.Databases.SAPIDocFileDatabaseInterface;
            if (sapDatabaseInterface == null)
            {
                _logger.Assert("Not a SAPIDocFileDatabaseInterface");
                return;
            }

            // The descriptor is built only to read UsedFields; it is not attached to the record
            // set.
            SAPIDocFileConnectionDescriptor sapDescriptor = new SAPIDocFileConnectionDescriptor (databaseInterface.ConnectionString, sapDatabaseInterface.ProviderParametersString, false);
            if (sapDescriptor.UsedFields == null || sapDescriptor.UsedFields.Fields == null || sapDescriptor.UsedFields.Fields.Count == 0)
            {
                return;
            }

            if (recordSet.LoadedTables != null)
            {
                recordSet.LoadedTables.ForEach(table => { this.PopulateSAPIDocColumns(table, sapDescriptor); } );
            }

            if (recordSet.SelectedTables != null)
            {
                recordSet.SelectedTables.ForEach(table => { this.PopulateSAPIDocColumns(table, sapDescriptor); } );
            }
        }


        #region test RecordSet properties
        /// <summary>
        /// Returns true when there are no selected tables or no joins. Otherwise it returns false
        /// if any join has the same table on both sides, or if any selected table appears in no
        /// join. Example: tables A and B with join A–B pass; adding table C without a join fails.
        /// </summary>
        public bool ValidateJoinConditions(RecordSetDescriptor recordSet)
        {
            if (recordSet == null || recordSet.SelectedTables == null)
            {
                _logger.Assert("null Record Set or Selected Tables");
                return false;
            }

            if (recordSet.SelectedTables.Count == 0)
            {
                return true;
            }

            if (recordSet.JoinConditions == null || recordSet.JoinConditions.Count == 0)
            {
                return true;
            }

            if (recordSet.JoinConditions.Any(condition => condition.LeftTable == condition.RightTable))
            {
                return false;
            }

            foreach (TableDescriptor table in recordSet.SelectedTables)
            {
                if (!recordSet.JoinConditions.Any(condition => condition.LeftTable == table || condition.RightTable == table))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion test RecordSet properties


        #region private methods
        /// <summary>
        /// Fills LoadedTables if empty, then rebuilds newRecordSet.SelectedTables from the old
        /// selection. On SchemaMismatch the new selection is left partly rebuilt, holding only the
        /// tables matched before the first missing one.
        /// </summary>
        private RecordSetComparison MatchSelectedTables(List<TableDescriptor> selectedTables, RecordSetDescriptor newRecordSet)
        {
            if (selectedTables == null || newRecordSet == null || newRecordSet.LoadedTables == null || newRecordSet.Connection == null || _engine == null)
            {
                _logger.Assert(InvalidInputsMessage);
                return RecordSetComparison.BadParameter;
            }

            if (newRecordSet.LoadedTables.Count == 0)
            {
                Exception exception;
                List<TableDescriptor> loadedTables;
                if (_engine.ListTables(newRecordSet.Connection, out loadedTables, out exception))
                {
                    newRecordSet.LoadedTables = loadedTables;
                }
                else
                {
                    return RecordSetComparison.NoConnection;
                }
            }

            // A connection without dynamic refresh that already has a selection keeps it as a
            // NearMatch, without comparing table names; the column check in CompareRecordSets
            // still applies.
            if (!newRecordSet.Connection.SupportsDynamicRefresh && newRecordSet.SelectedTables != null && newRecordSet.SelectedTables.Count > 0)
            {
                return RecordSetComparison.NearMatch;
            }

            if (newRecordSet.SelectedTables == null)
            {
                newRecordSet.SelectedTables = new List<TableDescriptor>();
            }
            else
            {
                newRecordSet.SelectedTables.Clear();
            }

            if (newRecordSet.Connection.DbConnectionType == ConnectionType.SQLAccess)
            {
                // LoadedTables can still be empty here if listing succeeded but returned no
                // tables.
                if (newRecordSet.LoadedTables == null || newRecordSet.LoadedTables.Count == 0)
                {
                    return RecordSetComparison.NoConnection;
                }

                // Access takes the first loaded table whatever its name, mirroring how
                // MergeRecordSets pairs Access tables.
                newRecordSet.SelectedTables.Add(newRecordSet.LoadedTables[0]);
                return RecordSetComparison.NearMatch;
            }


            // Tables are matched by exact name; one old table missing from the new schema fails
            // the whole match.
            foreach (TableDescriptor selected in selectedTables)
            {
                TableDescriptor sourceTable = newRecordSet.LoadedTables.FirstOrDefault(
                        table => table.Name == selected.Name);

                if (sourceTable == null)
                {
                    return RecordSetComparison.SchemaMismatch;
                }

                newRecordSet.SelectedTables.Add(sourceTable);
            }

            return RecordSetComparison.NearMatch;
        }

        /// <summary>
        /// Loads columns when any new selected table lacks them, then requires each old selected
        /// table's column names to exist in its partner. Extra columns in the new tables are
        /// allowed.
        /// </summary>
        private RecordSetComparison MatchSelectedColumns(List<TableDescriptor> selectedTables, RecordSetDescriptor newRecordSet)
        {
            if (selectedTables == null || selectedTables.Count == 0 ||
                newRecordSet == null || newRecordSet.SelectedTables == null || newRecordSet.SelectedTables.Count == 0 ||
                newRecordSet.Connection == null || _engine == null)
            {
                _logger.Assert(InvalidInputsMessage);
                return RecordSetComparison.BadParameter;
            }

            if (newRecordSet.SelectedTables.Any(table => table.Columns == null || table.Columns.Count == 0))
            {
                Exception exception;
                // One ListColumns call covers every selected table; a failure counts as a schema
                // mismatch rather than a connection error.
                if (!_engine.ListColumns(newRecordSet.Connection, newRecordSet.SelectedTables, out exception))
                {
                    return RecordSetComparison.SchemaMismatch;
                }
                newRecordSet.SelectedColumnsLoaded = true;
            }

            if (newRecordSet.Connection.DbConnectionType == ConnectionType.SQLAccess)
            {
                // Access compares only the first table on each side, as in MatchSelectedTables.
                if (!this.ContainsColumns(selectedTables[0], newRecordSet.SelectedTables[0]))
                {
                    return RecordSetComparison.SchemaMismatch;
                }

                return RecordSetComparison.NearMatch;
            }

            foreach (TableDescriptor origTable in selectedTables)
            {
                TableDescriptor destTable = newRecordSet.SelectedTables.FirstOrDefault(
                        table => table.Name == origTable.Name);

                if (destTable == null)
                {
                    return RecordSetComparison.SchemaMismatch;
                }

                if (!this.ContainsColumns(origTable, destTable))
                {
                    return RecordSetComparison.SchemaMismatch;
                }
            }

            return RecordSetComparison.NearMatch;
        }

        /// <summary>
        /// Parser file, release version and IDoc type must be equal. Different IDoc file paths pass
        /// only when both files exist and their contents are byte-for-byte identical. A missing old
        /// file gives NoOriginalConnection and a missing new file gives NoConnection.
        /// </summary>
        private RecordSetComparison MatchSAPConnections(IDatabaseConnectionDescriptor iOldConnection, IDatabaseConnectionDescriptor iNewConnection)
        {
            SAPIDocFileConnectionDescriptor oldConnection = iOldConnection as SAPIDocFileConnectionDescriptor;
            SAPIDocFileConnectionDescriptor newConnection = iNewConnection as SAPIDocFileConnectionDescriptor;

            if (oldConnection == null || newConnection == null)
            {
                _logger.Assert(InvalidInputsMessage);
                return RecordSetComparison.BadParameter;
            }

            if (oldConnection.ParserFilePathName != newConnection.ParserFilePathName ||
                oldConnection.ReleaseVersion != newConnection.ReleaseVersion || 
                oldConnection.IDocType != newConnection.IDocType)
            {
                return RecordSetComparison.SchemaMismatch;
            }

            if (oldConnection.IDocFilePathName != newConnection.IDocFilePathName)
            {
                System.IO.FileInfo oldFileInfo = new System.IO.FileInfo(oldConnection.IDocFilePathName);
                System.IO.FileInfo newFileInfo = new System.IO.FileInfo(newConnection.IDocFilePathName);

                if (!oldFileInfo.Exists)
                {
                    return RecordSetComparison.NoOriginalConnection;
                }

                if (!newFileInfo.Exists)
                {
                    _logger.Assert("Invalid FilePath");
                    return RecordSetComparison.NoConnection;
                }

                // Comparing lengths first avoids reading both files when they can't be equal.
                if (oldFileInfo.Length != newFileInfo.Length)
                {
                    return RecordSetComparison.SchemaMismatch;
                }

                // Both files are read whole into memory for the byte comparison.
                byte[] oldFileBytes = System.IO.File.ReadAllBytes(oldConnection.IDocFilePathName);
                byte[] newFileBytes = System.IO.File.ReadAllBytes(newConnection.IDocFilePathName);
                if (oldFileBytes == null || newFileBytes == null)
                {
                    return RecordSetComparison.SchemaMismatch;
                }

                if (!oldFileBytes.SequenceEqual(newFileBytes))
                {
                    return RecordSetComparison.SchemaMismatch;
                }
            }

            return RecordSetComparison.NearMatch;
        }

        /// <summary>
        /// True when every column name in originalTable also appears in newTable, compared with ==.
        /// An empty original column list gives true, but a null list on either side gives false.
        /// Example: original {Id, Qty} against new {Id, Qty, Price} is true; against {Id} it is
        /// false.
        /// </summary>
        private bool ContainsColumns(TableDescriptor originalTable, TableDescriptor newTable)
        {
            if (originalTable == null || newTable == null)
            {
                _logger.Assert(InvalidInputsMessage);
                return false;
            }

            if (originalTable.Columns == null || newTable.Columns == null)
            {
                return false;
            }

            if (originalTable.Columns.Any(
                       column => !newTable.Columns.Any(
                               selectedColumn => selectedColumn.Name == column.Name)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With exactly one selected table, the column is looked up by name only, whatever its old
        /// parent. Otherwise the old parent's table name picks the new table first, and null means
        /// no table or column of that name.
        /// </summary>
        private ColumnDescriptor FindColumn(ColumnDescriptor oldColumn, RecordSetDescriptor newRecordSet)
        {
            if (oldColumn == null || newRecordSet == null || newRecordSet.SelectedTables == null)
            {
                _logger.Assert(InvalidInputsMessage);
                return null;
            }

            if (newRecordSet.SelectedTables.Count == 1)
            {
                return newRecordSet.SelectedTables[0].Columns.FirstOrDefault(column => column.Name == oldColumn.Name);
            }

            if (oldColumn.Parent == null)
            {
                _logger.Assert("error");
                return null;
            }

            TableDescriptor newRecordSetTable = newRecordSet.SelectedTables.FirstOrDefault(
                        table => table.Name == oldColumn.Parent.Name);

            if (newRecordSetTable == null)
            {
                return null;
            }

            return newRecordSetTable.Columns.FirstOrDefault(column => column.Name == oldColumn.Name);
        }

        /// <summary>
        /// Copies the table alias when the old table has one, then copies every column's alias by
        /// name, including columns whose alias is empty, so new aliases are overwritten. Stops at
        /// the first old column with no partner, leaving the columns before it already updated.
        /// </summary>
        private void TransferAliases(TableDescriptor originalTable, TableDescriptor newTable)
        {
            if (originalTable == null || originalTable.Columns == null ||
                newTable == null || newTable.Columns == null)
            {
                _logger.Assert(InvalidInputsMessage);
                return;
            }

            if (!originalTable.HasAnyAlias)
            {
                // no need to transfer aliases
                return;
            }

            if (originalTable.HasAlias)
            {
                newTable.Alias = originalTable.Alias;
            }

            foreach (ColumnDescriptor originalColumn in originalTable.Columns)
            {
                ColumnDescriptor newColumn = newTable.Columns.FirstOrDefault(
                        column => column.Name == originalColumn.Name);

                if (newColumn == null)
                {
                    _logger.Assert("match not found");
                    return;
                }

                newColumn.Alias = originalColumn.Alias;
            }
        }

        /// <summary>
        /// Copies the filter text. For Access it also replaces every occurrence of the old first
        /// table's quoted name with the new one's: if the old quoted name is Q1 and the new one is
        /// Q2, each Q1 in the filter becomes Q2. The replace is plain text, so it also reaches
        /// string literals in the filter.
        /// </summary>
        private void TransferFilter(RecordSetDescriptor oldRecordSet, RecordSetDescriptor newRecordSet)
        {
            if (oldRecordSet == null || oldRecordSet.Connection == null || oldRecordSet.SelectedTables == null ||
                newRecordSet == null || newRecordSet.SelectedTables == null)
            {
                _logger.Assert(InvalidInputsMessage);
                return;
            }

            // A blank old filter leaves any filter on the new set untouched.
            if (String.IsNullOrWhiteSpace(oldRecordSet.Filter))
            {
                return;
            }

            newRecordSet.Filter = oldRecordSet.Filter;
            if (oldRecordSet.Connection.DbConnectionType != ConnectionType.SQLAccess)
            {
                return;
            }

            newRecordSet.Filter = newRecordSet.Filter.Replace(oldRecordSet.SelectedTables[0].QuotedName, newRecordSet.SelectedTables[0].QuotedName);
        }

        /// <summary>
        /// Tables without columns are skipped. Each column whose name equals a used field's
        /// CompoundName(field, false) gets that field's type, and unmatched columns keep their
        /// current type.
        /// </summary>
        private void PopulateSAPIDocColumns(TableDescriptor table, SAPIDocFileConnectionDescriptor connection)
        {
            if (table == null || table.Columns == null || table.Columns.Count == 0)
            {
                return;
            }

            if (connection == null)
            {
                _logger.Assert(InvalidInputsMessage);
                return;
            }

            foreach (ColumnDescriptor column in table.Columns)
            {
                Seagull.Data.SAPIDocFileClient.Field match = connection.UsedFields.Fields.FirstOrDefault(
                            field => Seagull.Data.SAPIDocFileClient.Field.CompoundName(field, false) == column.Name);

                if (match != null)
                {
                    column.DotNetType = match.FieldType;
                }
            }
        }
        #endregion private methods 


        #region private fields
        /// <summary>
        /// Static, so all instances write to the same log.
        /// </summary>
        private static Log _logger = new Log();
        #endregion private fields
    }
}
