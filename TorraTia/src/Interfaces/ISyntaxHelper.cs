/*
 * Extends IQuoteData with name quoting, escaping and unquoting, path and data-quoting strings, and
 * a connection type. It also keeps an accumulated list of names that AddName and AddRange fill and
 * Clear empties.
 */
using System.Collections.Generic;

using Seagull.Data.Core;
using Seagull.Data.GrammarTransformer.Processor;

namespace TorraTia.Interfaces
{
    public interface ISyntaxHelper : IQuoteData
    {

        #region Properties

        /// <summary>
        /// new re-declares these IQuoteData members, hiding the inherited ones on this interface.
        /// </summary>
        new string BeginQuote { get; }
        new string EndQuote { get; }
        new string EndQuoteEscaped { get; }
        string PathSeparator { get; }
        string DataWildcard { get; }
        string QueryPromptPrefix { get; }
        string FinalString { get; }      
        string DataStartQuote { get; }
        string DataEndQuote { get; }
        ConnectionType DbConnectionType { get; }

        #endregion

        #region Methods

        string QuoteName( string name );
        string QuoteEscapeName( string name );
        string UnQuoteName( string name );
        string QuoteDataWithProvider( int connectionType, int providerDataType, string connectionString, string data );

        void Clear();

        void AddName( string name, bool useQuotes, bool useEscapes );
        void AddRange( IList<string> names, bool useQuotes, bool useEscapes, bool reverseItems );

        #endregion

    }
}
