/*
 * Supplies, for each connection kind, the text placed before and after a literal value of a
 * provider column type in SQL, and whether that type is fixed length. A hard-coded fallback table
 * built once in the private constructor is consulted first. When a kind or type code is not in
 * that table, answers come from DataTypes schema tables that GetDataTypesSchema reads from a live
 * DbConnection and caches. Nothing else fills those caches, so GetDataTypesSchema must have run
 * for a connection before FindColumnSchema or the schema branch of GetPrefixSuffixSet can find any
 * rows for it. Both caches are guarded by one ReaderWriterLockSlim: FindTypesSchema reads under
 * the read lock and StoreTypesSchema writes under the write lock.
 */
namespace Seagull.Data.Core
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.OleDb;
    using System.Linq;
    using System.Threading;
    using Seagull.Framework.Extensions;
    using Seagull.Framework.Logging;

    /// <summary>
    /// A singleton pattern of statistics over provider specific data types
    /// </summary>
    public class ProviderDataTypesSingleton
    {
        #region Inner Classes

        /// <summary>
        /// One entry of the fallback table. It holds a database type name, the .NET type name as
        /// text, the numeric provider type code, the literal delimiters and a fixed-length flag.
        /// </summary>
        private class ProviderTypeInfo
        {
            public string DbType { get; set; }
            /// <summary>
            /// GetPrefixSuffixSet compares this with the caller's type names by exact,
            /// case-sensitive string equality, so "System.String" must be spelled exactly that way.
            /// </summary>
            public string DotNetType { get; set; }
            public bool IsFixedLength { get; set; }
            /// <summary>
            /// FindFallbackInfo and IsFixedLengthType match the caller's code against this value. A
            /// list may hold the same code twice, and the earlier entry is always the one found.
            /// </summary>
            public int ProviderDbType { get; set; }
            public string LiteralPrefix { get; set; }
            public string LiteralSuffix { get; set; }

            /// <summary>
            /// fixedLength defaults to true, so every entry written without the last argument
            /// counts as fixed length. For example, OleDb char reports true from IsFixedLengthType,
            /// while OleDb nvarchar passes false.
            /// </summary>
            public ProviderTypeInfo(string dbTypeName, string dotNetTypeName, int providerDbType,
                                    string prefix, string suffix, bool fixedLength = true)
            {
                DbType = dbTypeName;
                DotNetType = dotNetTypeName;
                ProviderDbType = providerDbType;
                LiteralPrefix = prefix;
                LiteralSuffix = suffix;
                IsFixedLength = fixedLength;
            }
        }
        #endregion Inner Classes

        #region Constants

        // We are not barred from standardizing similarly named columns from the DataTypes
        // DbMetaDataCollectionName across providers. That is what we are doing.
        private const string ProviderTypeColumnName = "ProviderDbType";
        #endregion Constants


        #region Members

        // Matches DbMetaDataCollectionNames.DataTypes column names across providers
        private readonly List<string> _columnDatabaseTypeNames = new List<string>
                                                                     {
                                                                         "TypeName",     // System Data SqlClient
                                                                         "PROVIDER_TYPE_NAME" // OLEDBEnumerator
                                                                     };

        /// <summary>
        /// Alternative names of the .NET type column in a DataTypes schema row. The list overload
        /// of FindColumnSchema and PrepareColumnInfo hand the whole list to GetColumnValue, so one
        /// lookup serves rows from either provider style.
        /// </summary>
        private readonly List<string> _columnDotNetTypeNames = new List<string>
                                                                   {
                                                                       "DataType", // System Data SqlClient
                                                                       "FRAMEWORK_TYPE"    // OLEDBEnumerator
                                                                   };

        /// <summary>
        /// Only PrepareColumnInfo reads this list. Its first entry is the ProviderTypeColumnName
        /// constant, which FindColumnSchema uses alone as a literal column name.
        /// </summary>
        private readonly List<string> _columnProviderTypeNames = new List<string>
                                                                     {
                                                                         ProviderTypeColumnName, // EnterpriseDT
                                                                         "PROVIDER_TYPE"         // OLEDBEnumerator
                                                                     };

        /// <summary>
        /// FindColumnPrefixSuffix, GetPrefixSuffixSet and PrepareColumnInfo use this list to read a
        /// row's literal prefix under either provider's column name.
        /// </summary>
        private readonly List<string> _columnPrefixNames = new List<string>
                                                               {
                                                                   "LiteralPrefix", // System Data SqlClient
                                                                   "LITERAL_PREFIX" // OLEDBEnumerator
                                                               };

        /// <summary>
        /// Counterpart of the prefix list, read at the same three places for the literal suffix.
        /// </summary>
        private readonly List<string> _columnSuffixNames = new List<string>
                                                               {
                                                                   "LiteralSuffix", // System Data SqlClient
                                                                   "LITERAL_SUFFIX" // OLEDBEnumerator
                                                               };

        /// <summary>
        /// These delimiters are used only by the DateTime entries of the MsSqlClient and OleDbExcel
        /// fallback lists, so such a literal is written between two # marks.
        /// </summary>
        private const string TimestampPrefix = "#", TimestampSuffix = "#";

        // Cached DataTypes schemas, if available, with the full range of data type schema information. 
        // The output from DbConnection.GetSchema(DbMetaDataCollectionNames.DataTypes)
        private Dictionary<ConnectionType, DataTable> _dataTypesSchemaDictionary =
                                                      new Dictionary<ConnectionType, DataTable>();

        /// <summary>
        /// Schema cache for the OLEDB, ODBC and UDL kinds, keyed by the full connection string. The
        /// default string comparer is ordinal, so strings that differ in case, spacing or keyword
        /// order are separate keys, each with its own fetched table.
        /// </summary>
        private Dictionary<string, DataTable> _dataTypesSchemaDictionary2 = new Dictionary<string, DataTable>();

        // Keep track of the various DataTypes schemas as either 
        //  *) as a native client collection (e.g., Microsoft Excel OLE tables)
        //  *) as a provider driver collection (e.g., Microsoft Jet Excel OLE tables)
        private Dictionary<ConnectionType, List<ProviderTypeInfo>> _fallbackValues;

        // It would be best to write a custom thread wrapper to deal with all possible thread
        // based synchronization schemes.
        private readonly ReaderWriterLockSlim _collectionLock = new ReaderWriterLockSlim();
        #endregion Members

        #region Properties

        /// <summary>
        /// Gives the first prefix column name, "LiteralPrefix", for callers that need one concrete
        /// column name rather than the list of alternatives.
        /// </summary>
        public string PrimaryPrefixColumn
        {
            get { return _columnPrefixNames.First(); }
        }

        /// <summary>
        /// Gives the first suffix column name, "LiteralSuffix", matching PrimaryPrefixColumn.
        /// </summary>
        public string PrimarySuffixColumn
        {
            get { return _columnSuffixNames.First(); }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// The constructor is private so that the only instance comes from _lazyInstance. It fills
        /// only the fallback table; both schema caches start empty.
        /// </summary>
        private ProviderDataTypesSingleton()
        {
            #region And now, the raw data

            // Keyed by connection kind. Each list maps provider type codes to delimiters and fixed
            // length. FindColumnPrefixSuffix and GetPrefixSuffixSet consult it before any cached
            // schema, and IsFixedLengthType consults nothing else. Nothing in this class writes to
            // it after this assignment. The MsSqlClient and OleDbExcel lists hold the same six
            // entries, and in each of them BigBinary and VarBinary share code 204, so a lookup by
            // that code finds BigBinary.
            _fallbackValues = new Dictionary<ConnectionType, List<ProviderTypeInfo>>()
                                  {
                                      {
                                          ConnectionType.MsSqlClient, new List<ProviderTypeInfo>
                                                                          {
                                                                              new ProviderTypeInfo("BigBinary", "System.Byte[]", 204, "0x", "", false),
                                                                              new ProviderTypeInfo("DateTime", "System.DateTime", 7,
                                                                                                   TimestampPrefix, TimestampSuffix),
                                                                              new ProviderTypeInfo("LongBinary", "System.Byte[]", 205, "0x", "", false),
                                                                              new ProviderTypeInfo("LongText", "System.String", 203, "'", "'", false),
                                                                              new ProviderTypeInfo("VarBinary", "System.Byte[]", 204, "0x", "", false),
                                                                              new ProviderTypeInfo("VarChar", "System.String", 202, "'", "'", false)
                                                                          }
                                      },
                                      {
                                          ConnectionType.EnterpriseDT, new List<ProviderTypeInfo>
                                                                           {
                                                                               new ProviderTypeInfo("Binary", "System.Byte[]", 15, "'", "'"),
                                                                               new ProviderTypeInfo("Char", "System.String", 12, "'", "'"),
                                                                               new ProviderTypeInfo("Clob", "System.String", 21, "'", "'", false),
                                                                               new ProviderTypeInfo("Date", "System.DateTime", 9, "'", "'"),
                                                                               new ProviderTypeInfo("DbClob", "System.String", 23, "'", "'"),
                                                                               new ProviderTypeInfo("Graphic", "System.String", 18, "G'", "'"),
                                                                               new ProviderTypeInfo("LongVarBinary", "System.Byte[]", 17, "'", "'", false),
                                                                               new ProviderTypeInfo("LongVarChar", "System.String", 14, "'", "'", false),
                                                                               new ProviderTypeInfo("LongVarGraphic", "System.String", 20, "G'", "'", false),
                                                                               new ProviderTypeInfo("Time", "System.TimeSpan", 10, "'", "'"),
                                                                               new ProviderTypeInfo("Timestamp", "System.DateTime", 11, "'", "'"),
                                                                               new ProviderTypeInfo("VarBinary", "System.Byte[]", 16, "'", "'", false),
                                                                               new ProviderTypeInfo("VarChar", "System.String", 13, "'", "'", false),
                                                                               new ProviderTypeInfo("VarGraphic", "System.String", 19, "G'", "'", false)
                                                                           }
                                      },
                                      {
                                          ConnectionType.OleDbExcel, new List<ProviderTypeInfo>
                                                                         {
                                                                             new ProviderTypeInfo("BigBinary", "System.Byte[]", 204, "0x", "", false),
                                                                             new ProviderTypeInfo("DateTime", "System.DateTime", 7,
                                                                                                   TimestampPrefix, TimestampSuffix),
                                                                             new ProviderTypeInfo("LongBinary", "System.Byte[]", 205, "0x", "", false),
                                                                             new ProviderTypeInfo("LongText", "System.String", 203, "'", "'", false),
                                                                             new ProviderTypeInfo("VarBinary", "System.Byte[]", 204, "0x", "", false),
                                                                             new ProviderTypeInfo("VarChar", "System.String", 202, "'", "'", false)
                                                                         }
                                      },
                                      {
                                          ConnectionType.OleDbVfp, new List<ProviderTypeInfo>
                                                                       {
                                                                           new ProviderTypeInfo("Char", "System.String", 12, "'", "'"),
                                                                           new ProviderTypeInfo("Date", "System.DateTime", 9, "'", "'"),
                                                                           new ProviderTypeInfo("LongVarChar", "System.String", 14, "'", "'", false),
                                                                           new ProviderTypeInfo("Time", "System.TimeSpan", 10, "'", "'"), 
                                                                           new ProviderTypeInfo("Timestamp", "System.DateTime", 11, "'", "'"), 
                                                                           new ProviderTypeInfo("VarChar", "System.String", 13, "'", "'", false)
                                                                       }
                                      }
                                      , {
                                            ConnectionType.OleDb, new List<ProviderTypeInfo>
                                                                      {
                                                                          new ProviderTypeInfo("binary", "System.Byte[]", 1, "0x", ""),
                                                                          new ProviderTypeInfo("char", "System.String", 3, "'", "'"),
                                                                          new ProviderTypeInfo("date", "System.DateTime", 31, "{ts '", "'}"),
                                                                          new ProviderTypeInfo("datetime", "System.DateTime", 4, "{ts '", "'}"),
                                                                          new ProviderTypeInfo("datetime2", "System.DateTime", 33, "{ts '", "'}", false),
                                                                          new ProviderTypeInfo("datetimeoffset", "System.DateTimeOffset", 34, "{ts '", "'}", false),
                                                                          new ProviderTypeInfo("image", "System.Byte[]", 7, "0x", "", false),
                                                                          new ProviderTypeInfo("nchar", "System.String", 10, "N'", "'"),
                                                                          new ProviderTypeInfo("ntext", "System.String", 11, "N'", "'", false),
                                                                          new ProviderTypeInfo("nvarchar", "System.String", 12, "N'", "'", false),
                                                                          new ProviderTypeInfo("smalldatetime", "System.DateTime", 15, "{ts '", "'}"),
                                                                          new ProviderTypeInfo("text", "System.String", 18, "'", "'", false),
                                                                          new ProviderTypeInfo("time", "System.TimeSpan", 32, "{ts '", "'}", false),
                                                                          new ProviderTypeInfo("timestamp", "System.Byte[]", 19, "0x", ""),
                                                                          new ProviderTypeInfo("uniqueidentifier", "System.Guid", 14, "'", "'"),
                                                                          new ProviderTypeInfo("varbinary", "System.Byte[]", 21, "0x", "", false),
                                                                          new ProviderTypeInfo("varchar", "System.String", 22, "'", "'", false)
                                                                      } 
                                        }
                                      , {
                                            ConnectionType.OracleNative, new List<ProviderTypeInfo>
                                                                            {
                                                                                new ProviderTypeInfo("CHAR", "System.String", 104, "'", "'"),
                                                                                new ProviderTypeInfo("CLOB", "System.String", 105, "'", "'"),
                                                                                new ProviderTypeInfo("DATE", "System.DateTime", 106, "TO_DATE('", "','YYYY-MM-DD HH24:MI:SS')"),
                                                                                new ProviderTypeInfo("INTERVAL DAY TO SECOND", "System.TimeSpan", 114, "TO_DSINTERVAL('", "')"),
                                                                                new ProviderTypeInfo("INTERVAL YEAR TO MONTH", "System.long", 115, "TO_YMINTERVAL('", "')"),
                                                                                new ProviderTypeInfo("LONG", "System.String", 109, "'", "'", false),
                                                                                new ProviderTypeInfo("NCHAR", "System.String", 117, "N'", "'"),
                                                                                new ProviderTypeInfo("NCLOB", "System.String", 116, "N'", "'", false),
                                                                                new ProviderTypeInfo("NVARCHAR2", "System.String", 119, "N'", "'", false),
                                                                                new ProviderTypeInfo("RAW", "System.Byte[]", 120, "HEXTORAW('", "')", false),
                                                                                new ProviderTypeInfo("TIMESTAMP", "System.DateTime", 123, "TO_TIMESTAMP('", "','YYYY-MM-DD HH24:MI:SS.FF')"),
                                                                                new ProviderTypeInfo("TIMESTAMP WITH LOCAL TIME ZONE", "System.DateTime", 124, "TO_TIMESTAMP_TZ('", "','YYYY-MM-DD HH24:MI:SS.FF')"),
                                                                                new ProviderTypeInfo("TIMESTAMP WITH TIME ZONE", "System.DateTime", 125, "TO_TIMESTAMP_TZ('", "','YYYY-MM-DD HH24:MI:SS.FF TZH:TZM')"),
                                                                                new ProviderTypeInfo("VARCHAR2", "System.String", 126, "'", "'", false),
                                                                                new ProviderTypeInfo("XMLTYPE", "System.String", 127, "XMLType('", "')", false)
                                                                            }
                                        }
                                  };
            #endregion

        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// A Lazy&lt;T&gt; built with only a factory is thread-safe by default. Concurrent first
        /// reads of Instance therefore still construct exactly one object and share it.
        /// </summary>
        private static readonly Lazy<ProviderDataTypesSingleton> _lazyInstance = new Lazy<ProviderDataTypesSingleton>(() => new ProviderDataTypesSingleton());

        public static ProviderDataTypesSingleton Instance => _lazyInstance.Value;
		/// <summary>
		/// Receives the Assert messages for bad input and the Warning logged when opening a
		/// connection or reading its schema fails.
		/// </summary>
		private Log _logger = new Log();

        /// <summary>
        /// Get the list of column data types as supplied by the provider
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="dbConnection">DbConnection to introspect for a supplied column data type list.</param>
        /// <param name="exception"></param>
        /// <returns>Null if the DbConnection was closed, or had a ConnectionString property causing exception.</returns>
        public DataTable GetDataTypesSchema(ConnectionType connectionType, DbConnection dbConnection, out Exception exception)
        {
            // This stays null unless DoesSchemaCollectionExist sets it. A failure in Open or
            // GetSchema is logged and returns null without filling it in.
            exception = null;

            // A null connection returns null before any cache lookup, even when a table is already
            // cached for this connection kind.
            if (dbConnection == null)
            {
                _logger.Assert("Missing DbConnection input parameter.");
                return null;
            }

            DataTable dataTypesSchema;
            // This uses the same keying switch as StoreTypesSchema below. The two must stay in
            // step, or a stored table would never be found again and every call would fetch a
            // fresh one.
            switch (connectionType)
            {
                case ConnectionType.OLEDB:
                case ConnectionType.ODBC:
                case ConnectionType.UDL:
                    dataTypesSchema = FindTypesSchema(connectionType, dbConnection.ConnectionString);
                    break;
                default:
                    dataTypesSchema = FindTypesSchema(connectionType);
                    break;
            }
            // A cache hit returns without touching the connection, so the connection need not be
            // open or even reachable.
            if (dataTypesSchema != null)
            {
                return dataTypesSchema;
            }

            // This checks that the provider offers a DataTypes collection before opening anything.
            // A false result returns null and passes back any exception the check reported.
            if (!DatabaseUtility.DoesSchemaCollectionExist(dbConnection, DbMetaDataCollectionNames.DataTypes, out exception))
            {
                return null;
            }
            
            // The flag is true only when this method opened the connection. The finally block then
            // closes a connection this method opened and leaves an already open one as the caller
            // had it.
            bool alreadyOpen = false;
            try
            {
                if (!dbConnection.IsOpen())
                {
                    dbConnection.Open();
                    alreadyOpen = true;
                }

                // This reads the DataTypes metadata collection. The table is cached as returned
                // and later matched on columns such as ProviderDbType, DataType, LiteralPrefix and
                // LiteralSuffix.
                dataTypesSchema = dbConnection.GetSchema(DbMetaDataCollectionNames.DataTypes);
                if (dataTypesSchema == null)
                {
                    _logger.Assert("Unable to GetSchema(DataTypes).");
                    return null;
                }
            }
            catch (Exception exc)
            {
                // Any exception from Open or GetSchema is logged as a flattened message and gives
                // null. Nothing is stored, so the next call tries the connection again.
                _logger.Warning(exc.FlattenMessage());
                return null;
            }
            finally
            {
                if (alreadyOpen && dbConnection != null)
                {
                    // The connection closes before the table is stored. A DataTable returned by
                    // GetSchema is disconnected, so the cached copy does not need the connection
                    // afterwards.
                    dbConnection.Close();
                }
            }

            // If two threads miss the cache at the same time, each fetches a schema. Whichever
            // stores last replaces the other's table under the same key.
            switch (connectionType)
            {
                case ConnectionType.OLEDB:
                case ConnectionType.ODBC:
                case ConnectionType.UDL:
                    StoreTypesSchema(connectionType, dataTypesSchema, dbConnection.ConnectionString);
                    break;
                default:
                    StoreTypesSchema(connectionType, dataTypesSchema);
                    break;
            }
            // The fresh table is the same object now held in the cache, so any change a caller
            // makes to it is seen by later lookups.
            return dataTypesSchema;
        }

        /// <summary>
        /// Find the expression for a caller supplies provider data type
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="providerColumnType"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        /// <remarks>
        /// With multi-threading of the providerColumnType consumption, should be able to issue non-overlapping mutex resource requests
        /// that does not essentially block applications.
        /// </remarks>
        public DataRow FindColumnSchema(ConnectionType connectionType, int providerColumnType, string connectionString = null)
        {
            // This reads only the cache and never opens a connection. A kind for which
            // GetDataTypesSchema has stored nothing therefore gives null.
            DataTable types;
            switch (connectionType)
            {
                case ConnectionType.OLEDB:
                case ConnectionType.ODBC:
                case ConnectionType.UDL:
                    types = FindTypesSchema(connectionType, connectionString);
                    break;
                default:
                    types = FindTypesSchema(connectionType);
                    break;
            }

            // Only a table with a column literally named ProviderDbType is searched. A table
            // without that column returns null here, even if it names its code column otherwise.
            if (types == null || !types.Columns.Contains(ProviderTypeColumnName))
            {
                return null;
            }

            foreach (DataRow type in types.Rows)
            {
                // Rows with no type code are skipped rather than compared.
                if (type[ProviderTypeColumnName] == null || type[ProviderTypeColumnName] == DBNull.Value)
                {
                    continue;
                }

                // The value is unboxed as int, so the column must hold Int32 values. The first row
                // whose code equals providerColumnType is returned, so rows after it with the same
                // code are never reached.
                if ((int)type[ProviderTypeColumnName] == providerColumnType)
                {
                    return type;
                }
            }

            // An empty table, or no matching row, gives null.
            return null;
        }

        /// <summary>
        /// Can be used to fill in an Expression column in the DataGrid, for
        /// whatever data type of a given provider source.
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="providerColumnType">Follows the DbType.PROVIDER_TYPE cross reference technique to ...</param>
        /// <param name="prefix"></param>
        /// <param name="suffix"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public bool FindColumnPrefixSuffix(ConnectionType connectionType, int providerColumnType,
                                           out string prefix, out string suffix, string connectionString = null)
        {
            // The caller sees these single-quote defaults when false is returned.
            prefix = "'";
            suffix = "'";

            // The fallback table takes priority over any cached schema. For example,
            // ConnectionType.OleDb with code 12 finds nvarchar, sets N' and ', and returns true
            // without reading a schema.
            var info = FindFallbackInfo(connectionType, providerColumnType);
            if (info != null)
            {
                prefix = info.LiteralPrefix;
                suffix = info.LiteralSuffix;
                return true;
            }

            // This is reached only when the kind is not in the fallback table or has no entry for
            // this code. A cached schema row then decides the result, and no cached table means
            // false.
            DataRow dataType = FindColumnSchema(connectionType, providerColumnType, connectionString);
            if (dataType == null)
            {
                return false;
            }
            // The as string cast gives null when the value is not a string. So true can come back
            // with a null prefix or suffix in place of the quote defaults.
            prefix = dataType.GetColumnValue(_columnPrefixNames) as string;
            suffix = dataType.GetColumnValue(_columnSuffixNames) as string;

            return true;
        }

        /// <summary>
        /// Can be used to fill in an Expression column in the DataGrid, for
        /// whatever data type of a given provider source.
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="dotNetTypes"></param>
        /// <param name="prefixAndSuffix"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public bool GetPrefixSuffixSet(ConnectionType connectionType, List<string> dotNetTypes,
                                        List<Tuple<string, string>> prefixAndSuffix, string connectionString = null)
        {
            // Unknown and Premium are refused up front, as are null lists. In that case
            // prefixAndSuffix is left as the caller passed it.
            if (connectionType == ConnectionType.Unknown || connectionType == ConnectionType.Premium
                || dotNetTypes == null || prefixAndSuffix == null)
            {
                _logger.Assert("bad parameter");
                return false;
            }

            // The caller's list is emptied first, so it ends up holding only the pairs from this
            // call.
            prefixAndSuffix.Clear();
            // A kind listed in the fallback table is answered only from that table, even when a
            // schema table is also cached for it.
            if (_fallbackValues.Keys.Contains(connectionType))
            {
                try
                {
                    IEnumerable<ProviderTypeInfo> info = null;
                    if (_fallbackValues[connectionType] != null)
                    {
                        // This keeps the fallback entries whose .NET type name is in dotNetTypes.
                        // For OleDb with only "System.String", six entries match and give two
                        // distinct pairs, (' , ') and (N' , '), in table order.
                        info = _fallbackValues[connectionType].Where(info1 => dotNetTypes.Contains(info1.DotNetType));
                    }

                    if (info != null)
                    {
                        foreach (var item in info)
                        {
                            // Pairs are kept distinct by value. Unlike the schema branch below,
                            // this branch also keeps a pair with an empty side, such as ("0x", "")
                            // for OleDb System.Byte[].
                            if (!prefixAndSuffix.Any(pair => pair.Item1 == item.LiteralPrefix
                                                                && pair.Item2 == item.LiteralSuffix))
                            {
                                prefixAndSuffix.Add(new Tuple<string, string>(item.LiteralPrefix, item.LiteralSuffix));
                            }
                        }
                    }
                }
                catch
                {
                    
                }
            }
            else
            {
                // For kinds outside the fallback table, the matching rows come from the cached
                // schema. With nothing cached, or no row matching, the result is false.
                List<DataRow> dataTypes = FindColumnSchema(connectionType, dotNetTypes, connectionString);
                if (dataTypes == null || dataTypes.Count == 0)
                {
                    return false;
                }
            
                try
                {
                    foreach (var dataType in dataTypes)
                    {
                        var prefix = dataType.GetColumnValue(_columnPrefixNames) as string;
                        var suffix = dataType.GetColumnValue(_columnSuffixNames) as string;

                        // A row is skipped only when both prefix and suffix are null, empty or
                        // whitespace. One non-blank side is enough to keep the pair.
                        if (!string.IsNullOrWhiteSpace(prefix) || !string.IsNullOrWhiteSpace(suffix))
                        {
                            // This is the same value-based duplicate check as the fallback branch,
                            // so the order of first appearance is kept.
                            if (!prefixAndSuffix.Any(pair => pair.Item1 == prefix && pair.Item2 == suffix))
                            {
                                prefixAndSuffix.Add(new Tuple<string, string>(prefix, suffix));
                            }
                        }
                    }
                }
                catch
                {
                    
                }
            }

            // Success means at least one pair was collected. An exception in either loop ends that
            // loop without being reported, and pairs added before it still count.
            return prefixAndSuffix.Count > 0;
        }

        /// <summary>
        /// Determine whether a provider data type is of fixed length.
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="providerDataType"></param>
        /// <returns></returns>
        public bool IsFixedLengthType(ConnectionType connectionType, int providerDataType)
        {
            // This is answered from the fallback table alone. Kinds or codes not found there
            // report false, the same as a variable-length type, so false does not show that the
            // type is known.
            if(!_fallbackValues.ContainsKey(connectionType))
            {
                return false;
            }

            var info = _fallbackValues[connectionType];
            if (info == null)
            {
                return false;
            }

            // The first entry with the code wins. For example, OleDb code 3 (char) gives true, and
            // code 12 (nvarchar) gives false.
            var entry = info.FirstOrDefault(info1 => info1.ProviderDbType == providerDataType);
            if (entry == null)
            {
                return false;
            }

            return entry.IsFixedLength;
        }
        #endregion Methods

        #region Double checked locking of a DataTable having collected the .NET provider types

        /// <summary>
        /// Reads the cached DataTypes schema under a read lock. OLEDB, ODBC and UDL tables are
        /// keyed by connection string, so two such connections to different sources keep separate
        /// tables. Every other kind is keyed by its ConnectionType alone. For the string-keyed
        /// kinds, a null connectionString finds nothing. Returns null when nothing is cached yet.
        /// </summary>
        private DataTable FindTypesSchema(ConnectionType connectionType, string connectionString = null)
        {
            // This starts null, so a miss falls through to the final return and yields null.
            DataTable dataTypesSchema = null;
            // The read lock lets any number of lookups run together but waits while
            // StoreTypesSchema holds the write lock.
            _collectionLock.EnterReadLock();
            try
            {
                // For connections that do not share a particular type for the whole system, e.g., MS security handling, 
                // then a cache of strings is unnecessary.
                switch (connectionType)
                {
                    case ConnectionType.OLEDB:
                    case ConnectionType.ODBC:
                    case ConnectionType.UDL:
                        // A null connection string is tested before TryGetValue, because
                        // Dictionary rejects a null key by throwing.
                        if (connectionString != null && _dataTypesSchemaDictionary2.TryGetValue(connectionString, out dataTypesSchema))
                        {
                            return dataTypesSchema;
                        }
                        break;

                    default:
                        if (_dataTypesSchemaDictionary.TryGetValue(connectionType, out dataTypesSchema))
                        {
                            return dataTypesSchema;
                        }
                        break;
                }
            }
            finally
            {
                // The lock is released in finally, which also runs on the early returns inside the
                // try, so every path leaves it released.
                _collectionLock.ExitReadLock();
            }

            return dataTypesSchema;
        }

        /// <summary>
        /// Adds a schema table under the write lock, using the same keying rule as FindTypesSchema.
        /// If the key is already present, the stored table is replaced.
        /// </summary>
        private void StoreTypesSchema(ConnectionType connectionType, DataTable dataTypesSchema, string connectionString = null)
        {
            // This lock is exclusive: it waits for current readers to leave and blocks new ones
            // until the table is stored.
            _collectionLock.EnterWriteLock();
            try
            {
                switch (connectionType)
                {
                    case ConnectionType.OLEDB:
                    case ConnectionType.ODBC:
                    case ConnectionType.UDL:
                        // The connection string is the key here, so it must not be null; the
                        // Dictionary indexer throws ArgumentNullException for a null key.
                        _dataTypesSchemaDictionary2[connectionString] = dataTypesSchema;
                        break;
                    default:
                        // Every kind other than the three string-keyed ones shares a single table
                        // per ConnectionType, whichever connection first supplied it.
                        _dataTypesSchemaDictionary[connectionType] = dataTypesSchema;
                        break;
                }
            }
            finally
            {
                _collectionLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// This collects every cached schema row whose .NET type name is in dotNetTypes, for
        /// GetPrefixSuffixSet. Unlike the int overload, it can return many rows.
        /// </summary>
        private List<DataRow> FindColumnSchema(ConnectionType connectionType, List<string> dotNetTypes, string connectionString)
        {
            // This repeats GetPrefixSuffixSet's parameter check, so the method gives null on bad
            // input regardless of its caller.
            if (connectionType == ConnectionType.Unknown || connectionType == ConnectionType.Premium
                || dotNetTypes == null)
            {
                _logger.Assert("bad parameter");
                return null;
            }

            DataTable types;
            switch (connectionType)
            {
                case ConnectionType.OLEDB:
                case ConnectionType.ODBC:
                case ConnectionType.UDL:
                    types = FindTypesSchema(connectionType, connectionString);
                    break;
                default:
                    types = FindTypesSchema(connectionType);
                    break;
            }

            // The table must still have a ProviderDbType column, even though rows are matched on
            // the .NET type column instead.
            if (types == null || !types.Columns.Contains(ProviderTypeColumnName))
            {
                return null;
            }

            // An empty list, rather than null, means a table was found but no row matched;
            // GetPrefixSuffixSet treats both as failure.
            List<DataRow> matched = new List<DataRow>();
            string netType;
            foreach (DataRow type in types.Rows)
            {
                // Both the SqlClient and OLE DB names for the .NET type column are passed. A
                // non-string value becomes null and the row is skipped.
                netType = type.GetColumnValue(_columnDotNetTypeNames) as string;

                // List.Contains uses ordinal string equality here, so "System.string" in the
                // caller's list would not match a row holding "System.String".
                if (netType == null || !dotNetTypes.Contains(netType))
                {
                    continue;
                }

                // Rows are added in table order, which later decides the order of pairs in
                // GetPrefixSuffixSet.
                matched.Add(type);
            }

            return matched;
        }

        /// <summary>
        /// Used by FindColumnPrefixSuffix. It returns the first entry with the given code, or null
        /// when the kind is absent, its list is null, or no code matches.
        /// </summary>
        private ProviderTypeInfo FindFallbackInfo(ConnectionType connectionType, int providerColumnType)
        {
            if (!_fallbackValues.Keys.Contains(connectionType)
                || _fallbackValues[connectionType] == null)
            {
                return null;
            }

            return _fallbackValues[connectionType].FirstOrDefault(item => item.ProviderDbType == providerColumnType);
        }
        #endregion Double checked locking of a DataTable having collected the .NET provider types

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled only when the
        /// DEBUG symbol is defined. In other builds, the call and the evaluation of its arguments
        /// are removed.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void PrintFallbackColumnTypeInfo(ConnectionType connectionType, DataTable dataTypesSchema)
        {   
            // A null table returns at once.
            if (dataTypesSchema == null)
            {
                return;
            }

            Dictionary<string, ProviderTypeInfo> columnTypeValues = new Dictionary<string, ProviderTypeInfo>();
            foreach (DataRow row in dataTypesSchema.Rows)
            {
            }

            var sortedRange = from pair in columnTypeValues
                              orderby pair.Key
                              select pair.Value;

            foreach (var columnEntry in sortedRange)
            {
            }
        }

        /// <summary>
        /// This is also DEBUG-only. It turns one DataTypes schema row into a ProviderTypeInfo and
        /// adds it to columnTypeValues, keyed by database type name.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void PrepareColumnInfo(ConnectionType connectionType,
            DataRow row, Dictionary<string, ProviderTypeInfo> columnTypeValues)
        {
            string prefix = row.GetColumnValue(_columnPrefixNames) as string;
            string suffix = row.GetColumnValue(_columnSuffixNames) as string;

            // Rows with no usable delimiter on either side are left out, the same rule
            // GetPrefixSuffixSet applies to schema rows.
            if (string.IsNullOrWhiteSpace(prefix) &&
                string.IsNullOrWhiteSpace(suffix))
            {
                return;
            }

            // The database type name is read under either the SqlClient or the OLE DB column name
            // and becomes the dictionary key below.
            string typeName = row.GetColumnValue(_columnDatabaseTypeNames) as string;
            string netType = row.GetColumnValue(_columnDotNetTypeNames) as string;
            // The provider code must come back as a boxed Int32 for this unboxing cast to succeed.
            int itemType = (int)row.GetColumnValue(_columnProviderTypeNames);

            // A row with a blank type name is dropped, since it would have no usable key.
            if (string.IsNullOrWhiteSpace(typeName))
            {
                return;
            }

            // Only the first row for a given type name is kept; later rows with that name are
            // ignored.
            if(columnTypeValues.Keys.Contains(typeName))
            {
                // Already in the collection
                return;
            }

            // Entries added here get the constructor's default fixed-length value of true, because
            // no length flag is read from the row.
            columnTypeValues.Add(typeName, new ProviderTypeInfo(typeName, netType, itemType, prefix, suffix));
        }
    }
}
