using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BarTender.Services.Integrations.Actions;
using BarTender.Services.Integrations.Integrations;
using IntegrationService.Tests;
using Seagull.Framework.Serialization;
using Seagull.Services.Deployment;
using Seagull.Services.Integration.Management;
using Xunit;
using Model = BarTender.Services.Integrations;

namespace Deployment.Tests
{
    /// <summary>One Integration.Service.exe /service /console on port 5300: the deployment service listens at 5313, the target integration service at 5300.</summary>
    public sealed class RunningService : IDisposable
    {
        public const int Port = 5300;

        public RunningService()
        {
            Program = ServiceProcess.StartConsole(Port);
        }

        public ServiceProcess Program { get; private set; }

        public IntegrationDeploymentService Deployments()
        {
            return new IntegrationDeploymentService("127.0.0.1", Port + 13, "Service");
        }

        public Seagull.Services.Integration.Management.IntegrationService Target()
        {
            return new Seagull.Services.Integration.Management.IntegrationService("127.0.0.1", Port, "Service");
        }

        /// <summary>Deployment settings of an integration file (a manually started schedule that shows a message) for the target service.</summary>
        public static IntegrationDeploymentSettings NewSettings(string name, Guid guid)
        {
            var schedule = new ScheduledEventIntegration { Name = "Schedule", GUID = Guid.NewGuid(), StartupType = Model.IntegrationStartupType.Manual };
            schedule.Actions.Actions.Add(new MessageAction { Name = "Message", GUID = Guid.NewGuid(), Message = new Model.DataTarget { Value = "Hello" } });
            var file = new Model.IntegrationFile { Name = name, GUID = guid };
            file.Actions.Actions.Add(schedule);
            var settings = new IntegrationDeploymentSettings { Name = name, ContentXML = file.ToXML(), SourcePath = Path.Combine(Path.GetTempPath(), name + ".btin"), ServicePort = Port };
            settings.TargetServers.Add("127.0.0.1");
            return settings;
        }

        public static T WaitFor<T>(Func<T> find) where T : class
        {
            for (int i = 0; i < 120; i++, Thread.Sleep(500))
            {
                T found = find();
                if (found != null)
                    return found;
            }
            return null;
        }

        public void Dispose()
        {
            Program.Dispose();
        }
    }

    /// <summary>The deployment service's jobs through 025's client, against the integration service of the same program.</summary>
    public class DeploymentJobTests : IClassFixture<RunningService>
    {
        private readonly RunningService _service;

        public DeploymentJobTests(RunningService service)
        {
            _service = service;
        }

        /// <summary>Also the engine's deployment-schedule trigger and deployment action: the service runs them from the integration file it stores.</summary>
        [Fact]
        public void AScheduledDeploymentRunsAndIsInTheHistory()
        {
            string name = "Scheduled " + Guid.NewGuid().ToString("N");
            Guid guid = Guid.NewGuid();
            var settings = RunningService.NewSettings(name, guid);
            settings.DeploymentSchedule.DeploymentScheduleMethod = DeploymentScheduleMethod.OnSpecifiedDate;
            settings.DeploymentSchedule.Schedule.StartTime = DateTime.Now.AddSeconds(8);
            DeployMethod method;
            List<string> messages, holding;
            var deployments = _service.Deployments();

            Assert.True(deployments.IsAlive());
            Assert.True(deployments.AddDeployment(settings, out method, out messages, out holding));
            Assert.NotNull(RunningService.WaitFor(() => deployments.GetScheduledDeploymentCollection().FirstOrDefault(d => d.Name == name)));

            var deployed = RunningService.WaitFor(() => deployments.GetDeploymentCollection().FirstOrDefault(d => d.Name == name));
            Assert.Equal(IntegrationDeploymentStatus.Success, deployed.Status);
            Assert.Equal("127.0.0.1", deployed.TargetServer);
            Assert.Equal(name, _service.Target().FindIntegrationFile(guid).Name);
            _service.Target().RemoveIntegrationFile(guid);
        }

