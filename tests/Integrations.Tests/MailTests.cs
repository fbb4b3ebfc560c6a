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
    
        // A loopback POP3 peer holding one message; returns the commands it was sent.
        private static Task<string> Pop3Peer(string message, out int port)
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
                    var commands = new StringBuilder();
                    writer.WriteLine("+OK ready");
                    for (string line; (line = reader.ReadLine()) != null; )
                    {
                        string verb = line.Split(' ')[0].ToUpperInvariant();
                        commands.Append(verb == "PASS" ? "PASS" : line).Append(';');
                        if (verb == "CAPA" || verb == "UIDL" || verb == "AUTH")
                            writer.WriteLine("-ERR no");
                        else if (verb == "STAT")
                            writer.WriteLine("+OK 1 " + message.Length);
                        else if (verb == "LIST")
                            writer.WriteLine(line.Contains(" ") ? "+OK 1 " + message.Length : "+OK\r\n1 " + message.Length + "\r\n.");
                        else if (verb == "RETR")
                            writer.WriteLine("+OK\r\n" + message + "\r\n.");
                        else
                            writer.WriteLine("+OK");
                        if (verb == "QUIT")
                            break;
                    }
                    listener.Stop();
                    return commands.ToString();
                }
            });
        }

        [Fact]
        public void Pop3TriggerRunsItsActionsOnTheMailBodyThenDeletesTheMail()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ie-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var commands = Pop3Peer("From: a@example.com\r\nTo: b@example.com\r\nSubject: Labels\r\n\r\nprint 12", out int port);
            string password = Seagull.Framework.Serialization.Serializer.ToString(new Seagull.Framework.Encryption.EncryptedString { Value = "pw" }, "Password");
            var file = IntegrationFile.FromXML($@"<IntegrationFile><ActionGroup><Actions>
                <EmailTriggerIntegration Name=""Mail"" CheckInterval=""100"" MaxTriggerCount=""1"" EmailDetectionAction=""Delete"">
                <MailSetup Timeout=""5000""><Pop3Setup MailServer=""127.0.0.1"" IncomingPort=""{port}"" UserName=""u"" EmailAddress=""u@example.com"">{password}</Pop3Setup><SmtpSetup MailServer=""127.0.0.1"" EmailAddressFrom=""u@example.com"" /></MailSetup><ActionGroup><Actions>
                <SaveFileAction Name=""Save""><Source><Value>%EmailSubject%: %EventData%</Value></Source><File Path=""{dir}/mail.txt""><FileSystem.System /></File></SaveFileAction>
                </Actions></ActionGroup></EmailTriggerIntegration></Actions></ActionGroup></IntegrationFile>");
            var trigger = (Integration)file.Actions[0];

            trigger.Run();

            Assert.True(WaitStatus.Completed == trigger.Wait(10000), trigger.LastErrorMessage);
            Assert.True(commands.Wait(5000));
            Assert.Equal("Labels: print 12", File.ReadAllText(Path.Combine(dir, "mail.txt")).Trim());
            Assert.Contains("DELE 1;", commands.Result);
            Directory.Delete(dir, true);
        }
    }
}
