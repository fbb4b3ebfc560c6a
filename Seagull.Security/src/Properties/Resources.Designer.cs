namespace Seagull.Security.Properties {
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Resources;

    internal class Resources {

        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new ResourceManager("Seagull.Security.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   Looks up a localized string similar to Activation Wizard.
        /// </summary>
        internal static string _ActivationWizard {
            get { return ResourceManager.GetString("_ActivationWizard", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Administration Console.
        /// </summary>
        internal static string _AdminConsole {
            get { return ResourceManager.GetString("_AdminConsole", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Administer.
        /// </summary>
        internal static string _Administer {
            get { return ResourceManager.GetString("_Administer", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to BarTender.
        /// </summary>
        internal static string _BarTender {
            get { return ResourceManager.GetString("_BarTender", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Batch Maker.
        /// </summary>
        internal static string _BatchMaker {
            get { return ResourceManager.GetString("_BatchMaker", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Export View.
        /// </summary>
        internal static string _ExportView {
            get { return ResourceManager.GetString("_ExportView", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to History Explorer.
        /// </summary>
        internal static string _HistoryExplorer {
            get { return ResourceManager.GetString("_HistoryExplorer", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Integration Builder.
        /// </summary>
        internal static string _IntegrationBuilder {
            get { return ResourceManager.GetString("_IntegrationBuilder", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to License Server.
        /// </summary>
        internal static string _LicenseServer {
            get { return ResourceManager.GetString("_LicenseServer", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Modify Task Lists.
        /// </summary>
        internal static string _ModifyTaskLists {
            get { return ResourceManager.GetString("_ModifyTaskLists", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Printer Maestro.
        /// </summary>
        internal static string _PrinterMaestro {
            get { return ResourceManager.GetString("_PrinterMaestro", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reprint.
        /// </summary>
        internal static string _Reprint {
            get { return ResourceManager.GetString("_Reprint", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reprint Console.
        /// </summary>
        internal static string _ReprintConsole {
            get { return ResourceManager.GetString("_ReprintConsole", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Run.
        /// </summary>
        internal static string _Run {
            get { return ResourceManager.GetString("_Run", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Run Published Task Lists.
        /// </summary>
        internal static string _RunPublishedTaskLists {
            get { return ResourceManager.GetString("_RunPublishedTaskLists", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Run Unpublished Task Lists.
        /// </summary>
        internal static string _RunUnpublishedTaskLists {
            get { return ResourceManager.GetString("_RunUnpublishedTaskLists", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to System Database Setup.
        /// </summary>
        internal static string _SystemDatabaseSetup {
            get { return ResourceManager.GetString("_SystemDatabaseSetup", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Administer Cloud Storage.
        /// </summary>
        internal static string AdminConsole_AdministerCloudStorage {
            get { return ResourceManager.GetString("AdminConsole_AdministerCloudStorage", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Administer Integrations.
        /// </summary>
        internal static string AdminConsole_AdministerIntegrations {
            get { return ResourceManager.GetString("AdminConsole_AdministerIntegrations", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Administer Security.
        /// </summary>
        internal static string AdminConsole_AdministerSecurity {
            get { return ResourceManager.GetString("AdminConsole_AdministerSecurity", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Administer System Database.
        /// </summary>
        internal static string AdminConsole_AdministerSystemDb {
            get { return ResourceManager.GetString("AdminConsole_AdministerSystemDb", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Modify Database Setup.
        /// </summary>
        internal static string BarTender_ModifyDatabaseSetup {
            get { return ResourceManager.GetString("BarTender_ModifyDatabaseSetup", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Modify Global Data Fields.
        /// </summary>
        internal static string BarTender_ModifyGlobalDataFields {
            get { return ResourceManager.GetString("BarTender_ModifyGlobalDataFields", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Modify Label Design.
        /// </summary>
        internal static string BarTender_ModifyLabelDesign {
            get { return ResourceManager.GetString("BarTender_ModifyLabelDesign", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Modify Page Setup.
        /// </summary>
        internal static string BarTender_ModifyPageSetup {
            get { return ResourceManager.GetString("BarTender_ModifyPageSetup", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Modify Print Dialog Options.
        /// </summary>
        internal static string BarTender_ModifyPrintDialogOptions {
            get { return ResourceManager.GetString("BarTender_ModifyPrintDialogOptions", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Print Published Batch Files.
        /// </summary>
        internal static string BarTender_PrintPublishedBatchFiles {
            get { return ResourceManager.GetString("BarTender_PrintPublishedBatchFiles", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Print Published Label Formats.
        /// </summary>
        internal static string BarTender_PrintPublishedLabelFormats {
            get { return ResourceManager.GetString("BarTender_PrintPublishedLabelFormats", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Print Unpublished Batch Files.
        /// </summary>
        internal static string BarTender_PrintUnpublishedBatchFiles {
            get { return ResourceManager.GetString("BarTender_PrintUnpublishedBatchFiles", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Print Unpublished Label Formats.
        /// </summary>
        internal static string BarTender_PrintUnpublishedLabelFormats {
            get { return ResourceManager.GetString("BarTender_PrintUnpublishedLabelFormats", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Run XML Script.
        /// </summary>
        internal static string BarTender_RunBtXMLScript {
            get { return ResourceManager.GetString("BarTender_RunBtXMLScript", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Save Format.
        /// </summary>
        internal static string BarTender_SaveFormat {
            get { return ResourceManager.GetString("BarTender_SaveFormat", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Save Format As.
        /// </summary>
        internal static string BarTender_SaveFormatAs {
            get { return ResourceManager.GetString("BarTender_SaveFormatAs", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Set Label Format Passwords.
        /// </summary>
        internal static string BarTender_SetLabelFormatPasswords {
            get { return ResourceManager.GetString("BarTender_SetLabelFormatPasswords", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change File State to {0}.
        /// </summary>
        internal static string ChangeFileState {
            get { return ResourceManager.GetString("ChangeFileState", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot connect to the System Database service..
        /// </summary>
        internal static string DatabaseBssConnectFail {
            get { return ResourceManager.GetString("DatabaseBssConnectFail", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please wait. This program continues in {0} seconds..
        /// </summary>
        internal static string DelayMessage {
            get { return ResourceManager.GetString("DelayMessage", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please Wait.
        /// </summary>
        internal static string DelayTitle {
            get { return ResourceManager.GetString("DelayTitle", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to File States.
        /// </summary>
        internal static string FileStates {
            get { return ResourceManager.GetString("FileStates", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Edit Comments.
        /// </summary>
        internal static string Librarian_EditComments {
            get { return ResourceManager.GetString("Librarian_EditComments", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Edit Files.
        /// </summary>
        internal static string Librarian_EditFiles {
            get { return ResourceManager.GetString("Librarian_EditFiles", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Full File Control.
        /// </summary>
        internal static string Librarian_FullFileControl {
            get { return ResourceManager.GetString("Librarian_FullFileControl", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open Published Files.
        /// </summary>
        internal static string Librarian_OpenPublishedFiles {
            get { return ResourceManager.GetString("Librarian_OpenPublishedFiles", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exit Full Screen.
        /// </summary>
        internal static string PrintStation_ExitFullScreen {
            get { return ResourceManager.GetString("PrintStation_ExitFullScreen", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Modify Inventory Items.
        /// </summary>
        internal static string PrinterMaestro_ModifyInventoryItems {
            get { return ResourceManager.GetString("PrinterMaestro_ModifyInventoryItems", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Modify Item Usage in Printer.
        /// </summary>
        internal static string PrinterMaestro_ModifyItemUsageinPrinter {
            get { return ResourceManager.GetString("PrinterMaestro_ModifyItemUsageinPrinter", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Modify Store Room Stock Levels.
        /// </summary>
        internal static string PrinterMaestro_ModifyStoreRoomStockLevels {
            get { return ResourceManager.GetString("PrinterMaestro_ModifyStoreRoomStockLevels", resourceCulture); }
        }

        internal static System.Drawing.Bitmap Warning_hires {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Warning_hires", resourceCulture))); }
        }
    }
}