        /// <summary>An edit, as the deployment screen sends it: the same deployment (its GUID) keeps its date.</summary>
        [Fact]
        public void AnEditedScheduledDeploymentKeepsItsGuidAndDate()
        {
            string name = "Edited " + Guid.NewGuid().ToString("N");
            var settings = RunningService.NewSettings(name, Guid.NewGuid());
            settings.DeploymentSchedule.DeploymentScheduleMethod = DeploymentScheduleMethod.OnSpecifiedDate;
            settings.DeploymentSchedule.Schedule.StartTime = DateTime.Now.AddDays(2);
            DeployMethod method;
            List<string> messages, holding;
            var deployments = _service.Deployments();
            deployments.AddDeployment(settings, out method, out messages, out holding);
            var scheduled = RunningService.WaitFor(() => deployments.GetScheduledDeploymentCollection().FirstOrDefault(d => d.Name == name));

            settings.Description = "Edited";
            Assert.True(deployments.UpdateScheduledDeployment(scheduled.GUID, settings, out method, out messages, out holding));
            Thread.Sleep(3000); // the scheduled-deployments folder's watcher reports the stored file meanwhile
            var edited = Assert.Single(deployments.GetScheduledDeploymentCollection(), d => d.Name == name);
            Assert.Equal(scheduled.GUID, edited.GUID);
            Assert.Equal("Edited", edited.Description);
            Assert.Equal(settings.DeploymentSchedule.Schedule.StartTime.Date, edited.DeploymentTimestamp.Date);
            Assert.True(deployments.RemoveScheduledDeployment(edited.GUID));
        }

        /// <summary>A named deployment of a file that is no integration file: the service refuses it instead of reporting it scheduled.</summary>
        [Fact]
        public void ADeploymentOfAFileThatIsNoIntegrationFileFails()
        {
            string name = "Unreadable " + Guid.NewGuid().ToString("N");
            var settings = RunningService.NewSettings(name, Guid.NewGuid());
            settings.ContentXML = "Order 1, Order 2";
            settings.DeploymentSchedule.DeploymentScheduleMethod = DeploymentScheduleMethod.OnSpecifiedDate;
            settings.DeploymentSchedule.Schedule.StartTime = DateTime.Now.AddDays(2);
            DeployMethod method;
            List<string> messages, holding;

            Assert.ThrowsAny<Exception>(() => _service.Deployments().AddDeployment(settings, out method, out messages, out holding));
        }

        /// <summary>A task list that does not convert, added or put in place of a scheduled one: the converter's messages come back.</summary>
        [Fact]
        public void ATaskListThatDoesNotConvertComesBackWithTheConverterMessages()
        {
            string name = "Task list " + Guid.NewGuid().ToString("N");
            var settings = RunningService.NewSettings(name, Guid.NewGuid());
            settings.DeploymentSchedule.DeploymentScheduleMethod = DeploymentScheduleMethod.OnSpecifiedDate;
            settings.DeploymentSchedule.Schedule.StartTime = DateTime.Now.AddDays(2);
            var taskList = RunningService.NewSettings(name, Guid.NewGuid());
            taskList.DeploymentSchedule = settings.DeploymentSchedule;
            taskList.ContentXML = null;
            taskList.ContentBytes = System.Text.Encoding.ASCII.GetBytes("Orders");
            taskList.SourcePath = Path.ChangeExtension(taskList.SourcePath, ".tl");
            DeployMethod method;
            List<string> messages, holding;
            var deployments = _service.Deployments();

            deployments.AddDeployment(taskList, out method, out messages, out holding);
            Assert.NotEmpty(messages ?? new List<string>());
            deployments.AddDeployment(settings, out method, out messages, out holding);
            var scheduled = RunningService.WaitFor(() => deployments.GetScheduledDeploymentCollection().FirstOrDefault(d => d.Name == name));
            deployments.UpdateScheduledDeployment(scheduled.GUID, taskList, out method, out messages, out holding);
            Assert.NotEmpty(messages ?? new List<string>());
            Assert.True(deployments.RemoveScheduledDeployment(scheduled.GUID));
        }

