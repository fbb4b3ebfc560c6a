using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Contains all the configurable service settings for the management service.
    /// </summary>        
    [DataContract()]
    public class ServiceSettingsContract
    {
        /// <summary>
        /// Gets or sets the stub value. You can set this property to your own values in 
        /// your custom Loader Service implementation.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Stub { get; set; }
    }
}
