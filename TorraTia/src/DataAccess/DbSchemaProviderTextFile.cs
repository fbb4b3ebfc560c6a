using TorraTia.Interfaces;
using TorraTia.Model;
using Seagull.Data.Core;
using Seagull.Framework.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace TorraTia.DataAccess
{
    /// <summary>
    /// Schema provider for text files, derived from DbProviderBase.
    /// </summary>
    public class DbSchemaProviderTextFile : DbSchemaProviderBase
    {
        #region Constants

        // Schema Query
        const int NameOrdinal = 0;
        /// <summary>
        /// Type and size columns are optional; they are read only when the schema table has enough
        /// columns.
        /// </summary>
        const int TypeOrdinal = 1;
        const int SizeOrdinal = 2;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DbSchemaProviderTextFile(DbProviderFactory providerFactory, ISchemaElementFactory elementFactory) : base(providerFactory, elementFactory)
        {}

        #endregion

        #region Query

        /// <summary>
        /// Gets table schema from default connection.  To use this method an ISchemaElementFactory must be the ElementFactory constructor parameter.
        /// </summary>
        /// <param name="connection">Connection to database.</param>
        /// <param name="tables">Returns table schema for each table in database</param>
        /// <param name="error">Returns an exception if query failed.</param>
        /// <returns>True on success.</returns>
        public override bool ReadTables(System.Data.Common.DbConnection connection, List<Model.TableDescriptor> tables, out Exception error, bool useFilter)
        {
            // The error stays null on early returns for bad arguments; those failures are only
            // logged.
            error = null;
            bool success = true;
            if(connection == null)
            {
                _logger.Error("ReadTables: connection is null");
                return false;
            }

            if(tables == null)
            {
                _logger.Error("ReadTables: table list is null");
                return false;
            }

            if(ElementFactory == null)
            {
                _logger.Error("ReadTables: Schema Reader Element Factory is null");
                return false;
            }

            // Cleared only after the argument checks, so an invalid call leaves the caller's list
            // as it was.
            tables.Clear();
            try
            {
                // GetSchema with an empty collection name returns the file's column layout, and
                // its TableName names the file.
                DataTable schema = connection.GetSchema(string.Empty);
                
                // A blank table name gives no usable table; the list stays empty and false is
                // returned.
                if (schema == null || string.IsNullOrWhiteSpace(schema.TableName))
                {
                    return false;
                }

                // Create an empty table in this connection so metadata can be saved.   Files don't really have a table.
                TableDescriptor table = ElementFactory.CreateTableDescriptor(schema.TableName, null);
                table.TableType = TableTypes.Table;
                tables.Add(table);
            }
            catch (Exception ex)
            {
                // Exceptions are handed back through error, and the list may already be cleared.
                error = ex;
                return false;
            }

            return success;
        }

        /// <summary>
        /// Gets column schema for specified column or all colunms.
        /// </summary>
        /// <param name="connection">Connection to database</param>
        /// <param name="table">TableDescriptor to extract column data for.</param>
        /// <param name="columns">Returns list of column schema.</param>
        /// <param name="error">Returns exception if query fails else null.</param>
        /// <returns>True on success.</returns>
        public override bool ReadColumns(System.Data.Common.DbConnection connection, TableDescriptor table, List<ColumnDescriptor> columns, out Exception error)
        {
            error = null;
            bool success = true;
            if (connection == null)
            {
                _logger.Error("ReadColumns: connection is null");
                return false;
            }

            if (table == null)
            {
                _logger.Error("ReadColumns: table is null");
                return false;
            }

            if (columns == null)
            {
                _logger.Error("ReadColumns: column list is null");
                return false;
            }

            if (ElementFactory == null)
            {
                _logger.Error("ReadColumns: Schema Reader Element Factory is null");
                return false;
            }

            // The list is cleared first, so on any failure below it may be empty or hold only some
            // of the columns.
            columns.Clear();
            try
            {
                DataTable schema = connection.GetSchema(string.Empty);

                // A file with no columns counts as a failure, not as an empty success.
                if (schema == null || schema.Rows == null || schema.Rows.Count == 0)                    
                {
                    return false;
                }

                ColumnDescriptor column;
                foreach (DataRow row in schema.Rows)
                {
                    column = ElementFactory.CreateColumnDescriptor();
                    column.Name = row[NameOrdinal].ToString();
                    // Ordinals are zero-based and follow row order; the first column gets 0, the
                    // third gets 2.
                    column.Ordinal = columns.Count;
                    column.Parent = table;
                    // Schema tables with only a name column leave DotNetType unset.
                    if (schema.Columns.Count > 1)
                    {
                        column.DotNetType = row[TypeOrdinal].ToString();
                    }

                    if (schema.Columns.Count > 2)
                    {
                        int size = 0;
                        // A size that does not parse as an integer leaves Width at its default
                        // instead of failing the read.
                        if (int.TryParse(row[SizeOrdinal].ToString(), out size))
                        {
                            column.Width = size;
                        }
                    }

                    columns.Add(column);
                }
            }
            catch (Exception ex)
            {
                error = ex;
                return false;
            }

            return success;
        }

        #endregion

        #region Fields

        // Logging
        static Log _logger = new Log();

        #endregion
    }
}
