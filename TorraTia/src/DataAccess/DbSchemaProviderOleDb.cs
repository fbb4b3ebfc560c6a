/*
 * Reads table lists from OLE DB connections and offers static helpers for OLE DB setup: one opens
 * the Data Link Properties dialog to edit a connection string, and two check which Jet or ACE
 * engine the machine reports. ReadTables takes the OLE DB tables schema rowset, keeps tables and
 * views, and builds descriptors through the element factory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using ADODB;
using MSDASC;
using TorraTia.Interfaces;
using TorraTia.Model;
using Seagull.Data.Core;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace TorraTia.DataAccess
{
  public class DbSchemaProviderOleDb : DbSchemaProviderBase
  {
    static Log _logger = new Log();
    public DbSchemaProviderOleDb(DbProviderFactory providerFactory, ISchemaElementFactory elementFactory) : base(providerFactory, elementFactory)
    {
    }

    /// <summary>
    /// This code executes the standard Microsoft MSDA Data Properties dialog.
    /// </summary>
    /// <param name="parentWindow">Handle to the parent window</param>
    /// <param name="provider">A connection string for the OleDb database</param>
    /// <returns>The created connection string or an empty string if the dialog was cancelled or failed</returns>
    public static string GetConnectionStringFromMSDataLinkPropertiesDialog(IntPtr parentWindow, string provider)
    {
      // Both COM objects are created by class id and cast to the ADODB Connection and MSDASC
      // DataLinks types; the dialog edits the connection object in place, so its string is read
      // back only when PromptEdit returns true.
      var conn = (Connection)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00000514-0000-0010-8000-00AA006D2EA4")));
      conn.ConnectionString = provider;
      object connObj = conn;
      var dataLinks = (DataLinks)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("2206CDB2-19C1-11D1-89E0-00C04FD7A829")));
      dataLinks.hWnd = (int)parentWindow;
      if (dataLinks.PromptEdit(ref connObj))
        return conn.ConnectionString;
      return string.Empty;
    }

    public static bool HasAceOrJetProvider()
    {
      // True when the reported engine is either Jet 4.0 or ACE 12; any other engine type gives
      // false.
      return DatabaseUtility.GetMicrosoftOLEDbEngineType() == DatabaseUtility.MicrosoftOLEDbEngineType.JetOLEDb400 ||
                        DatabaseUtility.GetMicrosoftOLEDbEngineType() == DatabaseUtility.MicrosoftOLEDbEngineType.AceOLEDb12;
    }

    public static string GetPreferredAceOrJetProvider()
    {
      // Any engine other than Jet 4.0, including none, yields the ACE provider name.
      return DatabaseUtility.GetMicrosoftOLEDbEngineType() == DatabaseUtility.MicrosoftOLEDbEngineType.JetOLEDb400 ? "Microsoft.Jet.OLEDB.4.0" : "Microsoft.ACE.OLEDB.12.0";
    }

    public override bool ReadTables(DbConnection connection, List<TableDescriptor> tables, out Exception exception, bool useFilter)
    {
      exception = null;
      if (connection == null)
      {
        _logger.Assert("connection is null");
        return false;
      }
      if (tables == null)
      {
        _logger.Assert("tables is null");
        return false;
      }
      if (ElementFactory == null)
      {
        _logger.Assert("ElementFactory is null");
        return false;
      }
      // Null arguments return false with exception null and leave the list as it was; past this
      // point the list is cleared.
      tables.Clear();
      try
      {
        if (!DatabaseUtility.DoesSchemaCollectionExist(connection, TablesCollectionName, out exception))
          return false;

        var oleDbConnection = connection as OleDbConnection;
        _logger.Assert(oleDbConnection != null, "oleDbConnection = null");
        if (oleDbConnection == null)
          return false;
        var dataTable = oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
        // A missing or empty rowset returns false with the list already cleared.
        if (dataTable == null || dataTable.Rows.Count < 1)
          return false;

        // SelectedTableTypes is set on the instance to tables and views and the filter is switched
        // on, so IsTableTypeSelected alone decides which rows are kept, and this setting remains
        // for later calls.
        SelectedTableTypes = TableTypes.Table | TableTypes.View;
        useFilter = true;

        foreach (DataRow row in dataTable.Rows)
        {
          if (!useFilter || SelectedTableTypes == (TableTypes.View | TableTypes.Table | TableTypes.Synonym | TableTypes.SystemTable) || IsTableTypeSelected(row[TableTypeColumn].ToString()))
          {
            var table = ElementFactory.CreateTableDescriptor(row[TableNameColumn].ToString(), row[TableSchemaColumn].ToString());
            // A type name that maps to Unknown is kept verbatim in TypeName.
            table.TableType = TypeNameToTableType(row[TableTypeColumn].ToString());
            if (table.TableType == TableTypes.Unknown)
              table.TypeName = row[TableTypeColumn].ToString();
            tables.Add(table);
          }
        }
      }
      catch (Exception exc)
      {
        exception = exc;
        _logger.Assert("exception: " + exc.FlattenMessage());
        return false;
      }


      return tables.Count > 0;
    }

  }
}
