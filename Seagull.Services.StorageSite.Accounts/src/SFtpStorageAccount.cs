/*
 * Describes an SFTP storage account. It adds the path of a private key file to the hosted settings
 * and starts on port 22.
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
    public class SFtpStorageAccount : HostedStorageAccount
    {
        private const int DefaultSFTPPort = 22;

        public SFtpStorageAccount()
        {
            // Empty matches the DefaultValue, so an unset key file is left out of XML.
            PrivateKeyFile = string.Empty;
            Port = DefaultSFTPPort;
        }

        [DefaultValue("")]
        [DataMember]
        [XmlAttribute("PrivateKeyFile")]
        public string PrivateKeyFile { get; set; }
    }
}
