using System;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a request object that is to be passed to the 
    /// <see cref="IManagementService.StopIntegration(StopIntegrationRequest)"/> method.
    /// This request contains the GUID of the integration file. If necessary, the integration
    /// GUID or action GUID can also be provided.
    /// </summary>
    [DataContract()]
    public class StopIntegrationRequest : IExtensibleDataObject
    {
        /// <summary>
        /// Holds members this version does not know. The GUID fields default to Guid.Empty, so a
        /// GUID that is not supplied reaches the service as the empty value.
        /// </summary>
        private ExtensionDataObject _extensionData = null;

        /// <summary>
        /// Gets the <see cref="System.Runtime.Serialization.ExtensionDataObject"/> for this instance.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get { return _extensionData; }
            set { _extensionData = value; }
        }

        /// <summary>
        /// Gets or sets the GUID of the integration file.
        /// </summary>
        [DataMember()]
        public Guid IntegrationFileGUID { get; set; }
        
        /// <summary>
        /// Gets or sets the GUID of the integration to stop. If this is the only GUID
        /// provided, then it will instruct the Service Integration Management Server 
        /// to stop only the given integration. 
        /// </summary>
        [DataMember()]
        public Guid IntegrationGUID { get; set; }

        /// <summary>
        /// Gets or sets the GUID of the action to stop. If this is
        /// provide, instructs the Service Integration Management Server to
        /// stop the integration that owns the given action.
        /// </summary>
        [DataMember()]
        public Guid ActionGUID { get; set; }
    }
}
