/*
 * Reads table and column lists from a connection's schema collections into descriptors built by
 * the element factory, and renames query result columns to table-qualified names. ReadTables fills
 * the caller's list from the tables collection, optionally filtered by table type. ReadColumns
 * fetches the whole columns collection once per instance, keeps it in _tableOfColumns, and picks
 * one table's rows from that cache on each call. Both methods log an assertion and return false on
 * null inputs, clear the caller's list before reading, and pass caught exceptions back through the
 * out parameter. RepairColumnNames pairs each result column with the schema row at the same
 * position.
 */
namespace TorraTia.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    using TorraTia.Interfaces;
    using TorraTia.Model;
    using Seagull.Data.Core;
    using Seagull.Framework.Extensions;
    using Seagull.Framework.Logging;

    public class DbSchemaProviderIBM : DbSchemaProviderBase
    {
        #region static fields
        /// <summary>
        /// Shared by all instances and used only for assertion messages.
        /// </summary>
        private static Log _logger = new Log();
        #endregion

        #region constants
        /// <summary>
        /// Columns of the schema table given to RepairColumnNames that hold each result column's
        /// own name and its base table name.
        /// </summary>
        private const string ColumnNameRepairColumn = "ColumnName";
        private const string TableNameRepairColumn = "BaseTableName";
        #endregion

        /// <summary>
        /// Columns collection fetched by the first ReadColumns call that gets one; later calls on
        /// the same instance reuse it instead of querying again.
        /// </summary>
        private DataTable _tableOfColumns;

        #region Table Columns
        /// <summary>
        /// These names select fields from rows of the columns schema collection in ReadColumns.
        /// </summary>
        protected override string ColumnNameColumn
        {
            get
            {
                return "COLUMN_NAME";
            }
        }

        protected override string ColumnSizeColumn
        {
            get
            {
                return "COLUMN_SIZE";
            }
        }

        protected override string DbColumnTypeColumn
        {
            get
            {
                return "PROVIDER_TYPE_NAME";
            }
        }

        protected override string DbProviderTypeColumn
        {
            get
            {
                return "PROVIDER_TYPE";
            }
        }

        /// <summary>
        /// True for DB2. If used in a SELECT statement any column name the name of the table or view is prepended
        /// </summary>
        protected virtual bool CollectTableSchemaValues
        {
            get
            {
                return false;
            }
        }
        #endregion

        public DbSchemaProviderIBM(DbProviderFactory providerFactory, ISchemaElementFactory elementFactory)
            : base(providerFactory, elementFactory)
        {
            // Replaces the base class's table type name with "BASE TABLE" for this provider.
            this._tableTypeName = "BASE TABLE";
        }

        /// <summary>
        /// Returns true only when at least one table was added. A null connection, list or factory
        /// logs an assertion and returns false without touching the list.
        /// </summary>
        public override bool ReadTables(DbConnection connection, List<TableDescriptor> tables, out Exception exception, bool useFilter)
        {
            exception = null;
            if (connection == null)
            {
                DbSchemaProviderIBM._logger.Assert("connection is null");
            }
            else if (tables == null)
            {
                DbSchemaProviderIBM._logger.Assert("column list is null");
            }
            else if (this.ElementFactory == null)
            {
                DbSchemaProviderIBM._logger.Assert("Schema Reader Element Factory is null");
            }
            else
            {
                // Cleared before the query, so entries from an earlier call are gone even if this
                // call fails.
                tables.Clear();
                try
                {
                    // A provider without this collection ends the call with false, and exception
                    // holds whatever the check reported.
                    if (!DatabaseUtility.DoesSchemaCollectionExist(connection, this.TablesCollectionName, out exception))
                    {
                        return false;
                    }

                    // The connection's database name is passed as the first restriction value.
                    DataTable table = connection.GetSchema(this.TablesCollectionName, new string[] { connection.Database });

                    if ((table != null) && (table.Rows.Count >= 1))
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            // A row is taken when filtering is off, when the selected types equal
                            // TableTypes.TABLES, or when IsTableTypeSelected accepts the row's
                            // type. With useFilter false, every row is taken.
                            if (!useFilter || (this.SelectedTableTypes == TableTypes.TABLES) || this.IsTableTypeSelected(row[this.TableTypeColumn].ToString()))
                            {
                                TableDescriptor table2 = this.ElementFactory.CreateTableDescriptor(row[this.TableNameColumn].ToString(), null);
                                // Only a subclass returning true, such as the DB2 provider,
                                // records the schema. The row must then have a TABLE_SCHEMA
                                // column, or the indexer throws and the catch below ends the call.
                                if (this.CollectTableSchemaValues)
                                {
                                    table2.TableSchema = row[@"TABLE_SCHEMA"].ToString();
                                    table2.DB2Rules = true;
                                }

                                table2.TableType = TypeNameToTableType(row[this.TableTypeColumn].ToString());
                                // If the type name maps to NONE, the raw text is kept in TypeName
                                // so the value is not lost.
                                if (table2.TableType == TableTypes.NONE)
                                {
                                    table2.TypeName = row[this.TableTypeColumn].ToString();
                                }

                                tables.Add(table2);
                            }
                        }
                    }
                }
                catch (Exception exception2)
                {
                    // Any exception ends the read with false. Tables added before it stay in the
                    // list.
                    exception = exception2;
                    DbSchemaProviderIBM._logger.Assert("exception: " + exception2.FlattenMessage());
                    return false;
                }

                // An empty or missing schema result counts as failure.
                return tables.Count > 0;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when at least one column was found for the table. Unlike ReadTables,
        /// an exception does not force false: columns collected before the failure still count.
        /// </summary>
        public override bool ReadColumns(DbConnection connection, TableDescriptor table, List<ColumnDescriptor> columns, out Exception exception)
        {
            exception = null;
            if (connection == null)
            {
                DbSchemaProviderIBM._logger.Assert("connection is null");
            }
            else if (columns == null)
            {
                DbSchemaProviderIBM._logger.Assert("column list is null");
            }
            else if (this.ElementFactory == null)
            {
                DbSchemaProviderIBM._logger.Assert("Schema Reader Element Factory is null");
            }
            else if (table == null)
            {
                DbSchemaProviderIBM._logger.Assert("Table Descriptor is null");
            }
            else if (string.IsNullOrWhiteSpace(table.Name))
            {
                DbSchemaProviderIBM._logger.Assert("Table Name is null or empty");
            }
            else
            {
                columns.Clear();
                try
                {
                    // The collection is fetched without restrictions, so the cache holds the
                    // columns of every table the connection can see.
                    if (this._tableOfColumns == null)
                    {
                        if (!DatabaseUtility.DoesSchemaCollectionExist(connection, this.ColumnsCollectionName, out exception))
                        {
                            return false;
                        }
                        this._tableOfColumns = connection.GetSchema(this.ColumnsCollectionName);
                    }

                    // Guards against GetSchema returning null, which would otherwise be retried on
                    // the next call.
                    if (this._tableOfColumns == null)
                    {
                        return false;
                    }

                    if ((this._tableOfColumns.Rows != null) && (this._tableOfColumns.Rows.Count >= 1))
                    {
                        // The cache is matched on the bare table name and, when one is known, the
                        // schema name. For "SCHEMA.ORDERS" the lookup uses "ORDERS" in "SCHEMA".
                        string tableName = table.Name;
                        string schemaName = table.TableSchema;
                        // For a three-part name such as "DB.SCHEMA.ORDERS" the last two parts give
                        // "ORDERS" and "SCHEMA". The split value replaces any TableSchema already
                        // set on the descriptor.
                        if (tableName.Contains(@"."))
                        {
                            string[] tableParts = table.Name.Split('.');
                            tableName = tableParts[tableParts.Length - 1];
                            schemaName = tableParts[tableParts.Length - 2];
                        }

                        int value = 0;
                        object columnValue = null;
                        foreach (DataRow row in this._tableOfColumns.Rows)
                        {
                            // The schema is compared only when a schema name is known. A row whose
                            // schema is null or DBNull matches any schema, so with no schema name,
                            // same-named tables in different schemas all contribute columns.
                            object schemaValue = string.IsNullOrEmpty(schemaName) ? null : row.GetColumnValue(@"TABLE_SCHEMA");
                            columnValue = row.GetColumnValue(this.TableNameColumn);
                            if ((columnValue != null) && (columnValue.ToString() == tableName)
                                && ((schemaValue == null) || (schemaValue == DBNull.Value) || (schemaValue.ToString() == schemaName)))
                            {
                                ColumnDescriptor item = this.ElementFactory.CreateColumnDescriptor();

                                columnValue = row.GetColumnValue(this.ColumnNameColumn);
                                if (columnValue != null)
                                {
                                    item.Name = columnValue.ToString();
                                }

                                columnValue = row.GetColumnValue(this.ColumnSizeColumn);
                                // Width is set only when COLUMN_SIZE parses as an int.
                                if ((columnValue != null) && int.TryParse(columnValue.ToString(), out value))
                                {
                                    item.Width = value;
                                }

                                columnValue = row.GetColumnValue(this.DbColumnTypeColumn);
                                if (columnValue != null)
                                {
                                    item.DbDataType = columnValue.ToString();
                                }

                                columnValue = row.GetColumnValue(this.DbProviderTypeColumn);
                                if ((columnValue != null) && int.TryParse(columnValue.ToString(), out value))
                                {
                                    item.ProviderDataType = value;
                                }

                                // Maps the numeric type code held in value to a .NET type name
                                // through IBMTypeConverter.
                                item.DotNetType = IBMTypeConverter.DotNetTypeName(value);

                                // The fixed-width flag is looked up only for columns that map to
                                // System.String, keyed by connection type and provider type code.
                                if (item.DotNetType == typeof(string).FullName)
                                {
                                    item.IsFixedWidthChar = ProviderDataTypesSingleton.Instance.IsFixedLengthType(this.DbConnectionType, item.ProviderDataType);
                                }

                                // Rows without a column name are dropped. Kept columns point back
                                // to their table through Parent.
                                if (!string.IsNullOrWhiteSpace(item.Name))
                                {
                                    item.Parent = table;
                                    columns.Add(item);
                                }
                            }
                        }
                    }
                }
                catch (Exception exception2)
                {
                    // The exception is recorded and logged, then the method falls through and
                    // reports whatever columns were collected.
                    exception = exception2;
                    DbSchemaProviderIBM._logger.Assert("exception: " + exception2.FlattenMessage());
                }

                return columns.Count > 0;
            }
            return false;
        }

        /// <summary>
        /// DB2 uses the syntax <TABLE_NAME>.<COLUMN_NAME>.
        /// Other databases don't allow this. Note that oracle ODP.net does not allow table names to be specified at all
        /// in select lists
        /// </summary>
        public override bool RepairColumnNames(DataTable queryResult, DataTable schemaTable)
        {
            // Either table missing means nothing can be renamed.
            if ((queryResult == null) || (schemaTable == null))
            {
                DbSchemaProviderIBM._logger.Assert("RepairColumnNames: null parameter");
                return false;
            }

            // Schema rows are matched to result columns by position, so there must be at least one
            // row per column; extra rows are ignored. Three result columns with two schema rows
            // returns false.
            if (queryResult.Columns.Count > schemaTable.Rows.Count)
            {
                DbSchemaProviderIBM._logger.Assert("RepairColumnNames: schema does not match data");
                return false;
            }

            // The Columns indexer gives null for an unknown name, which is checked below.
            DataColumn tableColumn = schemaTable.Columns[DbSchemaProviderIBM.TableNameRepairColumn];
            if (tableColumn == null)
            {
                DbSchemaProviderIBM._logger.Assert("RepairColumnNames: cannot find table name column in schemaTable");
                return false;
            }

            // Both indexes are looked up once so each row is read by position in the loop.
            int tabNameIndex = schemaTable.Columns.IndexOf(tableColumn);

            tableColumn = schemaTable.Columns[DbSchemaProviderIBM.ColumnNameRepairColumn];
            if (tableColumn == null)
            {
                DbSchemaProviderIBM._logger.Assert("RepairColumnNames: cannot find column name column in schemaTable");
                return false;
            }

            int colNameIndex = schemaTable.Columns.IndexOf(tableColumn);

            for (int queyrColIndex = 0; queyrColIndex < queryResult.Columns.Count; queyrColIndex++)
            {
                DataColumn currCol = queryResult.Columns[queyrColIndex];
                // The count check above keeps this row index in range.
                DataRow currRow = schemaTable.Rows[queyrColIndex];
                if ((currRow == null) || (currCol == null))
                {
                    // should never happen
                    DbSchemaProviderIBM._logger.Assert(@"query result has no rows or columns which is unexpected");
                }
                else
                {
                    // With base table "ORDERS" and column "ID" the result column becomes
                    // "ORDERS.ID". Caption is kept in step so displays show the same text.
                    currCol.ColumnName = string.Format(@"{0}.{1}", currRow[tabNameIndex].ToString(), currRow[colNameIndex].ToString());
                    currCol.Caption = currCol.ColumnName;
                }
            }

            return true;
        }
    }
}
