using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a response object that is to be returned from a call to the 
    /// <see cref="IManagementService.GetActionStatusPointCollection(IntegrationActionStatusPointCollectionRequest)"/> method.
    /// This response contains a <see cref="System.Collection.Generic.List"/> of <see cref="IntegrationActionStatusPointContract"/> objects.
    /// For each GUID pair provided in the request object, it is expected that there will be an equivalent <see cref="IntegrationActionStatusPointContract"/>
    /// object provided in the response object.
    /// </summary>
    [DataContract()]
    public class IntegrationActionStatusPointCollectionResponse : IExtensibleDataObject
    {
        /// <summary>
        /// Keeps members sent by newer services. StatusPointCollection has no default and may
        /// arrive null; any matching to request pairs is done by the caller, not here.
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
        /// Gets or sets the collection of status point objects. For each GUID pair provided in the request
        /// object, it is expected that there will be an equivalent <see cref="IntegrationActionStatusPointContract"/>
        /// object provided in the response object.
        /// </summary>
        [DataMember()]
        public List<IntegrationActionStatusPointContract> StatusPointCollection { get; set; }
    }
}
