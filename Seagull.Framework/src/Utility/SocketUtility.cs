using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using Seagull.Framework.Threading;

namespace Seagull.Framework.Utility
{
    public static class SocketUtility
    {
        private static readonly int WSAEWOULDBLOCK = 10035;
        private static readonly int DefaultReceiveBufferSize = 65536;

        /// <summary>
        /// Create Connection Socket for remote Host computer
        /// </summary>
        /// <param name="remoteHostName">Host name or IP address</param>
        /// <param name="remoteHostPort">Host port</param>
        /// <param name="protocolType">TCP/IP or UDP</param>
        /// <param name="localIPAddr">Local IP address used for binding. 'null' for default binding</param>
        /// <param name="localPort">Local service port for binding. 0 for default/auto port assignment</param>
        /// <param name="cancelToken">Cancellation object</param>
        /// <returns>a new socket object</returns>
        public static Socket CreateConnectionSocket(string remoteHostName, int remoteHostPort, ProtocolType protocolType, IPAddress localIPAddr, int localPort, CancellationToken cancelToken)
        {
            // A literal IP address skips DNS. Protocols other than TCP and UDP fall through both
            // switches and return null.
            IPAddress remoteIPAddr;
            if (IPAddress.TryParse(remoteHostName, out remoteIPAddr))
            {
                // here, the remote address is specified in the standard ddd.ddd.ddd.ddd format
                switch (protocolType)
                {
                    case ProtocolType.Tcp:
                        return TryConnect(remoteIPAddr, remoteHostPort, ProtocolType.Tcp, localIPAddr, localPort);
                    case ProtocolType.Udp:
                        return TryConnect(remoteIPAddr, remoteHostPort, ProtocolType.Udp, localIPAddr, localPort);
                }
            }

            // otherwise, we need to lookup the address before we can connect
            // first, find the address
            switch (protocolType)
            {
                // Each resolved address is tried in order, and the first socket that connects is
                // returned. DNS errors from the lookup are not caught here.
                case ProtocolType.Tcp:
                    // Get Host Addresses
                    IPHostEntry hostEntry = GetDnsHostEntry(remoteHostName, cancelToken);
                    // Iterate through Host Addresses and connect
                    foreach (IPAddress address in hostEntry.AddressList)
                    {
                        // connect to the remote server, and configure local binding
                        Socket socket = TryConnect(address, remoteHostPort, ProtocolType.Tcp, localIPAddr, localPort);
                        if (socket != null)
                            return socket;
                    }
                    break;
                case ProtocolType.Udp:
                    // For UDP only one endpoint is chosen, following the preference order of
                    // SelectUdpServerEndPoint.
                    IPEndPoint ep = SelectUdpServerEndPoint(remoteHostName, remoteHostPort, localIPAddr, cancelToken);
                    if (ep != null)
                    {
                        // connect to the remote server, and configure local binding
                        Socket socket = TryConnect(ep.Address, ep.Port, ProtocolType.Udp, localIPAddr, localPort);
                        if (socket != null)
                            return socket;
                    }
                    break;
            }
            // Reached when no address connected. The caller must handle null.
            return null;
        }

        /// <summary>
        /// The Send() method will block until all the bytes are sent, or any error occurs (including timeout).
        /// In case of any failures, the entire buffer is re-transmitted.
        /// </summary>
        /// <param name="socket">An open socket</param>
        /// <param name="outputBytes">Outgoing bytes</param>
        /// <param name="sendTimeout">Send time in milliseconds. 0 means infinite. -1 means one second (WARN: similar to Socket)</param>
        /// <param name="maxTransmissionUnit">number of bytes transmitted at a time, 0 for unlimited</param>
        /// <param name="cancelToken">Cancellation object.</param>
        public static void SendData(Socket socket, byte[] outputBytes, int sendTimeout, int maxTransmissionUnit, CancellationToken cancelToken)
        {
            // The per-call send timeout is set to infinite while sending. The overall sendTimeout
            // is enforced by CancellableAction, which closes the socket on cancel or timeout.
            int originalSendTimeout = socket.SendTimeout;

            socket.SendTimeout = 0;

            Action doAction = () =>
            {
                int bytesSent = 0;
                // Send may accept fewer bytes than asked, so the loop advances by the count
                // actually sent. For example, 10000 bytes with an MTU of 4096 go out as 4096, 4096
                // and 1808 when each send is complete.
                while (bytesSent < outputBytes.Length)
                {
                    cancelToken.ThrowIfCancellationRequested();

                    int sendBytes = 0;
                    int sendSize = maxTransmissionUnit > 0 ? Math.Min(maxTransmissionUnit, outputBytes.Length - bytesSent) : outputBytes.Length - bytesSent;

                    if (socket.ProtocolType == ProtocolType.Udp)
                    {
                        EndPoint remoteEndPoint = null;
                        try
                        {
                            // RemoteEndPoint can throw on an unconnected socket. The throw is
                            // ignored and the plain Send path is used.
                            remoteEndPoint = socket.RemoteEndPoint;
                        }
                        catch
                        {
                        }
                        if (remoteEndPoint != null)
                            sendBytes = socket.SendTo(outputBytes, bytesSent, sendSize, SocketFlags.None, remoteEndPoint);//for UDP send to KnownRemote
                        else
                            sendBytes = socket.Send(outputBytes, bytesSent, sendSize, SocketFlags.None);
                    }
                    else
                        sendBytes = socket.Send(outputBytes, bytesSent, sendSize, SocketFlags.None);

                    bytesSent += sendBytes;
                }
            };
            Action doCancel = () =>
            {
                socket.Close();
            };
            CancellableAction.Run(doAction, doCancel, cancelToken, sendTimeout);

            // The caller's send timeout is put back after the transfer.
            socket.SendTimeout = originalSendTimeout;
        }

