/*
 * Holds shared constants: the SQL comparison operator texts indexed by position, named shortcuts
 * into that table, and the key and provider names used to build or read connection strings.
 */
namespace Seagull.Data.Core
{
	public class DatabaseSupport
	{
		/// <summary>
		/// Callers index this array by position, so entries must keep their order. Positions 6
		/// through 13 alternate LIKE and NOT LIKE four times.
		/// </summary>
		public static readonly string[] DbOperatorStrings = new string[]
		{	// these operator strings are sensitive, do not haphazardly change them
			"=",		// 0
			"<>",		// 1
			"<",		// 2
			">",		// 3
			"<=",		// 4
			">=",		// 5
			"LIKE",		// 6
			"NOT LIKE",	// 7
			"LIKE",		// 8
			"NOT LIKE",	// 9
			"LIKE",		// 10
			"NOT LIKE",	// 11
			"LIKE",		// 12
			"NOT LIKE",	// 13
			"BETWEEN"	// 14
		};

		/// <summary>
		/// Single-character operators are exposed as char by taking the first character, for
		/// example '=' from "="; the two-character operators stay strings.
		/// </summary>
		public static readonly char OperatorEqual = DbOperatorStrings[0][0];
		public static readonly string OperatorNotEqual = DbOperatorStrings[1];
		public static readonly char OperatorLessThan = DbOperatorStrings[2][0];
		public static readonly char OperatorGreaterThan = DbOperatorStrings[3][0];
		public static readonly string OperatorLessThanOrEqual = DbOperatorStrings[4];
		public static readonly string OperatorGreaterThanOrEqual = DbOperatorStrings[5];
		/// <summary>
		/// Taken from positions 12 and 13, which hold the same text as positions 6 and 7.
		/// </summary>
		public static readonly string OperatorLike = DbOperatorStrings[12];
		public static readonly string OperatorNotLike = DbOperatorStrings[13];
		public static readonly string OperatorBetween = DbOperatorStrings[14];

		/// <summary>
		/// Connection-string keywords. DSN, FILEDSN, UID and PWD are the ODBC spellings.
		/// </summary>
		public const string JetPasswordKey = "jet oledb:database password";
		public const string ProviderKey = "Provider";
		public const string UserIDKey = "User ID";
		public const string PasswordKey = "Password";
		public const string PersistSecurityInfoKey = "Persist Security Info";
		public const string IntegratedSecurityKey = "Integrated Security";
		public const string PathNameKey = "PathName";
		public const string DataSourceKey = "Data Source";
		public const string InitialCatalogKey = "Initial Catalog";
		public const string PacketSizeKey = "Packet Size";
		public const string WorkstationIDKey = "Workstation ID";
		public const string ExtendedPropertiesKey = "Extended Properties";
		public const string DSNKey = "DSN";
		public const string FILEDSNKey = "FILEDSN";
		public const string UIDKey = "UID";
		public const string PWDKey = "PWD";

		/// <summary>
		/// Values for the Provider keyword of an OLE DB connection string.
		/// </summary>
		public const string ACEProvider = "Microsoft.ACE.OLEDB.12.0";
		public const string JetProvider = "Microsoft.Jet.OLEDB.4.0";
		public const string SqlProvider = "SQLOLEDB.1";
	}
}
