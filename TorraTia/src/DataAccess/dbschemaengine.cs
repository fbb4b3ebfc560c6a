using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using TorraTia.Interfaces;
using TorraTia.Model;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Data.Core;
using Seagull.Data.Core.Extensions;
using Seagull.Data.XmlSerialization;
using TorraTia.Utility;
using Seagull.Data;
using Databases = Seagull.Data.Databases;

namespace TorraTia.DataAccess
{
     public class DbSchemaEngine : ISchemaEngine
     {
          /// <summary>
          /// A single static logger is shared by all engine instances.
          /// </summary>
          private static Log _logger = new Log();

          /// <summary>
          /// class constructor
          /// </summary>
          public DbSchemaEngine()
          {
               // Both helpers receive this engine so they can call back into it for schema work.
               _dataTransformer = new DbDataTransformer(this);
               _recordSetMerger = new RecordSetMergeManager(this);
          }

          /// <summary>
          /// gets a value that indicates whether or not the given connection can
          /// successfully open using its connection type, connection string, and
          /// credentials
          /// </summary>
          /// <param name="connectionDescriptor">Database connection descriptor containing all relevant properties</param>
          /// <param name="error">out: test exception, if any</param>
          /// <param name="raiseAssert">true to raise an assert exception for any error, or false to just log the error</param>
          /// <returns>bool</returns>
          public bool TestConnection(IDatabaseConnectionDescriptor connectionDescriptor, out Exception error, bool raiseAssert = true)
          {
               error = null;

               if (connectionDescriptor == null)
               {
                    _logger.Assert("connectionDescriptor is null");
                    return false;
               }

               try
               {
                    using (DbConnection connection = connectionDescriptor.CreateConnection())
                    {
                         connection.Open();

                         // Open can return without throwing yet leave the connection closed, so
                         // the state is checked explicitly.
                         return connection.IsOpen();
                    }
               }
               catch (Exception e)
               {
                    // raiseAssert only controls logging; the exception is returned through error
                    // either way.
                    if (raiseAssert)
                    {
                         _logger.Warning("exception: " + e.FlattenMessage());
                    }
                    error = e;
                    return false;
               }
          }

          /// <summary>
          /// gets a list of the databases available on the given database
          /// </summary>
          /// <param name="connectionDescriptor">Database connection descriptor containing all relevant properties</param>
          /// <param name="databases">out: list of databases</param>
          /// <param name="error">out: exception, if any</param>
          /// <param name="testSelectRights">check each database for SELECT rights (may be very slow)</param>
          /// <returns>bool</returns>
          public bool ListDatabases(IDatabaseConnectionDescriptor connectionDescriptor, out List<string> databases, out Exception error, bool testSelectRights)
          {
               databases = null;
               error = null;

               if (connectionDescriptor == null)
               {
                    _logger.Assert("connectionDescriptor is null");
                    return false;
               }

               bool result = false;

               try
               {
                    using (DbConnection connection = connectionDescriptor.CreateConnection())
                    {
                         connection.Open();
                         databases = new List<string>();
                         // Databases are sorted only on success; on failure the list may be partly
                         // filled but stays in read order.
                         result = connectionDescriptor.SchemaProvider.ReadDatabases(connection, databases, out error, testSelectRights);

                         if (result)
                         {
                              // The sort gives the user a stable alphabetical list regardless of
                              // the provider's order.
                              databases.Sort();
                         }
                    }
               }
               catch (Exception e)
               {
                    error = e;
                    _logger.Error("exception: " + e.FlattenMessage());
                    return false;
               }
               
               return result;
          }

          /// <summary>
          /// retrieve a list of the tables within the given database
          /// </summary>
          /// <param name="connectionDescriptor">Database connection descriptor containing all relevant properties</param>
          /// <param name="tables">out: list of tables in the database</param>
          /// <param name="error">out: test exception, if any</param>
          /// <returns>bool</returns>
          public bool ListTables(IDatabaseConnectionDescriptor connectionDescriptor, out List<TableDescriptor> tables, out Exception error)
          {
               tables = null;
               error = null;

               if (connectionDescriptor == null)
               {
                    _logger.Assert("connection is null");
                    return false;
               }

               bool result = false;

               try
               {
                    using (DbConnection connection = connectionDescriptor.CreateConnection())
                    {
                         connection.Open();
                         tables = new List<TableDescriptor>();
                         result = connectionDescriptor.SchemaProvider.ReadTables(connection, tables, out error, false);

                         if (result)
                         {
                              // Sorting uses TableDescriptor's own comparison.
                              tables.Sort();
                         }
                    }
               }
               catch (Exception e)
               {
                    error = e;
                    return false;
               }

               return result;
          }

          /// <summary>
          /// Assigns the table type of any already selected tables that match loaded system tables
          /// Useful for setting system tables that were loaded from an RS2 file before the source
          /// database connection was successfully made
          /// </summary>
          /// <param name="loadedTables">A collection of table descriptors loaded from the database</param>
          /// <param name="selectedTables">A collection of table descriptors already selected as part of an active record set</param>
          /// <returns>bool</returns>
          public bool CopyMissingTableAttributes(List<TableDescriptor> loadedTables, List<TableDescriptor> selectedTables)
          {
               if (loadedTables == null || selectedTables == null)
               {
                    _logger.Assert("null parameter");
                    return false;
               }

               int result = 0;
               TableDescriptor found;

               foreach (TableDescriptor selected in selectedTables)
               {
                    // Tables match by exact, case-sensitive name, and the first loaded match wins.
                    found = loadedTables.FirstOrDefault(table => table.Name == selected.Name);

                    if (found != null)
                    {
                         selected.TableType = found.TableType;

                         // A parent that is already set is kept; only a missing one is filled from
                         // the loaded table.
                         if (selected.Parent == null)
                         {
                              selected.Parent = found.Parent;
                         }

                         ++result;
                    }
               };

               // True when at least one selected table was matched, not necessarily all of them.
               return (result > 0);
          }

