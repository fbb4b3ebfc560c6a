/*
 * Identifiers passed with a message to MessageUtility.Notify, as Actions.AddComputers does with
 * ServiceNotRunning.
 */
namespace Maestro.Application;

public enum MessageID
{
    DeletePrinter,
    DeletePrinters,
    DeletePrintersWithJobs,
    CancelJobs,
    CancelAllJobs,
    DeleteInventoryItem,
    DeleteInventoryItemInUse,
    DeleteInventoryType,
    DeleteInventoryLocation,
    ConnectPrinter,
    DisconnectPrinter,
    VistaUnelevated,
    RequiresRestart,
    ResetSettings,
    ImportSettings,
    ExportSettings,
    ServiceNotRunning,
    CreateClusterResource,
}
