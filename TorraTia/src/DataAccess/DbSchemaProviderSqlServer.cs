/*
 * Reads SQL Server schema details through ADO.NET for the shared schema-provider base: the foreign
 * keys that reference a table, the tables of the connected database, and table-qualified names for
 * the columns of a query result. Each method checks its inputs and returns false on failure.
 * Failures are reported through the static logger's Assert, and ReadForeignKeys and ReadTables
 * also hand caught exceptions back through an out parameter. The two read methods return true only
 * when they found at least one entry.
 */
namespace TorraTia.DataAccess
{
  using TorraTia.Interfaces;
  using TorraTia.Model;
  using Seagull.Data.Core;
  using Seagull.Framework.Extensions;
  using Seagull.Framework.Logging;
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.Common;
  using System.Linq;

  /// <summary>
  /// Concrete reader for extracting Microsoft SQL Server database schema information.
  /// </summary>
  public class DbSchemaProviderSqlServer : DbSchemaProviderBase
  {
    /// <summary>
    /// The first four constants name the system procedures and their parameters. The next five are
    /// the result columns that ReadForeignKeys copies into each descriptor. The last two are
    /// schema-table columns that RepairColumnNames reads.
    /// </summary>
    private const string PrimaryKeysStoredProc                      = "[dbo].[sp_pkeys]";
    private const string TableNameParam                             = "@table_name";
    private const string ForeignKeysStoredProc                      = "[dbo].[sp_fkeys]";
    /// <summary>
    /// sp_fkeys receives the table as its primary-key side, so the rows it returns are keys in
    /// other tables that point at this table.
    /// </summary>
    private const string FKeysTableNameParam                        = "@pktable_name";
    private const string ForeignKeyNameColumn                       = "FK_NAME";
    private const string ForeignKeyPrimaryTableNameColumn           = "PKTABLE_NAME";
    private const string ForeignKeyPrimaryColumnNameColumn          = "PKCOLUMN_NAME";
    private const string ForeignKeyForeignTableNameColumn           = "FKTABLE_NAME";
    private const string ForeignKeyForeignColumnNameColumn          = "FKCOLUMN_NAME";
    private const string ColumnNameRepairColumn                     = "ColumnName";
    private const string TableNameRepairColumn                      = "BaseTableName";

    /// <summary>
    /// Initializes a new instance of the <see cref="DbSchemaProviderSqlServer"/> class.
    /// </summary>
    /// <param name="providerFactory">The provider factory.</param>
    /// <param name="elementFactory">The element factory.</param>
    public DbSchemaProviderSqlServer(DbProviderFactory providerFactory, ISchemaElementFactory elementFactory)
      : base(providerFactory, elementFactory)
    {
      // The table-type string this provider hands to the base class.
      this._tableTypeName = "BASE TABLE";
    }

    /// <summary>
    /// Reads the foreign keys.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="tableName">Name of the table.</param>
    /// <param name="foreignKeys">The foreign keys.</param>
    /// <param name="error">The error.</param>
    /// <returns></returns>
    public override bool ReadForeignKeys(DbConnection connection, string tableName, List<IForeignKeyDescriptor> foreignKeys, out Exception error)
    {
      // The caller's list is emptied before any check, so an early false return leaves it empty.
      foreignKeys.Clear();
      error = null;

      if (null == connection)
      {
        _logger.Assert("ReadForeignKeys: connection is null");
        return false;
      }

      if (null == this.ElementFactory)
      {
        _logger.Assert("ReadForeignKeys: Schema Reader Element Factory is null");
        return false;
      }

      // Any failure while building, running or reading the command is returned through error
      // rather than logged, and false is returned. Descriptors already added before the failure
      // stay in the list.
      try
      {
        DbCommand cmd = connection.CreateCommand();
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.CommandText = ForeignKeysStoredProc;

        DbParameter tableNameParam = cmd.CreateParameter();
        tableNameParam.ParameterName = FKeysTableNameParam;
        tableNameParam.Direction = ParameterDirection.Input;
        tableNameParam.DbType = DbType.String;
        tableNameParam.Value = tableName;

        cmd.Parameters.Add(tableNameParam);

        DbDataAdapter adapter = this.ProviderFactory.CreateDataAdapter();
        DataTable resultTable = new DataTable();

        adapter.SelectCommand = cmd;
        // DbDataAdapter.Fill opens a closed connection for the call and closes it again
        // afterwards.
        adapter.Fill(resultTable);
        foreach (DataRow row in resultTable.Rows)
        {
          IForeignKeyDescriptor fk = this.ElementFactory.CreateForeignKeyDescriptor();
          // Each value is turned into a string with ToString, so a DBNull becomes an empty string
          // instead of throwing.
          fk.Name = row[ForeignKeyNameColumn].ToString();
          fk.Table = row[ForeignKeyPrimaryTableNameColumn].ToString();
          fk.Column = row[ForeignKeyPrimaryColumnNameColumn].ToString();
          fk.ForeignTable = row[ForeignKeyForeignTableNameColumn].ToString();
          fk.ForeignColumn = row[ForeignKeyForeignColumnNameColumn].ToString();

          foreignKeys.Add(fk);
        }
      }
      catch (Exception e)
      {
        error = e;
        return false;
      }
      // A table with no referencing keys gives false with error still null; callers can use error
      // to tell that case apart from a failure.
      return foreignKeys.Count > 0;
    }