          /// <summary>
          /// retrieve a list of the columns within the given table
          /// </summary>
          /// <param name="connectionDescriptor">Database connection descriptor containing all relevant properties</param>
          /// <param name="tables">list of tables to update with column list</param>
          /// <param name="error">out: test exception, if any</param>
          /// <returns>bool</returns>
          public bool ListColumns(IDatabaseConnectionDescriptor connectionDescriptor, List<TableDescriptor> tables, out Exception error)
          {
               error = null;

               if (connectionDescriptor == null || tables == null)
               {
                    _logger.Assert("null parameter");
                    return false;
               }

               Dictionary<TableDescriptor, List<ColumnDescriptor>> tableColumns = new Dictionary<TableDescriptor, List<ColumnDescriptor>>();
               // Dictionary.Add throws on a repeated key, so the list must not contain the same
               // descriptor twice. This runs outside any try block, so the exception reaches the
               // caller.
               tables.ForEach(table => tableColumns.Add(table, null));
               if (!LoadColumns(connectionDescriptor, tableColumns, out error))
               {
                    return false;
               }

               foreach (KeyValuePair<TableDescriptor, List<ColumnDescriptor>> pair in tableColumns)
               {
                    // A table whose read failed quietly gets a null Columns list here, replacing
                    // whatever it had before.
                    pair.Key.Columns = pair.Value;
               }

               return true;
          }

          /// <summary>
          /// updates the columns within a given set of tables, creating any columns that
          /// were not included the first time the table was loaded
          /// </summary>
          /// <param name="connectionDescriptor">Database connection descriptor containing all relevant properties</param>
          /// <param name="tables">list of tables to update with column list</param>
          /// <param name="error">out: test exception, if any</param>
          /// <returns>bool</returns>
          public bool UpdateColumns(IDatabaseConnectionDescriptor connectionDescriptor, List<TableDescriptor> tables, out Exception error)
          {
               error = null;

               if (connectionDescriptor == null || tables == null)
               {
                    _logger.Assert("null parameter");
                    return false;
               }

               Dictionary<TableDescriptor, List<ColumnDescriptor>> tableColumns = new Dictionary<TableDescriptor, List<ColumnDescriptor>>();
               tables.ForEach(table => tableColumns.Add(table, null));
               if (!LoadColumns(connectionDescriptor, tableColumns, out error))
               {
                    return false;
               }

               foreach (KeyValuePair<TableDescriptor, List<ColumnDescriptor>> columnSet in tableColumns)
               {
                    // A null value means no columns could be read for that table, so its existing
                    // columns are left alone.
                    if (columnSet.Value != null)
                    {
                         if (columnSet.Key.Columns == null || columnSet.Key.Columns.Count == 0)
                         {
                              columnSet.Key.Columns = columnSet.Value;
                              continue;
                         }

                         List<ColumnDescriptor> found = new List<ColumnDescriptor>();
                         List<ColumnDescriptor> column_set = new List<ColumnDescriptor>();
                         ColumnDescriptor existing;

                         foreach (ColumnDescriptor column in columnSet.Value)
                         {
                              // Matching ignores case, so a column whose name differs only by case
                              // keeps its existing descriptor, merged with the fresh one.
                              existing = columnSet.Key.FindColumn(column.Name, ignoreCase: true);

                              if (existing != null)
                              {
                                   existing.MergeFrom(column);
                                   found.Add(existing);
                              }
                              else
                              {
                                   column_set.Add(column);
                              }
                         }

                         // No existing column matched by name at all, so the whole list is
                         // replaced instead of merged.
                         if (found.Count == 0)
                         {
                              columnSet.Key.Columns = columnSet.Value;
                              continue;
                         }

                         // Columns that were not matched in the fresh read are removed. found
                         // holds the existing descriptors themselves, so Contains compares by
                         // reference.
                         if (found.Count < columnSet.Key.Columns.Count) // delete columns that are no longer used, if any
                         {
                              try
                              {
                                   List<ColumnDescriptor> not_found = columnSet.Key.Columns.Where(column => !found.Contains(column)).ToList();
                                   if (not_found != null)
                                   {
                                        not_found.ForEach(column => columnSet.Key.Columns.Remove(column));
                                   }
                              }
                              catch
                              {
                              }
                         }

                         // add any new columns
                         column_set.ForEach(column => columnSet.Key.Columns.Add(column));
                    }
               }

               return true;
          }

