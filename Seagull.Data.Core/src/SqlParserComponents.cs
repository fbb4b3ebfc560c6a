/*
 * Carries what a SQL parser needs for one SELECT statement: the text, the connection and its type,
 * the quote strings for field names and data literals, and the parser's progress and failure
 * state. The constructor stores the inputs, resets the inherited collections and parser state
 * through Clear, and then validates. As a result, IsProperlyInitialized and
 * InitializeErrorMessageForAssert are set before the object is returned. Calling Clear again
 * restarts a parse from index zero.
 */
using System.Data;

namespace Seagull.Data.Core
{
   public class SqlParserComponents : SqlComponents
   {
      public string SelectStatement { get; set; }
      public IDbConnection DbConnection { get; set; }
      public ConnectionType ConnectionType { get; set; }
      public bool IsCustomSql { get; private set; }
      public bool IsDB2 { get; set; }
      public bool IsDistinctKeywordSupported { get; private set; }
      public string FieldStartQuote { get; set; }//	assumption: no multi-character sequences ever used for start quotes
      /// <summary>
      /// Gives the NUL character when no start quote is set; with "[" as the quote it returns '['.
      /// </summary>
      public char FieldStartQuoteFirstChar
      {
         get { return (string.IsNullOrEmpty(FieldStartQuote) ? '\0' : FieldStartQuote[0]); }
      }

      public string FieldEndQuote { get; set; }//	assumption: no multi-character sequences ever used for end quotes
      public char FieldEndQuoteFirstChar
      {
         get { return (string.IsNullOrEmpty(FieldEndQuote) ? '\0' : FieldEndQuote[0]); }
      }
      public string DataStartQuote { get; set; }
      public string DataEndQuote { get; set; }
      /// <summary>
      /// Zero for a null or empty statement, so callers can bound a scan without a null check.
      /// </summary>
      public int SelectStatementLength
      {
         get { return (string.IsNullOrEmpty(SelectStatement) ? 0 : SelectStatement.Length); }
      }
      public bool IsProperlyInitialized { get; private set; }
      public string InitializeErrorMessageForAssert { get; private set; }
      public SqlParserFailurePoint FailurePoint { get; set; }
      public string ParserErrorMessage { get; set; }
      public int ParserIndex { get; set; }

      public SqlParserComponents(string select, IDbConnection dbConnection, ConnectionType connectionType, string startQuote, string endQuote, string dataStartQuote, string dataEndQuote, bool isCustomSql,
         bool isDistinctKeywordSupported)
      {
         SelectStatement = select;
         DbConnection = dbConnection;
         ConnectionType = connectionType;
         IsCustomSql = isCustomSql;
         IsDistinctKeywordSupported = isDistinctKeywordSupported;
         FieldStartQuote = startQuote;
         FieldEndQuote = endQuote;
         DataStartQuote = dataStartQuote;
         DataEndQuote = dataEndQuote;
         IgnoreQueryPrompts = false;
         // Clear runs first: it resets ParserIndex, FailurePoint and ParserErrorMessage, then
         // Validate checks the lists it leaves in place.
         Clear();
         Validate();
      }

      /// <summary>
      /// Resets the parser position and error state as well as the inherited collections. The
      /// statement, connection and quotes are kept.
      /// </summary>
      public override void Clear()
      {
         base.Clear();
         ParserIndex = 0;
         FailurePoint = SqlParserFailurePoint.None;
         ParserErrorMessage = null;
      }

      /// <summary>
      /// Checks run in order and only the first problem is recorded; only the data quotes are
      /// checked, not the field quotes. For example, a blank statement with empty data quotes
      /// reports only the SELECT message.
      /// </summary>
      void Validate()
      {
         InitializeErrorMessageForAssert = string.Empty;
         if (string.IsNullOrWhiteSpace(SelectStatement))
         {
            InitializeErrorMessageForAssert = "null/empty SELECT statement";
         }
         else if (string.IsNullOrEmpty(DataStartQuote))
         {
            InitializeErrorMessageForAssert = "empty data start quote";
         }
         else if (string.IsNullOrEmpty(DataEndQuote))
         {
            InitializeErrorMessageForAssert = "empty end data quote";
         }
         else if (Fields == null)
         {
            InitializeErrorMessageForAssert = "null Fields list";
         }
         else if (Joins == null)
         {
            InitializeErrorMessageForAssert = "null Joins list";
         }
         else if (OrderBy == null)
         {
            InitializeErrorMessageForAssert = "null OrderBy list";
         }
         else if (Queries == null)
         {
            InitializeErrorMessageForAssert = "null Query list";
         }
         IsProperlyInitialized = string.IsNullOrEmpty(InitializeErrorMessageForAssert);
      }
   }
}
