using System;
using System.ServiceModel;

namespace Seagull.Services.PrintScheduler.Contracts
{
    /// <summary>
    /// The print scheduler: queues print, batch, query and export tasks on the label engine and answers their results
    /// by the id their submission returns.
    /// </summary>
    [ServiceContract]
    public interface IPrintSchedulerService
    {
        [OperationContract]
        void Start();

        [OperationContract]
        void Stop(int timeout, bool forceTerminate);

        [OperationContract]
        CommandLineTaskResponse ProcessCommandLine(CommandLineTaskRequest commandLineRequest);

        [OperationContract]
        BtBatchTaskResponse SubmitBtBatch(BtBatchTaskRequest request);

        [OperationContract]
        BtBatchTaskResponse GetBtBatchTask(Guid id);

        [OperationContract]
        PrintTaskResponse Print(PrintTaskRequest request);

        [OperationContract]
        PrintTaskResponse GetPrintTask(Guid id);

        [OperationContract]
        GetLabelInfoResponse RequestFormatInformation(GetLabelInfoRequest request);

        [OperationContract]
        GetLabelInfoResponse GetFormatInformation(Guid id);

        [OperationContract]
        ExportFormatToImageResponse ExportFormatToImage(ExportFormatToImageRequest request);

        [OperationContract]
        ExportFormatToImageResponse GetExportedFormatImage(Guid id);

        [OperationContract]
        ExportPrintPreviewToImageResponse ExportPrintPreviewToImages(ExportPrintPreviewToImageRequest request);

        [OperationContract]
        ExportPrintPreviewToImageResponse GetExportedPrintPreviewImages(Guid id);

        [OperationContract]
        PrintServiceInfo GetPrintServiceInfo();

        [OperationContract]
        PrintSchedulerTaskStatus GetTaskStatus(Guid taskId);

        [OperationContract]
        void RemoveTask(Guid taskId);

        ServiceSettingsContract ServiceSettings
        {
            [OperationContract]
            get;
            [OperationContract]
            set;
        }

        [OperationContract]
        LoadServiceSettingsDocumentResponse LoadServiceSettingsDocument(LoadServiceSettingsDocumentRequest request);
    }
}
