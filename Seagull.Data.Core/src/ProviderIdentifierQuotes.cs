/*
 * Caches the identifier quote strings of each provider. The key is the ConnectionType, or the
 * connection string for OLEDB, ODBC and UDL, whose quoting depends on the provider behind the
 * string. The dictionaries are static but are created by the private constructor, so both
 * GetQuotes overloads read Instance first. The first overload only reads the cache; the second
 * fills it on a miss by asking a DbCommandBuilder. Every dictionary read and write happens under
 * the same lock the singleton uses, because Dictionary does not tolerate a write during a
 * concurrent read.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace Seagull.Data.Core
{
    public sealed class ProviderIdentifierQuotes
    {
        private static ProviderIdentifierQuotes _instance = null;
        private static readonly object _lock = new object();

        /// <summary>
        /// The begin and end maps are written together inside one lock, so a key is present in both
        /// or in neither.
        /// </summary>
        private static Dictionary<ConnectionType, string> _beginQuoteDictionary = null;
        private static Dictionary<ConnectionType, string> _endQuoteDictionary = null;
        private static Dictionary<string, string> _beginQuoteDictionary2 = null;
        private static Dictionary<string, string> _endQuoteDictionary2 = null;

        private ProviderIdentifierQuotes()
        {
            _beginQuoteDictionary = new Dictionary<ConnectionType, string>();
            _endQuoteDictionary = new Dictionary<ConnectionType, string>();
            _beginQuoteDictionary2 = new Dictionary<string, string>();
            _endQuoteDictionary2 = new Dictionary<string, string>();
        }

        /// <summary>
        /// The unlocked check skips the lock once the instance exists. The locked check stops a
        /// second construction, which would replace the static dictionaries and drop every cached
        /// entry.
        /// </summary>
        public static ProviderIdentifierQuotes Instance {
            get {
                if (_instance == null) {
                    lock (_lock) {
                        if (_instance == null)
                            _instance = new ProviderIdentifierQuotes();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns true with the cached quotes, or false with empty strings on a miss.
        /// connectionString must be non-null for OLEDB, ODBC and UDL, because it is then used as a
        /// dictionary key.
        /// </summary>
        public static bool GetQuotes(ConnectionType connectionType, string connectionString, out string beginQuote, out string endQuote)
        {
            // Reading Instance creates the dictionaries on first use; the returned value itself is
            // not needed.
            var discarded = Instance;

            lock (_lock)
            switch (connectionType)
            {
                case ConnectionType.OLEDB:
                case ConnectionType.ODBC:
                case ConnectionType.UDL:
                    if (_beginQuoteDictionary2.TryGetValue(connectionString, out beginQuote) && _endQuoteDictionary2.TryGetValue(connectionString, out endQuote))
                        return true;
                    break;
                default:
                    if (_beginQuoteDictionary.TryGetValue(connectionType, out beginQuote) && _endQuoteDictionary.TryGetValue(connectionType, out endQuote))
                        return true;
                    break;
            }

            beginQuote = String.Empty;
            endQuote = String.Empty;
            return false;
        }

        /// <summary>
        /// Unlike the first overload, this one never reports a miss. It returns the cached quotes,
        /// the quotes derived from dbCommandBuilder, or double quotes when deriving them fails.
        /// </summary>
        public static void GetQuotes(ConnectionType connectionType, string connectionString, DbCommandBuilder dbCommandBuilder, out string beginQuote, out string endQuote)
        {
            var discarded = Instance;

            lock (_lock)
            switch (connectionType)
            {
                case ConnectionType.OLEDB:
                case ConnectionType.ODBC:
                case ConnectionType.UDL:
                    if (_beginQuoteDictionary2.TryGetValue(connectionString, out beginQuote) && _endQuoteDictionary2.TryGetValue(connectionString, out endQuote))
                        return;
                    break;
                default:
                    if (_beginQuoteDictionary.TryGetValue(connectionType, out beginQuote) && _endQuoteDictionary.TryGetValue(connectionType, out endQuote))
                        return;
                    break;
            }

            try
            {
                // Quotes a one-letter name and splits the result around it. "[X]" gives pos 1, a
                // begin quote "[" and an end quote "]", while "`X`" gives "`" on both sides.
                string quoteString = dbCommandBuilder.QuoteIdentifier("X");
                int pos = quoteString.IndexOf('X');
                // When X is missing, pos is -1 and the Substring call below throws, so the catch
                // block sets the final double quotes and nothing is cached.
                if (pos == -1)
                {
                    var log = new Log();

                    log.Assert("dbCommandBuilder.QuoteIdentifier failed");

                    beginQuote = "\"";
                    endQuote = "\"";
                }

                // Entries cached meanwhile by another caller are simply overwritten with the same
                // values below.
                beginQuote = quoteString.Substring(0, pos);
                endQuote = quoteString.Substring(pos + 1, quoteString.Length - pos - 1);

                // The cache is written only after both quotes were derived, which keeps the begin
                // and end maps in step.
                lock (_lock)
                {
                switch (connectionType)
                {
                    case ConnectionType.OLEDB:
                    case ConnectionType.ODBC:
                    case ConnectionType.UDL:
                        _beginQuoteDictionary2[connectionString] = beginQuote;
                        break;
                    default:
                        _beginQuoteDictionary[connectionType] = beginQuote;
                        break;
                }

                switch (connectionType)
                {
                    case ConnectionType.OLEDB:
                    case ConnectionType.ODBC:
                    case ConnectionType.UDL:
                        _endQuoteDictionary2[connectionString] = endQuote;
                        break;
                    default:
                        _endQuoteDictionary[connectionType] = endQuote;
                        break;
                }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null builder, returns double quotes without caching
                // them, so the next call asks the builder again.
                var log = new Log();

                log.Assert(ex.FlattenMessage());

                beginQuote = "\"";
                endQuote = "\"";
            }
        }
    }
}
