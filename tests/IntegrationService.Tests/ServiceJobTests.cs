using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BarTender.Services.Integrations;
using BarTender.Services.Integrations.Actions;
using BarTender.Services.Integrations.Integrations;
using Seagull.Services.Integration.Client.Logging;
using Seagull.Services.Integration.Client.Messaging;
using Seagull.Services.Integration.Management;

using Xunit;
using Client = Seagull.Services.Integration.Management;
using Model = BarTender.Services.Integrations;

namespace IntegrationService.Tests
{
    /// <summary>
    /// One Integration.Service.exe /service /console for the client jobs, on its configured port (5160),
    /// where its app.config routes the integrations' messages.
    /// </summary>
    public sealed class RunningService : IDisposable
    {
        public RunningService()
        {
            Port = 5160;
            Program = ServiceProcess.StartConsole(Port);
        }

        public int Port { get; private set; }

        public ServiceProcess Program { get; private set; }

        public Client.IntegrationService Management()
        {
            return new Client.IntegrationService("127.0.0.1", Port, "Service");
        }

        /// <summary>An integration file of one manually started daily schedule (due in 12 hours) that shows a message.</summary>
        public static Model.IntegrationFile NewFile(string name)
        {
            var schedule = new ScheduledEventIntegration { Name = "Schedule", GUID = Guid.NewGuid(), StartupType = IntegrationStartupType.Manual, StartTime = DateTime.Now.AddHours(12) };
            schedule.Actions.Actions.Add(new MessageAction { Name = "Message", GUID = Guid.NewGuid(), Message = new DataTarget { Value = "Hello from " + name } });
            var file = new Model.IntegrationFile { Name = name, GUID = Guid.NewGuid() };
            file.Actions.Actions.Add(schedule);
            return file;
        }

        public Client.IntegrationFile Deploy(Model.IntegrationFile file)
        {
            Client.DeployMethod method;
            return Management().DeployIntegrationFileFromContent(new DeploySettings { XMLContent = file.ToXML(), SourcePath = Path.Combine(Path.GetTempPath(), file.Name + ".btin") }, out method);
        }

        public void Dispose()
        {
            Program.Dispose();
        }
    }

    /// <summary>The service's jobs through 009's clients (and 034's remote action).</summary>
    public class ServiceJobTests : IClassFixture<RunningService>
    {
        private readonly RunningService _service;

        public ServiceJobTests(RunningService service)
        {
            _service = service;
        }

        [Fact]
        public void PingAndServiceAccountName()
        {
            Assert.True(_service.Management().IsAlive());
            Assert.Equal(Environment.UserName, _service.Management().ServiceAccountName);
        }

        [Fact]
        public void DeployListFindAndRemoveAnIntegrationFile()
        {
            var file = RunningService.NewFile("Deployed " + Guid.NewGuid().ToString("N"));
            var management = _service.Management();

            Assert.Equal(file.GUID, _service.Deploy(file).GUID);
            Assert.Contains(management.GetIntegrationFileCollection(), f => f.GUID == file.GUID);
            Assert.Equal(file.GUID, management.FindIntegrationFile(file.Name).GUID);
            Assert.Equal(file.Name, management.FindIntegrationFile(file.GUID).Name);

            Assert.True(management.RemoveIntegrationFile(file.GUID));
            Assert.Null(management.FindIntegrationFile(file.GUID));
        }

        [Fact]
        public void ANewFileThatAsksForAnUpdateIsDeployed()
        {
            var file = RunningService.NewFile("Update " + Guid.NewGuid().ToString("N"));
            file.DeployMethod = Model.DeployMethod.Update;

            Assert.Equal(file.GUID, _service.Deploy(file).GUID);
            Assert.True(_service.Management().RemoveIntegrationFile(file.GUID));
        }

        [Fact]
        public void ATestInstanceDeployedOverALoadedFileIsNotStored()
        {
            var file = RunningService.NewFile("Tested " + Guid.NewGuid().ToString("N"));
            _service.Deploy(file);
            Client.DeployMethod method;
            string storage = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Seagull", "Services", "Integrations", "Service");
            Assert.NotEmpty(Directory.GetFiles(storage, "*." + file.GUID + ".btin"));

            _service.Management().DeployIntegrationFileFromContent(new DeploySettings { XMLContent = file.ToXML(), SourcePath = Path.Combine(Path.GetTempPath(), file.Name + ".btin"), IsTest = true, Overwrite = true }, out method);

            Assert.Equal(Client.DeployMethod.Replace, method);
            Assert.Empty(Directory.GetFiles(storage, "*." + file.GUID + ".btin"));
            _service.Management().RemoveIntegrationFile(file.GUID);
        }

        [Fact]
        public void DeploysALegacyTaskListFile()
        {
            string name = "Legacy " + Guid.NewGuid().ToString("N");
            Client.DeployMethod method;
            List<string> messages;

            var file = _service.Management().DeployLegacyCommanderFileFromContent(TaskList("<JobServer><CustomVariables/></JobServer>"), Path.Combine(Path.GetTempPath(), name + ".tl"), false, out method, out messages);

            Assert.Equal(name, file.Name);
            Assert.NotNull(_service.Management().FindIntegrationFile(file.GUID));
            _service.Management().RemoveIntegrationFile(file.GUID);
        }

