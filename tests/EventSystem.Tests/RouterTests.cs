using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Text;
using System.Threading;
using System.Xml;
using EventSystem.Router;
using Xunit;

namespace EventSystem.Tests
{
    /// <summary>
    /// A channel plug-in for the router tests: keeps the text of each event it gets under the Key of its
    /// Recorder node; with FailFirst="true" its first send asks the router to wait 300 ms.
    /// </summary>
    public class RecordingChannel : IEventChannel
    {
        public static readonly Dictionary<string, List<string>> Received = new Dictionary<string, List<string>>();
        private string _key;
        private bool _failFirst;

        public ChannelCapabilities Capabilities
        {
            get { return new ChannelCapabilities(); }
        }

        public void Open(string xmlConfig, string applicationName)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xmlConfig);
            XmlElement recorder = (XmlElement)document.GetElementsByTagName("Recorder")[0];
            _key = recorder.GetAttribute("Key");
            _failFirst = recorder.GetAttribute("FailFirst") == "true";
            lock (Received)
                Received[_key] = new List<string>();
        }

        public void Close()
        {
        }

        public void ProcessEvent(EventData eventData)
        {
            if (_failFirst)
            {
                _failFirst = false;
                throw new ChannelConnectionWaitException("Recorder", "busy", 300);
            }
            lock (Received)
                Received[_key].Add(eventData.Message);
        }

        public void UpdateMessage(string channelConfiguration)
        {
        }
    }

    public class RouterTests
    {
        public static readonly string TestDirectory = Path.GetDirectoryName(typeof(RouterTests).Assembly.Location);
        public static readonly Assembly Messages = BuildMessagesAssembly();

        /// <summary>A messages assembly as the router reads it: Messages.Xml and the strings.</summary>
        private static Assembly BuildMessagesAssembly()
        {
            string directory = Path.Combine(Path.GetTempPath(), "EventSystemTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("TestMessages"), AssemblyBuilderAccess.Save, directory);
            ModuleBuilder module = builder.DefineDynamicModule("TestMessages.dll", "TestMessages.dll");
            IResourceWriter writer = module.DefineResource("TestMessages.Messages.resources", "messages", ResourceAttributes.Public);
            writer.AddResource("Messages.Xml", "<Messages><Message ID=\"100\" Category=\"Net\" Name=\"Down\" Severity=\"Error\"/>" +
                "<Message ID=\"101\" Category=\"Net\" Name=\"Up\" Severity=\"Information\"/></Messages>");
            writer.AddResource("Net", "Network");
            writer.AddResource("Net_Down", "Server {Server.Name} is down");
            writer.AddResource("Net_Up", "Server {Server.Name} is up");
            builder.Save("TestMessages.dll");
            return Assembly.LoadFrom(Path.Combine(directory, "TestMessages.dll"));
        }

        public static EventRouter NewRouter()
        {
            EventRouter router = new EventRouter();
            router.ApplicationName = "Tests";
            router.MessagesAssembly = Messages;
            router.EventHandlersInitialized = true;
            return router;
        }

        public static byte[] Context(string server)
        {
            return Encoding.UTF8.GetBytes("<Event><Server Name=\"" + server + "\"/></Event>");
        }

        /// <summary>Channel XML naming a plug-in assembly beside the tests.</summary>
        public static string ChannelXml(string assembly, string type, string configuration)
        {
            return "<Channel Assembly=\"" + Path.Combine(TestDirectory, assembly) + "\" Type=\"" + type + "\"><Configuration>" +
                configuration + "</Configuration></Channel>";
        }

        private static string RecorderXml(string key, bool failFirst)
        {
            return ChannelXml("EventSystem.Tests", typeof(RecordingChannel).FullName,
                "<Recorder Key=\"" + key + "\" FailFirst=\"" + (failFirst ? "true" : "false") + "\"/><Message/>");
        }

        /// <summary>Waits until the target has received count events or the time is up.</summary>
        private static List<string> WaitFor(string key, int count, int milliseconds)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (true)
            {
                lock (RecordingChannel.Received)
                {
                    List<string> received;
                    if (RecordingChannel.Received.TryGetValue(key, out received) && (received.Count >= count || DateTime.UtcNow > end))
                        return new List<string>(received);
                }
                if (DateTime.UtcNow > end)
                    return new List<string>();
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void EventBecomesXmlWithCategorySeverityAndSubstitutedText()
        {
            EventRouter router = NewRouter();
            EventData received = null;
            router.OnEventReceived += (sender, args) => received = args.EventData;
            router.Event(100, Context("S1"));
            router.Shutdown();

            Assert.Equal("Network", received.GetProperty("Category"));
            Assert.Equal("Error", received.Severity);
            Assert.Equal("Server S1 is down", received.Message);
            Assert.Equal("Tests", received.ApplicationName);
        }

        [Theory]
        [InlineData("Equals", "Message.ID", "102, 100")]
        [InlineData("Contains", "Message", "down")]
        [InlineData("Regex", "Severity", "^Err")]
        public void FilterPassesOneEventAndStopsAnother(string condition, string field, string value)
        {
            EventRouter router = NewRouter();
            string key = "filter-" + condition;
            router.AddTarget(key, RecorderXml(key, false),
                "<Filters><Filter Field=\"" + field + "\" Condition=\"" + condition + "\" Value=\"" + value + "\"/></Filters>");
            // The stopped event goes first: had it passed, it would be received first.
            router.Event(101, Context("S1"));
            router.Event(100, Context("S2"));
            List<string> received = WaitFor(key, 1, 5000);
            router.Shutdown();

            Assert.Equal(new[] { "Server S2 is down" }, received);
        }

        [Fact]
        public void ThrottlingHoldsBackTheSixthEventInAMinute()
        {
            EventRouter router = NewRouter();
            router.AddTarget("throttle", RecorderXml("throttle", false), null);
            for (int i = 1; i <= 6; i++)
                router.Event(100, Context("S" + i));
            List<string> received = WaitFor("throttle", 6, 3000);
            router.Shutdown();

            Assert.Equal(5, received.Count);
        }

        [Fact]
        public void TargetWhoseChannelCannotConnectIsRetried()
        {
            EventRouter router = NewRouter();
            router.AddTarget("retry", RecorderXml("retry", true), null);
            router.Event(100, Context("S1"));
            // The channel asked for 300 ms; the next event finds the block lifted.
            Thread.Sleep(1000);
            router.Event(100, Context("S2"));
            List<string> received = WaitFor("retry", 2, 5000);
            router.Shutdown();

            Assert.Equal(new[] { "Server S1 is down", "Server S2 is down" }, received);
        }

        [Fact]
        public void QueuedEventIsSentAfterTheChannelConfigurationChanges()
        {
            EventRouter router = NewRouter();
            router.AddTarget("reopen", RecorderXml("reopen-1", true), null);
            router.Event(100, Context("S1"));
            // The channel asked for 300 ms; S1 stays queued until the new configuration reopens it.
            Thread.Sleep(1000);
            router.UpdateTargetChannelConfiguration("reopen", RecorderXml("reopen-2", false));
            List<string> received = WaitFor("reopen-2", 1, 5000);
            router.Shutdown();

            Assert.Equal(new[] { "Server S1 is down" }, received);
        }

        [Fact]
        public void TargetWithAnInvalidRegexFilterDoesNotStopTheOthers()
        {
            EventRouter router = NewRouter();
            router.AddTarget("bad", RecorderXml("bad-filter", false), "<Filters><Filter Field=\"Message\" Condition=\"Regex\" Value=\"(\"/></Filters>");
            router.AddTarget("good", RecorderXml("after-bad-filter", false), null);
            router.Event(100, Context("S1"));
            List<string> received = WaitFor("after-bad-filter", 1, 5000);
            router.Shutdown();

            Assert.Equal(new[] { "Server S1 is down" }, received);
        }
    }
}
