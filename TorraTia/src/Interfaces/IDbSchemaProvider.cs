/*
 * Reads schema and data through a DbConnection for one connection type, and translates where
 * clauses between DevExpress and provider syntax. ReadDatabases, ReadTables, ReadColumns and
 * ReadForeignKeys fill a caller-supplied list, return a bool for success, and report a failure's
 * exception through an out parameter. ReadData and ReadDataRepairColumnNames return a DataTable
 * and report errors the same way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using TorraTia.Model;
using Seagull.Data.Core;

namespace TorraTia.Interfaces
{
	public interface IDbSchemaProvider
	{
		ISchemaElementFactory ElementFactory { get; }

		ISyntaxHelper SyntaxHelper { get; }

		DbProviderFactory ProviderFactory { get; }

		TableTypes SelectedTableTypes { get; set; }

		List<string> TableTypesFilter { get; set; }

		/// <summary>
		/// Maps each DbOperator to the text this provider uses for it.
		/// </summary>
		Dictionary<DbOperator, string> DbOperatorDictionary { get; set; }

		string JoinWhere { get; set; }

		string ColumnWildcard { get; }

		ConnectionType DbConnectionType { get; }
		
		bool ReadDatabases(DbConnection connection, List<string> databases, out Exception error, bool testSelectRights);
		
		bool ReadTables(DbConnection connection, List<TableDescriptor> tables, out Exception error, bool useFilter);
		
		bool ReadColumns(DbConnection connection, TableDescriptor table, List<ColumnDescriptor> columns, out Exception error);
		
		bool ReadForeignKeys(DbConnection connection, string tableName, List<IForeignKeyDescriptor> foreignKeys, out Exception error);
		
		DataTable ReadData(DbConnection connection, string tableName, string selectStatement, out Exception error);
		
		DataTable ReadDataRepairColumnNames(DbConnection connection, string tableName, string selectStatement, bool hasMultipleTables, out Exception error);
		
		string DevExpressWhereToProviderWhere(RecordSetDescriptor recordSet, string devExpressWhereClause);
		
		string ProviderWhereToDevExpressWhere(RecordSetDescriptor recordSet, string providerWhereClause);
		
		/// <summary>
		/// TableTypeToTypeName and TypeNameToTableType map in opposite directions between
		/// TableTypes and provider type names.
		/// </summary>
		string TableTypeToTypeName(TableTypes type);
		
		TableTypes TypeNameToTableType(string tableTypeName);
		
		/// <summary>
		/// GetSelectPreamble and GetSelectPostamble both take a recordCount that defaults to 0.
		/// </summary>
		string GetSelectPreamble(int recordCount = 0);
		
		string GetSelectPostamble(int recordCount = 0);
		
		string JoinTypeToString(JoinMethod joinType);
	}
}