          /// <summary>
          /// retrieve the foreign keys of the given tables
          /// </summary>
          /// <param name="connectionDescriptor">Database connection descriptor containing all relevant properties</param>
          /// <param name="tables">list of tables to load foreign keys for</param>
          /// <param name="error">out: test exception, if any</param>
          /// <returns>bool</returns>
          public bool ListForeignKeys(IDatabaseConnectionDescriptor connectionDescriptor, List<TableDescriptor> tables, out Exception error)
          {
               error = null;

               if (connectionDescriptor == null)
               {
                    _logger.Assert("connectionDescriptor is null");
                    return false;
               }

               bool result = true;

               try
               {
                    using (DbConnection connection = connectionDescriptor.CreateConnection())
                    {
                         connection.Open();

                         List<IForeignKeyDescriptor> foreignKeys = new List<IForeignKeyDescriptor>();
                         foreach (TableDescriptor table in tables)
                         {
                              foreignKeys.Clear();
                              if (connectionDescriptor.SchemaProvider.ReadForeignKeys(connection, table.Name, foreignKeys, out error))
                              {
                                   // ConvertAll gives the table a new list instance. foreignKeys
                                   // itself is reused across all tables in the loop and is
                                   // cleared before each table is read.
                                   table.ForeignKeys = foreignKeys.ConvertAll<IForeignKeyDescriptor>(item => item);
                              }
                              else if (error != null)
                              {
                                   result = false;
                              }
                         }
                    }
               }
               catch (Exception e)
               {
                    error = e;
                    _logger.Assert("exception: " + e.FlattenMessage());
                    return false;
               }

               return result;
          }

          /// <summary>
          /// loads the data types available for a given database connection
          /// </summary>
          /// <param name="connectionDescriptor">Database connection descriptor containing all relevant properties</param>
          /// <param name="exception">out: load data types exception, if any</param>
          /// <returns>data table containing the schema types available</returns>
          public DataTable LoadDatabaseDataTypes(IDatabaseConnectionDescriptor connectionDescriptor, out Exception exception)
          {
               exception = null;
               if (connectionDescriptor == null)
               {
                    _logger.Assert("connectionDescriptor is null");
                    return null;
               }

               DataTable result = null;

               try
               {
                    using (DbConnection connection = connectionDescriptor.CreateConnection())
                    {
                         // The connection is created but not opened here; opening it, if needed,
                         // is left to the data types provider.
                         result = ProviderDataTypesSingleton.Instance.GetDataTypesSchema(connectionDescriptor.DbConnectionType, connection, out exception);
                    }
               }
               catch (Exception e)
               {
                    exception = e;
                    _logger.Assert("exception: " + e.FlattenMessage());
                    return null;
               }

               return result;
          }

          /// <summary>
          /// loads a "preview" dataset for the given table, where the number of rows read is limited
          /// by numberOfRows
          /// </summary>
          /// <param name="connectionDescriptor">Database connection descriptor containing all relevant properties</param>
          /// <param name="table">the table to preview</param>
          /// <param name="numberOfRows">the maximum number of rows to return</param>
          /// <param name="error">out: exception, if any</param>
          /// <returns>data table containing the data</returns>
          public DataTable GetPreviewData(IDatabaseConnectionDescriptor connectionDescriptor, TableDescriptor table, int numberOfRows, out Exception error)
          {
               error = null;
               if (connectionDescriptor == null || connectionDescriptor.SchemaProvider == null)
               {
                    _logger.Assert("connectionDescriptor or schema provider is null");
                    return null;
               }

               try
               {
                    using (DbConnection connection = connectionDescriptor.CreateConnection())
                    {
                         connection.Open();
                         string schemaName = null;
                         string selectStatement = null;

                         // With no table, the preview selects from the quoted database name with
                         // no postamble, and the unquoted database name is used as the schema
                         // name.
                         if (table == null)
                         {
                              schemaName = connectionDescriptor.DatabaseName;
                              selectStatement = connectionDescriptor.SchemaProvider.GetSelectPreamble(numberOfRows) + connectionDescriptor.QuotedDatabaseName;
                         }
                         else
                         {
                              schemaName = table.QuotedEscapedFullName;
                              // The row limit may sit in the preamble, the postamble or both,
                              // depending on the provider, so both receive numberOfRows.
                              selectStatement = connectionDescriptor.SchemaProvider.GetSelectPreamble(numberOfRows) + schemaName + connectionDescriptor.SchemaProvider.GetSelectPostamble(numberOfRows);
                         }

                         return connectionDescriptor.SchemaProvider.ReadData(connection, schemaName, selectStatement, out error);
                    }
               }
               catch (Exception e)
               {
                    error = e;
                    _logger.Assert("exception: " + e.FlattenMessage());
                    return null;
               }
          }

          /// <summary>
          /// reads all data using the given query
          /// </summary>
          /// <param name="connectionDescriptor">Database connection descriptor containing all relevant properties</param>
          /// <param name="selectStatement">raw select statement</param>
          /// <param name="error">out: query exception, if any</param>
          /// <returns></returns>
          public DataTable GetData(IDatabaseConnectionDescriptor connectionDescriptor, string selectStatement, out Exception error)
          {
               error = null;
               if (connectionDescriptor == null)
               {
                    _logger.Assert("connectionDescriptor is null");
                    return null;
               }

               try
               {
                    using (DbConnection connection = connectionDescriptor.CreateConnection())
                    {
                         connection.Open();
                         // No schema name is passed, because raw SQL is not tied to a single
                         // table.
                         return connectionDescriptor.SchemaProvider.ReadData(connection, String.Empty, selectStatement, out error);
                    }
               }
               catch (Exception e)
               {
                    error = e;
                    _logger.Assert("exception: " + e.FlattenMessage());
                    return null;
               }
          }

