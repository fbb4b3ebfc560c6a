using Seagull.Data.ClientBase;

namespace Seagull.Data.TextFileClient
{
    /// <summary>
    /// Provider parameters of the text file client (everything between the parentheses of the
    /// provider entry); today only the case sensitivity of queries.
    /// </summary>
    public class TextFileProviderParametersStringBuilder : ClientConnectionStringBuilder
    {
        public TextFileProviderParametersStringBuilder(string parameters)
        {
            ConnectionString = parameters;
        }
    }
}
