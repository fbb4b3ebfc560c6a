/*
 * Builds the interface for Access files opened through OLE DB. It sets the connection type and
 * backtick object quotes, then replaces the connection string with one that carries the supplied
 * credentials.
 */
#region Using Directives

using System.Xml.Serialization;
using System.Data.Common;
using System.Data.OleDb;

using Seagull.Data.ClientBase;
using Seagull.Data.XmlSerialization;

using Seagull.Data.Core;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
#endregion, Using Directives

namespace Seagull.Data.Databases
{
    /// <summary>
    /// DOT_PDF:API_PDF_AccessOleDbDatabaseInterface_Class_1.pdf
    /// </summary>
    public class AccessOleDbDatabaseInterface : OleDbBaseDatabaseInterface
    {
        #region Constructors

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="connectionString">see ConnectionString property</param>
        /// <param name="credentials">see Credentials property</param>
        public AccessOleDbDatabaseInterface(string connectionString, string credentials)
            : base(connectionString, credentials)
        {
            // DatabaseType must be set before the connection string is rebuilt, because that call
            // passes this.DatabaseType.
            DatabaseType = ConnectionType.AccessOleDb;

            // Microsoft Access uses backquotes to qualify objects
            _fieldStartQuote = "`";
            _fieldEndQuote = "`";

            // This runs after the base constructor, so the credential-merged string overwrites
            // whatever ConnectionString the base class stored.
            this.ConnectionString = DatabaseUtility.GetConnectionStringWithUsernameAndPassword(this.DatabaseType, connectionString, credentials);
        }
        #endregion
    }
}
