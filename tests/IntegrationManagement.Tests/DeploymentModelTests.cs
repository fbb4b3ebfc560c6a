using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seagull.Framework.Utility;
using Seagull.IntegrationUI.Management.Models;
using Caliburn.Micro;
using Ninject;
using Seagull.Wpf.Mvvm.Services;
using Seagull.IntegrationUI.Management.Utilities;
using Seagull.IntegrationUI.Management.ViewModels;
using Seagull.Services.Deployment;
using Xunit;
using DeploymentPlan = Seagull.IntegrationUI.Management.Models.DeploymentPlan;
using IntegrationDeploymentServiceClient = Seagull.IntegrationUI.Management.Models.IntegrationDeploymentServiceClient;

namespace IntegrationManagement.Tests
{
    /// <summary>The notification service, keeping what the dialogs tell the user.</summary>
    public class RecordingNotification : INotification
    {
        public readonly List<string> Messages = new List<string>();

        public NotificationResult Notify(string message) { Messages.Add(message); return NotificationResult.OK; }
        public NotificationResult Notify(string message, string caption) { return Notify(message); }
        public NotificationResult Notify(string message, string caption, NotificationResultOption option) { return Notify(message); }
        public NotificationResult Notify(string message, string caption, NotificationResultOption option, NotificationImage image) { return Notify(message); }
        public NotificationResult Notify(string message, string caption, NotificationResultOption option, NotificationImage image, NotificationResult defaultResult) { return Notify(message); }
    }

    /// <summary>The deployment screen's model client against 059's deployment service (047).</summary>
    [Collection("Service")]
    public class DeploymentModelTests
    {
        private readonly IntegrationDeploymentServiceClient _deployments = new IntegrationDeploymentServiceClient();

        public DeploymentModelTests(RunningService service)
        {
        }

