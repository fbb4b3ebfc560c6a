using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using AccCoreLib;
using EventSystem.Router;
using MSNPSharp;
using Xunit;

namespace EventSystem.Tests
{
    public class ChannelTests
    {
        /// <summary>A password as the channel XML stores it.</summary>
        private static string Protect(string password)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.LocalMachine));
        }

        /// <summary>Routes message 100 ("Server S1 is down", Error) to a target of the given channel XML.</summary>
        private static EventRouter Route(string channelXml)
        {
            EventRouter router = RouterTests.NewRouter();
            router.AddTarget("channel", channelXml, null);
            router.Event(100, RouterTests.Context("S1"));
            return router;
        }

        private static bool WaitUntil(Func<bool> condition, int milliseconds)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.UtcNow < end)
                Thread.Sleep(100);
            return condition();
        }

        /// <summary>A loopback SMTP peer: accepts one mail and returns the whole dialogue.</summary>
        private static string ReceiveOneMail(TcpListener listener)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                StringBuilder dialogue = new StringBuilder();
                bool inData = false;
                string line;
                writer.WriteLine("220 localhost");
                while ((line = reader.ReadLine()) != null)
                {
                    dialogue.AppendLine(line);
                    if (inData)
                    {
                        if (line == ".")
                        {
                            inData = false;
                            writer.WriteLine("250 queued");
                        }
                    }
                    else if (line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
                    {
                        inData = true;
                        writer.WriteLine("354 end with .");
                    }
                    else if (line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase))
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                        writer.WriteLine("250 ok");
                }
                return dialogue.ToString();
            }
        }

        [Fact]
        public void SmtpChannelMailsTheEventToThePeer()
        {
            // SmtpClient takes the server from the channel XML and the standard port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 25);
            listener.Start();
            string dialogue = null;
            Thread peer = new Thread(() => { try { dialogue = ReceiveOneMail(listener); } catch (SocketException) { } });
            peer.Start();
            EventRouter router = Route(RouterTests.ChannelXml("EventSystem.Channels.SMTP", "EventSystem.Channels.SMTPChannel",
                "<SMTP Server=\"127.0.0.1\" User=\"\" Password=\"\"/>" +
                "<Mail To=\"ops@example.com\" From=\"router@example.com\" Subject=\"{Category}: {Severity}\" Body=\"{Message}\" " +
                "Cc=\"boss@example.com\" Bcc=\"\" Importance=\"Automatic\" Encoding=\"utf-8\"/>"));
            peer.Join(15000);
            router.Shutdown();
            listener.Stop();

            Assert.Contains("RCPT TO:<ops@example.com>", dialogue);
            Assert.Contains("RCPT TO:<boss@example.com>", dialogue);
            Assert.Contains("Cc: boss@example.com", dialogue);
            Assert.Contains("Subject: Network: Error", dialogue);
            Assert.Contains("X-Priority: 1", dialogue);
            // The utf-8 body goes base-64 encoded.
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("Server S1 is down")), dialogue);
        }

        [Fact]
        public void MessengerChannelHandsTheMessageToTheStandIn()
        {
            lock (Messenger.Contacts)
                Messenger.Contacts.Add("bob@example.com");
            EventRouter router = Route(RouterTests.ChannelXml("EventSystem.Channels.WindowsMessenger", "EventSystem.Channels.WindowsMessengerChannel",
                "<MSNIM User=\"router@example.com\" Screenname=\"Router\" Password=\"" + Protect("secret") + "\"/>" +
                "<Message To=\"bob@example.com\" Body=\"{Severity}: {Message}\" SMS=\"false\"/>"));
            bool sent = WaitUntil(() => { lock (Messenger.Sent) return Messenger.Sent.Count > 0; }, 30000);
            router.Shutdown();

            Assert.True(sent);
            Assert.Equal("bob@example.com: Error: Server S1 is down", Messenger.Sent[0]);
        }

        [Fact]
        public void AimChannelHandsTheMessageToTheStandIn()
        {
            EventRouter router = Route(RouterTests.ChannelXml("EventSystem.Channels.AOLMessenger", "EventSystem.Channels.AOLMessengerChannel",
                "<AIM User=\"router\" Password=\"" + Protect("secret") + "\"/>" +
                "<Message To=\"alice\" Body=\"{Message}\" SMS=\"false\"/>"));
            bool sent = WaitUntil(() => { lock (AccSession.Sent) return AccSession.Sent.Count > 0; }, 30000);
            router.Shutdown();

            Assert.True(sent);
            Assert.Equal("alice: Server S1 is down", AccSession.Sent[0]);
        }

        [Fact]
        public void AimChannelsOfOneAccountKeepTheirOwnSmsSetting()
        {
            EventRouter router = RouterTests.NewRouter();
            router.AddTarget("im", RouterTests.ChannelXml("EventSystem.Channels.AOLMessenger", "EventSystem.Channels.AOLMessengerChannel",
                "<AIM User=\"router\" Password=\"" + Protect("secret") + "\"/><Message To=\"carol\" Body=\"{Message}\" SMS=\"false\"/>"), null);
            router.AddTarget("sms", RouterTests.ChannelXml("EventSystem.Channels.AOLMessenger", "EventSystem.Channels.AOLMessengerChannel",
                "<AIM User=\"router\" Password=\"" + Protect("secret") + "\"/><Message To=\"5550100\" Body=\"{Message}\" SMS=\"true\"/>"), null);
            router.Event(100, RouterTests.Context("S7"));
            WaitUntil(() => { lock (AccSession.Sent) return AccSession.Sent.FindAll(m => m.EndsWith("S7 is down")).Count == 2; }, 30000);
            router.Shutdown();
            List<string> sent;
            // Taken out of the record, so the other AIM test still finds its message first.
            lock (AccSession.Sent)
            {
                sent = AccSession.Sent.FindAll(m => m.EndsWith("S7 is down"));
                AccSession.Sent.RemoveAll(m => m.EndsWith("S7 is down"));
            }

            Assert.Equal(new[] { "+5550100: Server S7 is down", "carol: Server S7 is down" }, sent.OrderBy(m => m));
        }

        [Fact]
        public void AimSenderWaitingForTheSlotIsFreedWhenTheSessionDrops()
        {
            var channel = new EventSystem.Channels.AOLMessengerChannel();
            channel.Open("<Configuration><AIM User=\"dropped\" Password=\"" + Protect("secret") + "\"/>" +
                "<Message To=\"dave;erin;frank\" Body=\"{Message}\" SMS=\"false\"/></Configuration>", "Tests");
            object connection = channel.GetType().GetField("_connection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(channel);
            object client = connection.GetType().GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(connection);
            AccSession session = (AccSession)client.GetType().GetField("s", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            Thread sender = new Thread(() =>
            {
                try { channel.ProcessEvent(new EventData("<Event><Message>Server S8 is down</Message></Event>")); }
                catch (ChannelsConnectionException) { }
            }) { IsBackground = true };
            bool freed;
            // Holding the stand-in's record keeps the messenger thread on dave's message, so erin's
            // fills the slot and the sender waits with frank's when the session drops.
            lock (AccSession.Sent)
            {
                sender.Start();
                Thread.Sleep(1000);
                session.SignOff();
                freed = sender.Join(5000);
            }
            WaitUntil(() => { lock (AccSession.Sent) return AccSession.Sent.Contains("dave: Server S8 is down"); }, 5000);
            lock (AccSession.Sent)
                AccSession.Sent.RemoveAll(m => m.EndsWith("S8 is down"));

            Assert.True(freed);
            channel.Close();
        }
    }
}
