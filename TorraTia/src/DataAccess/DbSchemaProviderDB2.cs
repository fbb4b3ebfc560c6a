/*
 * Turns on schema-name collection in the IBM schema provider it extends, so listed tables carry
 * their TABLE_SCHEMA value and the DB2Rules flag. Everything else is inherited.
 */
namespace TorraTia.DataAccess
{
    using System.Data.Common;

    using TorraTia.Interfaces;
    using Seagull.Data.Core;
    using Seagull.Framework.Logging;

    public class DbSchemaProviderDB2 : DbSchemaProviderIBM
    {
        #region constructor
        public DbSchemaProviderDB2(DbProviderFactory providerFactory, ISchemaElementFactory elementFactory)
            : base(providerFactory, elementFactory)
        {
            // no new behavior
        }
        #endregion

        #region protected virtual properties
        /// <summary>
        /// ReadTables in the base class checks this to decide whether to read TABLE_SCHEMA.
        /// </summary>
        protected override bool CollectTableSchemaValues
        {
            get
            {
                return true;
            }
        }
        #endregion
    }


}