          /// <summary>
          /// loads data using all known information about the relevant record set. automatically generates
          /// and sets up a SELECT query and an appropriate set of column names
          /// </summary>
          /// <param name="recordSetDescriptor">settings describing the record set within a database</param>
          /// <param name="aliasNames">true to use alias names instead of the original database column names</param>
          /// <param name="trimFixedWidthColumns">true to right trim any data of fixed width column type</param>
          /// <param name="recordCountLimit">the maximum number of records to return</param>
          /// <param name="error">out: query exception, if any</param>
          /// <returns>data table containing the data</returns>
          public DataTable GetDataExtended(RecordSetDescriptor recordSetDescriptor, bool aliasNames, bool trimFixedWidthColumns, int recordCountLimit, out Exception error)
          {
               error = null;
               if (recordSetDescriptor == null)
               {
                    _logger.Assert("recordSetDescriptor is null");
                    return null;
               }

               string selectStatement = null;

               if (recordSetDescriptor.UseCustomSql)
               {
                    selectStatement = recordSetDescriptor.CustomSql;
                    // Filter variables are replaced only when the descriptor asks for it and the
                    // text looks like it may hold a prompt. Replacement works on a local copy, so
                    // CustomSql itself is unchanged.
                    if (recordSetDescriptor.ReplaceFilterVariables && QueryPromptUtility.MightHavePrompt(selectStatement))
                    {
                         recordSetDescriptor.FilterReplacements.DoReplacements(ref selectStatement);
                    }                    
                    // The custom SQL path returns raw provider output: no column renaming,
                    // trimming or alias names are applied.
                    return GetData(recordSetDescriptor.Connection, selectStatement, out error);
               }

               List<ColumnDescriptor> selectedColumns = new List<ColumnDescriptor>();
               selectStatement = GenerateSelect(recordSetDescriptor, recordCountLimit, selectedColumns);

               if (String.IsNullOrWhiteSpace(selectStatement))
               {
                    _logger.Error("generated SELECT is null");
                    return null;
               }

               try
               {
                    DataTable result = GetData(recordSetDescriptor.Connection, selectStatement, out error);
                    if (result == null || result.Columns == null)
                    {
                         if (error == null)
                         {
                              _logger.Error("DbSchemaEngine.GetDataExtended: SELECT {0} returned no results", selectStatement);
                         }
                         else
                         {
                              _logger.Error("DbSchemaEngine.GetDataExtended: SELECT {0} returned no results. Error: {1}", selectStatement, error.Message);
                         }
                         // An empty or column-less result is passed back as is; a null result
                         // still comes back without an exception being set here.
                         return result;
                    }

                    // Column names are rewritten only for multi-table selects, where the generated
                    // query yields names that must be mapped back to selectedColumns.
                    if (recordSetDescriptor.SelectedTables.Count > 1)
                    {
                         recordSetDescriptor.SetColumnNames(result, selectedColumns);
                    }

                    // Trimming runs before alias names are applied, because it matches result
                    // columns by their database or parent-qualified names.
                    if (trimFixedWidthColumns)
                    {
                         TrimFixedWidthColumns(recordSetDescriptor, result);
                    }

                    if (aliasNames)
                    {
                         recordSetDescriptor.SetAliasNames(result, false);
                    }

                    return result;
               }
               catch (Exception e)
               {
                    error = e;
                    _logger.Assert("exception: " + e.FlattenMessage());
                    return null;
               }
          }

          /// <summary>
          /// gets data from multiple databases using a CustomRS2 parser
          /// </summary>
          /// <param name="recordSetContainer">The container describing the set of databases to query and merge the data from</param>
          /// <param name="aliasNames">true to use alias column names, false to use this original column names</param>
          /// <param name="exception">out: exception, if any</param>
          /// <returns>data table</returns>
          public DataTable GetMultiDatabaseData(RecordSetContainer recordSetContainer, bool aliasNames, out Exception exception)
          {
               exception = null;
               if (recordSetContainer == null)
               {
                    _logger.Assert("recordSetContainer is null");
                    return null;
               }

               RecordSet recordSet = null;
               // Cleared only for the case where the read succeeded but returned zero rows; that
               // case is still reported through exception but is not asserted.
               bool assert = true;

               try
               {
                    // convert to XML
                    string xmlSetup = GenerateDatabaseSetupDataXml(recordSetContainer, out exception);
                    if (String.IsNullOrWhiteSpace(xmlSetup))
                    {
                         throw new Exception(Properties.Resources.NoSetupXMLErrorMessage);
                    }

                    // pass XML to RS2 and get reader
                    RecordSetOptions options = new RecordSetOptions()
                    {
                         FilterVariables = new FilterVariables(),
                         ReadMethod = RecordSet.DatabaseReadMethod.ForwardReadOnly,
                         FetchAllFields = true,
                         DatabaseConnectionsPath = recordSetContainer.DatabaseConnectionsPath // project specific
                    };

                    recordSet = new RecordSet(xmlSetup, options);

                    // Okay, we can use the schema to create a custom DataTable - and get the data using RecordSet directly
                    List<FieldName> fieldNames;
                    DataTable result = recordSet.GetSchema(out fieldNames);
                    // A missing or empty schema is treated as an error, because rows cannot be
                    // built without columns.
                    if (result == null || result.Columns == null || result.Columns.Count == 0)
                    {
                         throw new Exception(Properties.Resources.MultiDatabaseSchemaError);
                    }

                    // ReadNextRow builds rows against result's schema; a null row ends the read.
                    DataRow dataRow = recordSet.ReadNextRow(result, fieldNames);
                    while (dataRow != null)
                    {
                         result.Rows.Add(dataRow);
                         dataRow = recordSet.ReadNextRow(result, fieldNames);
                    }

                    if (result.Rows.Count == 0)
                    {
                         assert = false;
                         throw new Exception(Properties.Resources.MultiDatabaseReadError);
                    }

                    if (!aliasNames)
                    {
                         return result;
                    }

                    // otherwise, we're using the XML setup
                    recordSetContainer.SetAliasNames(result);
                    return result;
               }
               catch (Exception e)
               {
                    exception = e;
                    if (assert)
                    {
                         _logger.Assert("exception: " + e.FlattenMessage());
                    }
                    return null;
               }
               finally
               {
                    // The record set is closed on every path, including the early return without
                    // alias names and the caught failures.
                    if (recordSet != null)
                    {
                         recordSet.Close();
                    }
               }
          }

