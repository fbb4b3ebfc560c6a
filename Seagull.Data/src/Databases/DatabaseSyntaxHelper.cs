#region Using Directives

using System;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.SqlClient;

using Seagull.Data.ClientBase;
using Seagull.Data.Core;
using Seagull.Data.XmlSerialization;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
#endregion, Using Directives

namespace Seagull.Data.Databases
{
    /// <summary>
    /// Database syntax rules are different for different formats.
    /// This class contains utility methods that help build queries based on rules
    /// for a specific database format.
    /// </summary>
    public class DatabaseSyntaxHelper
    {
        #region Constructors

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="beginQuote"></param>
        /// <param name="endQuote"></param>
        /// <param name="dataStartQuote"></param>
        /// <param name="dataEndQuote"></param>
        /// <param name="endQuoteEscaped"></param>
        public DatabaseSyntaxHelper(string beginQuote, string endQuote,
            string dataStartQuote, string dataEndQuote, string endQuoteEscaped)
        {
            // The begin and end quotes wrap identifiers. The data quotes wrap literal values.
            // EndQuoteEscaped is given per database because each escapes a closing identifier
            // quote in its own way.
            this.BeginQuote = beginQuote;
            this.EndQuote = endQuote;
            this.DataStartQuote = dataStartQuote;
            this.DataEndQuote = dataEndQuote;
            this.EndQuoteEscaped = endQuoteEscaped;

            this.PathSeparator = ".";
            this.DataWildcard = "%";

            // Data quotes are always escaped by doubling. For SQL Server the start quote "N'"
            // becomes "N'N'", while the end quote "'" becomes "''".
            this.DataStartQuoteEscaped = this.DataStartQuote + this.DataStartQuote;
            this.DataEndQuoteEscaped = this.DataEndQuote + this.DataEndQuote;
        } // DatabaseSyntaxHelper(string beginQuote, string endQuote, string dataStartQuote, string dataEndQuote, string endQuoteEscaped)

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Object qualifier beginning quote character
        /// </summary>
        public string BeginQuote { get; protected set; }

        /// <summary>
        /// Object qualifier ending quote character
        /// </summary>
        public string EndQuote { get; protected set; }

        /// <summary>
        /// Data Comparison beginning quote character
        /// </summary>
        public string DataStartQuote { get; protected set; }

        /// <summary>
        /// Data Comparison ending quote character
        /// </summary>
        public string DataEndQuote { get; protected set; }

        /// <summary>
        /// Escaped object qualifier ending quote character
        /// </summary>
        public string EndQuoteEscaped { get; protected set; }

        /// <summary>
        /// Escaped data comparison beginning quote character
        /// </summary>
        public string DataStartQuoteEscaped { get; protected set; }

        /// <summary>
        /// Escaped data comparison ending quote character
        /// </summary>
        public string DataEndQuoteEscaped { get; protected set; }

        /// <summary>
        /// Hierarchy  character
        /// </summary>
        public string PathSeparator { get; protected set; }

        /// <summary>
        /// Data Wildcard Character
        /// </summary>
        public string DataWildcard { get; protected set; }


        public string QueryPromptPrefix
        {
            // Every helper returns the same prompt prefix, whatever the database.
            get { return "?"; }
        }

        #endregion Public Properties
    }
}
