/*
 * Builds SQL text and connection-string pieces. CreateSortClause and CreateSimpleWhereClause turn
 * SortData lists and SqlComponents into sort and filter text, quoting names through FieldName and
 * criteria through GetEscapedAndQuotedCriteria. Credentials move between a plain connection string
 * and an encrypted token. GetConnectionStringWithEncryptedCredentials strips the user and password
 * keys and passes them to Base64Encryptor.Encrypt, while
 * GetConnectionStringWithUsernameAndPassword decrypts them and appends the keys back; both pick
 * key names per ConnectionType. For Access, Excel, OLEDB and UDL the password key depends on
 * GetMicrosoftOLEDbEngineType, which detects the installed engine once and caches the answer in a
 * static field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Utility;
using Microsoft.Win32;

namespace Seagull.Data.Core
    {
    public class DatabaseUtility
    {
        /// <summary>
        /// Unknown is 0, so the static field's default value means "not yet detected", and None
        /// means neither engine was found. AceOLEDb12 and JetOLEDb400 are aliases holding the same
        /// values as ACE and JET.
        /// </summary>
        public enum MicrosoftOLEDbEngineType
        {
            Unknown = 0,
            ACE,
            JET,
            None,
            AceOLEDb12 = ACE, JetOLEDb400 = JET,
        }
        private static MicrosoftOLEDbEngineType _OLEDbType;


        /// <summary>
        /// Returns only the comma-separated list, without an ORDER BY keyword. Single-table queries
        /// use column names alone; others use fully qualified names. Example: A ascending then B
        /// descending gives "A , B DESC", with each name in its quoted form, and ascending entries
        /// keep a trailing space.
        /// </summary>
        public static string CreateSortClause(List<SortData> sortData, bool isSingleTable)
        {
            if (sortData == null || sortData.Count() == 0)
            {
                new Log().Assert("missing sort data");
                return string.Empty;
            }

            StringBuilder sortString = new StringBuilder(200);
            bool first = true;
            foreach (SortData entry in sortData)
            {
                if (!first)
                    sortString.Append(", ");

                if (isSingleTable)
                {
                    sortString.Append(entry.FieldName.ColumnNameQuotedAndEscaped);
                }
                else
                {
                    sortString.Append(entry.FieldName.FullyQualifiedWithQuotesEscaped);
                }

                sortString.Append(" ");
                if (entry.SortDirection == SortDirection.Descending)
                    sortString.Append("DESC");

                first = false;
            }

            return sortString.ToString();
        }

        /// <summary>
        /// Writes one condition per QueryData, wraps each in that entry's OpenBrace and CloseBrace
        /// text, and links it to the next entry with the entry's own LogicalOperator. The result
        /// has no WHERE keyword. Null or empty input logs an assertion and returns an empty string.
        /// </summary>
        public static string CreateSimpleWhereClause(SqlComponents sqlComponents)
        {
            if (sqlComponents == null || sqlComponents.Queries == null || sqlComponents.Queries.Count() == 0)
            {
                new Log().Assert("Incomplete SqlComponents");
                return string.Empty;
            }
            bool isSingleTable = IsSingleTable(sqlComponents.Joins);
            List<QueryData> queries = sqlComponents.Queries;
            StringBuilder whereClause = new StringBuilder(200);
            // seqNumber counts entries so that the connector is written after every entry except
            // the last.
            int seqNumber = 0;

            foreach (QueryData queryData in queries)
            {
                seqNumber = seqNumber + 1;
                whereClause.Append(queryData.OpenBrace);
                // A space is added only when the text so far ends in 'T', which keeps a word
                // ending there apart from the field name that follows.
                if (whereClause.Length > 0 && whereClause[whereClause.Length - 1] == 'T')
                    whereClause.Append(' ');

                // A prompted entry is skipped when prompts are ignored, and any entry is skipped
                // when filter variables are supplied and its data fails validation. "1 = 1" then
                // acts as an always-true condition, so the surrounding braces and AND/OR
                // connectors stay well-formed.
                bool isInvalidPromptedQuery = (queryData.IsPrompted && sqlComponents.IgnoreQueryPrompts) ||
                                                (sqlComponents.FilterVariables != null && !(queryData.IsDataValid(sqlComponents.FilterVariables)));

                if (isInvalidPromptedQuery)
                {
                    // We accept "empty" promts or presented by the user themselves, so we Dont add this as a clause
                    whereClause.Append("1 = 1");
                    //// if there are no other clauses in this entire where clause, this will make it work
                }
                else
                {
                    // The left side is LeftLiteral when there is no field. It is the fully
                    // qualified name when several tables are joined and a table name is known, and
                    // otherwise the column alone.
                    if (queryData.FieldName == null)
                        whereClause.Append(queryData.LeftLiteral);
                    else
                        if (!isSingleTable && !string.IsNullOrEmpty(queryData.FieldName.TableName))
                        whereClause.Append(queryData.FieldName.FullyQualifiedWithQuotesEscaped);
                    else
                        whereClause.Append(queryData.FieldName.ColumnNameQuotedAndEscaped);

                    // These branches depend on DbOperator's declaration order. Values up to
                    // GreaterThanOrEqual, plus Like and NotLike, are plain binary comparisons
                    // written through DbOperatorStrings.
                    if (queryData.Operator <= DbOperator.GreaterThanOrEqual || queryData.Operator == DbOperator.Like || queryData.Operator == DbOperator.NotLike)
                    {
                        // The exact text NULL becomes an IS test instead of a comparison. NotEqual
                        // gives "IS NOT NULL", and every other operator in this group gives "IS
                        // NULL".
                        if (queryData.Criteria == "NULL")
                        {
                            whereClause.Append(" IS ");
                            if (queryData.Operator == DbOperator.NotEqual)
                                whereClause.Append("NOT ");

                            whereClause.Append(queryData.Criteria);
                        }
                        else
                        {
                            whereClause.Append(' ');
                            whereClause.Append(DatabaseSupport.DbOperatorStrings[(int)queryData.Operator]);
                            whereClause.Append(' ');
                            whereClause.Append(GetEscapedAndQuotedCriteria(queryData.Criteria, queryData.ColumnInfo, queryData.LiteralPrefix, queryData.LiteralSuffix));
                        }
                    }
                    else if (queryData.Operator >= DbOperator.BeginsWith &&
                             queryData.Operator <= DbOperator.DoesNotContain)
                    {
                        // The % wildcards follow the enum position. Operators up to
                        // DoesNotBeginWith get no leading %, and those from EndsWith through
                        // DoesNotEndWith get no trailing %. Example: for an operator past
                        // DoesNotEndWith, "abc" with ' as prefix and suffix becomes '%abc%'.
                        bool prefixPercent =
                            queryData.Operator > DbOperator.DoesNotBeginWith;

                        bool postfixPercent =
                            queryData.Operator < DbOperator.EndsWith ||
                            queryData.Operator > DbOperator.DoesNotEndWith;

                        whereClause.Append(' ');
                        whereClause.Append(DatabaseSupport.DbOperatorStrings[(int)queryData.Operator]);
                        whereClause.Append(" ");
                        whereClause.Append(GetEscapedAndQuotedCriteria(queryData.Criteria, queryData.ColumnInfo, queryData.LiteralPrefix, queryData.LiteralSuffix, prefixPercent ? "%" : "", postfixPercent ? "%" : ""));
                    }
                    else if (queryData.Operator == DbOperator.Between)
                    {
                        // Criteria and SecondCriteria are escaped and quoted separately, giving
                        // BETWEEN 'a' AND 'b' when the prefix and suffix are '.
                        whereClause.Append(" BETWEEN ");
                        whereClause.Append(GetEscapedAndQuotedCriteria(queryData.Criteria, queryData.ColumnInfo, queryData.LiteralPrefix, queryData.LiteralSuffix));
                        whereClause.Append(" AND ");
                        whereClause.Append(GetEscapedAndQuotedCriteria(queryData.SecondCriteria, queryData.ColumnInfo, queryData.LiteralPrefix, queryData.LiteralSuffix));
                    }
                    else
                    {
                        new Log().Assert("Operator not found.");
                    }
                }

                whereClause.Append(queryData.CloseBrace);
                // Or writes OR, and any other LogicalOperator value writes AND. The last entry's
                // LogicalOperator is never used.
                if (seqNumber != queries.Count)
                {
                    whereClause.Append(' ');
                    whereClause.Append(queryData.LogicalOperator == LogicalOperator.Or ? "OR" : "AND");
                    whereClause.Append(' ');
                }
            }

            return whereClause.ToString();
        }

        /// <summary>
        /// Checks whether collectionName appears in the provider's MetaDataCollections list. The
        /// connection is opened here only if it was closed and is closed again afterwards, so an
        /// already open connection stays open. exception is set only when opening fails; other
        /// failures log and return false.
        /// </summary>
        public static bool DoesSchemaCollectionExist(DbConnection connection, string collectionName, out Exception exception)
        {
            exception = null;

            if (connection == null)
            {
                new Log().Assert("connection is null");
                return false;
            }

            if (string.IsNullOrWhiteSpace(collectionName))
            {
                new Log().Assert("collection name invalid");
                return false;
            }

            bool isConnectionInitiallyOpen = false;
            if (connection.IsOpen() == false)
            {
                // connection is closed open it
                try
                {
                    connection.Open();
                    isConnectionInitiallyOpen = true;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    return false;
                }
            }

            DataTable dataTable;
            try
            {
                dataTable = connection.GetSchema(DbMetaDataCollectionNames.MetaDataCollections);
            }
            catch (Exception ex)
            {
                // A provider without schema metadata (Mono's ODBC) throws here; it has no
                // collections, so callers fall back as for a missing one.
                new Log().Warning(ex.Message);
                return false;
            }
            finally
            {
                if (isConnectionInitiallyOpen)
                    connection.Close();
            }

            if (dataTable == null)
            {
                new Log().Assert("no metadata found");
                return false;
            }

            // Single quotes in the name are doubled for DataTable.Select's filter syntax, so a
            // name such as O'X is matched as written.
            return (dataTable.Select("[CollectionName] = '" + collectionName.Replace("'", "''") + "'").Length != 0);
        }

        /// <summary>
        /// No join data counts as a single table. Otherwise only a lone entry whose JoinMethod is
        /// None does.
        /// </summary>
        public static bool IsSingleTable(List<JoinTablesData> joinTablesData)
        {
            if (joinTablesData == null || joinTablesData.Count < 1)
                return true;

            return (joinTablesData.Count == 1 && joinTablesData[0].JoinMethod == JoinMethod.None);
        }

        /// <summary>
        /// Rebuilds a usable connection string from the stored one plus the encrypted credentials,
        /// choosing key names by type. Most types use User ID/Password and ODBC uses UID/PWD.
        /// Access, Excel, OLEDB and UDL use the Jet password key only when the engine detected is
        /// JET. TextFile and SAPIDocFile return the string unchanged; Azure, MySQL, Firebird and
        /// unlisted types return an empty string.
        /// </summary>
        public static string GetConnectionStringWithUsernameAndPassword(ConnectionType connectionType, string connectionString, string credentials)
        {
            switch (connectionType)
            {
                case ConnectionType.Access:
                case ConnectionType.Excel:
                    {
                        string suffix = GetMicrosoftOLEDbEngineType() == MicrosoftOLEDbEngineType.JET ? @"jet oledb:database password" : @"Password";
                        return DatabaseUtility.GetConnectionStringWithUsernameAndPasswordInternal(connectionType, connectionString, credentials, @"User ID", suffix);
                    }
                case ConnectionType.SqlServer:
                case ConnectionType.Informix:
                case ConnectionType.Oracle:
                case ConnectionType.DB2:
                    {
                        return DatabaseUtility.GetConnectionStringWithUsernameAndPasswordInternal(connectionType, connectionString, credentials, @"User ID", @"Password");
                    }

                case ConnectionType.TextFile:
                case ConnectionType.SAPIDocFile:
                    {
                        return string.Copy(connectionString);
                    }
                case ConnectionType.Azure:
                    {
                        // connection string doesnt contain username/password..it is integrared into the connection string
                        return "";
                    }

                case ConnectionType.ODBC:
                    {
                        return DatabaseUtility.GetConnectionStringWithUsernameAndPasswordInternal(connectionType, connectionString, credentials, @"UID", @"PWD");
                    }

                case ConnectionType.OLEDB:
                case ConnectionType.UDL:
                    {
                        string suffix = GetMicrosoftOLEDbEngineType() == MicrosoftOLEDbEngineType.JET ? @"jet oledb:database password" : @"Password";
                        return DatabaseUtility.GetConnectionStringWithUsernameAndPasswordInternal(connectionType, connectionString, credentials, @"User ID", suffix);
                    }

                case ConnectionType.MySQL:
                case ConnectionType.Firebird:
                default:
                    break;
            }

            return "";
        }

        /// <summary>
        /// Does the reverse of GetConnectionStringWithUsernameAndPassword with the same key names,
        /// moving the user and password out of connectionString into credentials. For file types,
        /// Azure, MySQL, Firebird and unlisted types it returns false and leaves both refs
        /// unchanged.
        /// </summary>
        public static bool GetConnectionStringWithEncryptedCredentials(ConnectionType connectionType, ref string connectionString, ref string credentials)
        {
            switch (connectionType)
            {
                case ConnectionType.Access:
                case ConnectionType.Excel:
                    {
                        string suffix = GetMicrosoftOLEDbEngineType() == MicrosoftOLEDbEngineType.JET ? @"jet oledb:database password" : @"Password";



                        return DatabaseUtility.GetConnectionStringWithEncryptedCredentialsInternal(connectionType, ref connectionString, ref credentials, @"User ID", suffix);
                    }
                case ConnectionType.SqlServer:
                case ConnectionType.Informix:
                case ConnectionType.Oracle:
                case ConnectionType.DB2:
                    {
                        return DatabaseUtility.GetConnectionStringWithEncryptedCredentialsInternal(connectionType, ref connectionString, ref credentials, @"User ID", @"Password");
                    }

                case ConnectionType.TextFile:
                case ConnectionType.SAPIDocFile:
                    {
                        return false;
                    }
                case ConnectionType.Azure:
                    {
                        // connection string doesnt contain username/password..it is integrared into the connection string
                        return false;
                    }

                case ConnectionType.ODBC:
                    {
                        return DatabaseUtility.GetConnectionStringWithEncryptedCredentialsInternal(connectionType, ref connectionString, ref credentials, @"UID", @"PWD");
                    }

                case ConnectionType.OLEDB:
                case ConnectionType.UDL:
                    {
                        string suffix = GetMicrosoftOLEDbEngineType() == MicrosoftOLEDbEngineType.JET ? @"jet oledb:database password" : @"Password";



                        return DatabaseUtility.GetConnectionStringWithEncryptedCredentialsInternal(connectionType, ref connectionString, ref credentials, @"User ID", suffix);
                    }

                case ConnectionType.MySQL:
                case ConnectionType.Firebird:
                default:
                    break;
            }

            return false;
        }

        private static string GetConnectionStringWithUsernameAndPasswordInternal(ConnectionType connectionType, string connectionString, string credentials, string userIDKey, string passwordKey)
        {
            // With no stored credentials, the connection string is returned as it is.
            if (string.IsNullOrEmpty(credentials))
                return connectionString;

            StringBuilder connectionStringToReturn = new StringBuilder(connectionString);

            // The decrypted text holds the user ID and password separated by (char)1, the layout
            // written by GetConnectionStringWithEncryptedCredentialsInternal, and blank parts are
            // not appended. Example: "Data Source=x" with decrypted "sa", (char)1, "pw" and ODBC
            // keys gives "Data Source=x;UID=sa;PWD=pw".
            string tmp = Base64Encryptor.Decrypt(credentials);
            string[] tokens = tmp.Split(new char[] { (char)1 });

            bool hasUserID = !string.IsNullOrWhiteSpace(tokens[0]);
            bool hasPassword = !string.IsNullOrWhiteSpace(tokens[1]);

            if (hasUserID)
            {
                connectionStringToReturn.Append(";");
                connectionStringToReturn.Append(userIDKey);
                connectionStringToReturn.Append("=");
                connectionStringToReturn.Append(tokens[0]);
            }

            if (hasPassword)
            {
                // The Jet password key only triggers a logged assertion; the pair is still
                // appended.
                if (passwordKey == "jet oledb:database password")
                {
                    new Log().Assert("We are probably using \"jet oledb:database password\" when we should not be!");
                }

                connectionStringToReturn.Append(";");
                connectionStringToReturn.Append(passwordKey);
                connectionStringToReturn.Append("=");
                connectionStringToReturn.Append(tokens[1]);
            }

            return connectionStringToReturn.ToString();
        }

        /// <summary>
        /// Returns false, leaving both refs unchanged, when the connection string is empty or holds
        /// neither key; a malformed string makes the ConnectionString assignment throw. Otherwise
        /// DbConnectionStringBuilder finds the keys regardless of case or order and removes them.
        /// The values are packed as user, (char)1, password before encryption, and a missing key
        /// leaves its side empty. Example: "Data Source=x;UID=u;PWD=p" with ODBC keys keeps only
        /// the Data Source pair and encrypts "u", (char)1, "p".
        /// </summary>
        private static bool GetConnectionStringWithEncryptedCredentialsInternal(ConnectionType connectionType, ref string connectionString, ref string credentials, string userIDKey, string passwordKey)
        {
            if (string.IsNullOrEmpty(connectionString))
                return false;

            /// build connection string from connection string builder, because we dont know the 
            /// order of userid and password key pairs in the connection string.

            DbConnectionStringBuilder dcsb = new DbConnectionStringBuilder();
            dcsb.ConnectionString = connectionString;

            bool hasUserID = dcsb.ContainsKey(userIDKey);
            bool hasPassword = dcsb.ContainsKey(passwordKey);

            if (!hasUserID && !hasPassword)
                return false;

            string userID = null;
            string password = null;

            if (hasUserID)
            {
                userID = dcsb[userIDKey] as string;
                dcsb.Remove(userIDKey);
            }

            if (hasPassword)
            {
                password = dcsb[passwordKey] as string;
                dcsb.Remove(passwordKey);
            }

            StringBuilder toencrypt = new StringBuilder();
            toencrypt.Append(userID);
            toencrypt.Append((char)1);
            toencrypt.Append(password);

            string tmp = toencrypt.ToString();

            credentials = Base64Encryptor.Encrypt(tmp);
            connectionString = dcsb.ConnectionString;

            return true;
        }



        /// <summary>
        /// After the first call the cached engine is returned. Enumerating OLE DB providers is
        /// tried first, and a NotImplementedException caches None.
        /// </summary>
        public static MicrosoftOLEDbEngineType GetMicrosoftOLEDbEngineType()
        {
            if (_OLEDbType != MicrosoftOLEDbEngineType.Unknown)
                return _OLEDbType;

            OleDbDataReader dataReader;
            try
            {
                dataReader = OleDbEnumerator.GetRootEnumerator();
            }
            catch (NotImplementedException)
            {
                // No OLE DB on this host (Mono), so neither engine is there.
                _OLEDbType = MicrosoftOLEDbEngineType.None;
                return _OLEDbType;
            }

            // Without an enumerator the registry decides: ACE when its class key opens under
            // HKEY_CLASSES_ROOT, otherwise JET.
            if (dataReader == null)
            {
                Log log = new Log();
                log.Assert("OleDbEnumerator.GetRootEnumerator is null");

                using (RegistryKey softwareKey = Registry.ClassesRoot.OpenSubKey(@"Microsoft.ACE.OLEDB.12.0"))
                {
                    if (softwareKey != null)
                    {
                        _OLEDbType = MicrosoftOLEDbEngineType.ACE;
                        return _OLEDbType;
                    }
                    using (RegistryKey subSoftwareKey = Registry.ClassesRoot.OpenSubKey(@"Microsoft.Jet.OLEDB.4.0"))
                    {
                        _OLEDbType = MicrosoftOLEDbEngineType.JET;
                        return _OLEDbType;
                    }
                }
            }

            // The result stays None until a provider row names ACE or Jet. ACE returns at once,
            // while Jet is recorded and scanning goes on, so a later ACE row still wins. Example:
            // rows Jet then ACE give ACE, and Jet alone gives JET.
            _OLEDbType = MicrosoftOLEDbEngineType.None;

            while (dataReader.Read())
            {
                for (int i = 0; i < dataReader.FieldCount; i++)
                {
                    if (dataReader.GetName(i) == "SOURCES_NAME")
                    {
                        if (dataReader.GetValue(i).ToString() == "Microsoft.ACE.OLEDB.12.0")
                        {
                            _OLEDbType = MicrosoftOLEDbEngineType.ACE;
                            return _OLEDbType;
                        }
                        else
                        {
                            if (dataReader.GetValue(i).ToString() == "Microsoft.Jet.OLEDB.4.0")
                                _OLEDbType = MicrosoftOLEDbEngineType.JET;
                            break;
                        }
                    }
                }
            }
            return _OLEDbType;
        }

        /// <summary>
        /// Gets the escaped expresssion.  Returns original string with single quotes
        /// converted to  double single quotes (and doesnt add any quotes.)
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        private static string GetQuoteEscapedExpresssion(string expression)
        {
            // Counts the current run of consecutive single quotes and, at the end of a run of odd
            // length, adds one more, so every run becomes even. O'Brien gives O''Brien, a''b is
            // unchanged, and a'''b gives a''''b.
            StringBuilder escaped = new StringBuilder(200);

            char quote = (char)39;
            int length = expression.Length;
            int count = 0;
            for (int i = 0; i < length; i++)
            {
                count = (expression[i] == quote) ? count + 1 : 0;

                escaped.Append(expression[i]);
                if (count % 2 != 0)
                {
                    if ((i + 1) == length)
                    {
                        escaped.Append(quote);
                    }
                    else if ((i + 1) < length)
                    {
                        if (expression[i + 1] != quote)
                            escaped.Append(quote);
                    }
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Wraps criteria in literalPrefix and literalSuffix, places the optional % text just
        /// inside them, and doubles the suffix where it occurs within criteria so it cannot end the
        /// literal early. A null prefix or suffix concatenates as empty. Example: "O'Neil" with '
        /// as both gives 'O''Neil'.
        /// </summary>
        private static string GetEscapedAndQuotedCriteria(string criteria, DataRow columnInfo, string literalPrefix, string literalSuffix, string prePercent = "", string postPercent = "")
        {
            // Without column info, the whole suffix string is doubled and only an empty suffix
            // skips escaping. With column info, only the suffix's first character is doubled, and
            // a whitespace-only suffix also skips escaping.
            if (columnInfo == null)
            {
                if (string.IsNullOrEmpty(literalSuffix))
                    return literalPrefix + prePercent + criteria + postPercent;
                else
                    return literalPrefix + prePercent + criteria.Replace(literalSuffix, literalSuffix + literalSuffix) + postPercent + literalSuffix;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(literalSuffix))
                    return literalPrefix + prePercent + criteria + postPercent;
                else
                    return literalPrefix + prePercent +
                        criteria.Replace(literalSuffix[0].ToString(), new string(new char[] { literalSuffix[0], literalSuffix[0] })) +
                        postPercent + literalSuffix;
            }
        }
    }
}