          /// <summary>
          /// generates a SELECT statement given all the defining characteristics of the active record set
          /// </summary>
          /// <param name="recordSetDescriptor">defined descriptor</param>
          /// <param name="recordCountLimit">the maximum number of records to return</param>
          /// <param name="selectedColumns">out: list of columns referenced in the query</param>
          /// <returns></returns>
          public string GenerateSelect(RecordSetDescriptor recordSetDescriptor, int recordCountLimit, List<ColumnDescriptor> selectedColumns = null)
          {
               if (recordSetDescriptor == null)
               {
                    _logger.Assert("recordSetDescriptor is null");
                    return null;
               }

               // Custom SQL is returned verbatim; no filter replacement or record limit is applied
               // on this path.
               if (recordSetDescriptor.UseCustomSql)
               {
                    return recordSetDescriptor.CustomSql;
               }

               DatabaseConnectionData connectionData = new DatabaseConnectionData();
               connectionData.Name = recordSetDescriptor.Connection.Name;
               connectionData.Type = recordSetDescriptor.Connection.DbConnectionType;
               connectionData.ConnectionString = recordSetDescriptor.Connection.ConnectionString;

               SelectCommandData selectCommandData = new SelectCommandData();
               DbDataTransformer.RecordSetDescriptorToDatabaseSpecificSelectCommandAttributes(recordSetDescriptor, selectCommandData);
               Databases.DatabaseInterface databaseInterface = DatabaseInterfaceFactory.CreateDatabaseInterface(connectionData, selectCommandData);

               Exception exception;
               return DbDataTransformer.BuildSelect(databaseInterface, recordSetDescriptor, recordCountLimit, out exception, selectedColumns);
          }

          /// <summary>
          /// automatically sets up "standard" joins given two sets of tables. starts by looking for foreign key relationships,
          /// then by common column name relationships
          /// </summary>
          /// <param name="leftTables">left-side tables</param>
          /// <param name="rightTables">right-side tables</param>
          /// <param name="joins">out: list of joins generated</param>
          /// <returns></returns>
          public bool AutoGenerateJoins(List<TableDescriptor> leftTables, List<TableDescriptor> rightTables, out List<JoinDescriptor> joins)
          {
               joins = null;
               List<string> usedTables = new List<string>();
               // Passes go from strictest to loosest: declared foreign keys, then same-named key
               // columns, then same-named integral columns, then any same-named columns. The first
               // pass that reaches the success count stops the search.
               if (AutoJoinByForeignKeyCount(leftTables, rightTables, usedTables, out joins))
               {
                    return true;
               }

               if (AutoJoinByColumnName(leftTables, rightTables, usedTables, ColumnSearch.KeyField, ref joins))
               {
                    return true;
               }

               if (AutoJoinByColumnName(leftTables, rightTables, usedTables, ColumnSearch.NumericField, ref joins))
               {
                    return true;
               }

               if (AutoJoinByColumnName(leftTables, rightTables, usedTables, ColumnSearch.NamedField, ref joins))
               {
                    return true;
               }

               // Even if no pass reached its success count, any partial join set counts as
               // success, so callers may get joins that do not cover every table.
               return usedTables.Count > 0;
          }

