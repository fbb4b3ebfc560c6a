/*
 * Creates the text file provider's commands, connections, connection string builders and data
 * adapters. Each connection receives the provider parameters string and each adapter its
 * case-sensitivity flag, both read from the builder that the constructor fills once.
 */
using System.Data.Common;

namespace Seagull.Data.TextFileClient
{
    public class TextFileClientFactory: DbProviderFactory
    {
        private TextFileProviderParametersStringBuilder _providerParameters = new TextFileProviderParametersStringBuilder(string.Empty);
        public TextFileClientFactory(string providerParameters = null)
        {
            _providerParameters.ConnectionString = providerParameters;
        }

        public override DbCommand CreateCommand()
        {
            return new TextFileDbCommand();
        }

        public override DbConnection CreateConnection()
        {
            return new TextFileDbConnection()
            {
                ProviderParametersString = _providerParameters.ConnectionString
            };
        }

        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new TextFileDbConnectionStringBuilder();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            // The adapter's flag is only a starting value, because LazyInitializeTables replaces
            // it with the connection's own flag whenever it is given a TextFileDbConnection.
            return new TextFileDbDataAdapter()
            {
                CaseSensitiveQuery = _providerParameters.CaseSensitiveQuery
            };
        }
    }
}
