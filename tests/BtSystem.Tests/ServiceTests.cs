using System;
using System.IO;
using System.Linq;
using System.Threading;
using Seagull.BtSystem;
using Seagull.BtSystem.Client;
using Seagull.BtSystem.Network;
using Seagull.BtSystem.Server;
using Seagull.BtSystem.Support;
using Seagull.Framework.IPC.NamedPipes;
using Xunit;

namespace BtSystem.Tests
{
    [Collection("Service")]
    public class ServiceTests
    {
        private readonly ServiceFixture _service;

        public ServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void ServicePropertiesAreSavedWithTheConnectionStringEncryptedAndLoadedBack()
        {
            ServiceProperties properties = ServiceProperties.Instance;
            properties.Save();
            string saved = File.ReadAllText(_service.ConfigFile);
            Assert.DoesNotContain("secret", saved);
            Assert.Contains("CipherValue", saved);

            properties.DataServiceOptions.Database.ConnectionString.Value = "changed";
            properties.Load();

            Assert.Equal(ServiceFixture.DownConnectionString, properties.DataServiceOptions.Database.ConnectionString.Value);
        }

        [Fact]
        public void ClientReachesTheRemotingObjectsWhichRunUpToTheDatabaseConnection()
        {
            var connection = new ServerStatelessConnection(new Peer("localhost"));
            connection.Connect();

            string error = null;
            Assert.False(connection.GetDataService<ISystemData>().CanConnect(ref error));
            Assert.False(string.IsNullOrEmpty(error));
            Assert.ThrowsAny<Exception>(() => connection.GetDataService<ISystemData>().GetData("settings"));

            string properties = connection.GetDataService<IServerProperties>().GetServiceProperties(false, 1, null);
            Assert.Equal(ServiceFixture.DownConnectionString, XmlDataService.Deserialize(properties).Database.ConnectionString.Value);

            connection.GetDataService<IMessageLog>().LogTraceMessage(Guid.NewGuid(), "text", MsgNum.ID_REMOTE_WRITE, "Error", "Test",
                "Ignore", "Tests", "1.0", 1, 1, 0, 0, 1, Guid.NewGuid());
        }

