/*
 * Backs the console page for system database tasks: backup, restore, purge, running scheduled
 * maintenance, viewing database size, starting the system service and launching the setup wizard.
 * Backup, Restore, Purge and RunMaintenanceNow first call CheckDataSaved and
 * CheckMaintenanceRunning, then hand the work to IAdminTasksModel. Status properties read straight
 * through to the injected status models. Their PropertyChanged events, hooked in OnInitModule, are
 * re-raised under this class's own property names so bindings refresh. Permission changes arrive
 * as CurrentUserPermissionsChangedMessage through the event aggregator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using Seagull.Administration.Common;
using Seagull.Administration.Common.Messages;
using Seagull.Administration.Common.Models;
using Seagull.Administration.Interfaces;
using Seagull.Administration.Module.SystemDb.Models;
using Seagull.Administration.Module.SystemDb.Properties;
using Seagull.BtSystem.BtStringResources;
using Seagull.Framework;
using Seagull.Framework.Utility;
using Seagull.Security;
using Seagull.Wpf.Mvvm;
using Seagull.Wpf.Mvvm.Services;
using NotificationResult = Seagull.Wpf.Mvvm.Services.NotificationResult;
using PropertyUtility = Seagull.Framework.Utility.PropertyUtility;


#pragma warning disable 1591

namespace Seagull.Administration.Module.SystemDb.ViewModels
{
	/// <summary>
	/// SQL Server system database administrator tasks view model.
	/// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public class SystemDbAdminTasksViewModel
		: AdministrationModuleScreen<SystemDbAdminTasksViewModel>, IHandle<CurrentUserPermissionsChangedMessage>
	{
		/// <summary>
		/// Shared data model.
		/// </summary>
		private readonly SharedDataModel _sharedDataModel;

        /// <summary>
        /// Admin tasks model.
        /// </summary>
        private readonly IAdminTasksModel _adminTasksModel;

        /// <summary>
        /// Connection status model.
        /// </summary>
        private readonly IConnectionStatusModel _connectionStatusModel;

        /// <summary>
        /// System service status model.
        /// </summary>
        private readonly ISystemServiceStatusModel _systemServiceStatusModel;

		/// <summary>
		/// System database status model.
		/// </summary>
		private readonly ISystemDbStatusModel _systemDbStatusModel;

		/// <summary>
		/// Remote file name dialog view model.
		/// </summary>
		private readonly RemoteFilenameDialogViewModel _remoteFilenameDialogViewModel;

        /// <summary>
        /// System database size view model.
        /// </summary>
        private readonly SystemDbSizeViewModel _sizeViewModel;

        /// <summary>
        /// Notification service.
        /// </summary>
        private readonly INotification _notification;

        /// <summary>
        /// Open file service.
        /// </summary>
        private readonly IFileNameService _fileNameService;

        /// <summary>
        /// ShowWizard on this helper launches the setup wizard, and its BeginWizard and EndWizard
        /// events pause and resume connection status refreshing.
        /// </summary>
        private readonly SystemDatabaseWizardHelper _wizardHelper;

        /// <summary>
        /// System service status.
        /// </summary>
        private readonly AutoNotifyProperty<SystemServiceStatus> _systemServiceStatus;

        /// <summary>
        /// Subscribing to the event aggregator is what routes CurrentUserPermissionsChangedMessage
        /// to Handle.
        /// </summary>
        [Ninject.Inject]
        public SystemDbAdminTasksViewModel(SharedDataModel sharedDataModel, IAdminTasksModel adminTasksModel,
            IConnectionStatusModel connectionStatusModel, ISystemServiceStatusModel systemServiceStatusModel,
            ISystemDbStatusModel systemDbStatusModel, RemoteFilenameDialogViewModel remoteFilenameDialogViewModel,
            SystemDbSizeViewModel sizeViewModel, INotification notification, IFileNameService fileNameService,
            SystemDatabaseWizardHelper wizardHelper, IEventAggregator eventAggregator)
        {
            _sharedDataModel = sharedDataModel;
            _adminTasksModel = adminTasksModel;
            _connectionStatusModel = connectionStatusModel;
            _systemServiceStatusModel = systemServiceStatusModel;
            _systemDbStatusModel = systemDbStatusModel;
            _remoteFilenameDialogViewModel = remoteFilenameDialogViewModel;
            _sizeViewModel = sizeViewModel;
            _notification = notification;
            _fileNameService = fileNameService;
            _wizardHelper = wizardHelper;
            eventAggregator.Subscribe(this);
            // This must be created before SystemServiceStatus is assigned below, since that setter
            // writes into it.
            _systemServiceStatus = new AutoNotifyProperty<SystemServiceStatus>(() => SystemServiceStatus, NotifyOfPropertyChange, true);

            DisplayName = Resources.SystemDbAdminTasksViewModel_DisplayName;
            Category = AdministrationModuleCategories.SystemDataBaseCategory;
            PageId = "SystemDatabase/AdminTasks";
            SortKey = Resources.SystemDbAdminTasksViewModel_SortKey;
            IsRoot = false;
            // The page is offered only for the editions that license the Logging feature.
            Editions = Licensing.SupportedEditionsForFeature(Licensing.SecurityFeature.Logging);
            HelpPath = GetHelpPath();
            HelpKeyword = "SystemDatabase_AdminTasks.html";
            // This seeds the status from the model. Later changes arrive through
            // OnSystemServiceStatusModelPropertyChanged once OnInitModule has attached it.
            SystemServiceStatus = _systemServiceStatusModel.Status;
        }

        private string GetHelpPath()
        {
            // Resolves the localized path of the console's compiled help file.
            return HelpUtility.GetLocalizedHelpFilePath(@"Help\AdminConsole.chm");
        }

        /// <summary>
        /// Each model is null-checked, so a missing dependency leaves its relay unattached rather
        /// than failing.
        /// </summary>
        protected override void OnInitModule()
        {
            if (_connectionStatusModel != null)
            {
                _connectionStatusModel.PropertyChanged += OnConnectionStatusModelPropertyChanged;
            }

            if(_systemServiceStatusModel != null)
            {
                _systemServiceStatusModel.PropertyChanged += OnSystemServiceStatusModelPropertyChanged;
            }
            if(_systemDbStatusModel != null)
            {
                _systemDbStatusModel.PropertyChanged += OnSystemDbStatusModelPropertyChanged;
            }

            if(_wizardHelper != null)
            {
                _wizardHelper.BeginWizard += OnBeginWizard;
                _wizardHelper.EndWizard += OnEndWizard;
            }

            base.OnInitModule();
        }

        private void OnSystemDbStatusModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events from a sender that is not an ISystemDbStatusModel are ignored.
            var iModel = sender as ISystemDbStatusModel;
            if (iModel != null)
            {
                // SystemDatabaseStatus and ConnectionErrorMessage read straight from the model, so
                // each change must be re-raised here for bindings on this class to refresh.
                if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.Status))
                {
                    NotifyOfPropertyChange(() => SystemDatabaseStatus);
                }
                if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.ConnectionErrorMessage))
                {
                    NotifyOfPropertyChange(() => ConnectionErrorMessage);
                }
            }
        }

        /// <summary>
        /// Handlers are removed only on a closing deactivation, so a plain deactivation keeps the
        /// relays running. The connection status, database status and wizard handlers are detached
        /// here.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                if (_connectionStatusModel != null)
                {
                    _connectionStatusModel.PropertyChanged -= OnConnectionStatusModelPropertyChanged;
                }

                if(_systemDbStatusModel != null)
                {
                    _systemDbStatusModel.PropertyChanged -= OnSystemDbStatusModelPropertyChanged;
                }

				if(_wizardHelper != null)
				{
					_wizardHelper.BeginWizard -= OnBeginWizard;
					_wizardHelper.EndWizard -= OnEndWizard;
				}
            }
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Resumes connection status refreshing once the wizard ends, paired with OnBeginWizard.
        /// </summary>
        private void OnEndWizard(object sender, EventArgs e)
        {
            if (_connectionStatusModel != null)
            {
                _connectionStatusModel.StartRefreshing();
            }
        }

        /// <summary>
        /// Stops connection status refreshing while the setup wizard runs.
        /// </summary>
        private void OnBeginWizard(object sender, EventArgs e)
        {
            if (_connectionStatusModel != null)
            {
                _connectionStatusModel.StopRefreshing();
            }
        }

        private void OnConnectionStatusModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is taken from the field rather than the sender. A DatabaseIsSetUp
            // change is re-raised as SystemDatabaseIsSetup.
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => _connectionStatusModel.DatabaseIsSetUp))
            {
                NotifyOfPropertyChange(() => SystemDatabaseIsSetup);
            }
        }

        private void OnSystemServiceStatusModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var iModel = sender as ISystemServiceStatusModel;
            if (iModel != null && e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.Status))
            {
                // Stores the model's status in the backing property, which was built with
                // NotifyOfPropertyChange, so bindings on SystemServiceStatus see the change.
                SystemServiceStatus = iModel.Status;
            }
        }

        /// <summary>
        /// Gets the system database connection status.
        /// </summary>
        public SystemDatabaseStatus SystemDatabaseStatus
        {
            get { return _systemDbStatusModel.Status; }
        }

        /// <summary>
        /// Gets a description of the last error encountered while checking the status.
        /// </summary>
        public string ConnectionErrorMessage
        {
            get { return _systemDbStatusModel.ConnectionErrorMessage; }
        }

        /// <summary>
        /// Gets the permission denied message.
        /// </summary>
        public string PermissionDeniedMessage { get; private set; }

        /// <summary>
        /// Backs up the system database.
        /// </summary>
        public void Backup()
        {
            // Stops when the user declines to save pending changes, or when a maintenance task is
            // already running; in that case the user has just been warned.
            if (CheckDataSaved() == false || CheckMaintenanceRunning())
            {
                return;
            }

            string startPath = _adminTasksModel.BackupPath;
            // This is the starting folder for the dialog. Path.GetDirectoryName returns null for a
            // null path or a root.
            string directoryPath = Path.GetDirectoryName(startPath);
            string selectedBackupFile = null;

            // selecting local file
            if (_adminTasksModel.IsLocalServer)
            {
                // For a local server, the path comes from the standard save-file dialog.
                selectedBackupFile = _fileNameService.GetSingleFileNameForSave(
                                        Resources.SystemDbAdminTasksViewModel_SelectBackupFile,
                                        startPath,
                                        false,
                                        BtStrings.IDS_BACKUP_FILE_EXTENSION,
                                        BtStrings.IDS_BACKUP_FILE_MASK,
                                        directoryPath,
                                        true,
                                        false,
                                        true);
            }

            // selecting remote file
            else
            {
                // For a remote server, the path is typed into the shared remote file name dialog,
                // prefilled with the model's backup path.
                _remoteFilenameDialogViewModel.FileName = startPath;
                var result = _remoteFilenameDialogViewModel.ShowDialog();

                // ShowDialog returns bool?. Both null and false mean the user backed out, leaving
                // the selection null.
                if (result ?? false)
                {
                    selectedBackupFile = _remoteFilenameDialogViewModel.FileName;
                }
            }

            // Maintenance is checked again because a task may have started while the dialog was
            // open. An empty or whitespace path skips the backup.
            if (!string.IsNullOrWhiteSpace(selectedBackupFile) && !CheckMaintenanceRunning())
            {
                _adminTasksModel.BackupDatabase(selectedBackupFile);
            }
        }

        /// <summary>
        /// Restores the system database.
        /// </summary>
        public void Restore()
        {
            // Same guards and file selection as Backup, but the local branch uses the open-file
            // dialog so an existing backup is picked.
            if (CheckDataSaved() == false || CheckMaintenanceRunning())
            {
                return;
            }

            string startPath = _adminTasksModel.BackupPath;
            string directoryPath = Path.GetDirectoryName(startPath);
            string  selectedRestoreFile = null;

            // selecting local file
            if (_adminTasksModel.IsLocalServer)
            {
                selectedRestoreFile = _fileNameService.GetSingleFileNameForOpen(
                                        Resources.SystemDbAdminTasksViewModel_SelectBackupFile,
                                        startPath,
                                        true,
                                        BtStrings.IDS_BACKUP_FILE_EXTENSION,
                                        BtStrings.IDS_BACKUP_FILE_MASK,
                                        directoryPath,
                                        true);
            }

            // selecting remote file
            else
            {
                _remoteFilenameDialogViewModel.FileName = startPath;
                var result = _remoteFilenameDialogViewModel.ShowDialog();

                if (result ?? false)
                {
                    selectedRestoreFile = _remoteFilenameDialogViewModel.FileName;
                }
            }

            // As in Backup, the maintenance check is repeated after selection, and a blank path
            // does nothing.
            if (!string.IsNullOrWhiteSpace(selectedRestoreFile) && !CheckMaintenanceRunning())
            {
                _adminTasksModel.RestoreDatabase(selectedRestoreFile);
            }
        }

        /// <summary>
        /// Purges old system database data.
        /// </summary>
        public void Purge()
        {
            if (CheckDataSaved() == false || CheckMaintenanceRunning())
            {
                return;
            }

            // Asks whether to back up first, with Cancel passed as the default result.
            var result = _notification.Notify(
                Resources.SystemDbAdminTasksViewModel_Purge,
                DisplayName,
                NotificationResultOption.YesNoCancel,
                NotificationImage.Warning,
                NotificationResult.Cancel);

            switch (result)
            {
                // Yes runs Backup and returns, so this call purges nothing. The purge below runs
                // only when the answer is No.
                case NotificationResult.Yes:
                    Backup();
                    return;
                case NotificationResult.No:
                    break;
                // Cancel, and any other result, stops without purging.
                default:
                    // Do not continue.
                    return;
            }

            _adminTasksModel.PurgeDatabase();
        }

        /// <summary>
        /// Runs the scheduled maintenance tasks.
        /// </summary>
        public void RunMaintenanceNow()
        {
            if (CheckDataSaved() == false || CheckMaintenanceRunning())
            {
                return;
            }

            // Runs the scheduled maintenance right away, after the same guards as the other tasks.
            _adminTasksModel.RunScheduledMaintenance();
        }

        /// <summary>
        /// Checks if the data has been saved. Prompts the user if not and saves the data if requested.
        /// </summary>
        /// <returns><b>true</b> if OK to continue, <b>false</b> is unsaved changes were found and the user declined to save.</returns>
        private bool CheckDataSaved()
        {
            // With no unsaved changes, the caller may continue.
            bool result = true;

            if (_sharedDataModel.DataHasChanged)
            {
                // Yes saves the shared data and lets the task go on. No returns false, so the
                // caller aborts and nothing is saved.
                result = _notification.Notify(Resources.SystemDbAdminTasksViewModel_DataChanged,
                                                Resources.SaveChanges,
                                                NotificationResultOption.YesNo,
                                                NotificationImage.Question) == NotificationResult.Yes;
                if (result)
                {
                    _sharedDataModel.SaveData();
                }

            }

            return result;
        }

        /// <summary>
        /// Determines whether or not a data service maintenance task is being run and notifies the user if a maintenance task is running.
        /// </summary>
        private bool CheckMaintenanceRunning()
        {
            // Returns true when a task is running, after showing a warning; callers treat true as
            // "stop".
            bool isRunning = _adminTasksModel.IsMaintenanceRunning;

            if (isRunning)
            {
                _notification.Notify(Resources.MaintenanceTaskRunning,
                                     DisplayName,
                                     NotificationResultOption.OK,
                                     NotificationImage.Warning);
            }

            return isRunning;
        }

        /// <summary>
        /// Shows a dialog with the database size.
        /// </summary>
        public void ViewDbSize()
        {
            // Opens the size dialog without the save or maintenance checks.
            _sizeViewModel.ShowDialog();
        }

        public bool SystemDatabaseIsSetup
        {
            // Reads through to the connection model. Change notices come from
            // OnConnectionStatusModelPropertyChanged.
            get { return _connectionStatusModel.DatabaseIsSetUp; }
        }

        /// <summary>
        /// Gets the system service status.
        /// </summary>
        public SystemServiceStatus SystemServiceStatus
        {
            get { return _systemServiceStatus.Value; }
            private set { _systemServiceStatus.Value = value; }
        }

        /// <summary>
        /// Starts the system service.
        /// </summary>
        public void StartSystemService()
        {
            // The resulting status changes reach this page through the system service model's
            // PropertyChanged event.
            _systemServiceStatusModel.StartSystemService();
        }

        /// <summary>
        /// Launches the database setup wizard.
        /// </summary>
        public void LaunchDatabaseWizard()
        {
            // While the wizard is open, OnBeginWizard and OnEndWizard pause and resume connection
            // refreshing.
            _wizardHelper.ShowWizard();
        }

        #region Security
        /// <summary>
        /// The stored permissions serve only to detect a change. CurrentUserHasRights asks
        /// SecurityManager directly.
        /// </summary>
        private IEnumerable<SecurityPermission> CurrentUserPermissions
        {
            get { return currentUserPermissions; }
            set
            {
                // bail out if the effective rights didn't really change
                if (currentUserPermissions != null && value.SequenceEqual(currentUserPermissions))
                {
                    // SequenceEqual is order-sensitive, so the same rights in a new order still
                    // count as a change. The first message always passes, because the field starts
                    // null.
                    return;
                }

                currentUserPermissions = value;
                // Tells bindings to re-read CurrentUserHasRights.
                NotifyOfPropertyChange(() => CurrentUserHasRights);
            }
        }
        /// <summary>
        /// Stays null until the first permissions message arrives.
        /// </summary>
        private IEnumerable<SecurityPermission> currentUserPermissions;

        /// <summary>
        /// Gets whether or not the current user has rights to the admin console
        /// </summary>
        public bool CurrentUserHasRights
        {
            // Evaluated on each read against the SecurityManager singleton.
            get { return SecurityManager.Instance.HasPermission(SecurityPermission.AdminConsole); }
        }

        /// <summary>
        /// Updates the permissions-based UI elements
        /// </summary>
        public void Handle(CurrentUserPermissionsChangedMessage message)
        {
            // Reached through the event aggregator subscription made in the constructor.
            CurrentUserPermissions = message.CurrentUserPermissions;
        }
        #endregion
    }
}
#pragma warning restore 1591
