using System;
using System.Runtime.Serialization;

namespace Seagull.Services.PrintScheduler.Contracts
{
    /// <summary>What every response carries: the task's id, and the error of a request or task that failed.</summary>
    [DataContract]
    public abstract class PrintSchedulerResponse
    {
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public string ExceptionMessage { get; set; }

        [DataMember]
        public PrintEngineExceptionErrorCode? PrintEngineExceptionErrorCode { get; set; }
    }

    [DataContract]
    public class CommandLineTaskRequest
    {
        [DataMember]
        public string CommandLine { get; set; }
    }

    [DataContract]
    public class CommandLineTaskResponse : PrintSchedulerResponse
    {
    }

    [DataContract]
    public class BtBatchTaskRequest
    {
        [DataMember]
        public PrintSchedulerBTXMLTask BtBatchTask { get; set; }
    }

    [DataContract]
    public class BtBatchTaskResponse : PrintSchedulerResponse
    {
        [DataMember]
        public PrintSchedulerBTXMLTask BtBatchTask { get; set; }
    }

    [DataContract]
    public class PrintTaskRequest
    {
        [DataMember]
        public PrintSchedulerPrintTask Task { get; set; }
    }

    [DataContract]
    public class PrintTaskResponse : PrintSchedulerResponse
    {
        [DataMember]
        public PrintSchedulerPrintTask PrintTask { get; set; }
    }

    [DataContract]
    public class GetLabelInfoRequest
    {
        [DataMember]
        public PrintSchedulerGetDocumentTask Task { get; set; }
    }

    [DataContract]
    public class GetLabelInfoResponse : PrintSchedulerResponse
    {
        [DataMember]
        public PrintSchedulerGetDocumentTask Task { get; set; }
    }

    [DataContract]
    public class ExportFormatToImageRequest
    {
        [DataMember]
        public PrintSchedulerExportFormatToImageTask ExportFormatToImageTask { get; set; }
    }

    [DataContract]
    public class ExportFormatToImageResponse : PrintSchedulerResponse
    {
        [DataMember]
        public PrintSchedulerExportFormatToImageTask ExportFormatToImageTask { get; set; }
    }

    [DataContract]
    public class ExportPrintPreviewToImageRequest
    {
        [DataMember]
        public PrintSchedulerExportPrintPreviewToImageTask ExportPrintPreviewToImageTask { get; set; }
    }

    [DataContract]
    public class ExportPrintPreviewToImageResponse : PrintSchedulerResponse
    {
        [DataMember]
        public PrintSchedulerExportPrintPreviewToImageTask ExportPrintPreviewToImageTask { get; set; }
    }

    [DataContract]
    public class LoadServiceSettingsDocumentRequest
    {
        [DataMember]
        public string XmlDocument { get; set; }
    }

    [DataContract]
    public class LoadServiceSettingsDocumentResponse
    {
        [DataMember]
        public bool Success { get; set; }
    }

    [DataContract]
    public class PrintServiceInfo
    {
        [DataMember]
        public int PrintEngineCount { get; set; }
    }

    /// <summary>The service settings; a null member is left as it is when the settings are set.</summary>
    [DataContract]
    public class ServiceSettingsContract
    {
        [DataMember] public int? PrintEngine_NumberOfPrintEngines { get; set; }
        [DataMember] public string PrintEngine_StartupCommand { get; set; }
        [DataMember] public int? PrintEngine_DesktopHeap { get; set; }
        [DataMember] public int? PrintEngine_RestartMethod { get; set; }
        [DataMember] public bool? PrintEngine_Recoverable { get; set; }
        [DataMember] public string PrintEngine_RecoverableQueueName { get; set; }
        [DataMember] public int? Cache_OpenDocumentLimit { get; set; }
        [DataMember] public int? Cache_OpenDocumentIdleTime { get; set; }
        [DataMember] public int? Cache_OpenDocumentRefreshTime { get; set; }
        [DataMember] public bool? Recovery_TerminateAndRestartUnresponsivePrintEngine { get; set; }
        [DataMember] public int? Recovery_TimeBeforeRestartMilliseconds { get; set; }
    }
}
