using System.Data.Common;
using System.Data.OleDb;
using TorraTia.Interfaces;
using Seagull.Data.Core;
using Seagull.Framework.Logging;

namespace TorraTia.DataAccess
{
    /// <summary>
    /// Database schema provider. Implementation for Informix
    ///    
    /// </summary>
    public class DbSchemaProviderInformix : DbSchemaProviderIBM
    {
        public DbSchemaProviderInformix(DbProviderFactory providerFactory, ISchemaElementFactory elementFactory) : base(providerFactory, elementFactory)
        {
        }

        /// <summary>
        /// Will not collect table view details, for Informix will not gather column attributes works only
        /// in the selected DB.
        /// </summary>
        protected override bool CollectTableSchemaValues
        {
            get
            {
                return false;
            }
        }

    }
}
