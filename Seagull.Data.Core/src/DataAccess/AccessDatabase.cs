/*
 * Ties the Access connection type to the literal-delimiter lookup inherited from
 * OleDbBaseDatabase.
 */
using System.Data.OleDb;

namespace Seagull.Data.Core.DataAccess
    {
    public class AccessDatabase : OleDbBaseDatabase
        {
        public AccessDatabase(ConnectionType connectionType) :
            base(connectionType)
            {
        }
    }
}
