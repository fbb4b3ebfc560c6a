using System;
using System.Collections.Generic;
using System.Data.Common;
using TorraTia.Interfaces;
using TorraTia.Model;

namespace TorraTia.DataAccess
{
    /// <summary>
    /// Schema of an ODBC data source: its tables as the driver lists them (TABLE_SCHEM is ODBC's owner column).
    /// </summary>
    public class DbSchemaProviderOdbc : DbSchemaProviderBase
    {
        public DbSchemaProviderOdbc(DbProviderFactory providerFactory, ISchemaElementFactory elementFactory) : base(providerFactory, elementFactory)
        {
        }

        protected override string TableSchemaColumn { get { return "TABLE_SCHEM"; } }

        public override bool ReadTables(DbConnection connection, List<TableDescriptor> tables, out Exception error, bool useFilter)
        {
            return ReadTablesFromSchemaCollection(connection, tables, out error, useFilter);
        }
    }

    /// <summary>
    /// Schema of an Oracle database: its tables and views by owner (Oracle's collection names the columns OWNER and TYPE).
    /// </summary>
    public class DbSchemaProviderOracle : DbSchemaProviderBase
    {
        public DbSchemaProviderOracle(DbProviderFactory providerFactory, ISchemaElementFactory elementFactory) : base(providerFactory, elementFactory)
        {
        }

        protected override string TableSchemaColumn { get { return "OWNER"; } }

        protected override string TableTypeColumn { get { return "TYPE"; } }

        public override bool ReadTables(DbConnection connection, List<TableDescriptor> tables, out Exception error, bool useFilter)
        {
            return ReadTablesFromSchemaCollection(connection, tables, out error, useFilter);
        }
    }

    /// <summary>
    /// Schema of an SAP IDoc file: like a text file, one table (the IDoc type) whose columns are the chosen fields.
    /// </summary>
    public class DbSchemaProviderSAPIDocFile : DbSchemaProviderTextFile
    {
        public DbSchemaProviderSAPIDocFile(DbProviderFactory providerFactory, ISchemaElementFactory elementFactory) : base(providerFactory, elementFactory)
        {
        }
    }
}
