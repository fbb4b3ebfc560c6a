using System;
using System.Linq;
using System.Threading;
using BarTender.Services.Integrations;
using BarTender.Services.Integrations.Actions;
using BarTender.Services.Integrations.Integrations;
using Caliburn.Micro;
using IntegrationService.Tests;
using Ninject;
using Seagull.Administration.Console;
using Seagull.IntegrationUI.Messaging;
using Seagull.IntegrationUI.Messaging.Models.Interfaces;
using Seagull.Services.Integration.Management;
using Xunit;
using Model = BarTender.Services.Integrations;

namespace IntegrationUI.Tests
{
    /// <summary>
    /// The console's start (its kernel answers Caliburn's IoC) and one Integration.Service.exe on port 5160, where its
    /// app.config routes the running integrations' messages; 032's watcher watches it, and one integration has run once.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public const int Port = 5160;

        public ServiceFixture()
        {
            var bootstrapper = new AppBootstrapper();
            bootstrapper.Configure(new string[0]);
            Kernel = bootstrapper.Kernel;
            Program = ServiceProcess.StartConsole(Port);

            Watcher = new MessageWatcher { MessageServer = "127.0.0.1", MessageServerPort = Port + 2 };
            Watcher.Start();
            Thread.Sleep(2000);

            var schedule = new ScheduledEventIntegration { Name = "Schedule", GUID = Guid.NewGuid(), StartupType = IntegrationStartupType.Manual, StartTime = DateTime.Now.AddSeconds(3) };
            schedule.Actions.Actions.Add(new MessageAction { Name = "Message", GUID = Guid.NewGuid(), Message = new DataTarget { Value = "Hello from " + FileName } });
            File = new Model.IntegrationFile { Name = FileName, GUID = Guid.NewGuid() };
            File.Actions.Actions.Add(schedule);
            Seagull.Services.Integration.Management.DeployMethod method;
            Management().DeployIntegrationFileFromContent(new DeploySettings { XMLContent = File.ToXML(), SourcePath = FileName + ".btin" }, out method);
            Management().StartIntegration(File.GUID, schedule.GUID);
            WaitFor(m => m.Message == "Hello from " + FileName);
        }

        public readonly string FileName = "Watched" + Guid.NewGuid().ToString("N");

        public IKernel Kernel { get; private set; }

        public ServiceProcess Program { get; private set; }

        public MessageWatcher Watcher { get; private set; }

        public Model.IntegrationFile File { get; private set; }

        public Guid IntegrationGUID
        {
            get { return File.Actions.Actions[0].GUID; }
        }

        public Seagull.Services.Integration.Management.IntegrationService Management()
        {
            return new Seagull.Services.Integration.Management.IntegrationService("127.0.0.1", Port, "Service");
        }

        /// <summary>Waits up to 30 seconds for the watcher to hold a message that fits.</summary>
        public IIntegrationMessage WaitFor(Func<IIntegrationMessage, bool> fits, int count = 1)
        {
            for (int i = 0; i < 300; i++)
            {
                var found = Watcher.Messages.DataSet.ToList().Where(fits).ToList();
                if (found.Count >= count)
                    return found.Last();
                Thread.Sleep(100);
            }
            throw new TimeoutException("No such message");
        }

        public void Dispose()
        {
            Management().RemoveIntegrationFile(File.GUID);
            Program.Dispose();
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
