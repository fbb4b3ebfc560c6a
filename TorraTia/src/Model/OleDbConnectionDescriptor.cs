using System;
using System.Data.Common;
using System.Data.OleDb;
using TorraTia.DataAccess;
using Seagull.Data.Core;

namespace TorraTia.Model
{
    /// <summary>
    /// Database utility for the main OleDb based engine - the translator for example ...
    /// </summary>
    public class OleDbConnectionDescriptor : OleDbBaseConnectionDescriptor
    {
        private const string ProviderKey = "Provider";
        private const string SQLOLEDBProvider = "SQLOLEDB";
        private const string ORAOLEDBProvider = "MSDAORA";
        private const string InitialCatalogKey = "Initial Catalog";  // if SQLOLEDBProvider



        public override string DatabaseName
        {
            get
            {
                object dbName = null;
                var ctype = GetConnectionTypeFromProvider();
                // Only an SQLOLEDB provider uses Initial Catalog for the database name; other
                // providers use the base lookup.
                if (ctype == ConnectionType.SqlServer && Builder.TryGetValue(InitialCatalogKey, out dbName))
                {
                    return dbName as string;
                }

                return base.DatabaseName;
            }
        }

        /// <summary>
        /// Make an extremely simple class whose only task is to parse the connection string into
        /// its component and accessible parts for the Wizard ... uninitialized SchemaProvider, and 
        /// I guess we should (re)compute the ConnectionType too 
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="deferInitialization">Determines if the SchemaProvider init is deferred</param>
        public OleDbConnectionDescriptor(string connectionString, bool deferInitialization = false)
            : base(ConnectionType.OleDb, connectionString)
        {

            //We set this initially so the return of providers can happen much faster with
            //-this.Initialize(); method still needed to be called after the fact.
            if (deferInitialization == false)
            {
                SchemaProvider = new DbSchemaProviderOleDb(
                DbProviderFactories.GetFactory(ProviderFactoryName)
                , new DescriptorFactory(new DefaultSyntaxHelper(ConnectionType.OleDb, connectionString)));
            }

        }

        /// <summary>
        /// Initialize the schema provider, need to add any updated connection string info to the connection string builder with ConnectionString property.
        /// </summary>
        public override void Initialize()
        {
            // Uses the current ConnectionString, so edits made after construction reach the syntax
            // helper; an existing provider is never replaced.
            if (SchemaProvider == null)
            {
                SchemaProvider = new DbSchemaProviderOleDb(
                                    DbProviderFactories.GetFactory(ProviderFactoryName),
                                    new DescriptorFactory(new DefaultSyntaxHelper(ConnectionType.OleDb, ConnectionString)));
            }
        }

        private ConnectionType GetConnectionTypeFromProvider()
        {
            if (!Builder.ContainsKey(ProviderKey))
                return ConnectionType.OleDb;
            var provider = Builder[ProviderKey] as string;

            if (String.IsNullOrWhiteSpace(provider))
                return ConnectionType.OleDb;

            // A prefix match, so values with a version suffix after the provider name are also
            // recognized.
            if (provider.StartsWith(SQLOLEDBProvider))
                return ConnectionType.SqlServer;
            if (provider.StartsWith(ORAOLEDBProvider))
                return ConnectionType.Oracle;
            return ConnectionType.OleDb;
        }
    }
}