          /// <summary>
          /// generates joins based on the foreign keys on the involved tables
          /// </summary>
          /// <param name="leftTables">left side table(s)</param>
          /// <param name="rightTables">right side table(s)</param>
          /// <param name="usedTables">out: list of tables that were used in a join</param>
          /// <param name="joins">out: list of joins that were generated</param>
          /// <returns>bool</returns>
          private bool AutoJoinByForeignKeyCount(List<TableDescriptor> leftTables, List<TableDescriptor> rightTables, List<string> usedTables, out List<JoinDescriptor> joins)
          {
               // The foreign key pass resets usedTables; the later name-based passes add to what
               // it left.
               usedTables.Clear();
               joins = null;

               try
               {
                    // consider each combination of the table the join references
                    var query =
                         (from left in leftTables from right in rightTables
                         where (right.ForeignKeys != null && right.ForeignKeys.Any(key => key.ForeignTable == left.Name))
                         group left by left.Name into leftPrimaries
                         orderby leftPrimaries.Count() descending    // records with the most number of joins come first
                         select new { LeftTables = leftPrimaries.ToList(), Count = leftPrimaries.Count() });

                    // result is an anonymous type of a grouping of all the same left side tables with a list of matching right side tables and count
                    // final evaluation
                    if(query == null || !query.Any())
                    {
                         return false;
                    }

                    joins = new List<JoinDescriptor>();

                    foreach (var record in query)
                    {
                         if (record.LeftTables != null && record.LeftTables.Count != 0)
                         {
                              var left = record.LeftTables.First();

                              var rightResult = rightTables.Where(right => right.ForeignKeys != null && right.ForeignKeys.Any(key => key.ForeignTable == left.Name)).Select(
                                   right => new 
                                   { 
                                        RightTable = right, 
                                        MatchingNamedKey = right.ForeignKeys.FirstOrDefault(key => key.ForeignTable == left.Name && key.ForeignColumn == key.Column), 
                                        MatchingForeignKeys = right.ForeignKeys.Where(key => key.ForeignTable == left.Name) 
                                   });

                              if (rightResult != null && rightResult.Any())
                              {
                                   if (!usedTables.Contains(left.Name))
                                   {
                                        usedTables.Add(left.Name);
                                   }

                                   foreach (var r in rightResult)
                                   {
                                        IForeignKeyDescriptor foreignKey = null;
                                        // A key whose column name is the same on both sides is
                                        // preferred; otherwise the first foreign key pointing at
                                        // the left table is used.
                                        if (r.MatchingNamedKey != null)
                                        {
                                             foreignKey = r.MatchingNamedKey;
                                        }
                                        else
                                        {
                                             foreignKey = r.MatchingForeignKeys.First();
                                        }

                                        // First throws when the key column is not in the table's
                                        // loaded Columns; the catch below then turns that into a
                                        // false result for the whole pass.
                                        JoinDescriptor join = new JoinDescriptor()
                                        {
                                             LeftColumn = left.Columns.First(col => col.Name == foreignKey.ForeignColumn),
                                             RightColumn = r.RightTable.Columns.First(col => col.Name == foreignKey.Column),
                                             JoinType = JoinMethod.InnerJoin,
                                             Operator = DbOperator.Equals
                                        }; 

                                        joins.Add(join);

                                        if (!usedTables.Contains(r.RightTable.Name))
                                        {
                                             usedTables.Add(r.RightTable.Name);
                                        }
                                   }
                              }
                         }
                    }
               }
               catch (Exception e)
               {
                    _logger.Warning("LINQ exception: " + e.FlattenMessage());
                    return false;
               }

               // Succeeds only when the count of names in usedTables equals the number of left
               // tables. usedTables also collects right-side names, so this is a count comparison,
               // not a check that each left table was joined.
               return leftTables.Count == usedTables.Count;
          }

          /// <summary>
          /// The numeric values follow the order of the passes in AutoGenerateJoins.
          /// </summary>
          private enum ColumnSearch
          {
               KeyField = 0,
               NumericField,
               NamedField
          }

          private bool AutoJoinByColumnName(List<TableDescriptor> leftTables, List<TableDescriptor> rightTables, List<string> usedTables, ColumnSearch searchType, ref List<JoinDescriptor> joins)
          {
               // A table is never joined to itself. A NumericField match needs both columns to be
               // integral, while a KeyField match only needs the left column to be a key. The
               // query is deferred: it is evaluated again by Any() and by the foreach, and only
               // the Any() call is inside the try.
               var query = (from leftTable in leftTables from leftColumn in leftTable.Columns from rightTable in rightTables
                             where (leftTable.Name != rightTable.Name
                                   && ((searchType == ColumnSearch.NamedField && rightTable.Columns.Any(column => column.Name == leftColumn.Name))
                                   || (searchType == ColumnSearch.KeyField && leftColumn.IsKey && rightTable.Columns.Any(column => column.Name == leftColumn.Name))
                                   || (searchType == ColumnSearch.NumericField && leftColumn.IsIntegral() && rightTable.Columns.Any(column => column.Name == leftColumn.Name && column.IsIntegral())))
                             )
                             select new // anonymous type returned
                                   { LeftTable = leftTable, LeftColumn = leftColumn, RightTable = rightTable, RightColumn = rightTable.Columns.First(column => column.Name == leftColumn.Name) }
                        );

               try
               {
                    // evaluation check
                    if (query == null || !query.Any())
                    {
                         return false;
                    }
               }
               catch (Exception e)
               {
                    _logger.Warning("LINQ exception: " + e.FlattenMessage());
                    return false;
               }

               // Joins from earlier passes are kept and extended, not replaced, because joins is
               // passed by ref along the chain.
               if (joins == null)
               {
                    joins = new List<JoinDescriptor>();
               }

               // now generate joins using the evaluated objects
               foreach (var record in query)
               {
                    // Each left table gets at most one join per pass; later matches for a table
                    // already in usedTables are skipped. This includes tables marked by an earlier
                    // pass.
                    if (!usedTables.Contains(record.LeftTable.Name))
                    {
                         JoinDescriptor join = new JoinDescriptor()
                         {
                              LeftColumn = record.LeftColumn,
                              RightColumn = record.RightColumn,
                              JoinType = JoinMethod.InnerJoin,
                              Operator = DbOperator.Equals
                         };                        

                         joins.Add(join);

                         if (!usedTables.Contains(join.LeftTable.Name))
                         {
                              usedTables.Add(join.LeftTable.Name);
                         }

                         if (!usedTables.Contains(join.RightTable.Name))
                         {
                              usedTables.Add(join.RightTable.Name);
                         }
                    }
               }

               // Same count comparison as the foreign key pass: usedTables includes right-side
               // names too, so equal counts do not by themselves mean every left table was joined.
               return usedTables.Count == leftTables.Count;
          }

