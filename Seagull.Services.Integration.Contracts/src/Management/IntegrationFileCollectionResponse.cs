/*
 * Reply to IIntegrationService.GetIntegrationFileCollection, listing integration files and keeping
 * unrecognised members for re-serialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    [DataContract]
    public class IntegrationFileCollectionResponse : IExtensibleDataObject
    {
        private ExtensionDataObject _extensionData;

        [DataMember]
        public List<IntegrationFileContract> IntegrationFiles { get; set; }

        public ExtensionDataObject ExtensionData
        {
            get { return _extensionData; }
            set { _extensionData = value; }
        }
    }
}
