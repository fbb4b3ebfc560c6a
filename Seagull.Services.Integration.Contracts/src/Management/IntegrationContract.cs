using System;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents an integration object containing the following:
    /// <list type="bullet">
    /// <item><description><see cref="IntegrationFileGUID"/></description></item>
    /// <item><description><see cref="GUID"/></description></item>
    /// <item><description><see cref="Name"/></description></item>
    /// <item><description><see cref="Description"/></description></item>
    /// <item><description><see cref="ErrorCountSinceStart"/></description></item>
    /// <item><description><see cref="Status"/></description></item>
    /// <item><description><see cref="PerformanceCounterPathNames"/></description></item>
    /// <item><description><see cref="IsEnabled"/></description></item>
    /// </list>
    /// </summary>
    [DataContract()]
    public class IntegrationContract : IntegrationActionContract
    {
        /// <summary>
        /// Gets or sets the GUID of the integration file object that contains this integration object.
        /// </summary>
        [DataMember()]
        public Guid IntegrationFileGUID { get; set; }

   
        /// <summary>
        /// Gets or sets the state of the integration.
        /// </summary>
        [DataMember()]
        public IntegrationActionStatus Status { get; set; }
    }
}
