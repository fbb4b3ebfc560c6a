/*
 * Reads the foreign keys of an Access database through the OLE DB foreign-key schema rowset,
 * turning each row into a descriptor from the element factory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using TorraTia.Interfaces;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace TorraTia.DataAccess
{
  public class DbSchemaProviderAccess : DbSchemaProviderOleDb
  {
    static Log _log = new Log();
    public DbSchemaProviderAccess(DbProviderFactory providerFactory, ISchemaElementFactory elementFactory) : base(providerFactory, elementFactory)
    {
    }

    public override bool ReadForeignKeys(DbConnection connection, string tableName, List<IForeignKeyDescriptor> foreignKeys, out Exception error)
    {
      // The list is cleared before the checks, so it must not be null; the early false returns
      // leave it empty with error still null.
      foreignKeys.Clear();
      error = null;
      if (connection == null)
      {
        _log.Error("ReadForeignKeys: connection is null");
        return false;
      }

      if (ElementFactory == null)
      {
        _log.Error("ReadForeignKeys: Schema Reader Element Factory is null");
        return false;
      }

      try
      {

        var oleDbConnection = connection as OleDbConnection;
        _log.Assert(oleDbConnection != null, "oleDbConnection = null");
        if (oleDbConnection == null)
          return false;
        // A one-entry array holding null places no restriction, so every foreign key the provider
        // reports is listed.
        var restrictions = new string[1];
        var dataTable = oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys, restrictions);
        _log.Assert(dataTable != null, "dataTable = null");
        if (dataTable == null)
          return false;

        foreach (DataRow row in dataTable.Rows)
        {
          var foreignKeyDescriptor = ElementFactory.CreateForeignKeyDescriptor();

          // PK_* columns fill Table and Column, the referenced side; FK_* columns fill
          // ForeignTable and ForeignColumn, the referencing side.
          foreignKeyDescriptor.Name = row["FK_NAME"].ToString();
          foreignKeyDescriptor.Table = row["PK_TABLE_NAME"].ToString();
          foreignKeyDescriptor.Column = row["PK_COLUMN_NAME"].ToString();
          foreignKeyDescriptor.ForeignTable = row["FK_TABLE_NAME"].ToString();
          foreignKeyDescriptor.ForeignColumn = row["FK_COLUMN_NAME"].ToString();
          foreignKeys.Add(foreignKeyDescriptor);
        }
      }
      catch (Exception exception)
      {
        error = exception;
        _log.Assert("ReadForeignKeys: exception");
        return false;
      }

      // True only when at least one key was read; a database without foreign keys returns false
      // with error null.
      return foreignKeys.Count > 0;
    }
  }
}