        [Fact]
        public void LocalClientReachesTheServiceOverTheLocalChannel()
        {
            var helper = new ServiceClientHelper();
            helper.DataServiceConnection.ConnectLocal();

            string error = null;
            Assert.False(helper.DataServiceConnection.GetDataService<ISystemData>().CanConnect(ref error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void ConsoleClientEditsTheServiceSettingsAndItsMaintenanceCallsRunUpToTheDatabase()
        {
            var helper = new ServiceClientHelper();
            Assert.True(helper.Connect());
            Assert.Equal(ServiceFixture.DownConnectionString, helper.ConnectionStr);
            long saved = helper.CacheMinSize;
            helper.CacheMinSize = 500;
            helper.SubmitServiceProperties();
            Assert.Equal(500, ServiceProperties.Instance.DataServiceOptions.Database.Cache.StopIfFreeDiskSpaceLessThan);
            ServiceProperties.Instance.DataServiceOptions.Database.Cache.StopIfFreeDiskSpaceLessThan = saved;

            Exception ex = null;
            Assert.Null(helper.DataServiceConnection.GetScheduledPlanInfo(0, 1, ref ex));
            Assert.False(helper.DataServiceConnection.IsMaintenanceEnabled(ref ex));
            int plan = helper.DataServiceConnection.Purge(ref ex);
            Assert.True(plan == int.MaxValue || DbMaintenanceInfo.IsUninitializedId(plan));
        }

        [Fact]
        public void MaintenanceTaskWithoutMessagesIsSavedToConfigXml()
        {
            DataServiceMaintenance before = ServiceProperties.Instance.DataServiceOptions.Maintenance;
            var task = new DataServiceMaintenanceTasksTask { Type = DataServiceMaintenanceTasksTaskActionType.Delete, OlderThan = 45 };
            var settings = new XmlDataService { Maintenance = new DataServiceMaintenance { Enable = true, Tasks = new[] { task } } };
            try
            {
                var helper = new ServiceClientHelper();
                Assert.Equal(SetPropertiesResult.Success, helper.DataServiceConnection.SetServiceProperties(XmlDataService.Serialize(settings), null, -1));

                XmlDataService saved = XmlDataService.Deserialize(File.ReadAllText(_service.ConfigFile));
                Assert.Equal(45, saved.Maintenance.Tasks[0].OlderThan);
                Assert.Null(saved.Maintenance.Tasks[0].Messages);
            }
            finally
            {
                ServiceProperties.Instance.DataServiceOptions.Maintenance = before;
            }
        }

        [Fact]
        public void JobQueueSpillsToItsDiskCacheWhileTheDatabaseIsDownAndKeepsTheEntry()
        {
            string cache;
            Utils.GetCachePath(out cache);
            foreach (string file in Directory.GetFiles(cache, "SpillTest0.*.eds"))
                File.Delete(file);
            ServiceProperties.Instance.DataServiceSettings.ThreadQueueSizeInRam = 1;
            var jobs = new JobThreadManager("SpillTest", 1);
            jobs.StartAll();
            try
            {
                var log = new MessageLog(jobs);
                for (int i = 0; i < 2; i++)
                    log.LogTraceMessage(Guid.NewGuid(), "text " + i, MsgNum.ID_REMOTE_WRITE, "Error", "Test", "Ignore", "Tests", "1.0", 1, 1, 0, 0, 1, Guid.NewGuid());
                Thread.Sleep(2000);

                string[] files = Directory.GetFiles(cache, "SpillTest0.*.eds");
                Assert.Single(files);
                Assert.True(new FileInfo(files[0]).Length > 0);
                Assert.False(jobs.IsJobQueueEmpty());
            }
            finally
            {
                jobs.StopAll();
                ServiceProperties.Instance.DataServiceSettings.ThreadQueueSizeInRam = new Settings().ThreadQueueSizeInRam;
                foreach (string file in Directory.GetFiles(cache, "SpillTest0.*.eds"))
                    File.Delete(file);
            }
        }

        [Serializable]
        private class CountedJob : IUserWorkItem
        {
            public static int Done;
            public bool Complete { get { return true; } }
            public int DataSize { get { return 1; } }
            public bool IsInRetryMode { get { return false; } }
            public TimeSpan RetryTimeout { get { return TimeSpan.Zero; } }
            public WaitCallback GetCallback() { return item => Interlocked.Increment(ref Done); }
        }

        [Fact]
        public void JobQueuePlaysBackEveryDiskCacheFilePastFilesThatHoldNoJob()
        {
            string cache;
            Utils.GetCachePath(out cache);
            var writer = new JobThread(null, "PlaybackWriter");
            for (int i = 1; i <= 4; i++)
            {
                string file = Path.Combine(cache, "PlaybackTest." + i.ToString("D10") + ".eds");
                if (i % 2 == 1)
                    File.WriteAllBytes(file, new byte[0]);
                else
                {
                    writer.QueueUserWorkItem(new CountedJob());
                    writer.Save(file);
                }
            }
            CountedJob.Done = 0;
            var jobs = new JobThread(null, "PlaybackTest");
            jobs.Start();
            try
            {
                for (int i = 0; i < 50 && CountedJob.Done < 2; i++)
                    Thread.Sleep(100);
                Assert.Equal(2, CountedJob.Done);
            }
            finally
            {
                jobs.Stop(TimeSpan.FromSeconds(2));
                foreach (string file in Directory.GetFiles(cache, "PlaybackTest.*.eds"))
                    File.Delete(file);
            }
        }

        [Serializable]
        private class JobWithAVersion : CountedJob
        {
            public Version Version = new Version(1, 0);
        }

        [Fact]
        public void JobQueueFileGivesBackOnlyTheTypesTheQueueWrites()
        {
            string cache;
            Utils.GetCachePath(out cache);
            string file = Path.Combine(cache, "BinderTest." + 1.ToString("D10") + ".eds");
            var writer = new JobThread(null, "BinderWriter");
            writer.QueueUserWorkItem(new CountedJob());
            writer.QueueUserWorkItem(new JobWithAVersion());
            writer.Save(file);

            var jobs = new JobThread(null, "BinderTest");
            jobs.Load(file);

            Assert.Equal(1, jobs.QueueSizeNoLock);
        }

        [Fact]
        public void PrintRequestIsRefusedByTheEnginesLicenceCheck()
        {
            const string script = "<XMLScript Version=\"2.0\"><Command><Print><Format>label.btw</Format></Print></Command></XMLScript>";

            BtRequestResult result = BtRequestManager.Instance.Execute(script);

            PmtMessage message = Assert.Single(result.Messages);
            Assert.Equal((int)MsgNum.SDKEnginesStart10107, message.Id);
            Assert.Contains(Seagull.BtSystem.BtStringResources.BtStrings.IDS_BARTENDER, message.Text);
        }

        [Fact]
        public void PurgeNotifierSendsItsCodeToAPipeClient()
        {
            using (var client = new ClientPipeConnection(SDSNotifier.PortName))
            {
                client.Connect();
                byte[] received = null;
                for (int i = 0; i < 50 && received == null; i++)
                {
                    Thread.Sleep(100);
                    SDSNotifier.Instance.NotifyClients(SDSClientNotifyTask.ShutDown);
                    received = client.ReadBytes();
                }
                Assert.Equal(SDSClientNotifyTask.ShutDown, BitConverter.ToInt32(received, 0));
            }
        }
    }

    public class MaintenanceScheduleTests
    {
        [Fact]
        public void WeeklyTaskRunsNextOnItsWeekdayAtItsTimeAndIsNamedByItsType()
        {
            var task = new DataServiceMaintenanceTasksTask
            {
                Type = DataServiceMaintenanceTasksTaskActionType.Delete,
                Schedule = new DataServiceMaintenanceTasksTaskSchedule
                {
                    Frequency = DataServiceMaintenanceTasksTaskFrequencyType.Weekly, FrequencySpecified = true,
                    DayOfWeek = DayOfWeek.Wednesday, DayOfWeekSpecified = true,
                    Time = new DateTime(2000, 1, 1, 2, 30, 0), TimeSpecified = true
                }
            };

            var plan = new DbMaintenancePlan(task, 1, true);

            Assert.Equal(Utils.NameFromPlanType(EMaintenanceTypes.EMaintenanceTypePurge), plan.Name);
            DateTime next = plan.NextRunTime.ToLocalTime();
            Assert.Equal(DayOfWeek.Wednesday, next.DayOfWeek);
            Assert.Equal(new TimeSpan(2, 30, 0), next.TimeOfDay);
            Assert.InRange(next - DateTime.Now, TimeSpan.Zero, TimeSpan.FromDays(7));
        }

        [Fact]
        public void DailyPlanWhoseTimeHasPassedRunsTomorrow()
        {
            var plan = new DbMaintenancePlan();
            plan.Recurrence = EMaintenancePeriods.EMaintenancePeriodDays;
            plan.ScheduledTime = DateTime.Now.AddMinutes(-1);

            plan.CalculateNextRunTime();

            Assert.Equal(DateTime.Today.AddDays(1), plan.NextRunTime.ToLocalTime().Date);
        }
    }
}
