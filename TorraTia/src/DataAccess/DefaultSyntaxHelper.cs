using System.Collections.Generic;
using System.Linq;
using Seagull.Data.Core;
using TorraTia.Interfaces;

namespace TorraTia.DataAccess
{
    /// <summary>
    /// Quoting of one connection type: identifiers in the quotes its provider reported (cached by the data layer),
    /// else the type's usual ones; data in single quotes; and the dotted paths of tables and columns, built name by
    /// name (Clear, AddName/AddRange, FinalString).
    /// </summary>
    public class DefaultSyntaxHelper : ISyntaxHelper
    {
        private readonly List<string> _names = new List<string>();

        public DefaultSyntaxHelper(ConnectionType connectionType, string connectionString = "")
        {
            DbConnectionType = connectionType;
            string beginQuote, endQuote;
            if (!ProviderIdentifierQuotes.GetQuotes(connectionType, connectionString ?? string.Empty, out beginQuote, out endQuote))
            {
                bool brackets = connectionType == ConnectionType.SqlServer || connectionType == ConnectionType.Azure || connectionType == ConnectionType.Access
                    || connectionType == ConnectionType.Excel || connectionType == ConnectionType.TextFile || connectionType == ConnectionType.SAPIDocFile
                    || connectionType == ConnectionType.SqlServerCE;
                beginQuote = brackets ? "[" : connectionType == ConnectionType.MySQL ? "`" : "\"";
                endQuote = brackets ? "]" : beginQuote;
            }
            BeginQuote = beginQuote;
            EndQuote = endQuote;
        }

        public ConnectionType DbConnectionType { get; private set; }

        public string BeginQuote { get; private set; }

        public string EndQuote { get; private set; }

        public string EndQuoteEscaped
        {
            get { return EndQuote + EndQuote; }
        }

        public string DataStartQuote
        {
            get { return "'"; }
        }

        public string DataEndQuote
        {
            get { return "'"; }
        }

        public string PathSeparator
        {
            get { return "."; }
        }

        public string DataWildcard
        {
            get { return "%"; }
        }

        public string QueryPromptPrefix
        {
            get { return "?"; }
        }

        public string FinalString
        {
            get { return string.Join(PathSeparator, _names); }
        }

        public string QuoteName(string name)
        {
            return BeginQuote + name + EndQuote;
        }

        public string QuoteEscapeName(string name)
        {
            return name == null || EndQuote.Length == 0 ? name : name.Replace(EndQuote, EndQuoteEscaped);
        }

        public string UnQuoteName(string name)
        {
            if (name != null && name.Length >= BeginQuote.Length + EndQuote.Length && BeginQuote.Length > 0
                && name.StartsWith(BeginQuote) && name.EndsWith(EndQuote))
            {
                return name.Substring(BeginQuote.Length, name.Length - BeginQuote.Length - EndQuote.Length).Replace(EndQuoteEscaped, EndQuote);
            }
            return name;
        }

        /// <summary>
        /// A value as a literal of the query: in single quotes, its own single quotes doubled.
        /// </summary>
        public string QuoteDataWithProvider(int connectionType, int providerDataType, string connectionString, string data)
        {
            return DataStartQuote + (data ?? string.Empty).Replace(DataStartQuote, DataStartQuote + DataStartQuote) + DataEndQuote;
        }

        public void Clear()
        {
            _names.Clear();
        }

        public void AddName(string name, bool useQuotes, bool useEscapes)
        {
            string part = useEscapes ? QuoteEscapeName(name) : name;
            _names.Add(useQuotes ? QuoteName(part) : part);
        }

        public void AddRange(IList<string> names, bool useQuotes, bool useEscapes, bool reverseItems)
        {
            foreach (string name in reverseItems ? names.Reverse() : names)
            {
                AddName(name, useQuotes, useEscapes);
            }
        }
    }
}
