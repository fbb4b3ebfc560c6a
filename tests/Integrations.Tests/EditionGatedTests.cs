using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using Seagull.Integrations;
using Seagull.Integrations.Integrations;
using Xunit;

namespace Integrations.Tests
{
    // Edition-gated jobs run behind the check: the run skips validation (which checks the edition), as a
    // caller that has validated the file does.
    public class EditionGatedTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ie-" + Guid.NewGuid().ToString("N"));

        public EditionGatedTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static ActionGroup LoadGroup(string actions)
        {
            var file = IntegrationFile.FromXML($"<IntegrationFile><ActionGroup><Actions><ActionGroup Name=\"Test\"><Actions>{actions}</Actions></ActionGroup></Actions></ActionGroup></IntegrationFile>");
            return (ActionGroup)file.Actions[0];
        }

        private string Save(string value, string name)
        {
            return $@"<SaveFileAction Name=""Save""><Source><Value>{value}</Value></Source><File Path=""{_dir}/{name}""><FileSystem.System /></File></SaveFileAction>";
        }

        private static string TextFileSetup(string csv)
        {
            var setup = new Seagull.Data.XmlSerialization.DatabaseSetupData();
            setup.DatabaseConnections.Add(new Seagull.Data.XmlSerialization.DatabaseConnectionData { Name = "@Orders", Type = Seagull.Data.Core.ConnectionType.TextFile,
                ConnectionString = "pathname=" + csv + ";codepage=65001;delimitation=Comma;first record is header=true" });
            setup.RecordSets.Add(new Seagull.Data.XmlSerialization.RecordSetData { Name = "Orders", Connection = "@Orders", Primary = true,
                SelectCommand = new Seagull.Data.XmlSerialization.SelectCommandData { Command = "SELECT * FROM [orders]" } });
            return SecurityElement.Escape(Seagull.Framework.Serialization.Serializer.ToString(setup));
        }

        private static void AssertRan(IntegrationAction action)
        {
            Assert.True(action.Status == IntegrationActionStatus.RanToCompletion, action.TplTask.Exception?.Flatten().InnerException?.ToString());
        }

