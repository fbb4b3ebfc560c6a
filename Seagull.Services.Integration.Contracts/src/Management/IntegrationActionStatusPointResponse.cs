using System.Linq;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a response object that is to be returned from an executed call to the 
    /// <see cref="IManagementService.GetActionStatusPoint(IntegrationActionStatusPointRequest)"/> method.
    /// The response contains the GUID of the integration file, the GUID of the integration and the
    /// status point excepted.
    /// </summary>
    [DataContract()]
    public class IntegrationActionStatusPointResponse : IExtensibleDataObject
    {
        /// <summary>
        /// Carries members unknown to this version through a read and re-send. StatusPoint itself
        /// may arrive null when the sender omits it, since it is not marked required.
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
        /// Gets or sets the status point object for the integration file specified.
        /// </summary>
        [DataMember()]
        public IntegrationActionStatusPointContract StatusPoint { get; set; }
    }
}