          /// <summary>
          /// generates the RS2 database setup XML for a single record set
          /// </summary>
          /// <param name="recordSet">the record set descriptor to convert</param>
          /// <param name="exception">out: exception, if any</param>
          /// <returns>string</returns>
          public string GenerateDatabaseSetupDataXml(RecordSetDescriptor recordSet, out Exception exception)
          {
               exception = null;

               return _dataTransformer.RecordSetDescriptorToSetupDataXml(recordSet, out exception);
          }

          /// <summary>
          /// generates the RS2 XML used to setup a multi-database DataReader-based query
          /// </summary>
          /// <param name="containerRoot">a collection of record set descriptors details a query across different connections</param>
          /// <param name="exception">out: exception, if any</param>
          /// <returns>string</returns>
          public string GenerateDatabaseSetupDataXml(RecordSetContainer containerRoot, out Exception exception)
          {
               exception = null;

               return _dataTransformer.RecordSetContainerToSetupDataXml(containerRoot, out exception);
          }

          public bool ParseSetupDataXml(string setupDataXml, IDatabaseRecordSetFactory factory, List<IDatabaseConnectionDescriptor> connections,
               RecordSetContainer containerRoot)
          {
               return _dataTransformer.XmlToDescriptorLists(setupDataXml, factory, connections, containerRoot);
          }

          /// <summary>
          /// transforms a custom SELECT statement into a proper RecordSetDescriptor object
          /// </summary>
          /// <param name="recordSetDescriptor">the Record Set to parse and receive the results of the incoming custom SQL</param>
          /// <returns>bool</returns>
          public bool TransformCustomSelect(RecordSetDescriptor recordSetDescriptor)
          {
               if (recordSetDescriptor == null)
               {
                    _logger.Assert("recordSetDescriptor is null");
                    return false;
               }

               if (String.IsNullOrWhiteSpace(recordSetDescriptor.CustomSql))
               {
                    // With no SQL to parse, the descriptor is put into custom SQL mode and the
                    // call reports failure.
                    recordSetDescriptor.UseCustomSql = true;
                    return false;
               }

               DatabaseConnectionData connectionData = new DatabaseConnectionData();
               connectionData.Name = recordSetDescriptor.Connection.Name;
               connectionData.Type = recordSetDescriptor.Connection.DbConnectionType;
               connectionData.ConnectionString = recordSetDescriptor.Connection.ConnectionString;

               // Custom mode is switched off and the current parseable settings are saved before
               // parsing. A parse or join validation failure can then restore them.
               recordSetDescriptor.UseCustomSql = false;
               recordSetDescriptor.BackupParseables();

               SelectCommandData selectCommandData = new SelectCommandData();
               DbDataTransformer.RecordSetDescriptorToDatabaseSpecificSelectCommandAttributes(recordSetDescriptor, selectCommandData);
               Databases.DatabaseInterface databaseInterface = DatabaseInterfaceFactory.CreateDatabaseInterface(connectionData, selectCommandData);

               Exception exception;
               bool result = _dataTransformer.SelectStatementToRecordSetDescriptor(databaseInterface, recordSetDescriptor, recordSetDescriptor.CustomSql, out exception);

               // A statement that parses but whose join conditions fail validation is treated the
               // same as a parse failure.
               if (result && !_recordSetMerger.ValidateJoinConditions(recordSetDescriptor))
               {
                    result = false;
               }

               if (!result)
               {
                    recordSetDescriptor.UseCustomSql = false;
                    recordSetDescriptor.RestoreParseables();
               }

               // Selected tables are resolved whether or not parsing succeeded, so the descriptor
               // is left consistent after a restore too.
               _recordSetMerger.ResolveSelectedTables(recordSetDescriptor, this);
               return result;
          }

          /// <summary>
          /// compares the two record sets and produces an enum value that indicates the type of changes present
          /// </summary>
          /// <param name="oldRecordSet"></param>
          /// <param name="newRecordSet"></param>
          /// <returns></returns>
          public RecordSetComparison CompareRecordSets(RecordSetDescriptor oldRecordSet, RecordSetDescriptor newRecordSet)
          {
               return _recordSetMerger.CompareRecordSets(oldRecordSet, newRecordSet);
          }

          /// <summary>
          /// merges the records of newRecordSet into oldRecordSet
          /// </summary>
          /// <param name="oldRecordSet">old record set. the changes are merged into this one too.</param>
          /// <param name="newRecordSet">new record set</param>
          public void MergeRecordSets(RecordSetDescriptor oldRecordSet, RecordSetDescriptor newRecordSet)
          {
               _recordSetMerger.MergeRecordSets(oldRecordSet, newRecordSet);
          }

