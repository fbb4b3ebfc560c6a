/*
 * Maps a ConnectionType to the DatabaseInterface subclass that reads that kind of source, and to
 * the DatabaseSyntaxHelper that holds its quoting rules. Static field initializers build the
 * helpers from the private quote constants. Those initializers run before the static constructor,
 * so the SyntaxHelpers dictionary holds the same instances as the public fields. Both
 * CreateDatabaseInterface overloads pick a subclass with a switch and hand it the connection
 * string and credentials, plus provider parameters for text and SAP IDoc sources. They return the
 * interface only when its IsInstalled reports the driver present, and return null for an
 * unsupported type or a missing driver.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Data.Common;
using System.Xml.Serialization;

using Seagull.Data.XmlSerialization;
using Seagull.Data.ClientBase;
using Seagull.Data.Databases;

using Seagull.Framework.Logging;

using Seagull.Data.Core;
#endregion, Using Directives

namespace Seagull.Data
{
    /// <summary>
    /// Provides a factory for the creation of DatabaseInterface objects
    /// </summary>
    public static class DatabaseInterfaceFactory
    {
        #region Private Constants
        /// <summary>
        /// These constants are the pieces each helper is built from: object-name quotes,
        /// data-literal quotes and the escaped form of the closing object quote.
        /// </summary>
        private const string Quote = "\"";
        private const string SingleQuote = "'";
        /// <summary>
        /// SQL Server string literals are opened with this N-prefixed quote, which marks a Unicode
        /// literal, and closed with a plain single quote.
        /// </summary>
        private const string UnicodeQuote = "N'";

        private const string BackTick = "`";
        private const string OpenBracket = "[";
        private const string CloseBracket = "]";
        /// <summary>
        /// Inside bracketed identifiers a closing bracket is written twice, so the name a]b becomes
        /// [a]]b].
        /// </summary>
        private const string CloseBracketEscaped = "]]";
        /// <summary>
        /// DB2 is given this value for both object quotes and the escaped quote, so its identifiers
        /// are emitted bare.
        /// </summary>
        private const string EmptyString = "";

        #endregion Private Constants

        #region Public Properties

        /// <summary>
        /// Standard quoting
        /// </summary>
        public static DatabaseSyntaxHelper QuotedHelper =
            new DatabaseSyntaxHelper(Quote, Quote, Quote, Quote, Quote);

        /// <summary>
        /// Used for text and SAPIDocServer connections
        /// </summary>
        public static DatabaseSyntaxHelper TextAndSAPIDocServerHelper =
            new DatabaseSyntaxHelper(OpenBracket, CloseBracket, SingleQuote, SingleQuote, CloseBracketEscaped);

        /// <summary>
        /// Used for Microsoft AccessMicrosoft ACE or Jet Engine (access file) connections
        /// </summary>
        public static DatabaseSyntaxHelper MSACEorJetHelper = 
            new DatabaseSyntaxHelper(BackTick, BackTick, SingleQuote, SingleQuote, SingleQuote + SingleQuote);

        /// <summary>
        /// Used for Oracle connections
        /// </summary>
        public static DatabaseSyntaxHelper OracleHelper =
            new DatabaseSyntaxHelper(Quote, Quote, SingleQuote, SingleQuote, Quote + Quote);

        /// <summary>
        /// Used for Microsoft SQLSERVER connections
        /// </summary>
        public static DatabaseSyntaxHelper SqlServerHelper =
            new DatabaseSyntaxHelper(OpenBracket, CloseBracket, UnicodeQuote, SingleQuote, CloseBracketEscaped);

        /// <summary>
        /// Used for DevExpress connections
        /// </summary>
        public static DatabaseSyntaxHelper DevExpressHelper =
            new DatabaseSyntaxHelper(OpenBracket, CloseBracket, SingleQuote, SingleQuote, @"\]");

        /// <summary>
        /// Used for Informix connections
        /// </summary>
        public static DatabaseSyntaxHelper InformixHelper =
            new DatabaseSyntaxHelper(Quote, Quote, SingleQuote, SingleQuote, Quote + Quote);

        /// <summary>
        /// Used for DB2 database 
        /// </summary>
        public static DatabaseSyntaxHelper DB2Helper =
            new DatabaseSyntaxHelper(EmptyString, EmptyString, SingleQuote, SingleQuote, EmptyString);

        /// <summary>
        /// DatabaseSyntaxHelper Objects stored in a dictionary.
        /// Use the ConnectionType as the key to lookup the correct DatabaseSyntaxHelper object.
        /// </summary>
        /// <remarks>
        /// Not all ConnectionTypes are in this dictionary, so use QuotedHelper as the default.
        /// </remarks>
        public static Dictionary<ConnectionType, DatabaseSyntaxHelper> SyntaxHelpers { get; private set; }

        #endregion Public Properties
        
        #region Constructors

        /// <summary>
        /// Dictionary entries point at the public helper instances. If a public field is reassigned
        /// later, the dictionary still holds the old instance.
        /// </summary>
        static DatabaseInterfaceFactory()
        {
            // AccessOleDb and ExcelOleDb share one helper instance, as do Text and SAPIDocServer.
            // OleDb, Odbc and UDL have interfaces created below but no entry here.
            SyntaxHelpers = new Dictionary<ConnectionType, DatabaseSyntaxHelper>
            {
                {ConnectionType.AccessOleDb, MSACEorJetHelper},
                {ConnectionType.ExcelOleDb, MSACEorJetHelper},
                {ConnectionType.DB2, DB2Helper},
                {ConnectionType.Informix, InformixHelper},
                {ConnectionType.Oracle, OracleHelper},
                {ConnectionType.Text, TextAndSAPIDocServerHelper},
                {ConnectionType.SqlServer, DatabaseInterfaceFactory.SqlServerHelper},
                {ConnectionType.SAPIDocServer, TextAndSAPIDocServerHelper},
                {ConnectionType.DevExpress, DevExpressHelper},
                {ConnectionType.NONE, QuotedHelper}
            };
        }
               
        #endregion Constructors

        #region DatabaseInterface CreateDatabaseInterface(DatabaseConnectionData databaseConnectionData, SelectCommandData selectCommandData)

        /// <summary>
        /// Create the database interface for the specified connection data.
        /// </summary>
        /// <param name="databaseConnectionData"></param>
        /// <param name="selectCommandData"></param>
        /// <returns>Specific subclass of DatabaseInterface object based on connectionType</returns>
        public static DatabaseInterface CreateDatabaseInterface(DatabaseConnectionData databaseConnectionData,
            SelectCommandData selectCommandData)
        {
            // A null connection description yields null, so callers must null-check the result
            // here as well as for unknown types and missing drivers.
            if (databaseConnectionData == null)
            {
                return null;
            }

            DatabaseInterface dbInterface;
            // The subclass is chosen by the Type stored in the connection data. The stored
            // credentials go to the constructor; the Access subclass, for example, merges them
            // into its connection string.
            switch (databaseConnectionData.Type)
            {
                case ConnectionType.AccessOleDb:
                    dbInterface = new AccessOleDbDatabaseInterface(databaseConnectionData.ConnectionString,
                        databaseConnectionData.Credentials);
                    break;

                case ConnectionType.ExcelOleDb:
                    dbInterface = new ExcelOleDbDatabaseInterface(databaseConnectionData.ConnectionString,
                        databaseConnectionData.Credentials);
                    break;

                case ConnectionType.Informix:
                    dbInterface = new InformixDatabaseInterface(databaseConnectionData.ConnectionString,
                        databaseConnectionData.Credentials);
                    break;

                case ConnectionType.Oracle:
                    dbInterface = new OracleDatabaseInterface(databaseConnectionData.ConnectionString,
                        databaseConnectionData.Credentials);
                    break;

                case ConnectionType.SqlServer:
                    dbInterface = new SqlServerDatabaseInterface(databaseConnectionData.ConnectionString,
                        databaseConnectionData.Credentials);
                    break;

                // The text interface alone tolerates a null selectCommandData and then receives
                // null provider parameters.
                case ConnectionType.Text:
                    dbInterface = new TextFileDatabaseInterface(databaseConnectionData.ConnectionString,
                        databaseConnectionData.Credentials,
                        selectCommandData == null ? null : selectCommandData.ProviderParameters);
                    break;

                case ConnectionType.SAPIDocServer:
                    dbInterface = new SAPIDocFileDatabaseInterface(databaseConnectionData.ConnectionString,
                        databaseConnectionData.Credentials,
                        selectCommandData.ProviderParameters);
                    break;

                case ConnectionType.OleDb:
                    dbInterface = new OleDbDatabaseInterface(databaseConnectionData.ConnectionString,
                        databaseConnectionData.Credentials);
                    break;

                case ConnectionType.DB2:
                    dbInterface = new DB2DatabaseInterface(databaseConnectionData.ConnectionString,
                        databaseConnectionData.Credentials);
                    break;

                case ConnectionType.Odbc:
                    dbInterface = new ODBCDatabaseInterface(databaseConnectionData.ConnectionString,
                        databaseConnectionData.Credentials);
                    break;

				case ConnectionType.UDL:
					dbInterface = new UDLDatabaseInterface(databaseConnectionData.ConnectionString,
						databaseConnectionData.Credentials);
					break;

                // A type with no case here, such as NONE or DevExpress, gets no interface, even
                // though DevExpress has a syntax helper.
                default:
                    dbInterface = null;
                    break;
            }
            // A constructed interface is discarded when its driver is absent. For DB2 and Informix
            // this happens when IBM.Data.DB2.dll is neither loaded in the process nor found under
            // a netf40 folder on the Path.
            if (dbInterface == null || dbInterface.IsInstalled == false)
            {
                return null;
            }

            return dbInterface;
        } // DatabaseInterface CreateDatabaseInterface(DatabaseConnectionData databaseConnectionData, SelectCommandData selectCommandData)
        #endregion DatabaseInterface CreateDatabaseInterface(DatabaseConnectionData databaseConnectionData, SelectCommandData selectCommandData)

        #region DatabaseInterface CreateDatabaseInterface(ConnectionType connectionType, string connectionString, SelectCommandData selectCommandData)

        /// <summary>
        /// Create the database interface for the specified connection data.
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="connectionString"></param>
        /// <param name="selectCommandData"></param>
        /// <returns>Specific subclass of DatabaseInterface object based on connectionType</returns>
        public static DatabaseInterface CreateDatabaseInterface(ConnectionType connectionType, string connectionString,
            SelectCommandData selectCommandData)
        {
            // NONE is answered before any interface object is built.
            if (connectionType == ConnectionType.NONE)
            {
                return null;
            }

            DatabaseInterface dbInterface;
            switch (connectionType)
            {
                case ConnectionType.AccessOleDb:
                    // This overload has no credentials, so every case passes an empty string. The
                    // connection string must therefore already carry any login the source needs.
                    dbInterface = new AccessOleDbDatabaseInterface(connectionString, "");
                    break;

                case ConnectionType.ExcelOleDb:
                    dbInterface = new ExcelOleDbDatabaseInterface(connectionString, "");
                    break;

                case ConnectionType.Informix:
                    dbInterface = new InformixDatabaseInterface(connectionString, "");
                    break;

                case ConnectionType.Oracle:
                    dbInterface = new OracleDatabaseInterface(connectionString, "");
                    break;

                case ConnectionType.SqlServer:
                    dbInterface = new SqlServerDatabaseInterface(connectionString, "");
                    break;

                case ConnectionType.Text:
                    // As in the other overload, a null selectCommandData gives the text interface
                    // null provider parameters.
                    dbInterface = new TextFileDatabaseInterface(connectionString, string.Empty, selectCommandData == null ? null : selectCommandData.ProviderParameters);
                    break;

                case ConnectionType.SAPIDocServer:
                    dbInterface = new SAPIDocFileDatabaseInterface(connectionString, "", selectCommandData.ProviderParameters);
                    break;

                case ConnectionType.OleDb:
                    dbInterface = new OleDbDatabaseInterface(connectionString, "");
                    break;

                case ConnectionType.DB2:
                    dbInterface = new DB2DatabaseInterface(connectionString, "");
                    break;

                case ConnectionType.Odbc:
                    dbInterface = new ODBCDatabaseInterface(connectionString, "");
                    break;

                case ConnectionType.UDL:
                    dbInterface = new UDLDatabaseInterface(connectionString, "");
                    break;

                // Types without a case yield null here too, matching the other overload.
                default:
                    dbInterface = null;
                    break;
            }
            // The same driver check as the other overload applies, so a type that builds an
            // interface can still return null on a machine without its driver.
            if (dbInterface == null || dbInterface.IsInstalled == false)
            {
                return null;
            }
            return dbInterface;
        } // DatabaseInterface CreateDatabaseInterface(ConnectionType connectionType, string connectionString, SelectCommandData selectCommandData)
        #endregion DatabaseInterface CreateDatabaseInterface(ConnectionType connectionType, string connectionString, SelectCommandData selectCommandData)
    }
}
