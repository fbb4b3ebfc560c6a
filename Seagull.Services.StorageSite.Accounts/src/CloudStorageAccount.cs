/*
 * Describes a cloud storage account for XML and data contract serialization: its provider type,
 * whether it is authenticated, its access token, display name and certificate revocation check
 * flags. The token is held as a plain string. XmlSerializer writes it through the
 * EncryptedAccessToken wrapper as an element and never writes the old attribute.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using Seagull.Framework.Encryption;

namespace Seagull.Services.StorageSite.Accounts
{
    [Serializable]
    [DataContract]
    public enum CloudStorageAccountType
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        Dropbox
    }

    [Serializable]
    [DataContract]
    public class CloudStorageAccount : StorageAccount
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor. The values set here must equal the
        /// DefaultValue attributes, because XmlSerializer leaves out a property equal to its
        /// default, and a missing attribute then reads back as whatever the constructor set.
        /// </summary>
        public CloudStorageAccount()
        {
            Type = CloudStorageAccountType.Unknown;
            IsAuthenticated = false;
            AccessToken = string.Empty;
            DisplayName = string.Empty;
            CheckCRL = true;
            CheckOCSP = true;
        }

        public CloudStorageAccount(CloudStorageAccountType type)
        {
            Type = type;
            IsAuthenticated = false;
            AccessToken = string.Empty;
            DisplayName = string.Empty;
            CheckCRL = true;
            CheckOCSP = true;
        }

        [DataMember]
        public bool IsAuthenticated { get; set; }
        
        [DataMember]
        public CloudStorageAccountType Type { get; set; }
        
        /// <summary>
        /// Plain in messages. In XML it is written only encrypted, in the AccessToken element, like
        /// the hosted accounts' password; the plain attribute of files written before is still read.
        /// </summary>
        [DefaultValue("")]
        [DataMember]
        [XmlAttribute("AccessToken")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Returning false stops XmlSerializer from writing the AccessToken attribute, yet it still
        /// fills the property when such an attribute is found on input.
        /// </summary>
        public bool ShouldSerializeAccessToken()
        {
            return false;
        }

        [XmlElement("AccessToken")]
        public EncryptedString EncryptedAccessToken
        {
            // A new wrapper is built on each read, so changing the returned object does not reach
            // AccessToken; only assigning this property does.
            get { return new EncryptedString { Value = AccessToken }; }
            set { AccessToken = value.Value; }
        }

        public bool ShouldSerializeEncryptedAccessToken()
        {
            // A null or empty token produces no AccessToken element at all.
            return !string.IsNullOrEmpty(AccessToken);
        }

        [DefaultValue("")]
        [DataMember]
        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }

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
