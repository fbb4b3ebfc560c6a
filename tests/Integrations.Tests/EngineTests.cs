using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Seagull.Framework.Logging;
using Seagull.Framework.Logging.Targets;
using Seagull.Integrations;
using Seagull.Integrations.Converter;
using Seagull.Integrations.Integrations;
using Xunit;

namespace Integrations.Tests
{
    public class EngineTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ie-" + Guid.NewGuid().ToString("N"));

        public EngineTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string Save(string value, string name, string attributes = "")
        {
            return $@"<SaveFileAction Name=""Save"" {attributes}><Source><Value>{value}</Value></Source><File Path=""{_dir}/{name}""><FileSystem.System /></File></SaveFileAction>";
        }

        private static ActionGroup LoadGroup(string actions)
        {
            var file = IntegrationFile.FromXML($"<IntegrationFile><ActionGroup><Actions><ActionGroup Name=\"Test\"><Actions>{actions}</Actions></ActionGroup></Actions></ActionGroup></IntegrationFile>");
            return (ActionGroup)file.Actions[0];
        }

        [Fact]
        public void TimeTriggerRunsItsActionsAtEachInterval()
        {
            var file = IntegrationFile.FromXML($@"<IntegrationFile><ActionGroup><Actions>
                <TimeTriggerIntegration Name=""Tick"" IntervalMilliseconds=""100"" IntervalCount=""3""><ActionGroup><Actions>
                {Save("x", "ticks.txt", "SaveMode=\"Append\"")}</Actions></ActionGroup></TimeTriggerIntegration></Actions></ActionGroup></IntegrationFile>");
            var trigger = (Integration)file.Actions[0];

            trigger.Run();

            Assert.Equal(WaitStatus.Completed, trigger.Wait(10000));
            Assert.Equal("xxx", File.ReadAllText(Path.Combine(_dir, "ticks.txt")));
            Assert.Equal(3, trigger.SuccessTriggerCount);
        }

        [Fact]
        public void MessagesOfALoadedIntegrationsActionsCarryItsGuidAndName()
        {
            // Read the way 015 reads its log target: each layout's rendered value keyed by the layout in quotes.
            var messages = new List<Dictionary<string, string>>();
            var target = new LoggerMethodLogTarget { LowestLogLevel = Seagull.Framework.Logging.LogLevel.Info };
            target.LogEventLayouts.AddRange(new[] { "${event-context:item=ActionName}", "${event-context:item=IntegrationGUID}", "${event-context:item=IntegrationName}" });
            target.LogEvent += (s, e) => { lock (messages) messages.Add(e.Fields); };
            var configuration = new LoggerConfiguration();
            configuration.Targets.Add(target);
            configuration.Initialize();
            var file = IntegrationFile.FromXML($@"<IntegrationFile><ActionGroup><Actions>
                <TimeTriggerIntegration Name=""Tick"" IntervalMilliseconds=""100"" IntervalCount=""1""><ActionGroup><Actions>
                {Save("x", "tick.txt")}</Actions></ActionGroup></TimeTriggerIntegration></Actions></ActionGroup></IntegrationFile>");
            var trigger = (Integration)file.Actions[0];
            try
            {
                trigger.Run(new ActionContext(), true);
                Assert.Equal(WaitStatus.Completed, trigger.Wait(10000));
            }
            finally
            {
                NLog.LogManager.Configuration = null;
            }

            var saved = messages.Find(m => m["'${event-context:item=ActionName}'"] == "Save");
            Assert.NotNull(saved);
            Assert.Equal(trigger.GUID.ToString(), saved["'${event-context:item=IntegrationGUID}'"]);
            Assert.Equal("Tick", saved["'${event-context:item=IntegrationName}'"]);
        }

        [Fact]
        public void ScheduledTriggerRunsItsActionsWhenDue()
        {
            var file = IntegrationFile.FromXML($@"<IntegrationFile><ActionGroup><Actions>
                <ScheduledEventIntegration Name=""Once"" ScheduleMethod=""OneTime"" StartTime=""{DateTime.Now.AddSeconds(3):s}""><ActionGroup><Actions>
                {Save("due", "due.txt")}</Actions></ActionGroup></ScheduledEventIntegration></Actions></ActionGroup></IntegrationFile>");
            var trigger = (Integration)file.Actions[0];

            trigger.Run();

            Assert.Equal(WaitStatus.Completed, trigger.Wait(10000));
            Assert.Equal("due", File.ReadAllText(Path.Combine(_dir, "due.txt")));
        }

        [Fact]
        public void WeeklyScheduleOfIntervalZeroIsNeverDueBeforeTheLastRun()
        {
            // Sunday 13 Dec 2026 ran; the next Sunday is in another week of the month.
            var schedule = new ScheduledEventIntegration { ScheduleMethod = ScheduleMethod.Weekly, DaysOfWeek = DaysOfTheWeek.Sunday, WeeksInterval = 0, StartTime = new DateTime(2026, 12, 13, 9, 0, 0) };
            var lastRun = new DateTime(2026, 12, 13, 9, 0, 1);

            Assert.Equal(new DateTime(2026, 12, 20, 9, 0, 0), ScheduledEventIntegration.GetNextSchedule(schedule, lastRun, false));
        }

        [Fact]
        public void WaitForFileWaitsUntilAFileArrivesThenTheMessageNamesIt()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "in"));
            var group = LoadGroup($@"
                <WaitForFileAction Name=""Wait"" DetectionMethod=""Polling"" PollingInterval=""100"" Filter=""*.csv""><ScanFolder Path=""{_dir}/in"" /></WaitForFileAction>
                <MessageAction Name=""Say"" Level=""Info"" MessagingEnabled=""true"" MinimumMessageLevel=""Info""><Message><Value>got %FileName%</Value></Message></MessageAction>");
            System.Threading.Tasks.Task.Delay(400).ContinueWith(t => File.WriteAllText(Path.Combine(_dir, "in", "data.csv"), "1,2"));

            group.RunSynchronously(false);

            Assert.True(group.Status == IntegrationActionStatus.RanToCompletion, group.TplTask.Exception?.Flatten().InnerException?.ToString());
            Assert.Contains(group[1].MessageCollection.ToList(), m => m.Text.StartsWith("got ") && m.Text.Contains("data.csv"));
        }

        [Fact]
        public void SendWebRequestPostsTheSourceAndKeepsTheResponse()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var http = new System.Net.HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            var served = System.Threading.Tasks.Task.Run(() =>
            {
                var context = http.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] answer = System.Text.Encoding.UTF8.GetBytes("got " + body);
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            });
            var group = LoadGroup($@"
                <SendWebRequestAction Name=""Post"" Method=""POST"" ContentType=""TextPlain""><Source><Value>order 7</Value></Source><URL>http://127.0.0.1:{port}/orders</URL></SendWebRequestAction>
                {Save("%Response%", "response.txt")}");

            group.RunSynchronously(false);
            http.Stop();

            Assert.True(group.Status == IntegrationActionStatus.RanToCompletion, group.TplTask.Exception?.Flatten().InnerException?.ToString());
            Assert.Equal("got order 7", File.ReadAllText(Path.Combine(_dir, "response.txt")));
        }

