using System;
using System.Security.Principal;
using System.ServiceModel;
using Seagull.Framework.Extensions;
using Seagull.Framework.Services;
using Seagull.Framework.Services.Client;
using Seagull.Services.PrintScheduler.Contracts;

namespace Seagull.Services.PrintScheduler
{
    /// <summary>
    /// Typed WCF client of the print scheduler service at net.tcp://server:port/PrintScheduler/instance.
    /// </summary>
    public class PrintSchedulerServiceClient : WcfClientBase<IPrintSchedulerService>, IPrintSchedulerService
    {
        private static readonly string _serverName = AppConfigExtensions.Get<string>("ServiceSettings.DefaultServerName", "localhost");

        private static readonly int _portNumber = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);

        private static readonly string _instanceName = AppConfigExtensions.Get<string>("ServiceSettings.DefaultInstanceName", "Service");

        private PrintSchedulerServiceClient(string serverName, int portNumber, string instanceName, TokenImpersonationLevel impersonationLevel)
            : base(new EndpointAddress(GetAddress(serverName, portNumber, instanceName)), null, impersonationLevel)
        {
        }

        /// <summary>The service's address; the host listens at it.</summary>
        private static string GetAddress(string serverName, int portNumber, string instanceName)
        {
            return string.Format("net.tcp://{0}:{1}/PrintScheduler/{2}", serverName, portNumber, instanceName);
        }

        public static PrintSchedulerServiceClient CreateClient()
        {
            return CreateClient(null, 0, null, TokenImpersonationLevel.Identification);
        }

        /// <summary>
        /// A blank server or instance name and a port of zero or less take the app settings ServiceSettings.DefaultServerName
        /// (localhost), ServiceSettings.DefaultPort and ServiceSettings.DefaultInstanceName (Service).
        /// </summary>
        public static PrintSchedulerServiceClient CreateClient(string serverName, int portNumber, string instanceName, TokenImpersonationLevel impersonationLevel)
        {
            return new PrintSchedulerServiceClient(string.IsNullOrWhiteSpace(serverName) ? _serverName : serverName,
                                                   portNumber > 0 ? portNumber : _portNumber,
                                                   string.IsNullOrWhiteSpace(instanceName) ? _instanceName : instanceName,
                                                   impersonationLevel);
        }

        #region IPrintSchedulerService Members

        public void Start() { Channel.Start(); }

        public void Stop(int timeout, bool forceTerminate) { Channel.Stop(timeout, forceTerminate); }

        public CommandLineTaskResponse ProcessCommandLine(CommandLineTaskRequest commandLineRequest) { return Channel.ProcessCommandLine(commandLineRequest); }

        public BtBatchTaskResponse SubmitBtBatch(BtBatchTaskRequest request) { return Channel.SubmitBtBatch(request); }

        public BtBatchTaskResponse GetBtBatchTask(Guid id) { return Channel.GetBtBatchTask(id); }

        public PrintTaskResponse Print(PrintTaskRequest request) { return Channel.Print(request); }

        public PrintTaskResponse GetPrintTask(Guid id) { return Channel.GetPrintTask(id); }

        public GetLabelInfoResponse RequestFormatInformation(GetLabelInfoRequest request) { return Channel.RequestFormatInformation(request); }

        public GetLabelInfoResponse GetFormatInformation(Guid id) { return Channel.GetFormatInformation(id); }

        public ExportFormatToImageResponse ExportFormatToImage(ExportFormatToImageRequest request) { return Channel.ExportFormatToImage(request); }

        public ExportFormatToImageResponse GetExportedFormatImage(Guid id) { return Channel.GetExportedFormatImage(id); }

        public ExportPrintPreviewToImageResponse ExportPrintPreviewToImages(ExportPrintPreviewToImageRequest request) { return Channel.ExportPrintPreviewToImages(request); }

        public ExportPrintPreviewToImageResponse GetExportedPrintPreviewImages(Guid id) { return Channel.GetExportedPrintPreviewImages(id); }

        public PrintServiceInfo GetPrintServiceInfo() { return Channel.GetPrintServiceInfo(); }

        public PrintSchedulerTaskStatus GetTaskStatus(Guid taskId) { return Channel.GetTaskStatus(taskId); }

        public void RemoveTask(Guid taskId) { Channel.RemoveTask(taskId); }

        public ServiceSettingsContract ServiceSettings
        {
            get { return Channel.ServiceSettings; }
            set { Channel.ServiceSettings = value; }
        }

        public LoadServiceSettingsDocumentResponse LoadServiceSettingsDocument(LoadServiceSettingsDocumentRequest request) { return Channel.LoadServiceSettingsDocument(request); }

        #endregion
    }
}
