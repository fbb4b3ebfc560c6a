using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Seagull.Integrations;
using Xunit;

namespace Integrations.Tests
{
    public class MailTests
    {
        // A loopback SMTP peer: accepts one message and returns what came after DATA.
        private static Task<string> SmtpPeer(out int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            return Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var reader = new StreamReader(client.GetStream());
                    var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                    var data = new StringBuilder();
                    writer.WriteLine("220 peer");
                    for (string line; (line = reader.ReadLine()) != null; )
                    {
                        string verb = line.Split(' ')[0].ToUpperInvariant();
                        if (verb == "DATA")
                        {
                            writer.WriteLine("354 go on");
                            while ((line = reader.ReadLine()) != ".")
                                data.AppendLine(line);
                        }
                        writer.WriteLine(verb == "QUIT" ? "221 bye" : "250 ok");
                        if (verb == "QUIT")
                            break;
                    }
                    listener.Stop();
                    return data.ToString();
                }
            });
        }

        [Fact]
        public void SendEmailDeliversTheSubstitutedMessageToTheSmtpPeer()
        {
            var received = SmtpPeer(out int port);
            var file = IntegrationFile.FromXML($@"<IntegrationFile><ActionGroup><Actions><ActionGroup Name=""Test""><Actions>
                <SetVariablesAction Name=""Vars""><Variables><Variable Name=""Order"" Type=""System.String, mscorlib"">A-17</Variable></Variables></SetVariablesAction>
                <SendEmailAction Name=""Mail""><To>ship@example.com</To><From>orders@example.com</From><Subject>Order %Order%</Subject><Body><Value>ship %Order%</Value></Body>
                <MailSetup Timeout=""5000""><SmtpSetup MailServer=""127.0.0.1"" OutgoingPort=""{port}"" /></MailSetup></SendEmailAction>
                </Actions></ActionGroup></Actions></ActionGroup></IntegrationFile>");
            var group = (ActionGroup)file.Actions[0];

            group.RunSynchronously(false);

            Assert.True(group.Status == IntegrationActionStatus.RanToCompletion, group.TplTask.Exception?.Flatten().InnerException?.ToString());
            Assert.True(received.Wait(5000));
            Assert.Contains("Subject: Order A-17", received.Result);
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("ship A-17")), received.Result);
        }
    }
}