        /// <summary>Settings as the new deployment dialog fills them: a file deployed tomorrow to this machine.</summary>
        private static IntegrationDeploymentSettings NewSettings(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), name + ".btin");
            File.WriteAllText(path, new BarTender.Services.Integrations.IntegrationFile { Name = name, GUID = Guid.NewGuid() }.ToXML());
            var settings = new IntegrationDeploymentSettings { Name = name, SourcePath = path, ServicePort = RunningService.Port, DeploymentTimestamp = DateTime.Now };
            settings.TargetServers.Add("127.0.0.1");
            settings.DeploymentSchedule.DeploymentScheduleMethod = DeploymentScheduleMethod.OneTime;
            settings.DeploymentSchedule.Schedule.StartTime = DateTime.Now.AddDays(1);
            Utility.GetIntegrationFileXMLContent(settings.SourcePath, settings);
            return settings;
        }

        /// <summary>
        /// The scheduled deployments of that name once the list shows one (or, with gone, once it shows none), read as
        /// the deployment screen's poller reads the list: 047 takes deployments in and out through its file watcher.
        /// </summary>
        private List<Seagull.IntegrationUI.Management.Models.ScheduledIntegrationDeployment> WaitForScheduled(string name, bool gone = false)
        {
            var found = new List<Seagull.IntegrationUI.Management.Models.ScheduledIntegrationDeployment>();
            for (int i = 0; i < 50; i++, System.Threading.Thread.Sleep(200))
            {
                try
                {
                    found = _deployments.LoadScheduledIntegrationDeploymentCollection().Where(d => d.Name == name).ToList();
                }
                catch (System.ServiceModel.FaultException)
                {
                    continue;
                }
                if ((found.Count == 0) == gone)
                    break;
            }
            return found;
        }

        /// <summary>The services the screens take from IoC, as the console's start binds them; what the dialogs tell is kept.</summary>
        internal static RecordingNotification UseServices()
        {
            var notification = new RecordingNotification();
            var kernel = new StandardKernel();
            kernel.Bind<IEventAggregator>().To<EventAggregator>().InSingletonScope();
            kernel.Bind<IWindowManager>().To<WindowManager>().InSingletonScope();
            kernel.Bind<INotification>().ToConstant(notification);
            IoC.GetInstance = (service, key) => kernel.Get(service);
            return notification;
        }

        [Fact]
        public void DeploymentsAreScheduledAndRemoved()
        {
            Assert.True(_deployments.IsAlive());
            var settings = NewSettings("Scheduled " + Guid.NewGuid().ToString("N"));
            var notification = UseServices();
            // Security settings left on this machine are set aside and put back; the library watches the file, so it is emptied.
            string securityFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Seagull Security", "SecuritySettings.xml");
            byte[] saved = File.Exists(securityFile) ? File.ReadAllBytes(securityFile) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(securityFile));
            File.WriteAllBytes(securityFile, new byte[0]);
            try
            {
                bool allowed = false;
                for (int i = 0; i < 50 && !(allowed = Utility.HasPermissionToDeploy(settings.SourcePath)); i++)
                    System.Threading.Thread.Sleep(200);
                Assert.True(allowed, string.Join("\n", notification.Messages));
            }
            finally
            {
                if (saved != null)
                    File.WriteAllBytes(securityFile, saved);
                else
                    File.Delete(securityFile);
            }
            List<string> notOverwritten;
            Assert.True(_deployments.AddDeployment(settings, out _, out _, out notOverwritten));

            var scheduled = Assert.Single(WaitForScheduled(settings.Name));
            Assert.Equal(new[] { "127.0.0.1" }, scheduled.TargetServers);
            Assert.Equal(DeploymentScheduleMethod.OnSpecifiedDate, scheduled.DeploymentSchedule.DeploymentScheduleMethod);
            Assert.Equal(settings.DeploymentSchedule.Schedule.StartTime.ToString(), scheduled.DeploymentSchedule.Schedule.StartTime.ToString());

            Assert.True(_deployments.RemoveScheduledDeployment(scheduled.GUID));
            Assert.Empty(WaitForScheduled(settings.Name, gone: true));
        }

        [Fact]
        public void DeploymentPlansAreAddedEditedAndDuplicated()
        {
            var notification = UseServices();
            string path = NewSettings("Planned " + Guid.NewGuid().ToString("N")).SourcePath;
            string name = "Plan " + Guid.NewGuid().ToString("N");
            var dialog = new AddDeploymentPlanViewModel { Name = name, DeploymentName = "First", SourcePath = path };
            dialog.TargetServers.Clear();
            dialog.TargetServers.Add("127.0.0.1");
            dialog.DeploymentScheduleOptionsViewModel.DeploymentScheduleMethod = DeploymentScheduleMethod.OnSpecifiedDate;
            Assert.True(dialog.AddDeploymentPlan(), string.Join("\n", notification.Messages));

            var plan = Assert.Single(_deployments.GetDeploymentPlanCollection(), p => p.Name == name);
            Assert.Equal(DeploymentScheduleMethod.OnSpecifiedDate, plan.Deployments[0].DeploymentSchedule.DeploymentScheduleMethod);

            var edit = new AddDeploymentPlanViewModel(plan, DeploymentPlanType.Edit) { DeploymentName = "Edited" };
            Assert.True(edit.AddDeploymentPlan());
            plan = _deployments.GetDeploymentPlanCollection().Single(p => p.GUID == plan.GUID);
            Assert.Equal("Edited", plan.DeploymentName);
            Assert.Equal(path, plan.Deployments[0].SourcePath);

            // A duplicate, as the deployment screen makes one: a copy under a name the service makes unique.
            var copy = ClassUtility.DeepClone(plan);
            copy.Name = _deployments.GetUniqueDeploymentPlanName(plan.Name);
            copy.GUID = Guid.NewGuid();
            Assert.NotEqual(plan.Name, copy.Name);
            Assert.True(new AddDeploymentPlanViewModel(copy, DeploymentPlanType.Duplicate).AddDeploymentPlan());
            var plans = _deployments.GetDeploymentPlanCollection();
            Assert.Single(plans, p => p.Name == plan.Name);
            var duplicate = Assert.Single(plans, p => p.Name == copy.Name);

            Assert.True(_deployments.RemoveDeploymentPlan(plan.GUID));
            Assert.True(_deployments.RemoveDeploymentPlan(duplicate.GUID));
            Assert.DoesNotContain(_deployments.GetDeploymentPlanCollection(), p => p.Name == name);
        }
    }
}
