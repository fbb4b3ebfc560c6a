/*
 * Builds fixed lookup tables for the security model and computes default permission masks per
 * application. The constructor fills four tables in turn: display names for applications, display
 * names for permissions, a map from each permission to the permissions it directly implies, and a
 * list of permissions marked hidden. GetDefaultApplicationPermissions builds a uint bitmask by
 * OR-ing the bit that SecurityManager.GetPermissionBit returns for each chosen permission.
 * Applications with no case of their own get their bits from SecurityManager.Dynamic. The tables
 * are public mutable fields, so whatever a caller changes after construction is what later readers
 * see.
 */
using System.Collections.Generic;

namespace Seagull.Security
{
    /// <summary>
    /// Holds no state beyond its four tables, so one instance can answer any number of lookups once
    /// the constructor has run.
    /// </summary>
    internal class SecurityPermissions
    {
        /// <summary>
        /// Maps each built-in application to the text shown for it; an application missing from
        /// this map makes the dictionary indexer throw KeyNotFoundException, so callers that may
        /// meet dynamic applications need TryGetValue.
        /// </summary>
        public Dictionary<SecurityApplication, string> ApplicationNames = new Dictionary<SecurityApplication, string>();
        /// <summary>
        /// Labels are per permission, but many entries reuse the same generic resource strings such
        /// as _Run or _Administer, so a label alone does not tell which application a permission
        /// belongs to; callers need the enum value or the application name for that.
        /// </summary>
        public Dictionary<SecurityPermission, string> PermissionNames = new Dictionary<SecurityPermission, string>();
        /// <summary>
        /// Holds only direct edges: a key lists the permissions it implies one step away, and keys
        /// that imply nothing, such as every *_Administer value, have no entry at all, so a lookup
        /// with the indexer throws for them.
        /// </summary>
        public Dictionary<SecurityPermission, SecurityPermission[]> ImpliedPermissions = new Dictionary<SecurityPermission, SecurityPermission[]>();
        /// <summary>
        /// Typed as IEnumerable rather than an array or list, so readers can enumerate it but
        /// cannot add to it without a cast; it stays null until InitializeHiddenPermissions assigns
        /// it in the constructor.
        /// </summary>
        public IEnumerable<SecurityPermission> HiddenPermissions;

        /// <summary>
        /// The four initializers write to separate fields and read none of them, so their order
        /// does not change the result; all four run on every construction and there is no lazy
        /// loading.
        /// </summary>
        public SecurityPermissions()
        {
            InitializeApplicationNames();
            InitializePermissionNames();
            InitializeImpliedPermissions();
            InitializeHiddenPermissions();
        }

