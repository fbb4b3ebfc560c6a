/*
 * Wraps one WindowsMessenger client with a reference count and serialises its sends. The
 * constructor signs in at once. Each send first reconnects if the client reports Offline, turning
 * a failed sign-in into an exception. It then pauses five seconds before handing the message on.
 * WindowsMessengerConnectionManager uses the reference count to decide when Close runs.
 */
#region

using System.Threading;
using EventSystem.Router;

#endregion

namespace EventSystem.Channels.WindowsMessenger
{
    /// <summary>
    /// This class handles opening a Windows Messenger conection and sending messages to contacts.
    /// </summary>
    internal class WindowsMessengerConnection
    {
        /// <summary>
        /// Both locks are static, so reference counting and sending are serialised across every
        /// connection in the process, not per instance.
        /// </summary>
        private static object refLock = new object();
        private static object syncLock = new object();
        /// <summary>
        /// Number of channel users sharing this connection; the pool closes the connection when
        /// this reaches zero.
        /// </summary>
        private int _referenceCount;
        private WindowsMessenger _messenger;

        /// <summary>
        /// Connect blocks until sign-in is signalled or 60 seconds pass, and the five-second sleep
        /// comes after that, so construction can take over a minute.
        /// </summary>
        public WindowsMessengerConnection(string userName, string password, string screenName)
        {
            _messenger = new WindowsMessenger(userName, password, screenName);
            _messenger.Connect();
            Thread.Sleep(5000);
        }

        public void AddReference()
        {
            lock (refLock)
            {
                _referenceCount++;
            }
        }

        public void RemoveReference()
        {
            lock (refLock)
            {
                // Guarded so extra releases leave the count at zero rather than negative.
                if (_referenceCount > 0)
                    _referenceCount--;
            }
        }

        public int ReferenceCount
        {
            get
            {
                int returnValue;

                lock (refLock)
                {
                    returnValue = _referenceCount;
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Send an IM to a contact
        /// </summary>
        /// <param name="contactMail"></param>
        /// <param name="message"></param>
        /// <returns></returns>
		public bool SendInstantMessage(string contactMail, string message)
		{
            bool returnValue = false;

            lock (syncLock)
            {
                // Only Offline triggers a reconnect; a client in Connecting or AuthenticationError
                // state goes straight to the send, where WindowsMessenger.SendMessage returns
                // false unless the status is Online.
                if (_messenger.Status == WindowsMessenger.ConnectionStatus.Offline)
                {
                    _messenger.Connect();

                    // Connect returns after its wait whether or not sign-in finished, so the
                    // status is read again: still Offline means the attempt failed, while
                    // AuthenticationError was set by the client's callback.
                    if (_messenger.Status == WindowsMessenger.ConnectionStatus.Offline)
                        throw new ChannelsConnectionException("MSN", "Could not sign into the server");

                    if (_messenger.Status == WindowsMessenger.ConnectionStatus.AuthenticationError)
                        throw new ChannelsConfigurationException("MSN", "Bad password or user name");
                }

                Thread.Sleep(5000);
                returnValue = _messenger.SendMessage(contactMail, message);
            }

            return returnValue;
		}

        /// <summary>
        /// Send an SMS text message
        /// </summary>
        /// <param name="phoneNumber"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool SendTextMessage(string phoneNumber, string message)
        {
            bool returnValue = false;

            lock (syncLock)
            {
                if (_messenger.Status == WindowsMessenger.ConnectionStatus.Offline)
                {
                    _messenger.Connect();

                    if (_messenger.Status == WindowsMessenger.ConnectionStatus.Offline)
                        throw new ChannelsConnectionException("MSN", "Could not sign into the server");

                    if (_messenger.Status == WindowsMessenger.ConnectionStatus.AuthenticationError)
                        throw new ChannelsConfigurationException("MSN", "Bad password or user name");
                }

                Thread.Sleep(5000);
                returnValue = _messenger.SendTextMessage(phoneNumber, message);
            }

            return returnValue;
        }

        /// <summary>
        /// Close out the connection
        /// </summary>
        public void Close()
        {
            lock (syncLock)
            {
                _messenger.Close();
            }
        }
    }
}
