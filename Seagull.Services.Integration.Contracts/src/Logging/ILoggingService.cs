/*
 * Declares the WCF contract for reading and clearing logged messages and for fetching the log
 * database connection string.
 */
using System.ServiceModel;

namespace Seagull.Services.Integration.Contracts.Logging
{
    [ServiceContract]
    public interface ILoggingService
    {
        [OperationContract]
        void ClearMessages(ClearMessageRequest request);

        /// <summary>
        /// Takes and returns nothing; a completed request-reply call shows only that the service
        /// answered.
        /// </summary>
        [OperationContract]
        void Ping();

        [OperationContract]
        GetMessagesResponse GetMessages(GetMessagesRequest request);

        [OperationContract]
        GetLogDatabaseConnectionStringResponse GetLogDatabaseConnectionString(GetLogDatabaseConnectionStringRequest request);
    }
}
