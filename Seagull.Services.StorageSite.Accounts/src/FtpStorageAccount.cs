/*
 * Describes an FTP storage account. It adds anonymous login, secured FTP and passive mode switches
 * to the hosted account settings and starts on port 21.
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
    public class FtpStorageAccount : HostedStorageAccount
    {
        private const int DefaultFTPPort = 21;

        public FtpStorageAccount()
        {
            AnonymousEnabled = false;
            UseSecuredFTP = false;
            // This replaces the base port of -1, and because 21 differs from the Port DefaultValue
            // of -1, it is written to XML.
            Port = DefaultFTPPort;
            UsePassiveMode = false;
        }

        [DefaultValue(false)]
        [DataMember]
        [XmlAttribute("AnonymousEnabled")]
        public bool AnonymousEnabled { get; set; }

        [DefaultValue(false)]
        [DataMember]
        [XmlAttribute("UseSecuredFTP")]
        public bool UseSecuredFTP { get; set; }

        [DefaultValue(false)]
        [DataMember]
        [XmlAttribute("UsePassiveMode")]
        public bool UsePassiveMode { get; set; }
    }
}
