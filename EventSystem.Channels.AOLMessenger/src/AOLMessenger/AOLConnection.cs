/*
 * Wraps one messenger client and the STA thread that runs its connect loop, and counts how many
 * channels share it. The constructor starts that thread and polls until the client reports it is
 * connected, throwing the client's recorded error if it never does. Sends go to the client's
 * message slot, and Close stops the client and then waits for its thread.
 */
using System.Threading;
using System.Diagnostics;
using EventSystem.Router;

namespace EventSystem.Channels.AOLMessenger
{
    internal class AOLConnection
    {
        private static object refLock = new object();
        /// <summary>
        /// Both locks are static, so sends and closes on every connection in the process are
        /// serialized against each other, not only those on this one.
        /// </summary>
        private static object syncLock = new object();
        private int _referenceCount = 0;
        
        private AOLMessenger _client;
        private Thread t;

        public AOLConnection(string userName, string password)
        {
            _client = new AOLMessenger(userName, password);
            Connect();
        }

        private void Connect()
        {
            t = new Thread(new ThreadStart(_client.Connect));            
            t.SetApartmentState(ApartmentState.STA);
            t.Start();

            // The check runs before each sleep, so an already connected client costs no wait;
            // otherwise the wait is at most 10 × 3 s = 30 s.
            for (int i = 0; i < 10 && !_client.isConnected; i++)                
                Thread.Sleep(3000);

            if(!_client.isConnected)
            {
                // The reason recorded by the client's disconnect handler comes first; the generic
                // exception covers a timeout with no recorded reason.
                if (_client.ChannelException != null)
                    throw _client.ChannelException;
                else
                    throw new ChannelsConnectionException("AIM", "Could not connect for an unknown reason.");

            }
        }

        public void Close()
        {
            //close all threads that are running
            lock (syncLock)
            {
                _client.Stop();
                // Stop makes the client's thread sign off and leave its message loop; the join
                // gives that up to 5 s before the thread is interrupted.
                t.Join(5000);
                if (t.IsAlive)
                    t.Interrupt();
                Trace.TraceError("Exiting from AOLChannel");
            }            
        }

        //lock this for the number of references to the channel
        #region channel reference management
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
                // Extra removals stop at zero instead of going negative.
                if (_referenceCount > 0)
                    _referenceCount--;
            }
        }

        public int ReferenceCount
        {
            get 
            {
                return _referenceCount;
            }
        }
        #endregion

        public void SendInstantMessage(string contact, string message)
        {
            lock (syncLock)
            {                
                    _client.SendIM(contact, message);                
            }
        }

        public void SendTextMessage(string contact, string message)
        {
            // Takes the same path as an instant message, but the contact gets a plus sign in
            // front.
            string sms = "+" + contact;
            lock (syncLock)
            {
                _client.SendIM(sms, message);                
            }
        }


    }
}
