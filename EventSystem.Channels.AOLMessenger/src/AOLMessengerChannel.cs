/*
 * Event channel that reads an account, a message template, an SMS flag and a recipient list from
 * XML configuration, takes a shared connection for that account, and sends the filled-in template
 * to every recipient for each event. UpdateMessage replaces template, flag and recipients without
 * touching the connection, and Close gives the connection reference back. Sends, updates and
 * closes share one lock.
 */
using System;
using System.Collections.Generic;
using EventSystem.Router;
using System.Xml;
using System.Security;
using System.Security.Permissions;
using EventSystem.Channels.AOLMessenger;
using Seagull.Framework.XML;

namespace EventSystem.Channels
{
    public class AOLMessengerChannel : IEventChannel
    {        
        private string _applicationName;   
        private List<string> _contacts = new List<string>();
        private AOLConnection _connection;
        private string _messageBody = string.Empty;        
        /// <summary>
        /// The lock is static, so it is shared by every instance; the SMS flag belongs to each
        /// channel, so a change of SMS in one channel's configuration applies to that channel only.
        /// </summary>
        private static object _channelLock = new object();
        private bool _sms = false;

        #region IEventChannel Members

        public ChannelCapabilities Capabilities
        {
            get
            {
                // A new default instance is returned on each call.
                return new ChannelCapabilities();
            }
        }

        public void Open(string xmlConfig, string applicationName)
        {
            _applicationName = applicationName;
            SafeXmlDocument channelConfiguration = new SafeXmlDocument();
          
            string userName = string.Empty;
            string password = string.Empty;
            string recipents = string.Empty;

            channelConfiguration.LoadXml(xmlConfig);
            XmlNodeList aimDetails = channelConfiguration.GetElementsByTagName("AIM");
            // If several AIM elements exist, the last one's values win; with none, the names stay
            // empty and the check below throws. A missing attribute makes the indexer return null,
            // so reading Value throws.
            foreach (XmlNode aimChild in aimDetails)
            {
                userName = aimChild.Attributes["User"].Value;
                password = Encryption.Decrypt(aimChild.Attributes["Password"].Value);
            }
           
            XmlNodeList messageDetails = channelConfiguration.GetElementsByTagName("Message");
            foreach (XmlNode messageChild in messageDetails)
            {
                _messageBody = messageChild.Attributes["Body"].Value;

                //check if this is an sms request!
                _sms = (messageChild.Attributes["SMS"].Value.Equals("true", StringComparison.InvariantCultureIgnoreCase));

                recipents = messageChild.Attributes["To"].Value;
            }

            ProcessContacts(recipents);

            // Checked after the recipients are parsed and before any connection is opened.
            if (userName.Length <= 0 || password.Length <= 0)
                throw new ChannelsConfigurationException("AOL", "Invalid length of username, password, or receipent");
                       
            // Can block for about 30 s while a first connection for the account is made, and
            // passes on its connect error.
            _connection = AOLMessengerConnectionManager.OpenConnection(userName, password);

        }
                

        public void Close()
        {
            lock (_channelLock)
            {
                AOLMessengerConnectionManager.CloseConnection(_connection);
            }
        }

        public void ProcessEvent(EventData eventData)
        {
            // The template is filled outside the lock; only the sends are serialized.
            string messageBody = eventData.Substitute(_messageBody);

            lock (_channelLock)
            {
                if (_sms)
                {
                    // Each send may wait until the connection takes the previous one, and an
                    // exception stops the loop, so later contacts get nothing.
                    foreach (string member in _contacts)
                        _connection.SendTextMessage(member, messageBody);
                }
                else
                {
                    foreach (string member in _contacts)
                        _connection.SendInstantMessage(member, messageBody);
                }
            }
        }
        #endregion

        private void ProcessContacts(string contacts)
        {
            _contacts.Clear();
            // Example: "a; b ;;c" splits to "a", " b ", "" and "c"; the empty entry is skipped and
            // the rest are trimmed to a, b and c.
            string[] strContacts = contacts.Split(new char[]{';'});
            foreach (string c in strContacts)
            {                
                if (!(string.IsNullOrEmpty(c)))                
                    _contacts.Add(c.Trim());                
            }
        }

        public void UpdateMessage(string channelConfiguration)
        {
            lock (_channelLock)
            {
                SafeXmlDocument configuration = new SafeXmlDocument();
                configuration.LoadXml(channelConfiguration);

                string recipents = string.Empty;

                XmlNodeList messageDetails = configuration.GetElementsByTagName("Message");

                // With no Message element, the body and SMS flag keep their old values but the
                // recipient list is cleared.
                foreach (XmlNode messageChild in messageDetails)
                {
                    _messageBody = messageChild.Attributes["Body"].Value;

                    //check if this is an sms request!
                    _sms = (messageChild.Attributes["SMS"].Value.Equals("true", StringComparison.InvariantCultureIgnoreCase));

                    recipents = messageChild.Attributes["To"].Value;

                }

                ProcessContacts(recipents);
            }
        }
    }
}
