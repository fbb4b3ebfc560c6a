namespace Seagull.Security
{
    /// <summary>
    /// The applications whose rights the security settings hold. The values run from 1 with no
    /// gaps, in the order of SecurityPermissions.ApplicationNames; each is the upper 16 bits of its
    /// SecurityPermission values. Maestro and Seagull are other names callers use.
    /// </summary>
    public enum SecurityApplication
    {
        None = 0,
        ActivationWizard = 1,
        BarTender = 2,
        IntegrationBuilder = 3,
        HistoryExplorer = 4,
        LicenseServer = 5,
        PrinterMaestro = 6,
        ReprintConsole = 7,
        SystemDatabaseSetup = 8,
        BatchMaker = 9,
        Librarian = 10,
        Librarian_FileStates = 11,
        PrintStation = 12,
        BarTenderPrintPortal = 13,
        AdminConsole = 14,

        Maestro = PrinterMaestro,
        Seagull = AdminConsole
    }

    /// <summary>
    /// Application names (or numbers) accepted when reading settings files of earlier versions.
    /// </summary>
    public enum HistoricSecurityApplications
    {
        ActivationWizard = SecurityApplication.ActivationWizard,
        BarTender = SecurityApplication.BarTender,
        IntegrationBuilder = SecurityApplication.IntegrationBuilder,
        HistoryExplorer = SecurityApplication.HistoryExplorer,
        LicenseServer = SecurityApplication.LicenseServer,
        PrinterMaestro = SecurityApplication.PrinterMaestro,
        ReprintConsole = SecurityApplication.ReprintConsole,
        SystemDatabaseSetup = SecurityApplication.SystemDatabaseSetup,
        BatchMaker = SecurityApplication.BatchMaker,
        Librarian = SecurityApplication.Librarian,
        Librarian_FileStates = SecurityApplication.Librarian_FileStates,
        PrintStation = SecurityApplication.PrintStation,
        BarTenderPrintPortal = SecurityApplication.BarTenderPrintPortal,
        AdminConsole = SecurityApplication.AdminConsole
    }

    /// <summary>
    /// A right, packed as application &lt;&lt; 16 | index (index below 32: one bit of the
    /// application's allow/deny mask). The Application_Right names are the catalogue of
    /// SecurityPermissions; the other names are the ones the programs check, given the value of
    /// the right they stand for, so combining aliases of one right with | gives that right.
    /// </summary>
    public enum SecurityPermission
    {
        Unknown = 0,
        None = Unknown,

        ActivationWizard_Run = 1 << 16,
        ActivationWizard_Administer,

        BarTender_Run = 2 << 16,
        BarTender_Administer,
        BarTender_ModifyDatabaseSetup,
        BarTender_ModifyLabelDesign,
        BarTender_ModifyPageSetup,
        BarTender_ModifyPrintDialogOptions,
        BarTender_PrintPublishedBatchFiles,
        BarTender_PrintUnpublishedBatchFiles,
        BarTender_PrintPublishedLabelFormats,
        BarTender_PrintUnpublishedLabelFormats,
        BarTender_RunXMLScript,
        BarTender_SaveFormat,
        BarTender_SaveFormatAs,
        BarTender_SetLabelFormatPasswords,
        BarTender_ModifyGlobalDataFields,

        IntegrationBuilder_Run = 3 << 16,
        IntegrationBuilder_Administer,
        IntegrationBuilder_ModifyTaskLists,
        IntegrationBuilder_RunPublishedTaskLists,
        IntegrationBuilder_RunUnpublishedTaskLists,

        HistoryExplorer_Run = 4 << 16,
        HistoryExplorer_Administer,
        HistoryExplorer_Reprint,
        HistoryExplorer_ExportView,

        LicenseServer_Run = 5 << 16,
        LicenseServer_Administer,

        PrinterMaestro_Run = 6 << 16,
        PrinterMaestro_Administer,
        PrinterMaestro_ModifyInventoryItems,
        PrinterMaestro_ModifyItemUsageinPrinter,
        PrinterMaestro_ModifyStoreRoomStockLevels,
        PrinterMaestro_Reprint,

        ReprintConsole_Run = 7 << 16,
        ReprintConsole_Administer,
        ReprintConsole_Reprint,
        ReprintConsole_ExportView,

        SystemDatabaseSetup_Run = 8 << 16,
        SystemDatabaseSetup_Administer,

        BatchMaker_Run = 9 << 16,
        BatchMaker_Administer,

        Librarian_Run = 10 << 16,
        Librarian_Administer,
        Librarian_EditComments,
        Librarian_EditFiles,
        Librarian_FullFileControl,
        Librarian_OpenPublishedFiles,

        PrintStation_Run = 12 << 16,
        PrintStation_Administer,
        PrintStation_ExitFullScreen,

        BarTenderPrintPortal_Run = 13 << 16,
        BarTenderPrintPortal_Administer,

        AdminConsole_Run = 14 << 16,
        AdminConsole_AdministerSecurity,
        AdminConsole_AdministerSystemDb,
        AdminConsole_AdministerIntegrations,
        AdminConsole_AdministerCloudStorage,

        // Maestro (006).
        ApplicationStart = PrinterMaestro_Run,

        // Librarian vault (044).
        VaultRun = Librarian_Run,
        VaultListDirectory = Librarian_Run,
        VaultGetFile = Librarian_OpenPublishedFiles,
        VaultCheckOut = Librarian_EditFiles,
        EditWorkflowState = Librarian_FullFileControl,
        ForceUnlock = Librarian_Administer,

        // Integration management and messages (001, 032), cloud storage (007).
        AdministerIntegrationAccess = AdminConsole_AdministerIntegrations,
        EventLogAdministration = AdminConsole_AdministerIntegrations,
        PublishedFilesDeploymentAccess = IntegrationBuilder_RunPublishedTaskLists,
        UnpublishedFilesDeploymentAccess = IntegrationBuilder_RunUnpublishedTaskLists,
        Integration = AdminConsole_AdministerCloudStorage,

        // Administration Console: System Database (010) and security (011) pages.
        AdminConsole = AdminConsole_AdministerSystemDb,
        Administer = AdminConsole_AdministerSystemDb,
        StopStartSystemService = AdminConsole_AdministerSystemDb,
        APP_DB_MAINTENANCE_MODIFY = AdminConsole_AdministerSystemDb,
        SECURITY_SIGNATURES_CONFIGURE_917505 = AdminConsole_AdministerSecurity,
        ModifySecurityEditor = AdminConsole_AdministerSecurity,
        SecurityAdminUsers = AdminConsole_AdministerSecurity,
        Administration = AdminConsole_AdministerSecurity,
        Create = AdminConsole_AdministerSecurity,
        Read = AdminConsole_AdministerSecurity,
        Update = AdminConsole_AdministerSecurity,

        // Print Portal (017): using the portal, and changing its settings.
        PrintPortalPrint = BarTenderPrintPortal_Run,
        PrintPortalNormal = BarTenderPrintPortal_Run,
        PrintBarTenderFormat = BarTenderPrintPortal_Run,
        AdministerPrinting = BarTenderPrintPortal_Run,
        CanBrowse = BarTenderPrintPortal_Run,
        CanPreview = BarTenderPrintPortal_Run,
        CanPrint = BarTenderPrintPortal_Run,
        CanSelect = BarTenderPrintPortal_Run,
        CanSearch = BarTenderPrintPortal_Run,
        CanHostedBrowse = BarTenderPrintPortal_Run,
        CanHostedBrowseActivity = BarTenderPrintPortal_Run,
        CanHostedBrowseCommunications = BarTenderPrintPortal_Run,
        CanHostedBrowseMailMerge = BarTenderPrintPortal_Run,
        CanHostedDataEntryPreview = BarTenderPrintPortal_Run,
        CanHostedDataEntryPrint = BarTenderPrintPortal_Run,
        PrintPortalAdmin = BarTenderPrintPortal_Administer,
        ConfigureBarTenderFormat = BarTenderPrintPortal_Administer,
        WebPrintPortalChangeSettings = BarTenderPrintPortal_Administer,
        AdminUsersRead = BarTenderPrintPortal_Administer
    }

    public static class SecurityMask
    {
        /// <summary>The index part of a packed SecurityPermission.</summary>
        public const uint Permission = 0xFFFF;
    }

    public enum AccountType
    {
        User,
        Group,
        Computer,
        Domain,
        Local
    }

    public enum EncryptionAlgorithm
    {
        AES
    }
}

namespace Seagull.Security.Interop
{
}
