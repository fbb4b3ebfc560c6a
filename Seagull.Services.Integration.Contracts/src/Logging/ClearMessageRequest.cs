using System;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Logging
{
    /// <summary>
    /// Represents the object that is to be passed to the <see cref="IMessageLoggingService.ClearMessageLog(ClearMessageRequest)"/> method.
    /// </summary>        
    [DataContract()]
    public class ClearMessageRequest
    {
        /// <summary>
        /// Gets or sets the integration GUID for which all messages are to be removed.
        /// </summary>
        [DataMember()]
        public Guid IntegrationGUID { get; set; }


        /// <summary>
        /// Gets or sets the service source instance for which all messages are to be removed.
        /// </summary>
        [DataMember()]
        public string ServiceSourceInstanceName { get; set; }
    }
}
