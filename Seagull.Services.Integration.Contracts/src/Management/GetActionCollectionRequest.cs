/*
 * Names the action, integration file and integration, by GUID, whose actions
 * IIntegrationService.GetActionCollection should return.
 */
using System;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    [DataContract]
    public class GetActionCollectionRequest : IExtensibleDataObject
    {
        /// <summary>
        /// Holds data members the serializer did not recognise, so they are written back out when
        /// this object is serialized again.
        /// </summary>
        private ExtensionDataObject _extensionData;

        [DataMember]
        public Guid ActionGUID { get; set; }

        [DataMember]
        public Guid IntegrationFileGUID { get; set; }

        [DataMember]
        public Guid IntegrationGUID { get; set; }

        public ExtensionDataObject ExtensionData
        {
            get { return _extensionData; }
            set { _extensionData = value; }
        }
    }
}
