/*
 * Passes the DB2 connection type to IBMDatabase and adds no members, so all behavior comes from
 * that base.
 */
using System.Data.Common;
using Seagull.Data.Core.DataAccess;
using Seagull.Framework.Logging;
using Seagull.Framework.Extensions;

namespace Seagull.Data.Core.DataAccess
    {
    public class DB2Database : IBMDatabase
        {
        public DB2Database(ConnectionType connectionType) :
            base(connectionType)
            {
        }
    }
}