        /// <summary>
        /// Returns a bitmask, not a list: each listed permission contributes the single bit that
        /// SecurityManager.GetPermissionBit gives for it, and OR-ing the same bit twice is
        /// harmless, so repeated permissions do not change the result.
        /// </summary>
        public uint GetDefaultApplicationPermissions(SecurityApplication application)
        {
            // Starting at zero means an application whose case adds nothing returns 0, which is a
            // mask with no permissions granted.
            uint permissions = 0;

            switch (application)
            {
                // Only Run is granted here; ActivationWizard_Administer is not part of the default
                // mask even though the implied-permission table links Run to it.
                case SecurityApplication.ActivationWizard:
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.ActivationWizard_Run);
                    break;

                // Fourteen BarTender permissions are combined here, covering every BarTender value
                // named in this file except BarTender_Administer; the order of the lines does not
                // matter because OR is commutative.
                case SecurityApplication.BarTender:
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.BarTender_ModifyDatabaseSetup);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.BarTender_ModifyLabelDesign);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.BarTender_SetLabelFormatPasswords);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.BarTender_ModifyGlobalDataFields);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.BarTender_ModifyPageSetup);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.BarTender_ModifyPrintDialogOptions);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.BarTender_PrintUnpublishedLabelFormats);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.BarTender_RunXMLScript);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.BarTender_SaveFormat);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.BarTender_SaveFormatAs);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.BarTender_Run);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.BarTender_PrintUnpublishedBatchFiles);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.BarTender_PrintPublishedLabelFormats);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.BarTender_PrintPublishedBatchFiles);
                    break;

                // ModifyTaskLists is granted by default even though it also appears in
                // HiddenPermissions, so a hidden permission can still be set in a default mask;
                // IntegrationBuilder_Administer is left out.
                case SecurityApplication.IntegrationBuilder:
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.IntegrationBuilder_Run);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.IntegrationBuilder_ModifyTaskLists);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.IntegrationBuilder_RunUnpublishedTaskLists);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.IntegrationBuilder_RunPublishedTaskLists);
                    break;

                // Grants Reprint, Run and ExportView, the same three that ReprintConsole gets
                // below, but with HistoryExplorer bits, so the two masks differ if
                // GetPermissionBit gives the two applications different bits.
                case SecurityApplication.HistoryExplorer:
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.HistoryExplorer_Reprint);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.HistoryExplorer_Run);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.HistoryExplorer_ExportView);
                    break;

                // Only the Run bit; LicenseServer_Administer is left out, as with the other
                // applications that have an Administer permission.
                case SecurityApplication.LicenseServer:
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.LicenseServer_Run);
                    break;

                // Grants all five PrinterMaestro permissions except Administer, which matches the
                // four that PrinterMaestro_Run implies in the implied table plus Run itself.
                case SecurityApplication.PrinterMaestro:
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.PrinterMaestro_ModifyInventoryItems);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.PrinterMaestro_ModifyItemUsageinPrinter);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.PrinterMaestro_ModifyStoreRoomStockLevels);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.PrinterMaestro_Reprint);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.PrinterMaestro_Run);
                    break;

                // Same shape as the HistoryExplorer case: Reprint, Run and ExportView, with
                // Administer left out.
                case SecurityApplication.ReprintConsole:
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.ReprintConsole_Reprint);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.ReprintConsole_Run);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.ReprintConsole_ExportView);
                    break;

                // A single Run bit, like ActivationWizard, LicenseServer, BatchMaker and
                // BarTenderPrintPortal.
                case SecurityApplication.SystemDatabaseSetup:
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.SystemDatabaseSetup_Run);
                    break;

                // Only BatchMaker_Run; its Administer permission is named and implied elsewhere
                // but not granted by default.
                case SecurityApplication.BatchMaker:
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.BatchMaker_Run);
                    break;

                // Grants Run plus the four Librarian file and comment permissions;
                // Librarian_Administer is left out. SecurityApplication.Librarian_FileStates has
                // no case of its own and falls to the default branch below.
                case SecurityApplication.Librarian:
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.Librarian_Run);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.Librarian_EditComments);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.Librarian_EditFiles);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.Librarian_FullFileControl);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.Librarian_OpenPublishedFiles);
                    break;

                // Run and ExitFullScreen are both granted, so a default PrintStation mask already
                // allows leaving full screen.
                case SecurityApplication.PrintStation:
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.PrintStation_Run);
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.PrintStation_ExitFullScreen);
                    break;

                // Only Run; the Print Portal's Administer permission is left out.
                case SecurityApplication.BarTenderPrintPortal:
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.BarTenderPrintPortal_Run);
                    break;

                // Unlike the other cases, this one grants every AdminConsole permission named in
                // this file, the administer permissions included.
                case SecurityApplication.AdminConsole:
                    // Written as one OR expression instead of separate |= lines; the resulting
                    // mask is the same as if each bit were added on its own line.
                    permissions |= SecurityManager.GetPermissionBit(SecurityPermission.AdminConsole_Run) |
                        SecurityManager.GetPermissionBit(SecurityPermission.AdminConsole_AdministerSecurity) |
                        SecurityManager.GetPermissionBit(SecurityPermission.AdminConsole_AdministerSystemDb) |
                        SecurityManager.GetPermissionBit(SecurityPermission.AdminConsole_AdministerIntegrations) |
                        SecurityManager.GetPermissionBit(SecurityPermission.AdminConsole_AdministerCloudStorage);
                    break;

                // Any SecurityApplication value without a case above, including
                // Librarian_FileStates and values outside the named ones, ends here, so the mask
                // for those comes entirely from SecurityManager.Dynamic.
                default:
                    // Get any dynamic application permission bits.
                    permissions |= SecurityManager.Dynamic.GetAllPermissionBits(application);
                    break;
            }

            // For the built-in cases the result depends only on the fixed lists above and on
            // GetPermissionBit; for the default case it also depends on whatever
            // SecurityManager.Dynamic holds when the call is made.
            return permissions;
        }

        /// <summary>
        /// Assigns through the indexer, so a repeated key would overwrite the earlier name instead
        /// of throwing as Dictionary.Add would.
        /// </summary>
        private void InitializeApplicationNames()
        {
            ApplicationNames[SecurityApplication.ActivationWizard] = Properties.Resources._ActivationWizard;
            ApplicationNames[SecurityApplication.BarTender] = Properties.Resources._BarTender;
            ApplicationNames[SecurityApplication.IntegrationBuilder] = Properties.Resources._IntegrationBuilder;
            ApplicationNames[SecurityApplication.HistoryExplorer] = Properties.Resources._HistoryExplorer;
            ApplicationNames[SecurityApplication.LicenseServer] = Properties.Resources._LicenseServer;
            ApplicationNames[SecurityApplication.PrinterMaestro] = Properties.Resources._PrinterMaestro;
            ApplicationNames[SecurityApplication.ReprintConsole] = Properties.Resources._ReprintConsole;
            ApplicationNames[SecurityApplication.SystemDatabaseSetup] = Properties.Resources._SystemDatabaseSetup;
            ApplicationNames[SecurityApplication.BatchMaker] = Properties.Resources._BatchMaker;
            // Librarian, PrintStation and BarTenderPrintPortal get literal text instead of a
            // resource lookup, so these three names stay the same whatever resource set is loaded.
            ApplicationNames[SecurityApplication.Librarian] = "Librarian";
            // The only entry built by concatenation: a literal prefix plus the FileStates
            // resource. This application has a display name here but no case in
            // GetDefaultApplicationPermissions, so its default mask comes from
            // SecurityManager.Dynamic.
            ApplicationNames[SecurityApplication.Librarian_FileStates] = "Librarian: " + Properties.Resources.FileStates;
            ApplicationNames[SecurityApplication.PrintStation] = "Print Station";
            ApplicationNames[SecurityApplication.BarTenderPrintPortal] = "BarTender Print Portal";
            // AdminConsole goes back to a resource lookup after the three literal names above it.
            ApplicationNames[SecurityApplication.AdminConsole] = Properties.Resources._AdminConsole;
        }

        /// <summary>
        /// Each application's Run and Administer permissions share the same generic _Run and
        /// _Administer resources, and Reprint and ExportView are shared the same way, so changing
        /// one of those resources relabels that permission in every application at once.
        /// </summary>
        private void InitializePermissionNames()
        {
            PermissionNames[SecurityPermission.ActivationWizard_Run] = Properties.Resources._Run;
            PermissionNames[SecurityPermission.ActivationWizard_Administer] = Properties.Resources._Administer;
            PermissionNames[SecurityPermission.AdminConsole_Run] = Properties.Resources._Run;
            PermissionNames[SecurityPermission.AdminConsole_AdministerSecurity] = Properties.Resources.AdminConsole_AdministerSecurity;
            PermissionNames[SecurityPermission.AdminConsole_AdministerSystemDb] = Properties.Resources.AdminConsole_AdministerSystemDb;
            PermissionNames[SecurityPermission.AdminConsole_AdministerIntegrations] = Properties.Resources.AdminConsole_AdministerIntegrations;
            PermissionNames[SecurityPermission.AdminConsole_AdministerCloudStorage] = Properties.Resources.AdminConsole_AdministerCloudStorage;
            PermissionNames[SecurityPermission.BarTender_Run] = Properties.Resources._Run;
            PermissionNames[SecurityPermission.BarTender_Administer] = Properties.Resources._Administer;
            PermissionNames[SecurityPermission.BarTender_ModifyDatabaseSetup] = Properties.Resources.BarTender_ModifyDatabaseSetup;
            PermissionNames[SecurityPermission.BarTender_ModifyLabelDesign] = Properties.Resources.BarTender_ModifyLabelDesign;
            PermissionNames[SecurityPermission.BarTender_ModifyPageSetup] = Properties.Resources.BarTender_ModifyPageSetup;
            PermissionNames[SecurityPermission.BarTender_ModifyPrintDialogOptions] = Properties.Resources.BarTender_ModifyPrintDialogOptions;
            PermissionNames[SecurityPermission.BarTender_PrintPublishedBatchFiles] = Properties.Resources.BarTender_PrintPublishedBatchFiles;
            PermissionNames[SecurityPermission.BarTender_PrintUnpublishedBatchFiles] = Properties.Resources.BarTender_PrintUnpublishedBatchFiles;
            PermissionNames[SecurityPermission.BarTender_PrintPublishedLabelFormats] = Properties.Resources.BarTender_PrintPublishedLabelFormats;
            PermissionNames[SecurityPermission.BarTender_PrintUnpublishedLabelFormats] = Properties.Resources.BarTender_PrintUnpublishedLabelFormats;
            // The key is BarTender_RunXMLScript while the resource read is
            // BarTender_RunBtXMLScript; the two names differ, so searching for one will not find
            // the other.
            PermissionNames[SecurityPermission.BarTender_RunXMLScript] = Properties.Resources.BarTender_RunBtXMLScript;
            PermissionNames[SecurityPermission.BarTender_SaveFormat] = Properties.Resources.BarTender_SaveFormat;
            PermissionNames[SecurityPermission.BarTender_SaveFormatAs] = Properties.Resources.BarTender_SaveFormatAs;
            PermissionNames[SecurityPermission.BarTender_SetLabelFormatPasswords] = Properties.Resources.BarTender_SetLabelFormatPasswords;
            PermissionNames[SecurityPermission.BarTender_ModifyGlobalDataFields] = Properties.Resources.BarTender_ModifyGlobalDataFields;
            PermissionNames[SecurityPermission.IntegrationBuilder_Run] = Properties.Resources._Run;
            PermissionNames[SecurityPermission.IntegrationBuilder_Administer] = Properties.Resources._Administer;
            // This permission gets a display name even though InitializeHiddenPermissions lists it
            // as hidden, so having a name says nothing about whether it is shown.
            PermissionNames[SecurityPermission.IntegrationBuilder_ModifyTaskLists] = Properties.Resources._ModifyTaskLists;
            PermissionNames[SecurityPermission.IntegrationBuilder_RunPublishedTaskLists] = Properties.Resources._RunPublishedTaskLists;
            PermissionNames[SecurityPermission.IntegrationBuilder_RunUnpublishedTaskLists] = Properties.Resources._RunUnpublishedTaskLists;
            PermissionNames[SecurityPermission.HistoryExplorer_Run] = Properties.Resources._Run;
            PermissionNames[SecurityPermission.HistoryExplorer_Administer] = Properties.Resources._Administer;
            PermissionNames[SecurityPermission.HistoryExplorer_ExportView] = Properties.Resources._ExportView;
            PermissionNames[SecurityPermission.HistoryExplorer_Reprint] = Properties.Resources._Reprint;
            PermissionNames[SecurityPermission.LicenseServer_Run] = Properties.Resources._Run;
            PermissionNames[SecurityPermission.LicenseServer_Administer] = Properties.Resources._Administer;
            PermissionNames[SecurityPermission.PrinterMaestro_Run] = Properties.Resources._Run;
            PermissionNames[SecurityPermission.PrinterMaestro_Administer] = Properties.Resources._Administer;
            PermissionNames[SecurityPermission.PrinterMaestro_ModifyInventoryItems] = Properties.Resources.PrinterMaestro_ModifyInventoryItems;
            PermissionNames[SecurityPermission.PrinterMaestro_ModifyItemUsageinPrinter] = Properties.Resources.PrinterMaestro_ModifyItemUsageinPrinter;
            PermissionNames[SecurityPermission.PrinterMaestro_ModifyStoreRoomStockLevels] = Properties.Resources.PrinterMaestro_ModifyStoreRoomStockLevels;
            PermissionNames[SecurityPermission.PrinterMaestro_Reprint] = Properties.Resources._Reprint;
            PermissionNames[SecurityPermission.ReprintConsole_Run] = Properties.Resources._Run;
            PermissionNames[SecurityPermission.ReprintConsole_Administer] = Properties.Resources._Administer;
            PermissionNames[SecurityPermission.ReprintConsole_ExportView] = Properties.Resources._ExportView;
            PermissionNames[SecurityPermission.ReprintConsole_Reprint] = Properties.Resources._Reprint;
            PermissionNames[SecurityPermission.SystemDatabaseSetup_Run] = Properties.Resources._Run;
            PermissionNames[SecurityPermission.SystemDatabaseSetup_Administer] = Properties.Resources._Administer;
            PermissionNames[SecurityPermission.BatchMaker_Run] = Properties.Resources._Run;
            PermissionNames[SecurityPermission.BatchMaker_Administer] = Properties.Resources._Administer;
            PermissionNames[SecurityPermission.Librarian_Run] = Properties.Resources._Run;
            PermissionNames[SecurityPermission.Librarian_Administer] = Properties.Resources._Administer;
            PermissionNames[SecurityPermission.Librarian_EditComments] = Properties.Resources.Librarian_EditComments;
            PermissionNames[SecurityPermission.Librarian_EditFiles] = Properties.Resources.Librarian_EditFiles;
            PermissionNames[SecurityPermission.Librarian_FullFileControl] = Properties.Resources.Librarian_FullFileControl;
            PermissionNames[SecurityPermission.Librarian_OpenPublishedFiles] = Properties.Resources.Librarian_OpenPublishedFiles;
            PermissionNames[SecurityPermission.PrintStation_Run] = Properties.Resources._Run;
            PermissionNames[SecurityPermission.PrintStation_Administer] = Properties.Resources._Administer;
            PermissionNames[SecurityPermission.PrintStation_ExitFullScreen] = Properties.Resources.PrintStation_ExitFullScreen;
            PermissionNames[SecurityPermission.BarTenderPrintPortal_Run] = Properties.Resources._Run;
            PermissionNames[SecurityPermission.BarTenderPrintPortal_Administer] = Properties.Resources._Administer;
        }

        /// <summary>
        /// Edges form layers: an application's Run implies its feature permissions, and most
        /// feature permissions imply that application's Administer. The graph built here has no
        /// cycles, so a walk that follows the edges always ends; it can reach the same permission
        /// by more than one path, as Librarian shows.
        /// </summary>
        private void InitializeImpliedPermissions()
        {
            // Applications with no feature permissions link Run straight to Administer, skipping
            // the middle layer.
            ImpliedPermissions[SecurityPermission.ActivationWizard_Run] = new SecurityPermission[] 
                { 
                    SecurityPermission.ActivationWizard_Administer 
                };

            // The four AdminConsole administer permissions have no entries of their own, so a walk
            // from AdminConsole_Run stops one step away, at these four.
            ImpliedPermissions[SecurityPermission.AdminConsole_Run] = new SecurityPermission[] 
                { 
                    SecurityPermission.AdminConsole_AdministerSecurity,
                    SecurityPermission.AdminConsole_AdministerSystemDb,
                    SecurityPermission.AdminConsole_AdministerIntegrations,
                    SecurityPermission.AdminConsole_AdministerCloudStorage
                };

            // Each BarTender feature permission below has its own single-edge entry pointing to
            // BarTender_Administer, so Administer is reached from BarTender_Run in two steps,
            // through any of the thirteen features.
            ImpliedPermissions[SecurityPermission.BarTender_ModifyDatabaseSetup] = new SecurityPermission[] 
                { 
                    SecurityPermission.BarTender_Administer 
                };

            ImpliedPermissions[SecurityPermission.BarTender_ModifyLabelDesign] = new SecurityPermission[] 
                { 
                    SecurityPermission.BarTender_Administer 
                };

            ImpliedPermissions[SecurityPermission.BarTender_SetLabelFormatPasswords] = new SecurityPermission[] 
                { 
                    SecurityPermission.BarTender_Administer 
                };

            ImpliedPermissions[SecurityPermission.BarTender_ModifyGlobalDataFields] = new SecurityPermission[]
                {
                    SecurityPermission.BarTender_Administer
                };

            ImpliedPermissions[SecurityPermission.BarTender_ModifyPageSetup] = new SecurityPermission[] 
                { 
                    SecurityPermission.BarTender_Administer 
                };

            ImpliedPermissions[SecurityPermission.BarTender_ModifyPrintDialogOptions] = new SecurityPermission[] 
                { 
                    SecurityPermission.BarTender_Administer 
                };

            ImpliedPermissions[SecurityPermission.BarTender_PrintPublishedBatchFiles] = new SecurityPermission[] 
                { 
                    SecurityPermission.BarTender_Administer 
                };

            ImpliedPermissions[SecurityPermission.BarTender_PrintUnpublishedBatchFiles] = new SecurityPermission[] 
                { 
                    SecurityPermission.BarTender_Administer 
                };

            ImpliedPermissions[SecurityPermission.BarTender_PrintPublishedLabelFormats] = new SecurityPermission[]
                {
                    SecurityPermission.BarTender_Administer
                };

            ImpliedPermissions[SecurityPermission.BarTender_PrintUnpublishedLabelFormats] = new SecurityPermission[] 
                { 
                    SecurityPermission.BarTender_Administer 
                };
            
            ImpliedPermissions[SecurityPermission.BarTender_RunXMLScript] = new SecurityPermission[] 
                { 
                    SecurityPermission.BarTender_Administer 
                };

            ImpliedPermissions[SecurityPermission.BarTender_SaveFormat] = new SecurityPermission[] 
                { 
                    SecurityPermission.BarTender_Administer 
                };

            ImpliedPermissions[SecurityPermission.BarTender_SaveFormatAs] = new SecurityPermission[] 
                { 
                    SecurityPermission.BarTender_Administer 
                };

            // Lists the thirteen BarTender feature permissions; the Run bit itself is not in this
            // list, and BarTender_Administer is reached only through them.
            ImpliedPermissions[SecurityPermission.BarTender_Run] = new SecurityPermission[] 
                { 
                    SecurityPermission.BarTender_ModifyDatabaseSetup,
                    SecurityPermission.BarTender_ModifyLabelDesign,
                    SecurityPermission.BarTender_SetLabelFormatPasswords,
                    SecurityPermission.BarTender_ModifyGlobalDataFields,
                    SecurityPermission.BarTender_ModifyPageSetup,
                    SecurityPermission.BarTender_ModifyPrintDialogOptions,
                    SecurityPermission.BarTender_PrintPublishedBatchFiles,
                    SecurityPermission.BarTender_PrintUnpublishedBatchFiles,
                    SecurityPermission.BarTender_PrintPublishedLabelFormats,
                    SecurityPermission.BarTender_PrintUnpublishedLabelFormats,
                    SecurityPermission.BarTender_RunXMLScript, 
                    SecurityPermission.BarTender_SaveFormat, 
                    SecurityPermission.BarTender_SaveFormatAs
                };

            // Only the two run-task-list permissions are implied. Neither has an entry of its own,
            // and ModifyTaskLists and IntegrationBuilder_Administer are not reached from any key,
            // so nothing leads to them through this table.
            ImpliedPermissions[SecurityPermission.IntegrationBuilder_Run] = new SecurityPermission[] 
                { 
                    SecurityPermission.IntegrationBuilder_RunUnpublishedTaskLists, 
                    SecurityPermission.IntegrationBuilder_RunPublishedTaskLists
                };

            // HistoryExplorer follows the usual two-level pattern: Reprint and ExportView each
            // point to Administer, and Run points to both of them.
            ImpliedPermissions[SecurityPermission.HistoryExplorer_Reprint] = new SecurityPermission[] 
                { 
                    SecurityPermission.HistoryExplorer_Administer 
                };

            ImpliedPermissions[SecurityPermission.HistoryExplorer_ExportView] = new SecurityPermission[] 
                { 
                    SecurityPermission.HistoryExplorer_Administer 
                };

            ImpliedPermissions[SecurityPermission.HistoryExplorer_Run] = new SecurityPermission[] 
                { 
                    SecurityPermission.HistoryExplorer_Reprint,
                    SecurityPermission.HistoryExplorer_ExportView
                };

            // Same direct Run-to-Administer edge as ActivationWizard, SystemDatabaseSetup,
            // BatchMaker and BarTenderPrintPortal.
            ImpliedPermissions[SecurityPermission.LicenseServer_Run] = new SecurityPermission[] 
                { 
                    SecurityPermission.LicenseServer_Administer 
                };

            // The four PrinterMaestro feature permissions each point to PrinterMaestro_Administer
            // and are the four that PrinterMaestro_Run lists below.
            ImpliedPermissions[SecurityPermission.PrinterMaestro_ModifyInventoryItems] = new SecurityPermission[] 
                { 
                    SecurityPermission.PrinterMaestro_Administer 
                };

            ImpliedPermissions[SecurityPermission.PrinterMaestro_ModifyItemUsageinPrinter] = new SecurityPermission[] 
                { 
                    SecurityPermission.PrinterMaestro_Administer 
                };

            ImpliedPermissions[SecurityPermission.PrinterMaestro_ModifyStoreRoomStockLevels] = new SecurityPermission[] 
                { 
                    SecurityPermission.PrinterMaestro_Administer 
                };

            ImpliedPermissions[SecurityPermission.PrinterMaestro_Reprint] = new SecurityPermission[] 
                { 
                    SecurityPermission.PrinterMaestro_Administer 
                };

            // Lists the same four feature permissions that the default mask grants besides Run, so
            // a walk from here reaches Administer in two steps.
            ImpliedPermissions[SecurityPermission.PrinterMaestro_Run] = new SecurityPermission[] 
                { 
                    SecurityPermission.PrinterMaestro_ModifyInventoryItems,
                    SecurityPermission.PrinterMaestro_ModifyItemUsageinPrinter,
                    SecurityPermission.PrinterMaestro_ModifyStoreRoomStockLevels,
                    SecurityPermission.PrinterMaestro_Reprint
                };

            // Mirrors the HistoryExplorer entries: both features point to
            // ReprintConsole_Administer, and ReprintConsole_Run lists both.
            ImpliedPermissions[SecurityPermission.ReprintConsole_Reprint] = new SecurityPermission[] 
                { 
                    SecurityPermission.ReprintConsole_Administer
                };

            ImpliedPermissions[SecurityPermission.ReprintConsole_ExportView] = new SecurityPermission[] 
                { 
                    SecurityPermission.ReprintConsole_Administer 
                };

            ImpliedPermissions[SecurityPermission.ReprintConsole_Run] = new SecurityPermission[] 
                { 
                    SecurityPermission.ReprintConsole_Reprint,
                    SecurityPermission.ReprintConsole_ExportView
                };

            ImpliedPermissions[SecurityPermission.SystemDatabaseSetup_Run] = new SecurityPermission[] 
                { 
                    SecurityPermission.SystemDatabaseSetup_Administer 
                };

            ImpliedPermissions[SecurityPermission.BatchMaker_Run] = new SecurityPermission[] 
                { 
                    SecurityPermission.BatchMaker_Administer 
                };

            // EditComments goes straight to Administer, while the file permissions below form a
            // longer chain instead of each pointing to Administer.
            ImpliedPermissions[SecurityPermission.Librarian_EditComments] = new SecurityPermission[] 
                { 
                    SecurityPermission.Librarian_Administer 
                };

            ImpliedPermissions[SecurityPermission.Librarian_FullFileControl] = new SecurityPermission[] 
                { 
                    SecurityPermission.Librarian_Administer 
                };

            // Librarian file permissions form a chain rather than a fan: OpenPublishedFiles leads
            // to EditFiles, EditFiles to FullFileControl, and FullFileControl to
            // Librarian_Administer, so OpenPublishedFiles is three steps from Administer.
            ImpliedPermissions[SecurityPermission.Librarian_EditFiles] = new SecurityPermission[] 
                { 
                    SecurityPermission.Librarian_FullFileControl 
                };

            // Points to EditFiles, not to Administer, so reaching Librarian_Administer from here
            // means following the chain through EditFiles and FullFileControl.
            ImpliedPermissions[SecurityPermission.Librarian_OpenPublishedFiles] = new SecurityPermission[] 
                { 
                    SecurityPermission.Librarian_EditFiles 
                };

            // Lists all four Librarian features even though three of them are also linked to one
            // another, so a walk from Librarian_Run meets FullFileControl up to three times, once
            // directly, once through EditFiles and once through OpenPublishedFiles; a walker that
            // collects results should remove duplicates.
            ImpliedPermissions[SecurityPermission.Librarian_Run] = new SecurityPermission[] 
                { 
                    SecurityPermission.Librarian_EditComments,
                    SecurityPermission.Librarian_EditFiles,
                    SecurityPermission.Librarian_FullFileControl,
                    SecurityPermission.Librarian_OpenPublishedFiles
                };

            // PrintStation has a single feature level: Run leads to ExitFullScreen, and
            // ExitFullScreen leads to PrintStation_Administer.
            ImpliedPermissions[SecurityPermission.PrintStation_ExitFullScreen] = new SecurityPermission[] 
                { 
                    SecurityPermission.PrintStation_Administer 
                };
            ImpliedPermissions[SecurityPermission.PrintStation_Run] = new SecurityPermission[] 
                { 
                    SecurityPermission.PrintStation_ExitFullScreen
                };

            // BarTenderPrintPortal_Run links straight to Administer, with no feature permissions
            // in between.
            ImpliedPermissions[SecurityPermission.BarTenderPrintPortal_Run] = new SecurityPermission[]
                {
                    SecurityPermission.BarTenderPrintPortal_Administer
                };
        }

        /// <summary>
        /// Runs last in the constructor; until this assignment HiddenPermissions is null, and
        /// nothing else in this class reads it.
        /// </summary>
        private void InitializeHiddenPermissions()
        {
            // Both hidden values belong to IntegrationBuilder and are the two IntegrationBuilder
            // permissions that no key in ImpliedPermissions leads to; ModifyTaskLists is still
            // granted in that application's default mask.
            HiddenPermissions = new SecurityPermission[] 
            {
                SecurityPermission.IntegrationBuilder_ModifyTaskLists,
                SecurityPermission.IntegrationBuilder_Administer
            };
        }
    }
}
