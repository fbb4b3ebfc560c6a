/*
 * Keeps one shared connection per user name and password pair, so channels configured with the
 * same account reuse it. Opening adds a reference and closing removes one; the connection is
 * closed and forgotten only when its count reaches zero, and both paths run under one lock.
 */
using System.Collections.Generic;
using EventSystem.Router;

namespace EventSystem.Channels.AOLMessenger
{
    static class AOLMessengerConnectionManager
    {                
        //maintain list of connections
        static Dictionary<string, AOLConnection> _connections = new Dictionary<string, AOLConnection>();        
        static object dictionaryLock = new object();

        public static AOLConnection OpenConnection(string userName, string password)
        {
            AOLConnection connection; 
            // The key joins both values, so the same user with a different password gets a
            // separate connection.
            string userKey = userName + ";" + password;            

            lock (dictionaryLock)
            {
                if (_connections.TryGetValue(userKey, out connection) == false)
                {
                    // Connecting happens inside the lock and can take about 30 s, holding up other
                    // opens and closes meanwhile; if it throws, nothing is stored or counted.
                    connection = new AOLConnection(userName, password);
                    _connections.Add(userKey, connection);
                }

                // The reference is added under the lock that CloseConnection takes before removing.
                connection.AddReference();
            }

            return connection;

        }

        public static void CloseConnection(AOLConnection connection)
        {
            AOLConnection c = null;
            string uKey = string.Empty;

            lock (dictionaryLock)
            {
                //get the key for this connection.
                foreach (string key in _connections.Keys)
                {
                    AOLConnection tCon = _connections[key];
                    if (connection == tCon)
                    {
                        c = tCon;
                        uKey = key;
                        break;
                    }
                }
                if (c != null)
                {                
                    c.RemoveReference();
                    // Example: two channels on one account raise the count to 2; the first close
                    // leaves 1, and the second reaches 0 and closes it.
                    if (c.ReferenceCount == 0)
                    {
                        c.Close();
                        _connections.Remove(uKey);
                    }
                }
            }
        }
    }
}
