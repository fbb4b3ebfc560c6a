using System.Data.Common;
using Seagull.Data.Core;
using TorraTia;
using TorraTia.Model;
using TorraTia.Interfaces;


namespace TorraTia.DataAccess
{
    /// <summary>
    /// applied in common filter class for those providers that use it
    /// </summary>
    public class DbSchemaProviderDevExpress : DbSchemaProviderBase
    {
        /// <summary>
        /// Adds nothing to the base; it exists as a separate type for providers using the shared
        /// DevExpress filter handling.
        /// </summary>
        public DbSchemaProviderDevExpress(DbProviderFactory providerFactory, ISchemaElementFactory elementFactory)
            : base(providerFactory, elementFactory)
        {
        }

    }
}
