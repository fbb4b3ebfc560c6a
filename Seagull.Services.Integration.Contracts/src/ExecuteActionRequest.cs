using System.Runtime.Serialization;


namespace Seagull.Services.Integration.Contracts
{
    /// <summary>
    /// Represents a request object that is to be passed to the 
    /// <see cref="IManagementService.ExecuteAction(ExecuteActionRequest)"/> method.
    /// </summary>
    [DataContract()]
    public class ExecuteActionRequest : IExtensibleDataObject
    {
        /// <summary>
        /// Keeps unknown members when the request is forwarded. XML has no default, so it is null
        /// if the sender omits it.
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
        /// Gets or sets the XML that describes the action to execute.
        /// </summary>
        [DataMember()]
        public string XML { get; set; }
    }
}
