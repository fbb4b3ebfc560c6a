using System.Linq;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a response object that is to be returned from a call to the 
    /// <see cref="IManagementService.PlaybackIntegrationEvent(ExecuteActionRequest)"/> method.
    /// This response contains an indicator as to whether or not the integration was actually
    /// found.
    /// </summary>
    [DataContract()]
    public class PlaybackIntegrationEventResponse : IExtensibleDataObject
    {
        /// <summary>
        /// Keeps members from a newer service version when this response is read and re-sent; it is
        /// null when none were received.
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
        /// Gets an indicator as to whether or not the integration to playback was found.
        /// </summary>
        [DataMember()]
        public bool Found { get; set; }
    }
}