        /// <summary>
        /// An Async method (run in other thread) so that the method returns immediately. 
        /// Calls a callback function which has the retrieved bytes from the socket for processing. 
        /// If the callback function return false, receiving will be stopped.
        /// If the socket is a TCP socket and closed, an exception SocketException will be thrown.
        /// </summary>
        /// <param name="socket">An open socket</param>
        /// <param name="maxTransmissionUnit">The maximun number of bytes receiving a time</param>
        /// <param name="dateReceivedCallback">The delegate is called every packet received.</param>
        /// <param name="exceptionThrownCallback">The delegate is called if exception thrown</param>
        /// <param name="tcpSocketClosedCallback">The delegate is called if a tcp socket is closed</param>
        public static CancellationTokenSource ReceiveDataAsync(Socket socket, int maxTransmissionUnit, Func<byte[], int, bool> dateReceivedCallback, Action<Exception> exceptionThrownCallback, Action tcpSocketClosedCallback)
        {
            var cts = new CancellationTokenSource();
            CancellationToken cancelToken = cts.Token;

            Action doReceiveDataAsync = () =>
            {
                try
                {
                    bool oldBlocking = socket.Blocking;

                    // Blocking mode is kept so concurrent sends still block. Polling lets the loop
                    // check for cancellation between reads instead of sitting inside Receive.
                    socket.Blocking = true;

                    int packetSize = maxTransmissionUnit > 0 ? maxTransmissionUnit : DefaultReceiveBufferSize;
                    // One buffer is reused for every read, so the callback must copy any bytes it
                    // keeps before it returns.
                    byte[] inputBytes = new byte[packetSize];
                    int readBytes = 0;

                    while (!cancelToken.IsCancellationRequested)
                    {
                        try
                        {
                            if (!socket.Poll(200000, SelectMode.SelectRead))
                                continue;
                            if (socket.ProtocolType == ProtocolType.Udp)
                            {
                                EndPoint remoteEndPoint = null;
                                try
                                {
                                    remoteEndPoint = socket.RemoteEndPoint;
                                }
                                catch
                                {
                                }
                                if (remoteEndPoint != null)
                                    readBytes = socket.ReceiveFrom(inputBytes, inputBytes.Length, SocketFlags.None, ref remoteEndPoint); // for udp, ReceiveFrom a defined endpoint
                                else
                                    readBytes = socket.Receive(inputBytes);
                            }
                            else
                            {
                                readBytes = socket.Receive(inputBytes);
                                // A zero-byte read on TCP means the peer closed. The socket is
                                // shut down and closed, the closed callback is invoked, and the
                                // loop ends without restoring the blocking mode.
                                if (readBytes == 0)
                                {
                                    socket.Shutdown(SocketShutdown.Both);
                                    socket.Close();
                                    if (tcpSocketClosedCallback != null)
                                        tcpSocketClosedCallback();
                                    return;
                                }
                            }
                            // A callback returning false stops receiving. The blocking mode is
                            // then restored.
                            if (readBytes != 0 && dateReceivedCallback != null && !dateReceivedCallback(inputBytes, readBytes))
                                break;
                        }
                        catch (SocketException se)
                        {
                            // No data yet. The loop waits up to 200 ms, and the wait ends early if
                            // cancellation is requested, then polls again.
                            if (se.ErrorCode == WSAEWOULDBLOCK)
                            {
                                cancelToken.WaitHandle.WaitOne(200);
                                continue;
                            }
                            // Any other socket error leaves the loop and is reported through
                            // exceptionThrownCallback.
                            throw;
                        }
                    }

                    socket.Blocking = oldBlocking;
                }
                catch (Exception e)
                {
                    if (exceptionThrownCallback != null)
                        exceptionThrownCallback(e);
                }
            };
            doReceiveDataAsync.BeginInvoke(new AsyncCallback(ReceiveDataCompleted), null);

            return cts;
        }

        /// <summary>
        /// Runs when the receive loop finishes. EndInvoke releases the resources held by
        /// BeginInvoke.
        /// </summary>
        private static void ReceiveDataCompleted(IAsyncResult asyncResult)
        {
            AsyncResult result = (AsyncResult)asyncResult;
            var doWork = (Action)result.AsyncDelegate;
            // clean up IAsyncResult created by BeginInvoke()
            doWork.EndInvoke(asyncResult);
        }

