using Seagull.Services.PrintScheduler;
using Seagull.Services.PrintScheduler.Contracts;
using Seagull.Services.PrintScheduler.Server.Data;
using Xunit;

namespace PrintScheduler.Tests
{
    public class ServiceTests : IClassFixture<LoopbackScheduler>
    {
        private const string EditionRefusal = "This operation requires the Automation or Enterprise Automation edition of BarTender, or a valid trial.";
        private readonly LoopbackScheduler _scheduler;

        public ServiceTests(LoopbackScheduler scheduler)
        {
            _scheduler = scheduler;
        }

        [Fact]
        public void ClientGetsServiceInfoAndChangesASetting()
        {
            using (var client = _scheduler.CreateClient())
            {
                Assert.Equal(1, client.GetPrintServiceInfo().PrintEngineCount);
                int? limit = client.ServiceSettings.Cache_OpenDocumentLimit;
                try
                {
                    client.ServiceSettings = new ServiceSettingsContract { Cache_OpenDocumentLimit = limit + 7 };

                    Assert.Equal(limit + 7, client.ServiceSettings.Cache_OpenDocumentLimit);
                    var manager = new PrintSchedulerServiceManager { PortNumber = _scheduler.Port, InstanceName = "Tests" };
                    manager.Settings.Load();
                    Assert.Equal(limit + 7, manager.Settings.Cache.OpenDocumentLimit);
                }
                finally
                {
                    client.ServiceSettings = new ServiceSettingsContract { Cache_OpenDocumentLimit = limit };
                }
            }
        }

        [Fact]
        public void CacheRefreshTimeOfMinusOneReadsBackOverAConfiguredDefault()
        {
            int saved = new PrintSchedulerServiceCacheSettings(new ConfigServiceCacheSettings()).OpenDocumentRefreshTime;
            var cache = new PrintSchedulerServiceCacheSettings(new ConfigServiceCacheSettings { OpenDocumentRefreshTime = 30 });
            try
            {
                cache.OpenDocumentRefreshTime = -1;
                Assert.Equal(-1, cache.OpenDocumentRefreshTime);
            }
            finally
            {
                cache.OpenDocumentRefreshTime = saved;
            }
        }

        [Fact]
        public void LicensedOperationsAnswerTheEditionRefusal()
        {
            using (var client = _scheduler.CreateClient())
            {
                Assert.Equal(EditionRefusal, client.Print(new PrintTaskRequest { Task = new PrintSchedulerPrintTask() }).ExceptionMessage);
                Assert.Equal(EditionRefusal, client.SubmitBtBatch(new BtBatchTaskRequest { BtBatchTask = new PrintSchedulerBTXMLTask() }).ExceptionMessage);
                Assert.Equal(EditionRefusal, client.ExportFormatToImage(new ExportFormatToImageRequest { ExportFormatToImageTask = new PrintSchedulerExportFormatToImageTask() }).ExceptionMessage);
            }

            var result = new BtXmlAction { PortNumber = _scheduler.Port, InstanceName = "Tests", XmlString = "<XMLScript />" }.RunSynchronous();
            Assert.Equal(ActionStatus.Failure, result.Status);
            Assert.Equal(EditionRefusal, Assert.IsType<ActionException>(result.Exception).Message);
        }
    }
}
