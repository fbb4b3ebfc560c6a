#region

using System.Collections.Generic;

#endregion

namespace EventSystem.Channels.WindowsMessenger
{
    /// <summary>
    /// Utility class for pooling WindowsMessengerConnections that correspond to unique userName + password + screenName combos
    /// </summary>
    internal class WindowsMessengerConnectionManager
    {
        /// <summary>
        /// Keyed by "user;password;screenName", so any field containing ';' can make two different
        /// combinations share a key.
        /// </summary>
        internal static Dictionary<string, WindowsMessengerConnection> _connections =
            new Dictionary<string, WindowsMessengerConnection>();

        private static object dictionaryLock = new object();

        /// <summary>
        /// Opens a new connection
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="screenName"></param>
        public static WindowsMessengerConnection OpenConnection(string userName, string password, string screenName)
        {
            WindowsMessengerConnection returnValue;
            var key = userName + ";" + password + ";" + screenName;

            lock (dictionaryLock)
            {
                if (!_connections.TryGetValue(key, out returnValue))
                {
                    // The constructor signs in and sleeps while dictionaryLock is held, so every
                    // other open or close waits up to about 65 seconds.
                    returnValue = new WindowsMessengerConnection(userName, password, screenName);
                    _connections.Add(key, returnValue);
                }

                // Added under dictionaryLock, so a concurrent CloseConnection cannot close this
                // connection before the reference is counted.
                returnValue.AddReference();
            }

            return returnValue;
        }

        /// <summary>
        /// Drops the reference to the connection if it exists in the pool, which might result in the connection being closed
        /// </summary>
        /// <param name="connection"></param>
        public static void CloseConnection(WindowsMessengerConnection connection)
        {
            WindowsMessengerConnection assocConnection = null;
            var keyVal = string.Empty;

            lock (dictionaryLock)
            {
                // Find the active connection reference in our pool
                foreach (var key in _connections.Keys)
                {
                    var check = _connections[key];

                    if (connection == check)
                    {
                        assocConnection = check;
                        keyVal = key;
                        break;
                    }
                }

                if (assocConnection != null)
                {
                    //only close the connection if there aren't any references to it:
                    assocConnection.RemoveReference();
                    // Reaches zero only after every OpenConnection has had a matching
                    // CloseConnection; the entry is then removed so the next open builds a fresh
                    // connection.
                    if (assocConnection.ReferenceCount == 0)
                    {
                        assocConnection.Close();
                        _connections.Remove(keyVal);
                    }
                }
            }
        }
    }
}