        /// <summary>
        /// Shuts down and closes the socket
        /// </summary>
        /// <param name="socket">An open socket</param>
        public static void CloseConnectionSocket(ref Socket socket)
        {
            if (socket != null)
            {
                try
                {
                    // Shutting down only the send side lets the peer see end-of-stream. Errors on
                    // an already closed socket are ignored.
                    socket.Shutdown(SocketShutdown.Send);
                    socket.Close();
                }
                catch (Exception)
                {
                }
                // The caller's variable is cleared, so a second call does nothing.
                socket = null;
            }
        }

        /// <summary>
        /// Preference order: an address whose text equals serverName, then the first address
        /// matching the client's family (IPv4 when clientIPAddr is null), then the first address.
        /// Returns null when DNS returns no addresses.
        /// </summary>
        public static IPEndPoint SelectUdpServerEndPoint(string serverName, int serverPort, IPAddress clientIPAddr, CancellationToken cancelToken)
        {
            var clientAF = AddressFamily.InterNetwork;
            if (clientIPAddr != null)
                clientAF = clientIPAddr.AddressFamily;

            IPHostEntry entry = GetDnsHostEntry(serverName, cancelToken);
            foreach (IPAddress address in entry.AddressList)
            {
                if (address.ToString() == serverName)
                {
                    return new IPEndPoint(address, serverPort);
                }
            }

            foreach (IPAddress address in entry.AddressList)
            {
                if (address.AddressFamily == clientAF)
                {
                    return new IPEndPoint(address, serverPort);
                }
            }

            if (entry.AddressList.GetLength(0) > 0)
            {
                return new IPEndPoint(entry.AddressList[0], serverPort);
            }

            return null;
        }

        public static IPHostEntry GetDnsHostEntry(string hostName, CancellationToken cancelToken)
        {
            // Get DNS host information
            IAsyncResult asyncResult = Dns.BeginGetHostEntry(hostName, null, null);
            // With no timeout this only returns after the lookup completes. If cancellation comes
            // first, it throws OperationCanceledException.
            WaitAsyncResult(asyncResult, cancelToken);
            return Dns.EndGetHostEntry(asyncResult);
        }

        /// <summary>
        /// Waits until the async operation completes, the cancellation is requested or the timeout elapses.
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <param name="cancelToken"></param>
        /// <param name="timeout">-1 means infinate (no timeout limit)</param>
        /// <returns>true if normal, false if time out</returns>
        private static bool WaitAsyncResult(IAsyncResult asyncResult, CancellationToken cancelToken, int timeout = Timeout.Infinite)
        {
            var waits = new WaitHandle[] { cancelToken.WaitHandle, asyncResult.AsyncWaitHandle };
            // Index 0 is the cancel handle, so cancellation wins even if both are signaled.
            if (WaitHandle.WaitAny(waits, timeout) == WaitHandle.WaitTimeout)
                return false;

            cancelToken.ThrowIfCancellationRequested();

            return true;
        }

        /// <summary>
        /// Creates a socket, binds it locally and connects it to the remote end point.
        /// </summary>
        /// <param name="remoteIPAddr">Remote IP Address to connect</param>
        /// <param name="remotePort">Remote service port to connect</param>
        /// <param name="protocol">TCP or UDP</param>
        /// <param name="localIPAddr">Local IP address used for binding. 'null' for default binding</param>
        /// <param name="localPort">Local service port for binding. 0 for default/auto port assignment</param>
        /// <returns>the connected socket, or null if the connection failed</returns>
        private static Socket TryConnect(IPAddress remoteIPAddr, int remotePort, ProtocolType protocol, IPAddress localIPAddr, int localPort)
        {
            // A local address of a different family cannot bind with this remote, so null is
            // returned without creating a socket.
            if (localIPAddr != null && localIPAddr.AddressFamily != remoteIPAddr.AddressFamily)
                return null;

            Socket socket = null;
            try
            {
                IPEndPoint remoteEP = new IPEndPoint(remoteIPAddr, remotePort);

                switch (protocol)
                {
                    case ProtocolType.Udp:
                        socket = new Socket(remoteIPAddr.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                        break;
                    default:
                        socket = new Socket(remoteIPAddr.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        break;
                }

                // Binding before Connect applies localPort. The wildcard address matches the
                // remote family, IPv6Any or Any.
                if (localIPAddr == null)
                {
                    switch (remoteIPAddr.AddressFamily)
                    {
                        case AddressFamily.InterNetworkV6:
                            socket.Bind(new IPEndPoint(IPAddress.IPv6Any, localPort));
                            break;
                        default:
                            socket.Bind(new IPEndPoint(IPAddress.Any, localPort));
                            break;
                    }
                }
                else
                    socket.Bind(new IPEndPoint(localIPAddr, localPort));

                socket.Connect(remoteEP);
                return socket;
            }
            catch
            {
                // Any bind or connect failure closes the partly built socket, and the caller gets
                // null instead of an exception.
                if (socket != null)
                    socket.Close();
                return null;
            }
        }
    }
}
