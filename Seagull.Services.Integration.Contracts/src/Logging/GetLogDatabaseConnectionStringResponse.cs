/*
 * Reply to ILoggingService.GetLogDatabaseConnectionString, carrying the log database connection
 * string.
 */
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Logging
{
    [DataContract]
    public class GetLogDatabaseConnectionStringResponse
    {
        [DataMember]
        public string ConnectionString { get; set; }
    }
}