        [Fact]
        public void CancelStopsARunningGroup()
        {
            var group = LoadGroup(@"<DelayAction Name=""Long"" DelayMilliseconds=""20000"" />" + Save("never", "never.txt"));

            group.Run(false);
            Thread.Sleep(300);
            group.Cancel();

            Assert.Equal(WaitStatus.Canceled, group.Wait(5000));
            Assert.False(File.Exists(Path.Combine(_dir, "never.txt")));
        }

        [Fact]
        public void PlaybackRunsALoggedEventAgainOnItsVariables()
        {
            var group = LoadGroup(Save("%OrderNumber%", "order.txt"));
            var logged = new IntegrationActionState();
            logged.State["OrderNumber"] = "4711";

            group.PlaybackSynchronously(IntegrationActionState.FromXML<IntegrationActionState>(logged.ToXml()));

            Assert.Equal("4711", File.ReadAllText(Path.Combine(_dir, "order.txt")));
        }

        [Theory]
        [InlineData("yes", "hi Ann")]
        [InlineData("no", null)]
        public void CSharpConditionDecidesWhetherTheCSharpScriptRuns(string go, string expected)
        {
            var group = LoadGroup($@"
                <SetVariablesAction Name=""Vars""><Variables><Variable Name=""Go"" Type=""System.String, mscorlib"">{go}</Variable><Variable Name=""Name"" Type=""System.String, mscorlib"">Ann</Variable></Variables></SetVariablesAction>
                <ScriptAction Name=""Greet"" Type=""CSharp"" RunType=""UseConditionExpression"">
                  <ConditionExpression><Expression>Variables.Go == ""yes""</Expression><Language>CSharp</Language></ConditionExpression>
                  <Script><Value>public void Main() {{ RunScriptContext.OutputVariables[""Greeting""] = ""hi "" + RunScriptContext.InputVariables[""Name""]; }}</Value></Script>
                </ScriptAction>
                {Save("%Greeting%", "greeting.txt", "RunType=\"UseConditionExpression\"><ConditionExpression><Expression>Variables.Contains(\"Greeting\")</Expression></ConditionExpression")}");

            group.RunSynchronously(false);

            Assert.True(group.Status == IntegrationActionStatus.RanToCompletion, group.TplTask.Exception?.Flatten().InnerException?.ToString());
            Assert.Equal(expected, File.Exists(Path.Combine(_dir, "greeting.txt")) ? File.ReadAllText(Path.Combine(_dir, "greeting.txt")) : null);
        }

        [Theory]
        [InlineData(@"<WebRequestIntegration Name=""Http"" Port=""18080"" ServiceName=""Orders"" />")]
        [InlineData(@"<SocketIntegration Name=""Tcp"" Port=""18081"" />")]
        [InlineData(@"<UdpConnectionIntegration Name=""Udp"" />")]
        [InlineData(@"<ActionGroup Name=""G""><Actions><XslTransformAction Name=""Xsl"" /></Actions></ActionGroup>")]
        public void EditionGatedJobsAreRefusedWithoutTheEdition(string xml)
        {
            var file = IntegrationFile.FromXML($"<IntegrationFile><ActionGroup><Actions>{xml}</Actions></ActionGroup></IntegrationFile>");
            var action = file.Actions[0];

            action.RunSynchronously();

            Assert.Equal(IntegrationActionStatus.Faulted, action.Status);
            Assert.Contains("edition", action.LastErrorMessage, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void CommandLineBecomesABtXmlScript()
        {
            string btxml = new BtCommandLineToBtXmlTransformer().Transform("/AF=\"C:\\Labels\\Box.btw\" /P /C=3 /PRN=\"Zebra\"");

            Assert.Contains("Box.btw", btxml);
            Assert.Contains("<IdenticalCopiesOfLabel>3</IdenticalCopiesOfLabel>", btxml);
            Assert.Contains("Zebra", btxml);
        }

        [Fact]
        public void ModelIntegrationFileIsSavedAndReadBack()
        {
            var file = new BarTender.Services.Integrations.IntegrationFile { Name = "Orders" };
            var trigger = new BarTender.Services.Integrations.Integrations.FileTriggerIntegration { Name = "Drop" };
            trigger.Actions.Actions.Add(new BarTender.Services.Integrations.Actions.DelayAction { DelayMilliseconds = 5 });
            file.Actions.Actions.Add(trigger);

            var read = BarTender.Services.Integrations.IntegrationFile.FromXML(file.ToXML());

            var readTrigger = (BarTender.Services.Integrations.Integrations.FileTriggerIntegration)read.Actions.Actions[0];
            Assert.Equal("Orders", read.Name);
            Assert.Equal("Drop", readTrigger.Name);
            Assert.Equal(5, ((BarTender.Services.Integrations.Actions.DelayAction)readTrigger.Actions.Actions[0]).DelayMilliseconds);
        }
    }
}
