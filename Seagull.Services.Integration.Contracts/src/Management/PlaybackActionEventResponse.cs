using System.Linq;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a response object that is to be returned from a call to the 
    /// <see cref="IManagementService.PlaybackActionEvent(ExecuteActionRequest)"/> method.
    /// This response contains an indicator as to whether or not the integration was actually
    /// found.
    /// </summary>
    [DataContract()]
    public class PlaybackActionEventResponse : IExtensibleDataObject
    {
        /// <summary>
        /// Stores members this version does not know about, so a response from a newer service
        /// keeps them when passed along. It is null until deserialization fills it.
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
