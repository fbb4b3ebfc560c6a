#region

using System;
using System.Threading;
using MSNPSharp;
using MSNPSharp.Core;

#endregion

namespace EventSystem.Channels.WindowsMessenger
{
    /// <summary>
    /// This class handles opening a Windows Messenger connection and sending messages to contacts.
    /// </summary>
    internal class WindowsMessenger
    {
        public enum ConnectionStatus
        {
            Offline = 0,
            Connecting = 1,
            Online = 2,
            AuthenticationError = 3
        }

        /// <summary>
        /// Static, so every WindowsMessenger instance shares one lock and one Wait/Pulse queue; a
        /// SignedIn pulse from one account can wake a Connect waiting on another.
        /// </summary>
        private static object _messengerLock = new object();

        private Messenger _messenger;
        private string _screenName;
        private ConnectionStatus _status;
        private WindowsMessengerConversationManager _convoManager;

        /// <summary>
        /// Get the connection status
        /// </summary>
        public ConnectionStatus Status
        {
            get { return _status; }
        }

        public WindowsMessenger(string userName, string password, string screenName)
        {
            _screenName = screenName;
            _messenger = new Messenger();
            _messenger.Credentials = new Credentials(userName, password, "YOUR_CLIENT_ID", "YOUR_CLIENT_KEY");
            _status = ConnectionStatus.Offline;

            _convoManager = new WindowsMessengerConversationManager(_messenger);

            if (_messenger != null)
            {
                _messenger.Nameserver.SignedIn += Nameserver_SignedIn;
                _messenger.Nameserver.SignedOff += Nameserver_SignedOff;
                _messenger.Nameserver.AuthenticationError += Nameserver_AuthenticationError;
            }
        }

        //Callback for when we receive AuthenticationError event
        private void Nameserver_AuthenticationError(object sender, ExceptionEventArgs e)
        {
            lock (_messengerLock)
            {
                _status = ConnectionStatus.AuthenticationError;
            }
        }

        /// <summary>
        /// internal method that tries to start signin process
        /// </summary>
        private void ConnectClient()
        {
            // Called with _messengerLock held. An Online client is left alone, so calling Connect
            // again only waits out the timeout.
            if (_status != ConnectionStatus.Online)
            {
                _status = ConnectionStatus.Connecting;

                // Attempt to signin with given credentials
                try
                {
                    _messenger.Connect();
                }
                catch (Exception)
                {
                    // A throwing Connect() leaves Status Offline, which callers read as "could not
                    // sign in".
                    _status = ConnectionStatus.Offline;
                }
            }
        }

        /// <summary>
        /// begins sign in process and waits until we are online before returning
        /// </summary>
        public void Connect()
        {
            lock (_messengerLock)
            {
                //start the sign in process
                ConnectClient();
                // Wait releases the lock so Nameserver_SignedIn can take it and pulse. After 60000
                // ms it returns whether or not sign-in finished, so callers must check Status
                // afterwards.
                Monitor.Wait(_messengerLock, 60000); //wait max 60 seconds
            }
        }

        /// <summary>
        /// Send a lone message to a contact who is not offline
        /// </summary>
        /// <param name="contactMail"></param>
        /// <param name="message"></param>
        /// <returns>Returns true if the message was sent, false otherwise</returns>
        public bool SendMessage(string contactMail, string message)
        {
            var returnValue = false;
            var contact = findContactbyEmail(contactMail);

            lock (_messengerLock)
            {
                try
                {
                    // contact is null when the address is not in the contact list; the resulting
                    // exception is swallowed below and the method returns false.
                    if (_status == ConnectionStatus.Online && contact.Status != PresenceStatus.Offline)
                    {
                        var conv = _convoManager.OpenConversation(contact);

                        // Zero contacts means the invite timed out or the contact left, so nothing
                        // is sent.
                        if (conv.Switchboard.Contacts.Count > 0)
                        {
                            conv.Switchboard.SendTextMessage(new TextMessage(message));
                            returnValue = true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Send an SMS text message to the phone number specified in phoneNumber
        /// </summary>
        /// <param name="phoneNumber">phone number as a string of digits, including the country code</param>
        /// <param name="textMessage">The message to send to the phone number</param>
        /// <returns></returns>
        public bool SendTextMessage(string phoneNumber, string textMessage)
        {
            var returnValue = false;

            //try and send an SMS message:
            lock (_messengerLock)
            {
                try
                {
                    var mMsg = new MobileMessage();
                    // The receiver is built as "tel:+" plus the trimmed digits, so phoneNumber
                    // must not already carry a leading "+".
                    mMsg.Receiver = "tel:+" + phoneNumber.Trim();
                    mMsg.Text = textMessage;
                    mMsg.CallbackDeviceName = "";
                    mMsg.CallbackNumber = "";
                    //create a new NSPayloadMessage with the text
                    var outmsg = new NSPayLoadMessage("PGD", new[] {mMsg.Receiver, "1"},
                                                      System.Text.Encoding.UTF8.GetString(mMsg.GetBytes()));
                    //send the nspayloadmessage:
                    _messenger.Nameserver.MessageProcessor.SendMessage(outmsg);
                    // True only means the payload was handed to the nameserver without throwing,
                    // not that the phone received it.
                    returnValue = true;
                }
                catch (Exception)
                {
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Loops through the Messenger's 'All' contact list and returns the contact that matches the provided email address.
        /// Returns <code>null</code> if no contact exists with the provided email address.
        /// </summary>
        /// <param name="contactMail">Mail address to find a contact for</param>
        /// <returns></returns>
        private Contact findContactbyEmail(string contactMail)
        {
            // Exact, case-sensitive comparison on Mail; any enumeration failure also yields null.
            Contact returnValue = null;

            try
            {
                foreach (Contact checkContact in _messenger.ContactList.All)
                {
                    if (checkContact.Mail == contactMail)
                    {
                        returnValue = checkContact;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            return returnValue;
        }

        //Callback when user is signed in, this is what we've been waiting for:
        private void Nameserver_SignedIn(object sender, EventArgs e)
        {
            lock (_messengerLock)
            {
                try
                {
                    _messenger.Owner.Status = PresenceStatus.Online;
                    _status = ConnectionStatus.Online;
                }
                catch (Exception)
                {
                }
                // Pulses even if setting presence threw, so Connect never waits out the full 60
                // seconds after a sign-in event.
                Monitor.Pulse(_messengerLock);
            }
        }

        //Callback ... when we sign off
        private void Nameserver_SignedOff(object sender, SignedOffEventArgs e)
        {
            lock (_messengerLock)
            {
                _status = ConnectionStatus.Offline;
                // Cached conversations belong to the dropped session and must not be reused after
                // reconnecting.
                _convoManager.CloseAll();
                try
                {
                    if (_messenger.Connected)
                    {
                        _messenger.Owner.Status = PresenceStatus.Offline;
                        _messenger.Disconnect();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Close out the connection
        /// </summary>
        public void Close()
        {
            lock (_messengerLock)
            {
                /* Disconnect */
                _status = ConnectionStatus.Offline;
                try
                {
                    if (_messenger.Connected)
                    {
                        _messenger.Owner.Status = PresenceStatus.Offline;
                        _messenger.Disconnect();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
