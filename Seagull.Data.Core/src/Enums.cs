/*
 * Declares the shared enumerations for connection kinds, error codes, parser stages, alias use,
 * table kinds, field-name parts, sorting and joins. Most of them carry alias members that reuse an
 * earlier member's value. An alias and its target are therefore the same value: they compare
 * equal, match the same switch case, and cannot both be listed in one switch. A member without an
 * explicit value takes the previous value plus one, so its position fixes its number.
 */
using System;

namespace Seagull.Data.Core
{
	/// <summary>
	/// Each named kind is a distinct power of two so that kinds can be OR-ed into a set. A combined
	/// value matches none of the single-kind cases in DatabaseFactory.
	/// </summary>
	[FlagsAttribute]
    public enum ConnectionType {Unknown = 0,
		SqlServer  = 1,

		Access     = 2,

		Excel      = 4,

		Informix   = 8,

		Oracle     = 16,

		TextFile   = 32,

		SAPIDocFile= 64,

		Azure	   = 128,

		MySQL      = 256,

        Firebird   = 512,

        OLEDB      = 1024,

        ODBC       = 2048,

        DB2        = 4096,

        UDL        = 8192,

		Premium    = 4121,

        DevExpress = 524288,

		SqlServerCE = 1048576,

		MongoDB    = 2097152,

		// Names the callers use for the members above.
		None = Unknown, NONE = Unknown, ConnectionTypeUnknown = Unknown,
		SSQLS = SqlServer,
		ACCESS = Access, AccessDatabase = Access, SQLAccess = Access, AccessOleDb = Access, MsSqlClient = Access,
		EXCEL = Excel, ExcelOLEDB = Excel, ExcelOleDb = Excel, OleDbExcel = Excel,
		INFORMIX = Informix, InformixDb = Informix, InformixUserDefinedDB = Informix, OleDbVfp = Informix,
		ORACLE = Oracle, OracleDb = Oracle, OracleNative = Oracle,
		TEXTFILE = TextFile, Text = TextFile, TextFileDb = TextFile,
		SAPIDOC = SAPIDocFile, SapIDoc = SAPIDocFile, SAPIDoc = SAPIDocFile, SAPIDocServer = SAPIDocFile, IDocFile = SAPIDocFile, iDoc = SAPIDocFile, SAPI = SAPIDocFile, File = SAPIDocFile,
		OleDb = OLEDB,
		Odbc = ODBC, OdbcDriver = ODBC,
		EnterpriseDT = DB2, SAPUserDefinedDB = DB2, Db2LuwFile = DB2,
	}

	/// <summary>
	/// Values are implicit and consecutive from None = 0. For example, MissingConfiguration is 2
	/// and InvalidJoinFormat is 9, so inserting a member shifts every later number, and each alias
	/// follows its target.
	/// </summary>
	public enum DatabaseErrorCode {
		None = 0,
		Unknown,
		MissingConfiguration,
		PrimaryRecordSetNotFound,
		DatabaseConnectionNotFound,
		DatabaseTypeNotFound,
		CouldNotCreateDataAdapter,
		DataAdapterNotCreated,
		CouldNotCreateDataReader,
		InvalidJoinFormat,
		JoinRecordSetNotFound,
		JoinFieldNotFound,
		JoinRecordSetNotUsed,
		JoinWithSameRecordSet,
		JoinDuplicateRows,
		JoinUnlinkedRow,
		JoinMismatchedTypes,
		JoinCircularReference,
		DatabaseConnectionsPathInvalid,
		DatabaseConnectionFileNotFound,
		ConstructionFailed,
		DataSetCreationFailed,
		DatabaseInterfaceCreationFailed,
		NoRecordSetForTwinJoin,
		RandomReadFailed,
		TwinJoinsMustBeOverlapping,
		ValidateErrorTwoJoinsForSameDatabase,

		// Names the callers use for the members above.
		NoError = None, Success = None,
		InternalError = Unknown,
		DataReaderCreationFailed = CouldNotCreateDataReader,
		DatabaseRecordSetMissingDataAdapter = DataAdapterNotCreated,
		ValidationErrorJoinParsingProblem = InvalidJoinFormat,
		NoRecordSetForFieldName = JoinRecordSetNotFound,
		NoFieldInRecordSet = JoinFieldNotFound,
		ValidationErrorJoiningSameDatabase = JoinWithSameRecordSet,
		MixedTypesInJoinClause = JoinMismatchedTypes,
		InvalidCircularReference = JoinCircularReference,
	}

	public enum SqlParserFailurePoint { // these are listed in the order of failure-check
		None = 0,
		Initial,
		Select,
		Fields,
		From,
		Where,
		OrderBy,
		End,
		ThrownException,
		Unknown,
		/// <summary>
		/// Each alias takes the value of its stage. For example, WhereClause equals Where, which is
		/// 5, and Unknown ends the sequence at 9.
		/// </summary>
		SelectKeyword = Select, FieldNames = Fields, FromClause = From, WhereClause = Where, OrderByClause = OrderBy, EndStatement = End,
	}
	
	public enum AliasType { // these tell how the alias was used
		Field = 0,
		Table,
		/// <summary>
		/// Column and Field are both 0, which is the default of the type.
		/// </summary>
		Column = Field,
	}

	[FlagsAttribute]
	public enum TableTypes {
		None = 0,
		Table = 1, SystemTable = 2, View = 4, SystemView = 8,
		/// <summary>
		/// AllTypes is 15 and leaves out Synonym (16). SqlServer is Table | View, which is 5.
		/// </summary>
		AllTypes = (Table | SystemTable | View | SystemView),
		Synonym = 16,
		SqlServer = (Table | View),
		NONE = None, Unknown = None, TABLES = Table, User = Table, System_Table = SystemTable, View_Table = View, System_View = SystemView,
	};

	public enum RelevantFieldNamePart {
		Uninitialized = 0,
		RecordSet,
		Table,
		Column,
		/// <summary>
		/// RecordSet, Table and Column are 1, 2 and 3, which leaves 0 for an unset value. The
		/// aliases map onto these three.
		/// </summary>
		RecordSetDotColumnName = RecordSet,
		TableDotColumnName = Table, TableAndColumnName = Table, BothTableNameAndFieldName = Table,
		ColumnName = Column, FieldNameOnly = Column,
	};

    /// <summary>
    /// Ascending is 0, so a default SortDirection is ascending.
    /// </summary>
    public enum SortDirection { Ascending, Descending}

	/// <summary>
	/// Uninitialized is -1, which has every bit set, so a flag test such as HasFlag on it succeeds
	/// for every member. Compare it by equality before testing flags. None, and its alias
	/// NotSupported, is 0.
	/// </summary>
	[FlagsAttribute]
	public enum JoinMethod { Uninitialized = -1, None = 0, Inner = 1, LeftOuter = 2, RightOuter = 4, FullOuter = 8, Sql = 16, Query = 32,
		InnerJoin = Inner, EquiJoin = Inner, CrossInner = Inner, NotSupported = None,
		LeftOuterJoin = LeftOuter, LeftOuterApplicationMatching = LeftOuter, Left = LeftOuter,
		RightOuterJoin = RightOuter, RightOuterApplicationMatching = RightOuter, Right = RightOuter,
		FullOuterJoin = FullOuter, FullOuterApplicationMatching = FullOuter }
}
