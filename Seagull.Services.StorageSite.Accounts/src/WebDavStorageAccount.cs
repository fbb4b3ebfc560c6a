/*
 * Describes a WebDAV storage account with a secure connection switch and its own certificate
 * revocation check flags, starting on port 80.
 */
#region

using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace Seagull.Services.StorageSite.Accounts
{
    [DataContract]
    [Serializable]
    public class WebDavStorageAccount : HostedStorageAccount
    {
        const int DefaultWebDavPort = 80;

        public WebDavStorageAccount()
        {
            UseSecureConnection = false;
            // Setting UseSecureConnection does not change Port, so a secure account keeps port 80
            // unless Port is assigned.
            Port = DefaultWebDavPort;
            CheckCRL = true;
            CheckOCSP = true;
        }
        [DefaultValue(false)]
        [DataMember]
        [XmlAttribute("UseSecureConnection")]
        public bool UseSecureConnection { get; set; }

        [DefaultValue(true)]
        [DataMember]
        [XmlAttribute("CheckCRL")]
        public bool CheckCRL { get; set; }

        [DefaultValue(true)]
        [DataMember]
        [XmlAttribute("CheckOCSP")]
        public bool CheckOCSP { get; set; }

    }
}
