/*
 * Describes a connection of type UDL from its connection string, with an OLE DB schema provider
 * built from the provider factory and a UDL syntax helper over the same string.
 */
using System.Security.Cryptography;

using TorraTia.DataAccess;
using TorraTia.Repositories;

namespace TorraTia.Model
{
    using Seagull.Data.Core;

    public class UDLConnectionDescriptor : OleDbBaseConnectionDescriptor
    {
        public UDLConnectionDescriptor(string connectionString)
            : base(ConnectionType.UDL, connectionString)
        {
            SchemaProvider = new DbSchemaProviderOleDb(System.Data.Common.DbProviderFactories.GetFactory(ProviderFactoryName), new DescriptorFactory(new DefaultSyntaxHelper(ConnectionType.UDL, connectionString)));
        }
    }
}
