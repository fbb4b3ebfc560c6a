/*
 * Offers a host two entry points for configuring a database connection: ConfigureDatabaseSetup
 * opens the full setup dialog, and RunWizard runs only the connection wizard and returns its
 * result as setup XML. Both can start a shared static bootstrapper, fetch their view models from
 * ConfigurationScreenFactory and copy the caller's options onto them, including SAP settings whose
 * availability rests on a registry license check. When the supplied setup XML is empty or fails to
 * load, DoDatabaseSetup runs the wizard first and feeds its XML into the dialog before showing it.
 * On success the updated XML and any field name updates flow back into the caller's options
 * object.
 */
using System.Dynamic;
using System.IO;
using System.Windows;
using System.Windows.Input;

using Caliburn.Micro;

using TorraTia.ConnectionDialog.ViewModels;
using TorraTia.Interfaces;
using TorraTia.ViewModels;
using Seagull.Data.Core;
using Seagull.Framework.License;
using Seagull.Framework.Logging;

namespace TorraTia
{
    public class DatabaseConfigurationManager
    {
        #region Fields
        /// <summary>
        /// Shared by all instances and created at most once, so later calls with
        /// UseInternalBootStrapper do not start it again.
        /// </summary>
        private static ConfigurationManagerBootstrapper _bootstrapper;
        private static Log _logger = new Log();
        #endregion

        #region Constructor
        public DatabaseConfigurationManager()
        {
        }
        #endregion

        #region ConfigureDatabaseSetup
        public bool ConfigureDatabaseSetup(DatabaseConfigurationOptions options)
        {
            // The bootstrapper is started here, before the factory lookup below, only when the
            // caller asks for the internal one.
            if (options.UseInternalBootStrapper)
            {
                InitializeBootstrapper();
            }

            DatabaseSetupDialogViewModel viewModel = ConfigurationScreenFactory.Get<DatabaseSetupDialogViewModel>(null);
            if (viewModel == null)
            {
                // A missing view model is reported through the log's assertion, and the setup ends
                // with false rather than throwing.
                _logger.Assert(false, "ConfigurationManager.ConfigureDatabaseSetup: null DatabaseSetupDialogViewModel");
                return false;
            }

            if (viewModel.Options == null)
            {
                _logger.Assert(false, "ConfigurationManager.ConfigureDatabaseSetup: null DatabaseSetupDialogViewModel.Options");
                return false;
            }

            viewModel.OwnerHandle = options.OwnerHandle;
            viewModel.DatabaseSetupXml = options.SetupXML;
            viewModel.FieldsInUse = options.FieldNameUpdates;
            viewModel.SettingService = options.SettingsService;
            viewModel.Options.ClientSupportsSAP = DetermineSAPSupport(options);
            viewModel.Options.DatabaseConnectionsPath = options.DatabaseConnectionsPath;
            viewModel.Options.SAPIDocTypeDefinitions = options.SAPIDocTypeDefinitions;
            viewModel.Options.SAPTypeEditHandler = options.SAPTypeEditHandler;
            viewModel.Options.SAPMasterDescriptionsHandler = options.SAPMasterDescriptionsHandler;
            // Only the directory part of the SAP file location is kept, so a value such as
            // C:\Data\types.xml becomes C:\Data.
            viewModel.Options.SAPFileLocation = Path.GetDirectoryName(options.SAPFileLocation);

            // A prompts handler switches the dialog into query prompt mode and subscribes the
            // handler to EditQueryPrompts for the length of the dialog.
            if (options.PromptsHandler != null)
            {
                viewModel.Options.QueryPromptMode = true;
                viewModel.EditQueryPrompts += options.PromptsHandler;
                viewModel.Options.QueryPrompts = options.Prompts;
            }
            else
            {
                viewModel.Options.QueryPromptMode = false;
            }

            bool result = DoDatabaseSetup(viewModel, options);
            // Unsubscribing after the dialog keeps the caller's handler from staying attached to
            // the view model; removing a null handler has no effect, so this also covers the case
            // with no prompts handler.
            viewModel.EditQueryPrompts -= options.PromptsHandler;
            return result;
        }
        #endregion

