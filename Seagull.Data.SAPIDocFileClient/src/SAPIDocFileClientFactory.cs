using System.Data.Common;

namespace Seagull.Data.SAPIDocFileClient
{
    /// <summary>
    /// Represents a set of methods for creating instances of a provider's implementation of the data source classes.
    /// </summary>
    public class SAPIDocFileClientFactory : DbProviderFactory
    {
        /// <summary>
        /// Parameters are parsed once, and every connection and adapter created from this factory
        /// shares them.
        /// </summary>
        private SAPIDocProviderParametersStringBuilder _providerParameters = new SAPIDocProviderParametersStringBuilder();

        public SAPIDocFileClientFactory(string providerParameters)
        {
            _providerParameters.ConnectionString = providerParameters;
        }

        /// <summary>
        /// Returns a new instance of the provider's class that implements the <see cref="System.Data.Common.DbCommand" /> interface.
        /// </summary>
        /// <returns>
        /// A new instance of <see cref="System.Data.Common.DbCommand" />.
        /// </returns>
        public override DbCommand CreateCommand()
        {
            return new SAPIDocFileDbCommand();
        }

        /// <summary>
        /// Returns a new instance of the provider's class that implements the <see cref="System.Data.Common.DbConnection" /> class.
        /// </summary>
        /// <returns>
        /// A new instance of <see cref="System.Data.Common.DbConnection" />.
        /// </returns>
        public override DbConnection CreateConnection()
        {
            // Each connection gets the raw parameter string and parses it itself.
            return new SAPIDocFileDbConnection { ProviderParametersString = _providerParameters.ConnectionString };
        }

        /// <summary>
        /// Returns a new instance of the provider's class that implements the <see cref="System.Data.Common.DbConnectionStringBuilder" /> class.
        /// </summary>
        /// <returns>
        /// A new instance of <see cref="System.Data.Common.DbConnectionStringBuilder" />.
        /// </returns>
        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new SAPIDocFileDbConnectionStringBuilder();
        }

        /// <summary>
        /// Returns a new instance of the provider's class that implements the <see cref="System.Data.Common.DbDataAdapter" /> class.
        /// </summary>
        /// <returns>
        /// A new instance of <see cref="System.Data.Common.DbDataAdapter" />.
        /// </returns>
        public override DbDataAdapter CreateDataAdapter()
        {
            return new SAPIDocFileDbDataAdapter { CaseSensitiveQuery = _providerParameters.CaseSensitiveQuery };
        }
    }
}
