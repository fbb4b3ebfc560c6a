using System;
using System.Reflection;
using System.ServiceModel;
using Seagull.Services.PrintScheduler.Contracts;
using Seagull.Services.PrintScheduler.Server;

namespace Web.Tests
{
    /// <summary>
    /// 020's print scheduler on the portal's loopback port, its licensed operations entered just past the edition check
    /// (the service's own internal queueing methods); no edition is granted.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class PastTheCheckScheduler : IPrintSchedulerService, IDisposable
    {
        private readonly PrintSchedulerService _service = new PrintSchedulerService();
        private readonly ServiceHost _host;

        public PastTheCheckScheduler(int port)
        {
            _host = new ServiceHost(this);
            _host.AddServiceEndpoint(typeof(IPrintSchedulerService), new NetTcpBinding(), "net.tcp://localhost:" + port + "/PrintScheduler/Service");
            _host.Open();
            _service.Start();
        }

        private T PastTheCheck<T>(string method, object argument)
        {
            return (T)typeof(PrintSchedulerService).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_service, new[] { argument });
        }

        public BtBatchTaskResponse SubmitBtBatch(BtBatchTaskRequest request) { return PastTheCheck<BtBatchTaskResponse>("QueueBtBatch", request.BtBatchTask); }
        public PrintTaskResponse Print(PrintTaskRequest request) { return PastTheCheck<PrintTaskResponse>("QueuePrint", request.Task); }
        public ExportFormatToImageResponse ExportFormatToImage(ExportFormatToImageRequest request) { return PastTheCheck<ExportFormatToImageResponse>("QueueExportFormatToImage", request); }
        public void Start() { _service.Start(); }
        public void Stop(int timeout, bool forceTerminate) { _service.Stop(timeout, forceTerminate); }
        public CommandLineTaskResponse ProcessCommandLine(CommandLineTaskRequest request) { return _service.ProcessCommandLine(request); }
        public BtBatchTaskResponse GetBtBatchTask(Guid id) { return _service.GetBtBatchTask(id); }
        public PrintTaskResponse GetPrintTask(Guid id) { return _service.GetPrintTask(id); }
        public GetLabelInfoResponse RequestFormatInformation(GetLabelInfoRequest request) { return _service.RequestFormatInformation(request); }
        public GetLabelInfoResponse GetFormatInformation(Guid id) { return _service.GetFormatInformation(id); }
        public ExportFormatToImageResponse GetExportedFormatImage(Guid id) { return _service.GetExportedFormatImage(id); }
        public ExportPrintPreviewToImageResponse ExportPrintPreviewToImages(ExportPrintPreviewToImageRequest request) { return _service.ExportPrintPreviewToImages(request); }
        public ExportPrintPreviewToImageResponse GetExportedPrintPreviewImages(Guid id) { return _service.GetExportedPrintPreviewImages(id); }
        public PrintServiceInfo GetPrintServiceInfo() { return _service.GetPrintServiceInfo(); }
        public PrintSchedulerTaskStatus GetTaskStatus(Guid taskId) { return _service.GetTaskStatus(taskId); }
        public void RemoveTask(Guid taskId) { _service.RemoveTask(taskId); }
        public ServiceSettingsContract ServiceSettings { get { return _service.ServiceSettings; } set { _service.ServiceSettings = value; } }
        public LoadServiceSettingsDocumentResponse LoadServiceSettingsDocument(LoadServiceSettingsDocumentRequest request) { return _service.LoadServiceSettingsDocument(request); }

        public void Dispose()
        {
            _service.Stop(10000, true);
            _host.Close();
        }
    }

    /// <summary>
    /// The portal whose print scheduler takes its jobs just past the edition check. The scheduler runs in an application
    /// domain of its own: Mono's WCF dispatch leaves a completed transaction scope on its threads, which SQLite then meets.
    /// </summary>
    public class PastTheCheckSite : PortalSite
    {
        public PastTheCheckSite() : base(port =>
        {
            AppDomain domain = AppDomain.CreateDomain("PrintScheduler", null, AppDomain.CurrentDomain.SetupInformation);
            var host = (Host)domain.CreateInstanceAndUnwrap(typeof(Host).Assembly.FullName, typeof(Host).FullName);
            host.Start(port);
            return host;
        })
        {
        }

        public class Host : MarshalByRefObject, IDisposable
        {
            private PastTheCheckScheduler _scheduler;

            public void Start(int port)
            {
                _scheduler = new PastTheCheckScheduler(port);
            }

            public void Dispose()
            {
                _scheduler.Dispose();
            }
        }
    }
}