          /// <summary>
          /// given a SAPIDoc file connection and a record set, this method attempts to merge
          /// any missing columns found in the connection with the record set. found columns are
          /// inserted into selected columns list of the record set
          /// </summary>
          /// <param name="connection">file connection</param>
          /// <param name="recordSet">record set</param>
          /// <param name="selected">collection of selected fields</param>
          /// <returns></returns>
          public bool SAPIDocConnectionToRecordSet(ISAPIDocFileConnectionDescriptor connection, RecordSetDescriptor recordSet, List<SAPIDocField> selected)
          {
               return _recordSetMerger.SAPIDocConnectionToRecordSet(connection, recordSet, selected);
          }

          /// <summary>
          /// checks to see if the Microsoft ACE and/or Microsoft Jet providers are installed on the local system
          /// </summary>
          /// <returns>bool</returns>
          public bool HasAceOrJetSupport()
          {
               return DbSchemaProviderOleDb.HasAceOrJetProvider();
          }

          /// <summary>
          /// gets the preferred Microsoft ACE or Microsoft Jet OleDB provider
          /// </summary>
          /// <returns>string</returns>
          public string GetPreferredAceOrJetProvider()
          {
               return DbSchemaProviderOleDb.GetPreferredAceOrJetProvider();
          }

          /// <summary>
          /// Reads all of the columns in the given dictionary
          /// </summary>
          /// <param name="connectionDescriptor"></param>
          /// <param name="tableColumns">Dictionary that should be populated with lists of column descriptors</param>
          /// <param name="error">out: exception, if any</param>
          /// <returns>bool</returns>
          private bool LoadColumns(IDatabaseConnectionDescriptor connectionDescriptor, Dictionary<TableDescriptor, List<ColumnDescriptor>> tableColumns, out Exception error)
          {
               error = null;

               if (connectionDescriptor == null || tableColumns == null)
               {
                    _logger.Assert("null parameter");
                    return false;
               }

               bool result = true;

               try
               {
                    using (DbConnection connection = connectionDescriptor.CreateConnection())
                    {
                         connection.Open();
                         // Guards against a provider that leaves the connection closed without
                         // throwing.
                         if (!connection.IsOpen())
                         {
                              return false;
                         }

                         List<TableDescriptor> tables = tableColumns.Keys.ToList();
                         if (tables == null)
                         {
                              return false;
                         }

                         foreach (TableDescriptor table in tables)
                         {
                              List<ColumnDescriptor> columns = new List<ColumnDescriptor>();
                              if (connectionDescriptor.SchemaProvider.ReadColumns(connection, table, columns, out error))
                              {
                                   // Every loaded column is pointed at the descriptor it was read
                                   // for, so later name lookups such as ParentChildName resolve
                                   // against that table.
                                   columns.ForEach(column => column.Parent = table);
                                   tableColumns[table] = columns;
                              }
                              else if (error != null)
                              {
                                   result = false;
                              }
                         }
                    }
               }
               catch (Exception e)
               {
                    error = e;
                    _logger.Assert("exception: " + e.FlattenMessage());
                    return false;
               }

               return result;
          }

          private DbDataTransformer _dataTransformer;
          private RecordSetMergeManager _recordSetMerger;

          /// <summary>
          /// Trims right space character padding from char type columns that also have the fixed length attribute set
          /// </summary>
          /// <param name="recordSet">record set that contains the columns information</param>
          /// <param name="queryResult">query result to prune</param>
          private void TrimFixedWidthColumns(RecordSetDescriptor recordSet, DataTable queryResult)
          {
               if (recordSet == null || recordSet.SelectedTables == null || queryResult == null || queryResult.Rows == null)
               {
                    _logger.Assert("null parameter");
                    return;
               }

               List<ColumnDescriptor> trimColumns = new List<ColumnDescriptor>();
               foreach (TableDescriptor table in recordSet.SelectedTables)
               {
                    if (table.Columns != null)
                    {
                         foreach (ColumnDescriptor column in table.Columns)
                         {
                              if (column.IsFixedWidthChar)
                              {
                                   trimColumns.Add(column);
                              }
                         }
                    }
               }

               // Nothing is fixed-width, so skip the full row-by-column scan.
               if (trimColumns.Count < 1)
               {
                    return;
               }

               // cache these values
               bool multipleTables = recordSet.SelectedTables.Count > 1;

               // per row...
               ColumnDescriptor matchedColumn;
               object src;
               string sz;

               foreach (DataRow row in queryResult.Rows)
               {
                    foreach (DataColumn column in queryResult.Columns)
                    {
                         // With more than one selected table the result columns carry
                         // parent-qualified names (see the SetColumnNames call in
                         // GetDataExtended), so matching goes by ParentChildName; a single table
                         // keeps plain column names.
                         matchedColumn = trimColumns.FirstOrDefault(search => multipleTables ? search.ParentChildName == column.ColumnName : search.Name == column.ColumnName);

                         if (matchedColumn != null)
                         {
                              src = row[column.Ordinal];

                              if (src != null && src != DBNull.Value)
                              {
                                   sz = src.ToString();
                                   if (!String.IsNullOrWhiteSpace(sz))
                                   {
                                        // Only trailing spaces are stripped; tabs and other
                                        // padding stay, and values that are empty or all
                                        // whitespace are left exactly as read.
                                        row[column.Ordinal] = sz.TrimEnd(' ');
                                   }
                              }
                         }
                    }
               }
          }
     }
}
