using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Logging
{
    /// <summary>
    /// Represents the object that is to be passed to the <see cref="IMessageLoggingService.GetLogDatabaseConnectionString(GetLogDatabaseConnectionStringRequest)"/> method.
    /// </summary>        
    [DataContract()]
    public class GetLogDatabaseConnectionStringRequest
    {
        /// <summary>
        /// Gets or sets whether to load the system database configuration file prior to obtaining the connection string.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool LoadSystemDatabaseConfigurationFile { get; set; }
    }
}
