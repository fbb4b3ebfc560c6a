#region

using System;
using System.Collections.Generic;
using System.Xml;
using EventSystem.Channels.WindowsMessenger;
using EventSystem.Router;
using Seagull.Framework.XML;

#endregion

namespace EventSystem.Channels
{
    /// <summary>
    /// This class creates a Windows Messenger conection, checks on the conection, sends a message, and closes the connection.
    /// </summary>
    public class WindowsMessengerChannel : IEventChannel
    {
        private List<string> _contacts = new List<string>();
        private string _messageBody = "";

        private WindowsMessengerConnection _windowsMessengerConnection;

        private bool _sms; //are we to send out this message as an SMS message?

        private string _applicationName;

        /// <summary>
        /// Static, so all channel instances serialise ProcessEvent, UpdateMessage and Close against
        /// each other, including instances on other accounts.
        /// </summary>
        private static object _messengerChannelLock = new object();

        /// <summary>
        /// Get the capabilities of the Windows Messenger Channel
        /// </summary>
        public ChannelCapabilities Capabilities
        {
            get { return new ChannelCapabilities(); }
        }

        /// <summary>
        /// Gets called by the plugin manager to open with configured parameters
        /// </summary>
        /// <param name="xmlConfig">The message XML</param>
        /// <param name="applicationName">The application name</param>
        public void Open(string xmlConfig, string applicationName)
        {
            //save the application name:
            _applicationName = applicationName;

            //create a reader for our passed in configuration xml
            XmlDocument configDoc = new SafeXmlDocument();
            var user = string.Empty;
            var password = string.Empty;
            var screenName = string.Empty;
            var contacts = string.Empty;

            //the following code is necessary to use a passed configuration XML string.

            configDoc.LoadXml(xmlConfig);
            // If several MSNIM or Message elements exist, the last one wins. A missing attribute
            // throws NullReferenceException rather than the configuration exception.
            XmlNodeList nodes = configDoc.GetElementsByTagName("MSNIM");

            //read the node list into our variables
            foreach (XmlNode node in nodes)
            {
                user = node.Attributes["User"].Value;
                screenName = node.Attributes["Screenname"].Value;
                password = Encryption.Decrypt(node.Attributes["Password"].Value);
            }

            //get the message nodes
            nodes = configDoc.GetElementsByTagName("Message");

            foreach (XmlNode node in nodes)
            {
                contacts = node.Attributes["To"].Value;
                _messageBody = node.Attributes["Body"].Value;
                // Only the text "true" in any case enables SMS; every other value sends instant
                // messages.
                _sms = node.Attributes["SMS"].Value.Equals("true", StringComparison.InvariantCultureIgnoreCase);
            }

            //move the semi-colon delimited contact names into the private contacts list
            processContacts(contacts);

            // screenName may be empty. An empty recipient list is rejected here, but UpdateMessage
            // accepts one, and it then makes every ProcessEvent fail.
            if (user.Length > 0 && password.Length > 0 && contacts.Length > 0)
            {
                // A second Open on the same channel takes another reference without releasing the
                // first, so Close would leave one reference behind.
                _windowsMessengerConnection = WindowsMessengerConnectionManager.OpenConnection(user, password, screenName);
            }
            else
            {
                throw new ChannelsConfigurationException("MSN", "Invalid length of username or password");
            }
        }

        /// <summary>
        /// Update channel with new parameters
        /// </summary>
        /// <param name="channelConfiguration">The new channel configuration</param>
        public void UpdateMessage(string channelConfiguration)
        {
            lock (_messengerChannelLock)
            {
                var contacts = string.Empty;
                var configurationDocument = new SafeXmlDocument();
                configurationDocument.LoadXml(channelConfiguration);

                var nodes = configurationDocument.GetElementsByTagName("Message");

                foreach (XmlNode node in nodes)
                {
                    contacts = node.Attributes["To"].Value;
                    _messageBody = node.Attributes["Body"].Value;
                    _sms = node.Attributes["SMS"].Value.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }

                processContacts(contacts);
            } //end of lock statement
        }

        /// <summary>
        /// Processes a semi-colon delimited string of contact names into the _contacts list
        /// </summary>
        /// <param name="contacts"></param>
        private void processContacts(string contacts)
        {
            _contacts.Clear();
            // Empty pieces from ";;" or a trailing ';' are skipped. A piece of only spaces is
            // trimmed to "" and is still added.
            foreach (var contactStr in contacts.Split(';'))
            {
                if (!string.IsNullOrEmpty(contactStr))
                {
                    _contacts.Add(contactStr.Trim());
                }
            }
        }

        /// <summary>
        /// Send a message on the Windows Messenger Channel.
        /// </summary>
        /// <remarks>
        /// This method will throw several types of exceptions.
        /// ChannelsConnectionException, when the connection could not be opened.
        /// ChannelConnectionWaitException, when the message could not be sent to any contact.
        /// 
        /// ChannelsConfigurationException, when the configuration is wrong.
        /// </remarks>
        public void ProcessEvent(EventData eventData)
        {
            lock (_messengerChannelLock)
            {
                bool sentMessage = false;

                //make substitutions for the message body
                string constructedMessage = eventData.Substitute(_messageBody);

                if (!_sms)
                {
                    //send instant messages to our contacts
                    foreach (var contact in _contacts)
                    {
                        // The call comes before "|| sentMessage" so that every contact is
                        // attempted even after one success.
                        sentMessage = _windowsMessengerConnection.SendInstantMessage(contact, constructedMessage) || sentMessage;
                    }
                }
                else
                {
                    //send sms text messages to our contacts
                    foreach (var contact in _contacts)
                    {
                        sentMessage = _windowsMessengerConnection.SendTextMessage(contact, constructedMessage) || sentMessage;
                    }
                }

                // If no contact received the message throw a wait exception
                if (!sentMessage)
                {
                    // Thrown only when no contact at all got the message. Random().Next(8000)
                    // gives 0 to 7999, presumably a retry delay, which spreads retries apart.
                    throw new ChannelConnectionWaitException("MSN", "Could not send the message to any contact",
                                                             new Random().Next(8000));
                }

            }
        }

        /// <summary>
        /// Signs out and frees any objects that we have created
        /// </summary>
        public void Close()
        {
            lock (_messengerChannelLock)
            {
                //close this connection:
                if (_windowsMessengerConnection != null)
                {
                    WindowsMessengerConnectionManager.CloseConnection(_windowsMessengerConnection);
                }
            }
        }
    }
}
