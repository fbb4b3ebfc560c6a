/*
 * Reply to IIntegrationService.StopIntegration; it has no data members of its own.
 */
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    [DataContract]
    public class StopIntegrationResponse : IExtensibleDataObject
    {
        private ExtensionDataObject _extensionData;

        /// <summary>
        /// Only unrecognised members received in a reply are kept here.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get { return _extensionData; }
            set { _extensionData = value; }
        }
    }
}
