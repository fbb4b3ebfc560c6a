/*
 * Sends text over a named pipe as a client and runs a looping server that receives such text,
 * splits it on a separator and hands the pieces to a callback. Instance methods pass their
 * PipeName to the static ones. A client send connects, writes one string and disposes the
 * connection, reporting success as a bool. The server runs on a task and creates a fresh pipe for
 * each client, reading until that connection is no longer alive.
 */
using System;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading.Tasks;

namespace Seagull.Framework.IPC.NamedPipes
{
    public class InterProcessMessage
    {
        private const int _defaultBufferSize = 2048;
        /// <summary>
        /// Client joining and server splitting both default to this, so both sides must use the
        /// same separator.
        /// </summary>
        private const string _defaultSeparator = "\t";

        public InterProcessMessage(string pipeName)
        {
            this.PipeName = pipeName;
        }

        public string PipeName { get; set; }

        public bool ClientSend(string message)
        {
            return ClientSend(this.PipeName, message);
        }

        public bool ClientSend(string[] messages, string separator = _defaultSeparator)
        {
            return ClientSend(this.PipeName, messages, separator);            
        }

        public Task ServerStart(Action<string[]> onMessageArrived, string separator = _defaultSeparator)
        {
            return ServerStart(this.PipeName, onMessageArrived, separator);
        }

        /// <summary>
        /// Any exception from connecting or writing yields false, so callers cannot tell which step
        /// failed.
        /// </summary>
        public static bool ClientSend(string pipeName, string message)
        {
            try
            {
                // Closing the connection lets the server go on to the next client.
                using (var connection = new ClientPipeConnection(pipeName))
                {
                    connection.Connect();
                    connection.Write(message);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Items are joined with the separator between them, e.g. {"a","b"} with a tab gives
        /// "a\tb". Because the check is on builder length, a leading empty item is not followed by
        /// a separator: {"", "b"} sends "b". An empty array sends an empty string.
        /// </summary>
        public static bool ClientSend(string pipeName, string[] messages, string separator = _defaultSeparator)
        {
            var sb = new StringBuilder();
            foreach (string item in messages)
            {
                if (sb.Length == 0)
                {
                    sb.Append(item);
                }
                else
                {
                    sb.AppendFormat("{0}{1}", separator, item);
                }                
            }
            
            return ClientSend(pipeName, sb.ToString());
            
        }

        public static Task ServerStart(string pipeName, Action<string[]> onMessageArrived, string separator = _defaultSeparator)
        {
            return System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ServerPipeConnection previous = null;
                // This loop has no exit, so the task can only end by faulting.
                while (true)
                {
                    // A pipe that cannot be created ends the server and faults its task.
                    var connection = new ServerPipeConnection(pipeName,
                                                                _defaultBufferSize,
                                                                _defaultBufferSize,
                                                                _defaultBufferSize,
                                                                false);
                    // Exceptions from connecting, reading or the callback are swallowed, and the
                    // loop moves on to a new pipe.
                    try
                    {
                        // The spent pipe is released once the next one is listening, so a client
                        // that connects in between is not turned away.
                        if (previous != null)
                        {
                            previous.Dispose();
                        }
                        previous = connection;
                        connection.Connect();
                        while (connection.IsAlive)
                        {
                            string message = connection.Read();
                            if (onMessageArrived != null)
                            {
                                // Regex.Escape makes the separator match literally. A null
                                // callback means messages are read and dropped.
                                onMessageArrived(Regex.Split(message, Regex.Escape(separator)));
                            }
                        }
                    }
                    catch
                    {
                        //do nothing
                    }
                }

            });
        }    

    }
}
