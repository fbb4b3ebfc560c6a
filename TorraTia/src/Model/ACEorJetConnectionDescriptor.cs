/*
 * Describes an OLE DB connection to a file database. It fills in a provider whenever the
 * connection string lacks one, and keeps a database name derived from the data source until a name
 * is set explicitly. The preferred provider is looked up once in the constructor. CreateConnection
 * refuses an .accdb file when that provider is the Jet one.
 */
using System;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using Seagull.BtSystem.BtStringResources;
using TorraTia.DataAccess;
using Seagull.Data.Core;


namespace TorraTia.Model
{
    public class ACEorJetConnectionDescriptor : OleDbBaseConnectionDescriptor
    {
        /// <summary>
        /// Set once in the constructor, then used to fill an absent or blank Provider key and
        /// checked by CreateConnection.
        /// </summary>
        protected string _preferredAceOrJetProvider;
        protected string _databaseName;
        /// <summary>
        /// Becomes true only through the DatabaseName setter, and from then on the getter stops
        /// deriving the name from DataSource.
        /// </summary>
        protected bool _databaseNameSet;
        
        public override string ConnectionString
        {
            // Reading the string changes Builder: a missing Provider key is added and a whitespace
            // one is replaced with the preferred provider, while a non-blank provider is kept as
            // given.
            get 
            {
                if (!Builder.ContainsKey(@"Provider"))
                {
                    Builder.Add(@"Provider", _preferredAceOrJetProvider);
                }
                else if (String.IsNullOrWhiteSpace(this.GetStringValue(@"Provider")))
                {
                    Builder[@"Provider"] = _preferredAceOrJetProvider;
                }
                return Builder.ConnectionString;
            }
            set
            {
                // An identical string returns early so the builder is not reparsed.
                if (Builder.ConnectionString == value)
                {
                    return;
                }
                Builder.ConnectionString = value;
            }
        }

        public override string DatabaseName 
        {
            get
            {
                // For Access, this returns the name of the file without the file extension
                if (!_databaseNameSet && !string.IsNullOrWhiteSpace(DataSource))
                {
                    _databaseName = ExtractDatabaseName(DataSource);
                }

                return _databaseName;
            }
            set
            {
                _databaseName = value;
                _databaseNameSet = true;
            }
        }

        public ACEorJetConnectionDescriptor(ConnectionType connectionType, string connectionString) : 
            base(connectionType, connectionString)
        {
            _preferredAceOrJetProvider = DbSchemaProviderOleDb.GetPreferredAceOrJetProvider();
        }

        public override DbConnection CreateConnection()
        {
            // Throws before any connection object is made, with the path placed in the resource
            // message.
            if (_preferredAceOrJetProvider == @"Microsoft.Jet.OLEDB.4.0" &&
                Path.GetExtension(this.PathName) == @".accdb")
            {
                string errorString = string.Format(BtStrings.IDS_CANT_OPEN_ACCDB_WITH_JET, this.PathName);
                throw new Exception(errorString);
            }
            return new OleDbConnection(ConnectionString);
        }
    }
}