        #region RunWizard
        public bool RunWizard(DatabaseConfigurationOptions options, out string databaseSetupDataXml)
        {
            // The out value stays null unless the wizard is accepted.
            databaseSetupDataXml = null;

            if (options.UseInternalBootStrapper)
            {
                InitializeBootstrapper();
            }

            DbConnectionWizardViewModel wizard = ConfigurationScreenFactory.Get<DbConnectionWizardViewModel>(null);
            if (wizard == null)
            {
                return false;
            }

            wizard.SettingService = options.SettingsService;
            wizard.ClientSupportsSAP = DetermineSAPSupport(options);
            wizard.SAPIDocTypeDefinitions = options.SAPIDocTypeDefinitions;
            wizard.SAPTypeEditHandler = options.SAPTypeEditHandler;
            wizard.SAPMasterDescriptionsHandler = options.SAPMasterDescriptionsHandler;
            wizard.SAPFileLocation = Path.GetDirectoryName(options.SAPFileLocation);
            wizard.DatabaseConnectionsPath = options.DatabaseConnectionsPath;
            wizard.ConnectionOptions.CustomSettings = options.CustomSettings;

            // A preset connection type limits the wizard to creating a connection of that type,
            // while ConnectionType.None leaves the choice to the user.
            WizardRunMode runMode = WizardRunMode.NewConnection;
            if (options.SelectedConnectionType != ConnectionType.None)
            {
                wizard.ConnectionOptions.SelectedConnectionType = options.SelectedConnectionType;
                runMode = WizardRunMode.NewSelectedConnectionOnly;
            }

            bool result = wizard.ShowDialog(runMode, options.OwnerHandle, null);
            if (result)
            {
                // The XML is produced only after a successful dialog, from the wizard's final
                // state.
                databaseSetupDataXml = wizard.GenerateDatabaseSetupDataXml();
            }

            return result;
        }
        #endregion

        #region InitializeBootstrapper
        private static void InitializeBootstrapper()
        {
            if (_bootstrapper == null)
            {
                _bootstrapper = new ConfigurationManagerBootstrapper();
                _bootstrapper.Start();
            }
        }
        #endregion

        #region DoDatabaseSetup
        private bool DoDatabaseSetup(DatabaseSetupDialogViewModel viewModel, DatabaseConfigurationOptions options)
        {
            bool result = false;
            bool cursorChanged = false;
            // The current override cursor is captured so the finally block can restore it if the
            // wait cursor gets set.
            Cursor previousCursor = Mouse.OverrideCursor;

            try
            {
                // The wizard runs first when there is no setup XML, or when the dialog cannot load
                // the XML it was given.
                bool runWizard = string.IsNullOrWhiteSpace(options.SetupXML);
                if (!runWizard)
                {
                    runWizard = !viewModel.LoadSetupXML();
                }

                if (runWizard)
                {
                    string setupXml;
                    // RunWizard is told not to start the bootstrapper here; the change is made on
                    // the caller's own options object and stays there.
                    options.UseInternalBootStrapper = false;
                    result = RunWizard(options, out setupXml);
                    if (!result)
                    {
                        // Cancelling the wizard ends the setup with false before any dialog or
                        // wait cursor appears.
                        return result;
                    }

                    viewModel.DatabaseSetupXml = setupXml;
                    cursorChanged = true;
                    // The wait cursor covers the time until the setup dialog appears and stays
                    // until the finally block restores the earlier cursor.
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                if (viewModel == null)
                {
                    viewModel = ConfigurationScreenFactory.Get<DatabaseSetupDialogViewModel>(null);
                }

                if (viewModel == null)
                {
                    return false;
                }

                IWindowManager windowManager = ConfigurationScreenFactory.Get<IWindowManager>(null);
                if (windowManager == null)
                {
                    return false;
                }

                // The settings object is dynamic so the window manager can apply each named
                // property to the dialog window it creates.
                dynamic settings = new ExpandoObject();
                settings.WindowStyle = WindowStyle.SingleBorderWindow;
                settings.ShowInTaskbar = options.ShowInTaskbar;
                settings.Title = Properties.Resources.DatabaseSetup_Title;
                settings.ResizeMode = ResizeMode.CanResizeWithGrip;

                result = windowManager.ShowDialog(viewModel, null, settings);
                if (result)
                {
                    // Only an accepted dialog writes its XML back into the options and fills the
                    // caller's field name update collection.
                    options.SetupXML = viewModel.DatabaseSetupXml;
                    if (options.FieldNameUpdates != null)
                    {
                        viewModel.GetFieldNameUpdates(options.FieldNameUpdates);
                    }
                }
            }
            finally
            {
                // The cursor is restored only when this method set the wait cursor, so an override
                // the caller set before the call is left alone.
                if (cursorChanged)
                {
                    Mouse.OverrideCursor = previousCursor;
                }
            }

            return result;
        }
        #endregion

        #region DetermineSAPSupport
        private bool DetermineSAPSupport(DatabaseConfigurationOptions options)
        {
            if (!options.HasSAPSupport)
            {
                return false;
            }

            RegistryLicense license = new RegistryLicense();
            // SAP support needs the host's flag plus a license that is either a valid, unexpired
            // trial that is not yet activated, or an activated license whose edition is automation
            // level or better; an expired trial gives false, and so does an activated edition
            // below that level.
            return (license.IsValid && license.ActivationState == LicenseConstants.ActivationState.NotActivated && license.IsTrial && !license.IsTrialExpired)
                   || (license.ActivationState != LicenseConstants.ActivationState.NotActivated && license.IsEditionAutomationOrBetter);
        }
        #endregion
    }
}
