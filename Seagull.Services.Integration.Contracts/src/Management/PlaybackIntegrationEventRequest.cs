using System;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a request object that is to be passed to the 
    /// <see cref="IManagementService.PlaybackIntegrationEvent(PlaybackIntegrationEventRequest)"/> 
    /// method. This request contains all the information necesssary in order to play back an
    /// integration event that occurred in the past.
    /// </summary>
    [DataContract()]
    public class PlaybackIntegrationEventRequest : IExtensibleDataObject
    {
        /// <summary>
        /// Keeps unknown members from a newer client, so a playback request passed on to another
        /// service loses none of its fields. It is null until the serializer sets it.
        /// </summary>
        private ExtensionDataObject _extensionData = null;

        /// <summary>
        /// Gets the <see cref="System.Runtime.Serialization.ExtensionDataObject"/> for this instance.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            // The serializer reads and writes this property directly; it must stay settable for
            // round-tripping to work.
            get { return _extensionData; }
            set { _extensionData = value; }
        }

        /// <summary>
        /// Gets or sets the GUID of the integration file that contains the integration.
        /// </summary>
        [DataMember()]
        public Guid IntegrationFileGUID { get; set; }

        /// <summary>
        /// Gets or sets the GUID of the integration.
        /// </summary>
        [DataMember()]
        public Guid IntegrationGUID { get; set; }
        
        /// <summary>
        /// Gets or sets the integration state XML that was in effect when the integration event occurred.
        /// </summary>
        [DataMember()]
        public string IntegrationActionStateXml { get; set; } 
    }
}