    /// <summary>
    /// Reads the tables.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="tables">The tables.</param>
    /// <param name="exception">The exception.</param>
    /// <param name="useFilter">if set to <c>true</c> [use filter].</param>
    /// <returns></returns>
    public override bool ReadTables(DbConnection connection, List<TableDescriptor> tables, out Exception exception, bool useFilter)
    {
      exception = null;

      if (null == connection)
      {
        _logger.Assert("connection is null");
        return false;
      }

      if (null == tables)
      {
        _logger.Assert("column list is null");
        return false;
      }

      if (null == this.ElementFactory)
      {
        _logger.Assert("Schema Reader Element Factory is null");
        return false;
      }

      tables.Clear();

      try
      {
        // A missing Tables collection returns false, with any exception from the check passed out
        // through exception.
        if (!DatabaseUtility.DoesSchemaCollectionExist(connection, TablesCollectionName, out exception))
        {
          return false;
        }

        // For SQL Server, the first restriction of the Tables collection is the catalog, so only
        // tables of the connection's current database are listed.
        DataTable schemaTable = connection.GetSchema(TablesCollectionName, new string[] { connection.Database });
        if (schemaTable == null || (schemaTable.Rows.Count < 1))
        {
          return false;
        }

        TableDescriptor table;
        foreach (DataRow row in schemaTable.Rows)
        {
          // Filtering applies only when useFilter is set and the selection is not exactly
          // TableTypes.SqlServer. Otherwise every row is kept; with the filter on, rows whose type
          // is not selected are skipped.
          if (useFilter && (SelectedTableTypes != TableTypes.SqlServer) && !IsTableTypeSelected(row[TableTypeColumn].ToString()))
          {
            continue;
          }

          table = this.ElementFactory.CreateTableDescriptor(row[TableNameColumn].ToString(), row[TableSchemaColumn].ToString());
          table.TableType = TypeNameToTableType(row[TableTypeColumn].ToString());
          
          // indicate that we do not know what this is
          if (table.TableType == TableTypes.Unknown)
          {
            // The raw type text is kept only for types that TypeNameToTableType does not
            // recognise, so the table can still be described.
            table.TypeName = row[TableTypeColumn].ToString();
          }

          tables.Add(table);
        }
      }
      catch (Exception e)
      {
        exception = e;
        _logger.Assert("exception: " + e.FlattenMessage());
        return false;
      }
      // An empty database or a filter that excludes every row both return false with exception
      // left null.
      return tables.Count > 0;
    }

    /// <summary>
    /// Repairs the column names.  When multiple tables have identical column names ADO.Net 
    /// appends a summing suffix to disambiguate column names in the returned results. Applying
    /// the repaired name to the returned column allows the query result to be described in a more
    /// human-friendly way.
    /// </summary>
    /// <param name="queryResult">The query result.</param>
    /// <param name="schemaTable">The schema table.</param>
    /// <returns></returns>
    public override bool RepairColumnNames(DataTable queryResult, DataTable schemaTable)
    {
      if ((null == queryResult) || (null == schemaTable))
      {
        _logger.Assert("RepairColumnNames: null parameter");
        return false;
      }

      // Schema row i describes query column i, so the schema may have extra rows but never fewer
      // rows than there are result columns.
      if (queryResult.Columns.Count > schemaTable.Rows.Count)
      {
        _logger.Assert("RepairColumnNames: schema does not match data");
        return false;
      }

      DataColumn tableNameCol = schemaTable.Columns[TableNameRepairColumn];
      if (null == tableNameCol)
      {
        _logger.Assert("RepairColumnNames: cannot find table name column in schemaTable");
        return false;
      }

      // Both column indexes are looked up once, outside the loop.
      int tableColIndex = schemaTable.Columns.IndexOf(tableNameCol);

      DataColumn columnNameCol = schemaTable.Columns[ColumnNameRepairColumn];
      if (null == columnNameCol)
      {
        _logger.Assert("RepairColumnNames: cannot find column name column in schemaTable");
        return false;
      }

      int columnColIndex = schemaTable.Columns.IndexOf(columnNameCol);

      for (int i = 0; i < queryResult.Columns.Count; ++i)
      {
        DataColumn queryResColumn = queryResult.Columns[i];
        DataRow schemaRow = schemaTable.Rows[i];

        if ((null == schemaRow) || (null == queryResColumn))
        {
          _logger.Assert("query result has no rows or columns which is unexpected");
          continue;
        }

        // For example, if Orders.Id and Customers.Id come back as Id and Id1, the columns are
        // renamed Orders.Id and Customers.Id. The caption is set to the same value.
        queryResColumn.ColumnName = string.Format("{0}.{1}", schemaRow[tableColIndex].ToString(), schemaRow[columnColIndex].ToString());
        queryResColumn.Caption = queryResColumn.ColumnName;
      }

      return true;
    }

    /// <summary>
    /// One logger is shared by all instances.
    /// </summary>
    private static readonly Log _logger = new Log();
  }
}
