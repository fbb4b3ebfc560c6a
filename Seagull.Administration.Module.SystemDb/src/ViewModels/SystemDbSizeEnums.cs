namespace Seagull.Administration.Module.SystemDb.ViewModels
{
    /// <summary>
    /// The parts of the System Database whose size is shown.
    /// </summary>
    public enum SystemDbSizeItems
    {
        ApplicationMessages,
        PrintJobTemplateData,
        PrintJobBarTenderDocs,
        PrintJobPrintedItemImages,
        LibrarianData,
        PrinterMaestroData,
        GlobalFieldData,
        Integrations,
        PrintJobTotal,
        DatabaseFile,
        TransactionLog
    }

    /// <summary>
    /// The two groups of the size view: tables and files.
    /// </summary>
    public enum SystemDbSizeCategories
    {
        SystemDbTables,
        SystemDbFiles
    }
}

// Imported by the size views without using a type from it.
namespace Seagull.Administration.Module.SystemDb.ViewModels.Base
{
    internal static class NamespaceMarker
    {
    }
}
