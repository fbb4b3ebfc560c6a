/*
 * Request for IIntegrationService.PlaybackActionEvent, identifying one action by file, integration
 * and action GUIDs and supplying its state as XML.
 */
using System;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    [DataContract]
    public class PlaybackActionEventRequest : IExtensibleDataObject
    {
        private ExtensionDataObject _extensionData;

        [DataMember]
        public Guid IntegrationFileGUID { get; set; }

        [DataMember]
        public Guid IntegrationGUID { get; set; }

        [DataMember]
        public Guid ActionGUID { get; set; }

        /// <summary>
        /// The action state travels as an XML string, so the contract does not type or check its
        /// content.
        /// </summary>
        [DataMember]
        public string IntegrationActionStateXml { get; set; }

        public ExtensionDataObject ExtensionData
        {
            get { return _extensionData; }
            set { _extensionData = value; }
        }
    }
}