        [Fact]
        public void XslTransformTurnsTheSourceIntoItsOutputVariable()
        {
            string xsl = SecurityElement.Escape(@"<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform""><xsl:output method=""text""/><xsl:template match=""/"">qty=<xsl:value-of select=""order/@qty""/></xsl:template></xsl:stylesheet>");
            var group = LoadGroup($@"
                <XslTransformAction Name=""Xsl"" TransformType=""Custom"" TransformOutputVariable=""Out""><Source><Value>{SecurityElement.Escape(@"<order qty=""12""/>")}</Value></Source><XSL><Value>{xsl}</Value></XSL></XslTransformAction>
                {Save("%Out%", "out.txt")}");

            group.RunSynchronously(false);

            AssertRan(group);
            Assert.Equal("qty=12", File.ReadAllText(Path.Combine(_dir, "out.txt")));
        }

        [Fact]
        public void SendSocketSendsTheSourceToALoopbackListener()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var received = System.Threading.Tasks.Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                    return new StreamReader(client.GetStream()).ReadToEnd();
            });
            var group = LoadGroup($@"<SendSocketAction Name=""Send"" HostName=""127.0.0.1"" Port=""{port}"" Protocol=""Tcp"" KeepAlive=""false""><Source><Value>label 42</Value></Source></SendSocketAction>");

            group.RunSynchronously(false);

            AssertRan(group);
            Assert.True(received.Wait(5000));
            listener.Stop();
            Assert.Equal("label 42", received.Result);
        }
    
        [Fact]
        public void TcpConnectionTriggerRunsItsActionsAndAnswersTheClient()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new TcpClient();
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            client.ReceiveTimeout = 5000;
            var file = IntegrationFile.FromXML($@"<IntegrationFile><ActionGroup><Actions>
                <TcpConnectionIntegration Name=""Tcp""><ResponseMessage>ok %EventData%\r\n</ResponseMessage><TriggerEvent.CharacterSequence><CharacterSequence>#</CharacterSequence></TriggerEvent.CharacterSequence>
                <ActionGroup><Actions>{Save("%EventData%", "tcp.txt")}</Actions></ActionGroup></TcpConnectionIntegration></Actions></ActionGroup></IntegrationFile>");
            var trigger = (TcpConnectionIntegration)file.Actions[0];
            trigger.ConnectedSocket = listener.AcceptSocket();
            listener.Stop();
            var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            var reader = new StreamReader(client.GetStream());

            trigger.Run(false);
            writer.Write("box 9#");
            string answer = reader.ReadLine();
            client.Close();

            Assert.True(WaitStatus.Completed == trigger.Wait(5000), trigger.TplTask.Exception?.Flatten().InnerException?.ToString() + trigger.LastErrorMessage);
            Assert.Equal("ok box 9", answer);
            Assert.Equal("box 9", File.ReadAllText(Path.Combine(_dir, "tcp.txt")));
        }
    
        [Fact]
        public void UdpConnectionTriggerRunsItsActionsOnADatagramAndAnswersTheSender()
        {
            var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            client.Client.ReceiveTimeout = 5000;
            var file = IntegrationFile.FromXML($@"<IntegrationFile><ActionGroup><Actions>
                <UdpConnectionIntegration Name=""Udp""><ResponseMessage>ok %EventData%</ResponseMessage><TriggerEvent.CharacterSequence><CharacterSequence>#</CharacterSequence></TriggerEvent.CharacterSequence>
                <ActionGroup><Actions>{Save("%EventData%", "udp.txt")}</Actions></ActionGroup></UdpConnectionIntegration></Actions></ActionGroup></IntegrationFile>");
            var trigger = (UdpConnectionIntegration)file.Actions[0];
            trigger.ClientEndPoint = client.Client.LocalEndPoint;

            trigger.Run(false);
            byte[] datagram = System.Text.Encoding.UTF8.GetBytes("pallet 3#");
            trigger.OnDataArrived(datagram, datagram.Length); // as the UDP listener hands each datagram on
            var from = new IPEndPoint(IPAddress.Any, 0);
            string answer = System.Text.Encoding.UTF8.GetString(client.Receive(ref from));
            client.Close();

            Assert.True(WaitStatus.Completed == trigger.Wait(5000), trigger.TplTask.Exception?.Flatten().InnerException?.ToString());
            Assert.Equal("ok pallet 3", answer);
            Assert.Equal("pallet 3", File.ReadAllText(Path.Combine(_dir, "udp.txt")));
        }
    
        [Fact]
        public void HttpTriggerRunsItsActionsAndAnswersWithTheResponseTheyBuild()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}{WebRequestIntegration.GetUrlPathPrefix("Orders")}");
            http.Start();
            var file = IntegrationFile.FromXML($@"<IntegrationFile><ActionGroup><Actions>
                <WebRequestIntegration Name=""Http"" Port=""{port}"" ServiceName=""Orders""><ActionGroup><Actions>
                <SetVariablesAction Name=""Vars""><Variables><Variable Name=""Response"" Type=""System.String, mscorlib"">accepted</Variable></Variables></SetVariablesAction>
                {Save("%EventData%", "http.txt")}</Actions></ActionGroup></WebRequestIntegration></Actions></ActionGroup></IntegrationFile>");
            var trigger = (WebRequestIntegration)file.Actions[0];
            var state = new WebRequestIntegrationState(new ActionContext(), trigger) { ServiceName = trigger.ServiceName, Listener = http };
            var client = System.Threading.Tasks.Task.Run(() => new WebClient().UploadString($"http://127.0.0.1:{port}/Integration/Orders/Execute", "crate 5"));

            trigger.HandleRequest(state, http.GetContext); // the listener's request, past the edition check

            Assert.Equal("accepted", client.Result);
            http.Stop();
            Assert.Equal("crate 5", File.ReadAllText(Path.Combine(_dir, "http.txt")));
        }
    
        [Fact]
        public void ReadSocketClientReadsFromALoopbackPeerAndAnswersIt()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var peer = System.Threading.Tasks.Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    client.ReceiveTimeout = 5000;
                    new StreamWriter(client.GetStream()) { AutoFlush = true }.Write("item 7#");
                    return new StreamReader(client.GetStream()).ReadLine();
                }
            });
            var group = LoadGroup($@"
                <ReadSocketClientAction Name=""Read"" HostName=""127.0.0.1"" Port=""{port}"" Protocol=""Tcp""><ResponseMessage>ok\r\n</ResponseMessage><TriggerEvent.CharacterSequence><CharacterSequence>#</CharacterSequence></TriggerEvent.CharacterSequence></ReadSocketClientAction>
                {Save("%EventData%", "read.txt")}");

            group.RunSynchronously(false);

            AssertRan(group);
            Assert.Equal("ok", peer.Result);
            listener.Stop();
            Assert.Equal("item 7", File.ReadAllText(Path.Combine(_dir, "read.txt")));
        }
    
        [Fact]
        public void ReadSocketAcceptsALoopbackClientAndReadsItsMessage()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var group = LoadGroup($@"
                <ReadSocketAction Name=""Read"" HostIPAddress=""127.0.0.1"" Port=""{port}"" Protocol=""Tcp""><ResponseMessage>ok\r\n</ResponseMessage><TriggerEvent.CharacterSequence><CharacterSequence>#</CharacterSequence></TriggerEvent.CharacterSequence></ReadSocketAction>
                {Save("%EventData%", "listen.txt")}");

            group.Run(false);
            var client = new TcpClient();
            for (int i = 0; !client.Connected && i < 50; i++)
                try { client.Connect(IPAddress.Loopback, port); } catch (SocketException) { System.Threading.Thread.Sleep(100); }
            client.ReceiveTimeout = 5000;
            new StreamWriter(client.GetStream()) { AutoFlush = true }.Write("box 1#");
            string answer = new StreamReader(client.GetStream()).ReadLine();
            client.Close();

            Assert.Equal(WaitStatus.Completed, group.Wait(5000));
            Assert.Equal("ok", answer);
            Assert.Equal("box 1", File.ReadAllText(Path.Combine(_dir, "listen.txt")));
        }
    
        [Fact]
        public void TextBecomesARecordSetAndEachRecordRunsTheActions()
        {
            string csv = Path.Combine(_dir, "orders.csv");
            File.WriteAllText(csv, "Item,Qty\r\nbolt,3\r\nnut,5\r\n");
            string setup = TextFileSetup(csv);
            var group = LoadGroup($@"
                <TransformTextToRecordSetAction Name=""Parse"" RecordSetVariableName=""Orders""><ConnectionInfo>{setup}</ConnectionInfo>
                  <Text><DataSystem.File><File Path=""{csv}""><FileSystem.System /></File></DataSystem.File></Text></TransformTextToRecordSetAction>
                <ForEachDatabaseRecordAction Name=""Each""><Actions>
                  <SaveFileAction Name=""Save"" SaveMode=""Append""><Source><Value>%Item%=%Qty%;</Value></Source><File Path=""{_dir}/each.txt""><FileSystem.System /></File></SaveFileAction>
                </Actions><RecordSet.DataTarget><Value>%Orders%</Value></RecordSet.DataTarget></ForEachDatabaseRecordAction>");

            group.RunSynchronously(false);

            AssertRan(group);
            Assert.Equal("bolt=3;nut=5;", File.ReadAllText(Path.Combine(_dir, "each.txt")));
        }
    
        [Fact]
        public void DatabaseTriggerRunsItsActionsOnTheRecordsPastTheLastValue()
        {
            string csv = Path.Combine(_dir, "orders.csv");
            File.WriteAllText(csv, "Id,Item\r\n1,bolt\r\n2,nut\r\n3,washer\r\n");
            var file = IntegrationFile.FromXML($@"<IntegrationFile><ActionGroup><Actions>
                <DatabaseIntegration Name=""Db"" PollInterval=""100"" MaxTriggerCount=""1""><ConnectionInfo>{TextFileSetup(csv)}</ConnectionInfo>
                <DbDetectionMethod.FieldIncreasing FieldName=""Id"" DefaultLastValue=""2"" />
                <ActionGroup><Actions><ForEachDatabaseRecordAction Name=""Each""><Actions>
                  <SaveFileAction Name=""Save"" SaveMode=""Append""><Source><Value>%Item%;</Value></Source><File Path=""{_dir}/db.txt""><FileSystem.System /></File></SaveFileAction>
                </Actions><RecordSet.DataTarget><Value>%EventData%</Value></RecordSet.DataTarget></ForEachDatabaseRecordAction></Actions></ActionGroup></DatabaseIntegration></Actions></ActionGroup></IntegrationFile>");
            var trigger = (Integration)file.Actions[0];

            trigger.Run();

            Assert.True(WaitStatus.Completed == trigger.Wait(10000), trigger.LastErrorMessage);
            Assert.Equal("nut;washer;", File.ReadAllText(Path.Combine(_dir, "db.txt")));
            Assert.Contains("DefaultLastValue=\"4\"", File.ReadAllText(trigger.DefaultPropertyFilePath)); // the state file keeps the next value
            File.Delete(trigger.DefaultPropertyFilePath);
        }
    }
}
