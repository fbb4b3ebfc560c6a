/*
 * Base for every storage account type: it holds the account name and turns accounts into XML and
 * back. FromXML finds the concrete class by trying an XmlSerializer for each loaded StorageAccount
 * type until one recognizes the root element.
 */
#region

using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

using Seagull.Framework.Serialization;

#endregion

namespace Seagull.Services.StorageSite.Accounts
{
    [Serializable]
    [DataContract]
    public abstract class StorageAccount
    {
        public StorageAccount()
        {
            AccountName = string.Empty;
        }

        #region Member Properties

        [DefaultValue("")]
        [DataMember]
        [XmlAttribute("AccountName")]
        public string AccountName { get; set; }

        #endregion

        public virtual string ToXML()
        {
            return Serializer.ToString(this);
        }

        #region Static methods

        public static StorageAccount FromXML(string xml)
        {
            if (String.IsNullOrEmpty(xml))
            {
                throw (new ArgumentException("The xml string must not be empty or null."));
            }
            // Only classes in assemblies already loaded in the current domain are tried, and
            // generic ones are skipped.
            Type[] sourcetypes =  AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => s.GetTypes())
                                            .Where(t => typeof(StorageAccount)
                                                                .IsAssignableFrom(t) && t.IsClass && !t.IsGenericType).ToArray();

            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                foreach (Type t in sourcetypes)
                {
                    XmlSerializer serializer = new XmlSerializer(t);
                    // CanDeserialize compares the root element name, which by default is the class
                    // name. So <FtpStorageAccount ...> matches only FtpStorageAccount, and the
                    // first match in enumeration order wins.
                    if (serializer.CanDeserialize(reader))
                    {
                        return (StorageAccount)serializer.Deserialize(reader);
                    }
                }
            }

            // Reached when no loaded type recognizes the root element.
            return null;
        }
        #endregion
    }
}
