using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BarTender.Services.Integrations;
using BarTender.Services.Integrations.Actions;
using BarTender.Services.Integrations.Integrations;
using IntegrationService.Tests;
using Seagull.IntegrationUI.Management.Models;
using Xunit;
using IntegrationActionStatus = Seagull.IntegrationUI.Management.Models.IntegrationActionStatus;
using Client = Seagull.Services.Integration.Management;
using Model = BarTender.Services.Integrations;

namespace IntegrationManagement.Tests
{
    /// <summary>Integration.Service.exe /service /console on 127.0.0.1:5700, the port App.config names.</summary>
    public sealed class RunningService : IDisposable
    {
        public const int Port = 5700;

        public RunningService()
        {
            Program = ServiceProcess.StartConsole(Port);
        }

        public ServiceProcess Program { get; private set; }

        public void Dispose()
        {
            Program.Dispose();
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<RunningService>
    {
    }

    /// <summary>The dashboard's models as its pages drive them, against the running service.</summary>
    [Collection("Service")]
    public class DashboardModelTests
    {
        private readonly Client.IntegrationService _management = new Client.IntegrationService("127.0.0.1", RunningService.Port, "Service");

        public DashboardModelTests(RunningService service)
        {
        }

        /// <summary>An integration file on disk: one manually started daily schedule (due in 12 hours) showing a message.</summary>
        private static Model.IntegrationFile WriteFile(string path, string name, Guid guid, Guid scheduleGuid)
        {
            var schedule = new ScheduledEventIntegration { Name = "Schedule", GUID = scheduleGuid, StartupType = IntegrationStartupType.Manual, StartTime = DateTime.Now.AddHours(12) };
            schedule.Actions.Actions.Add(new MessageAction { Name = "Message", GUID = Guid.NewGuid(), Message = new DataTarget { Value = "Hello" } });
            var file = new Model.IntegrationFile { Name = name, GUID = guid };
            file.Actions.Actions.Add(schedule);
            File.WriteAllText(path, file.ToXML());
            return file;
        }

        /// <summary>A server connected as the servers page connects it, showing only the given file.</summary>
        private static IntegrationServer Connect(Guid fileGuid)
        {
            var info = new IntegrationServiceConnectionInfo { ServicePort = RunningService.Port };
            info.IntegrationFileFilterList.Add(fileGuid);
            return new IntegrationServerCollection(null).Connect(info);
        }

        private static Model.IntegrationFile NewFile(out string path)
        {
            path = Path.Combine(Path.GetTempPath(), "Managed " + Guid.NewGuid().ToString("N") + ".btin");
            return WriteFile(path, Path.GetFileNameWithoutExtension(path), Guid.NewGuid(), Guid.NewGuid());
        }

        [Fact]
        public void ServersAreListedAndConnected()
        {
            string path;
            var file = NewFile(out path);
            _management.DeployIntegrationFileFromContent(new Client.DeploySettings { XMLContent = File.ReadAllText(path), SourcePath = path }, out _);

            var servers = new IntegrationServerCollection(null);
            var server = servers.Connect(new IntegrationServiceConnectionInfo { ServicePort = RunningService.Port, IntegrationFileFilterList = { file.GUID } });
            Assert.Same(server, servers.ActiveItem);
            Assert.True(server.IsAlive());
            Assert.Equal("127.0.0.1", server.ServiceConnectionInfo.Address);
            var loaded = Assert.Single(server.IntegrationFileCollection);
            Assert.Equal(file.Name, loaded.Name);
            Assert.Equal(server.GUID, loaded.IntegrationCollection[0].ServiceClient.GUID);

            // A desktop instance takes its port from the app setting DesktopServiceInstancePort.
            var desktop = servers.AddIntegrationServer(new IntegrationServiceConnectionInfo { ServiceInstanceName = "Desktop-user-1", ServicePort = 1 });
            Assert.Equal(RunningService.Port, desktop.ServiceConnectionInfo.ServicePort);
            Assert.Equal(2, servers.Count);

            servers.Remove(desktop.GUID);
            Assert.Equal(new[] { server }, servers.ToArray());
            Assert.Throws<Exception>(() => servers.Remove(Guid.NewGuid()));

            // A server connected later becomes the active one.
            Assert.Same(servers.Connect(new IntegrationServiceConnectionInfo { ServicePort = RunningService.Port + 40 }), servers.ActiveItem);
            _management.RemoveIntegrationFile(file.GUID);
        }

        [Fact]
        public void AServerThatDoesNotAnswerIsListedWithoutFiles()
        {
            var servers = new IntegrationServerCollection(null);
            var server = servers.Connect(new IntegrationServiceConnectionInfo { ServicePort = RunningService.Port + 40 });
            Assert.Contains(server, servers);
            Assert.False(server.IsAlive());
            Assert.Empty(server.IntegrationFileCollection);
        }

        [Fact]
        public void IntegrationFilesAreLoadedReloadedAndRemoved()
        {
            string path;
            var file = NewFile(out path);
            var files = Connect(file.GUID).IntegrationFileCollection;
            Assert.Empty(files);

            List<string> messages;
            var loaded = files.Load(path, out messages);
            Assert.Equal(file.GUID, loaded.GUID);
            Assert.Equal("Schedule", Assert.Single(loaded.IntegrationCollection).Name);
            Assert.Equal("Message", Assert.Single(loaded.IntegrationCollection[0].ActionCollection).Name);
            Assert.Contains(_management.GetIntegrationFileCollection(), f => f.GUID == file.GUID);
            Assert.Contains(files.HistoryFilterList, item => item.IntegrationFileGUID == file.GUID);

            // The file changes on disk; reloading deploys it again in place of the loaded copy.
            WriteFile(path, "Renamed", file.GUID, file.Actions.Actions[0].GUID);
            files.ActiveItem = loaded;
            files.Reload();
            Assert.Equal("Renamed", Assert.Single(files).Name);
            Assert.Equal("Renamed", _management.FindIntegrationFile(file.GUID).Name);

            // A second file is chosen and removed: the choice falls back to the first file, so Reload cannot deploy the removed one.
            string secondPath;
            NewFile(out secondPath);
            files.ActiveItem = files.Load(secondPath, out messages);
            files.Remove(files.ActiveItem.GUID);
            Assert.Same(Assert.Single(files), files.ActiveItem);

            files.Remove(file.GUID);
            Assert.Empty(files);
            Assert.Null(_management.FindIntegrationFile(file.GUID));
            Assert.Throws<Exception>(() => files.Remove(file.GUID));
        }

        [Fact]
        public void LoadingAMissingFileFails()
        {
            var files = Connect(Guid.NewGuid()).IntegrationFileCollection;
            List<string> messages;
            Assert.ThrowsAny<Exception>(() => files.Load(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".btin"), out messages));
            Assert.Empty(files);
        }

        [Fact]
        public void TheConnectionMonitorProbesOnceAFrame()
        {
            // A port that takes each probe's connection and closes it, counting the probes.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int probes = 0;
            new Thread(() =>
            {
                try { while (true) { listener.AcceptTcpClient().Close(); Interlocked.Increment(ref probes); } }
                catch (Exception) { }
            }) { IsBackground = true }.Start();

            var monitor = new IntegrationServiceConnectionMonitor { Enabled = true };
            monitor.Monitor(new IntegrationServiceConnectionInfo { ServicePort = ((IPEndPoint)listener.LocalEndpoint).Port }, 500, null, null, null);
            Thread.Sleep(3000);
            monitor.Cancel();
            listener.Stop();
            Assert.InRange(probes, 1, 10);
        }

        [Fact]
        public void IntegrationsAreStartedAndStopped()
        {
            string path;
            var file = NewFile(out path);
            var server = Connect(file.GUID);
            List<string> messages;
            server.IntegrationFileCollection.Load(path, out messages);
            var integration = server.IntegrationFileCollection[0].IntegrationCollection[0];
            Assert.True(integration.CanStart);
            Assert.False(integration.CanStop);

            server.IntegrationFileCollection.Start();
            Assert.Equal(Client.ActionStatus.Running, _management.GetIntegrationCollection(file.GUID)[0].Status);
            server.RefreshConnection();
            integration = server.IntegrationFileCollection[0].IntegrationCollection[0];
            Assert.Equal(IntegrationActionStatus.Running, integration.Status);
            Assert.True(server.IntegrationFileCollection.CanStop);

            integration.Stop();
            Assert.NotEqual(Client.ActionStatus.Running, _management.GetIntegrationCollection(file.GUID)[0].Status);
            Assert.False(integration.CanStop);
            server.IntegrationFileCollection.Remove(file.GUID);
        }

        [Fact]
        public void TheMonitorShowsTheLiveStatusOfTheIntegrations()
        {
            string path;
            var file = NewFile(out path);
            var server = Connect(file.GUID);
            List<string> messages;
            var integration = server.IntegrationFileCollection.Load(path, out messages).IntegrationCollection[0];
            Assert.Equal(IntegrationActionStatus.Stopped, integration.Status);

            var errors = new List<Exception>();
            var monitor = new IntegrationMonitor();
            monitor.Monitor(server, server.ServiceConnectionInfo, 100, errors.Add);
            monitor.Enabled = true;
            try
            {
                // Started elsewhere (by another console), the integration turns running here.
                _management.StartIntegration(file.GUID, integration.GUID);
                for (int i = 0; i < 100 && integration.Status != IntegrationActionStatus.Running; i++)
                    Thread.Sleep(100);
                Assert.Equal(IntegrationActionStatus.Running, integration.Status);
                Assert.Equal(IntegrationActionStatusColor.Green, integration.StatusColor);

                _management.StopIntegration(file.GUID, integration.GUID);
                for (int i = 0; i < 100 && integration.Status == IntegrationActionStatus.Running; i++)
                    Thread.Sleep(100);
                // The service reports a stopped trigger as canceled; it can be started again.
                Assert.Equal(IntegrationActionStatus.Canceled, integration.Status);
                Assert.True(integration.CanStart);
            }
            finally
            {
                monitor.Cancel();
                server.IntegrationFileCollection.Remove(file.GUID);
            }
            Assert.Empty(errors);
        }
    }
}
