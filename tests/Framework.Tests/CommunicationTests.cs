using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Seagull.Framework.IPC.NamedPipes;
using Seagull.Framework.Utility;
using Xunit;

namespace Framework.Tests
{
    public class CommunicationTests
    {
        [Fact]
        public void SocketUtilitySendsAndReceivesOverTcp()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Socket client = SocketUtility.CreateConnectionSocket("127.0.0.1", port, ProtocolType.Tcp, null, 0, CancellationToken.None);
            Socket server = listener.AcceptSocket();
            listener.Stop();
            var received = new BlockingCollection<string>();

            SocketUtility.ReceiveDataAsync(server, 0, (bytes, count) => { received.Add(Encoding.ASCII.GetString(bytes, 0, count)); return false; }, null, null);
            SocketUtility.SendData(client, Encoding.ASCII.GetBytes("PRINT 1"), 2000, 0, CancellationToken.None);

            string text;
            Assert.True(received.TryTake(out text, 5000));
            Assert.Equal("PRINT 1", text);
            SocketUtility.CloseConnectionSocket(ref client);
            server.Close();
        }

        [Fact]
        public void ReceiverReportsWhenThePeerCloses()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Socket client = SocketUtility.CreateConnectionSocket("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, ProtocolType.Tcp, null, 0, CancellationToken.None);
            Socket server = listener.AcceptSocket();
            listener.Stop();
            var closed = new ManualResetEvent(false);

            SocketUtility.ReceiveDataAsync(server, 0, (bytes, count) => true, null, () => closed.Set());
            SocketUtility.CloseConnectionSocket(ref client);

            Assert.True(closed.WaitOne(5000));
            Assert.Null(client);
        }

        [Fact]
        public void ConnectingToAPortNobodyListensOnGivesNoSocket()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.Null(SocketUtility.CreateConnectionSocket("127.0.0.1", port, ProtocolType.Tcp, null, 0, CancellationToken.None));
        }

        [Fact]
        public void SendGivesUpAfterItsTimeoutWhenThePeerDoesNotRead()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Socket client = SocketUtility.CreateConnectionSocket("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, ProtocolType.Tcp, null, 0, CancellationToken.None);
            Socket server = listener.AcceptSocket();
            listener.Stop();

            Assert.Throws<TimeoutException>(() => SocketUtility.SendData(client, new byte[64 * 1024 * 1024], 300, 0, CancellationToken.None));
            server.Close();
        }

        [Fact]
        public void NamedPipeMessagesArriveSplitBySeparator()
        {
            string pipeName = "FrameworkTests-" + Guid.NewGuid().ToString("N");
            var arrived = new BlockingCollection<string[]>();
            var messenger = new InterProcessMessage(pipeName);
            messenger.ServerStart(parts => arrived.Add(parts));

            Assert.True(messenger.ClientSend(new[] { "open", "label.btw" }));
            Assert.True(messenger.ClientSend("print"));

            string[] message;
            Assert.True(arrived.TryTake(out message, 5000));
            Assert.Equal(new[] { "open", "label.btw" }, message);
            Assert.True(arrived.TryTake(out message, 5000));
            Assert.Equal(new[] { "print" }, message);

            var piped = new InterProcessMessage(pipeName + "-piped");
            piped.ServerStart(parts => arrived.Add(parts), "|");
            Assert.True(piped.ClientSend(new[] { "open", "label.btw" }, "|"));
            Assert.True(arrived.TryTake(out message, 5000));
            Assert.Equal(new[] { "open", "label.btw" }, message);
        }

        [Fact]
        public void NamedPipeServerEndsWhenItsPipeCannotBeCreated()
        {
            // Longer than a pipe name may be here, so no pipe of this name can be created.
            string pipeName = "FrameworkTests-" + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");

            Assert.Throws<AggregateException>(() => InterProcessMessage.ServerStart(pipeName, parts => { }).Wait(5000));
        }

        [Fact]
        public void PipeReadFailsOnceTheClientHasGoneOrTheMessageIsTooLong()
        {
            string pipeName = "FrameworkTests-" + Guid.NewGuid().ToString("N");
            var server = new ServerPipeConnection(pipeName, 1024, 1024, 8);
            var client = new ClientPipeConnection(pipeName);
            var connected = new Thread(server.Connect);
            connected.Start();
            client.Connect();
            connected.Join();

            client.Write("12345678");
            client.Write("123456789");
            Assert.Equal("12345678", server.Read());
            Assert.Throws<NamedPipeIOException>(() => server.Read());

            var second = new ServerPipeConnection(pipeName, 1024, 1024, 8);
            connected = new Thread(second.Connect);
            connected.Start();
            var secondClient = new ClientPipeConnection(pipeName);
            secondClient.Connect();
            connected.Join();
            secondClient.Dispose();
            Assert.Throws<NamedPipeIOException>(() => second.Read());
            Assert.False(second.IsAlive);
            second.Dispose();
            server.Dispose();
            client.Dispose();
        }
    }
}
