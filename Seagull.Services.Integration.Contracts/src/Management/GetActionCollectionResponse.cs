using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a response object that is to be returned from a call to the 
    /// <see cref="IManagementService.GetActionCollection(ExecuteActionRequest)"/> method.
    /// This response contains a collection of <see cref="IntegrationActionContract"/> configured for a given integration.
    /// </summary>
    [DataContract()]
    public class GetActionCollectionResponse : IExtensibleDataObject
    {
        /// <summary>
        /// Preserves unknown members from newer senders. ActionCollection has no default, so an
        /// omitted collection arrives as null rather than empty.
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
        /// Gets or sets the collection of integrations that are configured for the given integration.
        /// </summary>
        [DataMember()]
        public List<IntegrationActionContract> ActionCollection { get; set; }
    }
}