        /// <summary>A task list file: text header, archive and application versions, two empty names, the XML unencrypted.</summary>
        private static byte[] TaskList(string xml)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(System.Text.Encoding.ASCII.GetBytes("\r\nVersion: 10.1\r\nConfiguration Version: 80100\r\n\x1a"));
                writer.Write(80100u);
                writer.Write(0u);
                writer.Write((byte)0);
                writer.Write((byte)0);
                byte[] content = System.Text.Encoding.Unicode.GetBytes(xml);
                writer.Write(0u);
                writer.Write((uint)content.Length);
                writer.Write(content);
            }
            return stream.ToArray();
        }

        [Fact]
        public void ListsTheIntegrationsActionsAndStatusPointsAndStartsAndStops()
        {
            var file = RunningService.NewFile("Listed " + Guid.NewGuid().ToString("N"));
            _service.Deploy(file);
            var management = _service.Management();
            var schedule = file.Actions.Actions[0];

            var deployed = management.FindIntegrationFile(file.GUID);
            var integration = Assert.Single(management.GetIntegrationCollection(deployed));
            Assert.Equal(schedule.GUID, integration.GUID);
            var action = Assert.Single(management.GetIntegrationActionCollection(file.GUID, schedule.GUID, schedule.GUID));
            Assert.Equal("Message", action.Name);
            Assert.True(management.GetIntegrationActionStatusPoint(file.GUID, schedule.GUID, schedule.GUID).Valid);

            management.StartIntegration(file.GUID, schedule.GUID);
            Assert.Equal(ActionStatus.Running, management.GetIntegrationCollection(deployed)[0].Status);
            management.StopIntegration(file.GUID, schedule.GUID);
            Assert.NotEqual(ActionStatus.Running, management.GetIntegrationCollection(deployed)[0].Status);
            management.RemoveIntegrationFile(file.GUID);
        }

        [Fact]
        public void ReadsAndSavesTheServiceSettings()
        {
            string stub = Guid.NewGuid().ToString();
            new IntegrationServiceSettings { Server = "127.0.0.1", Port = _service.Port, InstanceName = "Service", Stub = stub }.Save();

            var settings = new IntegrationServiceSettings { Server = "127.0.0.1", Port = _service.Port, InstanceName = "Service" };
            settings.Load();
            Assert.Equal(stub, settings.Stub);
        }

        [Fact]
        public void TheWatcherReceivesTheMessagesAndTheLogReadsThemBack()
        {
            var received = new BlockingCollection<AutomationMessage>();
            var watcher = new MessageWatcher
            {
                MessageServer = "127.0.0.1",
                MessageServerPort = _service.Port + 2,
                MessageReceiveServiceBeginPort = ServiceProcess.FreePortRange(),
                NewMessageRecevied = received.Add
            };
            watcher.WatchAsynchronous();
            Thread.Sleep(2000);

            var file = RunningService.NewFile("Watched " + Guid.NewGuid().ToString("N"));
            ((ScheduledEventIntegration)file.Actions.Actions[0]).StartTime = DateTime.Now.AddSeconds(3);
            _service.Deploy(file);
            _service.Management().StartIntegration(file.GUID, file.Actions.Actions[0].GUID);
            AutomationMessage message;
            do
            {
                Assert.True(received.TryTake(out message, 30000));
            } while (message.Message != "Hello from " + file.Name);
            Assert.Equal("Service", message.ServiceInstanceName);

            var logged = new List<AutomationMessage>();
            new LogMessages { Server = "127.0.0.1", Port = _service.Port + 1 }.Retrieve(logged.Add, e => { throw e; }, null);
            Assert.Contains(logged, m => m.Message.Contains(file.Name));
            _service.Management().RemoveIntegrationFile(file.GUID);
        }

        [Fact]
        public void AFileInAPlainScanFolderIsAppendedToAPlainPath()
        {
            string folder = Path.Combine(Path.GetTempPath(), "IntegrationServiceTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "in"));
            var trigger = new FileTriggerIntegration { Name = "Drop", GUID = Guid.NewGuid(), DetectionMethod = DetectionMethod.Polling, PollingInterval = 200, Filter = "*.txt", DetectionAction = FileAction.Delete, ScanFolder = new FolderTarget { Path = Path.Combine(folder, "in") } };
            trigger.Actions.Actions.Add(new SaveFileAction { Name = "Append", GUID = Guid.NewGuid(), SaveMode = FileActionSaveMethod.Append, Source = new DataTarget { Value = "%EventData%;" }, File = new FileTarget { Path = Path.Combine(folder, "received.log") } });
            var file = new Model.IntegrationFile { Name = "Dropped " + Guid.NewGuid().ToString("N"), GUID = Guid.NewGuid() };
            file.Actions.Actions.Add(trigger);
            _service.Deploy(file);
            _service.Management().StartIntegration(file.GUID, trigger.GUID);

            File.WriteAllText(Path.Combine(folder, "in", "order.txt"), "SKU=K-9");
            string log = Path.Combine(folder, "received.log");
            for (int waited = 0; waited < 200 && !(File.Exists(log) && new FileInfo(log).Length > 0); waited++)
                Thread.Sleep(100);
            _service.Management().RemoveIntegrationFile(file.GUID);
            Assert.Equal("SKU=K-9;", File.ReadAllText(log));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ExecuteActionRunsAnActionOnTheService()
        {
            string folder = Path.Combine(Path.GetTempPath(), "IntegrationServiceTests", Guid.NewGuid().ToString("N"));
            var request = new IntegrationActionRequest();
            request.Actions.Add(new CreateFolderAction { Name = "Create folder", Folder = new FolderTarget { Path = folder } });

            var response = new ExecuteAction(request) { ServerName = "127.0.0.1", PortNumber = _service.Port + 3, InstanceName = "Service" }.RunSynchronous();

            Assert.Equal(IntegrationActionStatus.RanToCompletion, response.ActionStatus);
            Assert.True(Directory.Exists(folder));
        }
    }
}