        [Fact]
        public void AnImmediateDeploymentIsExportedWithTheHistoryAndNotRepeatedWithoutOverwrite()
        {
            string name = "Immediate " + Guid.NewGuid().ToString("N");
            Guid guid = Guid.NewGuid();
            DeployMethod method;
            List<string> messages, holding;
            var deployments = _service.Deployments();

            deployments.AddDeployment(RunningService.NewSettings(name, guid), out method, out messages, out holding);
            Assert.NotNull(RunningService.WaitFor(() => deployments.GetDeploymentCollection().FirstOrDefault(d => d.Name == name)));

            string file = Path.Combine(Path.GetTempPath(), name + ".xml");
            File.WriteAllText(file, Serializer.ToString(deployments.GetDeploymentCollection()));
            var exported = Serializer.FromString<List<IntegrationDeployment>>(File.ReadAllText(file));
            Assert.Equal(IntegrationDeploymentStatus.Success, exported.Single(d => d.Name == name).Status);

            // Again without overwrite: the service names the server that holds the file and deploys nothing.
            deployments.AddDeployment(RunningService.NewSettings(name, guid), out method, out messages, out holding);
            Assert.Equal(new[] { "127.0.0.1" }, holding);
            _service.Target().RemoveIntegrationFile(guid);
            File.Delete(file);
        }

        [Fact]
        public void APlanIsCreatedReorderedAndSubmitted()
        {
            var deployments = _service.Deployments();
            string first = deployments.GetUniqueDeploymentPlanName("Plan " + Guid.NewGuid().ToString("N"));
            var plans = new[] { first, first + " B" }.Select(name =>
            {
                var plan = new Seagull.Integrations.DeploymentPlan { Name = name };
                var settings = RunningService.NewSettings(name + " deployment", Guid.NewGuid());
                plan.Deployments.Add(new Seagull.Integrations.IntegrationDeploymentSettings { Name = settings.Name, ContentXML = settings.ContentXML, SourcePath = settings.SourcePath, TargetServers = settings.TargetServers, DeploymentPlanName = name });
                plan.Deployments[0].DeploymentSchedule.DeploymentScheduleMethod = Seagull.Integrations.DeploymentScheduleMethod.OnSpecifiedDate;
                plan.Deployments[0].DeploymentSchedule.Schedule.StartTime = DateTime.Now.AddHours(1);
                Assert.True(deployments.AddDeploymentPlan(Serializer.ToString(plan), false));
                return plan;
            }).ToList();
            Assert.NotEqual(first, deployments.GetUniqueDeploymentPlanName(first));

            var stored = deployments.GetDeploymentPlanCollection();
            int a = stored.Single(p => p.GUID == plans[0].GUID).PositionID, b = stored.Single(p => p.GUID == plans[1].GUID).PositionID;
            Assert.True(a < b);
            deployments.ChangeDeploymentPlansOrder(new List<KeyValuePair<Guid, int>> { new KeyValuePair<Guid, int>(plans[0].GUID, b), new KeyValuePair<Guid, int>(plans[1].GUID, a) });
            var order = deployments.GetDeploymentPlanCollection().Select(p => p.GUID).ToList();
            Assert.True(order.IndexOf(plans[1].GUID) < order.IndexOf(plans[0].GUID));

            List<string> holding;
            Assert.True(deployments.SubmitDeploymentPlan(plans[0].GUID, false, out holding));
            var scheduled = RunningService.WaitFor(() => deployments.GetScheduledDeploymentCollection().FirstOrDefault(d => d.DeploymentPlanName == first));
            Assert.Equal(first + " deployment", scheduled.Name);

            // A plan renamed to another plan's name is refused, so the other's file stays.
            plans[1].Name = first;
            Assert.ThrowsAny<Exception>(() => deployments.UpdateDeploymentPlan(Serializer.ToString(plans[1])));

            Assert.True(deployments.RemoveScheduledDeployment(scheduled.GUID));
            Assert.True(plans.All(p => deployments.RemoveDeploymentPlan(p.GUID)));
        }
    }
}
