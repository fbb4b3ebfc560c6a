/*
 * Backs a settings screen for scheduled system-database maintenance, whose edit fields are tracked
 * so unsaved changes can be detected and shared. Values flow in from the setup model through
 * property-change handlers and flow out in OnSave, which writes them to the setup model, saves and
 * then accepts changes on every tracked field. The status, connection, service and database status
 * models feed display properties through their own handlers. OnInitModule subscribes and starts
 * refreshing, the wizard's begin and end events pause and resume refreshing, and a closing
 * deactivation unsubscribes. RunNow offers to save pending changes first, then refuses to start
 * while maintenance is already running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Caliburn.Micro;
using Seagull.Administration.Common;
using Seagull.Administration.Common.Messages;
using Seagull.Administration.Common.Models;
using Seagull.Administration.Interfaces;
using Seagull.Administration.Module.SystemDb.Messages;
using Seagull.Administration.Module.SystemDb.Models;
using Seagull.Administration.Module.SystemDb.Properties;
using Seagull.BtSystem;
using Seagull.BtSystem.BtStringResources;
using Seagull.BtSystem.Support;
using Seagull.Framework.Utility;
using Seagull.IO;
using Seagull.Security;
using Seagull.Wpf.Mvvm;
using Seagull.Wpf.Mvvm.Services;

namespace Seagull.Administration.Module.SystemDb.ViewModels
{
    public class SystemDbMaintenanceViewModel : AdministrationModuleScreen<SystemDbMaintenanceViewModel>,
        IHandle<SaveMaintenanceDataMessage>,
        IHandle<CurrentUserPermissionsChangedMessage>
    {
        /// <summary>
        /// GetArchiveFilePath falls back to this file name when the archive value is blank or
        /// Path.GetFileName throws.
        /// </summary>
        private const string DefaultArchiveFileName = "Backup.bak";

        private readonly IMaintenanceSetupModel _setupModel;
        private readonly IMaintenanceStatusModel _statusModel;
        private readonly SharedDataModel _sharedDataModel;
        private readonly IConnectionStatusModel _connectionStatusModel;
        private readonly ISystemServiceStatusModel _systemServiceStatusModel;
        private readonly ISystemDbStatusModel _systemDbStatusModel;
        private readonly IFileNameService _fileNameService;
        private readonly INotification _notificationService;
        /// <summary>
        /// Holds every change-tracked edit field in one array. UpdateHasDataChanged uses it to ask
        /// whether any field has changed, and OnSave uses it to accept changes on all of them. A
        /// new tracked field must be added here, or its edits won't mark the screen as changed.
        /// </summary>
        private readonly IRevertibleChangeTracking[] _properties;
		private readonly FileAndPathValidator _fileAndPathValidator;
		/// <summary>
		/// Stays false until the setup model first reports ArchiveFile. Until then,
		/// ValidateArchiveFile reports success, so the not-yet-loaded value shows no error.
		/// </summary>
		private bool _archiveFileIsInitialized;
	    private readonly SystemDatabaseWizardHelper _wizardHelper;

        /// <summary>
        /// Ninject supplies the collaborators. Subscribing to the event aggregator routes
        /// SaveMaintenanceDataMessage and CurrentUserPermissionsChangedMessage to the Handle
        /// methods.
        /// </summary>
        [Ninject.Inject]
        public SystemDbMaintenanceViewModel(IMaintenanceSetupModel setupModel, IMaintenanceStatusModel statusModel,
            SharedDataModel sharedDataModel, IConnectionStatusModel connectionStatusModel,
            ISystemServiceStatusModel systemServiceStatusModel, ISystemDbStatusModel systemDbStatusModel,
            IFileNameService fileNameService, INotification notificationService, FileAndPathValidator fileAndPathValidator,
            SystemDatabaseWizardHelper wizardHelper, IEventAggregator eventAggregator)
        {
            _setupModel = setupModel;
            _statusModel = statusModel;
            _sharedDataModel = sharedDataModel;
            _connectionStatusModel = connectionStatusModel;
            _systemServiceStatusModel = systemServiceStatusModel;
            _systemDbStatusModel = systemDbStatusModel;
            _fileNameService = fileNameService;
            _notificationService = notificationService;
            _fileAndPathValidator = fileAndPathValidator;
            _wizardHelper = wizardHelper;
            eventAggregator.Subscribe(this);

            // Each tracked field gets UpdateHasDataChanged as its callback, which recomputes the
            // changed flag and raises PropertyChanged for the named property.
            _isMaintenanceEnabled = new AutoNotifyPropertyWithChangeTracking<bool>(() => IsMaintenanceEnabled, UpdateHasDataChanged, true);
            _deleteAfterAge = new AutoNotifyPropertyWithChangeTracking<int>(() => DeleteAfterAge, UpdateHasDataChanged, true);
            _deleteAfterAgeUnit = new AutoNotifyPropertyWithChangeTracking<PeriodUnitType>(() => DeleteAfterAgeUnit, UpdateHasDataChanged, true);
            _maintenanceRecurrence = new AutoNotifyPropertyWithChangeTracking<DataServiceMaintenanceTasksTaskFrequencyType>(() => MaintenanceRecurrence, UpdateHasDataChanged, true);
            _maintenanceStartTime = new AutoNotifyPropertyWithChangeTracking<DateTime>(() => MaintenanceStartTime, UpdateHasDataChanged, true);
            _archiveDeletedRecords = new AutoNotifyPropertyWithChangeTracking<bool>(() => ArchiveDeletedRecords, UpdateHasDataChanged, true);
            _archiveFile = new AutoNotifyPropertyWithChangeTracking<string>(() => ArchiveFile, UpdateHasDataChanged, true);
            _appendDateAndTimeToArchive = new AutoNotifyPropertyWithChangeTracking<bool>(() => AppendDateAndTimeToArchive, UpdateHasDataChanged, true);
            _maintenanceDayOfWeek = new AutoNotifyPropertyWithChangeTracking<DayOfWeek>(() => MaintenanceDayOfWeek, UpdateHasDataChanged, true);
            // Built after all nine tracked fields exist, because UpdateHasDataChanged reads this
            // array.
            _properties = new IRevertibleChangeTracking[] { _isMaintenanceEnabled, _deleteAfterAge, _deleteAfterAgeUnit, _maintenanceRecurrence,
                _maintenanceStartTime, _archiveDeletedRecords, _archiveFile, _appendDateAndTimeToArchive, _maintenanceDayOfWeek };
            // Display-only values raise notifications directly and take no part in the
            // changed-data check.
            _lastRunTime = new AutoNotifyProperty<DateTime?>(() => LastRunTime, NotifyOfPropertyChange, true);
            _nextRunTime = new AutoNotifyProperty<DateTime?>(() => NextRunTime, NotifyOfPropertyChange, true);
            _lastRunStatus = new AutoNotifyProperty<RunStatus?>(() => LastRunStatus, NotifyOfPropertyChange, true);
            _errorMessage = new AutoNotifyProperty<string>(() => ErrorMessage, NotifyOfPropertyChange, true);
            _systemServiceStatus = new AutoNotifyProperty<SystemServiceStatus>(() => SystemServiceStatus, NotifyOfPropertyChange, true);

            DisplayName = Resources.SystemDbMaintenanceViewModel_DisplayName;
            Category = AdministrationModuleCategories.SystemDataBaseCategory;
            PageId = "SystemDatabase/Maintenance";
            SortKey = Resources.SystemDbMaintenanceViewModel_SortKey;
            IsRoot = false;
            Editions = Licensing.SupportedEditionsForFeature(Licensing.SecurityFeature.Logging);
            HelpPath = GetHelpPath();
            HelpKeyword = "SystemDatabase_Maintenance.html";
            // Seeds the service status from the model's current value. It must follow the creation
            // of _systemServiceStatus, whose Value this setter writes. Later updates arrive
            // through OnSystemServiceStatusModelPropertyChanged once OnInitModule subscribes it.
            SystemServiceStatus = _systemServiceStatusModel.Status;
        }

		/// <summary>
		/// True while no local maintenance run is in progress. OnStatusModelPropertyChanged raises
		/// the change notification for it.
		/// </summary>
		public bool CanRunNow
        {
            get
            {
                return !_statusModel.IsLocalMaintenanceRunning;
            }
        }

		#region Properties/Controls Support

    	private AutoNotifyPropertyWithChangeTracking<bool> _isMaintenanceEnabled;

        public bool IsMaintenanceEnabled
        {
            get
            {
                return _isMaintenanceEnabled.Value;
            }
            set
            {
                _isMaintenanceEnabled.Value = value;
            }
        }

        private AutoNotifyPropertyWithChangeTracking<int> _deleteAfterAge;
		public int DeleteAfterAge
        {
            get
            {
                return _deleteAfterAge.Value;
            }
            set
            {
                _deleteAfterAge.Value = value;
            }
        }

        private AutoNotifyPropertyWithChangeTracking<PeriodUnitType> _deleteAfterAgeUnit;

        public PeriodUnitType DeleteAfterAgeUnit
        {
            get
            {
                return _deleteAfterAgeUnit.Value;
            }
            set
            {
                _deleteAfterAgeUnit.Value = value;
            }
        }

        private AutoNotifyProperty<DateTime?> _lastRunTime;

		/// <summary>
		/// LastRunTime and NextRunTime are written only by OnStatusModelPropertyChanged, from the
		/// status model.
		/// </summary>
		public DateTime? LastRunTime
        {
            get
            {
                return _lastRunTime.Value;
            }
            private set
            {
                _lastRunTime.Value = value;
            }
        }

        private AutoNotifyProperty<DateTime?> _nextRunTime;

		public DateTime? NextRunTime
        {
            get
            {
                return _nextRunTime.Value;
            }
            private set
            {
                _nextRunTime.Value = value;
            }
        }

	    private AutoNotifyProperty<RunStatus?> _lastRunStatus;

        public RunStatus? LastRunStatus
        {
            get
            {
                return _lastRunStatus.Value;
            }
            set
            {
                _lastRunStatus.Value = value;
            }
        }

        private AutoNotifyPropertyWithChangeTracking<DataServiceMaintenanceTasksTaskFrequencyType> _maintenanceRecurrence;

        public DataServiceMaintenanceTasksTaskFrequencyType MaintenanceRecurrence
        {
            get
            {
                return _maintenanceRecurrence.Value;
            }
            set
            {
                _maintenanceRecurrence.Value = value;
            }
        }

        private AutoNotifyPropertyWithChangeTracking<DateTime> _maintenanceStartTime;

        public DateTime MaintenanceStartTime
        {
            get
            {
                return _maintenanceStartTime.Value;
            }
            set
            {
                _maintenanceStartTime.Value = value;
            }
        }

        private AutoNotifyPropertyWithChangeTracking<bool> _archiveDeletedRecords;

        public bool ArchiveDeletedRecords
        {
            get
            {
                return _archiveDeletedRecords.Value;
            }
            set
            {
                _archiveDeletedRecords.Value = value;
            }
        }

        private AutoNotifyPropertyWithChangeTracking<string> _archiveFile;

        /// <summary>
        /// Full archive path including the file name. It is written by the setup model handler and
        /// BrowseForArchiveFile, and checked by ValidateArchiveFile.
        /// </summary>
        public string ArchiveFile
        {
            get
            {
                return _archiveFile.Value;
            }
            set
            {
                _archiveFile.Value = value;
            }
        }

        private AutoNotifyPropertyWithChangeTracking<bool> _appendDateAndTimeToArchive;

        public bool AppendDateAndTimeToArchive
        {
            get
            {
                return _appendDateAndTimeToArchive.Value;
            }
            set
            {
                _appendDateAndTimeToArchive.Value = value;
            }
        }

        private AutoNotifyPropertyWithChangeTracking<DayOfWeek> _maintenanceDayOfWeek;

        public DayOfWeek MaintenanceDayOfWeek
        {
            get
            {
                return _maintenanceDayOfWeek.Value;
            }
            set
            {
                _maintenanceDayOfWeek.Value = value;
            }
        }

        private AutoNotifyProperty<string> _errorMessage;

        public string ErrorMessage
        {
            get
            {
                return _errorMessage.Value;
            }
            set
            {
                _errorMessage.Value = value;
            }
        }

        /// <summary>
        /// Read live from the connection model. OnConnectionStatusModelPropertyChanged raises its
        /// notification.
        /// </summary>
        public bool SystemDatabaseIsSetup
	    {
		    get
		    {
			    return _connectionStatusModel.DatabaseIsSetUp;
		    }
	    }

	    /// <summary>
	    /// SystemDatabaseStatus and ConnectionErrorMessage pass straight through to the database
	    /// status model. OnSystemDbStatusModelPropertyChanged forwards their change notifications.
	    /// </summary>
	    public SystemDatabaseStatus SystemDatabaseStatus
	    {
		    get
		    {
				return _systemDbStatusModel.Status;
			}
	    }

	    public string ConnectionErrorMessage
	    {
		    get
		    {
				return _systemDbStatusModel.ConnectionErrorMessage;
			}
	    }

	    private readonly AutoNotifyProperty<SystemServiceStatus> _systemServiceStatus;

		public SystemServiceStatus SystemServiceStatus
	    {
		    get { return _systemServiceStatus.Value; }
			private set { _systemServiceStatus.Value = value; }
	    }

		/// <summary>
		/// The last permission list received by message. It is null until the first
		/// CurrentUserPermissionsChangedMessage arrives.
		/// </summary>
		private IEnumerable<SecurityPermission> _currentUserPermissions;

		private IEnumerable<SecurityPermission> CurrentUserPermissions
		{
			get
			{
				return _currentUserPermissions;
			}
			set
			{
				// Notifies on the first list, or when the new list differs element by element in
				// order. A repeated identical list raises no notification.
				if (_currentUserPermissions == null || !value.SequenceEqual(_currentUserPermissions))
				{
					_currentUserPermissions = value;
					NotifyOfPropertyChange(() => CurrentUserHasRights);
				}
			}
		}

		/// <summary>
		/// Asks SecurityManager directly, not the stored list. The list setter only prompts
		/// bindings to re-read this property.
		/// </summary>
		public bool CurrentUserHasRights
		{
			get
			{
				return SecurityManager.Instance.HasPermission(SecurityPermission.APP_DB_MAINTENANCE_MODIFY);
			}
		}

		#endregion

		public string PermissionDeniedMessage { get; private set; }

        /// <summary>
        /// Subscribes to every model it has, and starts refreshing only the status, setup and
        /// connection models. The service and database status models are only listened to. A null
        /// model is skipped.
        /// </summary>
        protected override void OnInitModule()
        {
            if (null != _statusModel)
            {
                _statusModel.PropertyChanged += OnStatusModelPropertyChanged;
                _statusModel.StartRefreshing();
            }

            if (null != _setupModel)
            {
                _setupModel.PropertyChanged += OnSetupModelPropertyChanged;
                _setupModel.StartRefreshing();
            }

	        if (null != _connectionStatusModel)
	        {
		        _connectionStatusModel.PropertyChanged += OnConnectionStatusModelPropertyChanged;
				_connectionStatusModel.StartRefreshing();
	        }

			if (null != _systemServiceStatusModel)
			{
				_systemServiceStatusModel.PropertyChanged += OnSystemServiceStatusModelPropertyChanged;
			}

	        if (null != _systemDbStatusModel)
	        {
		        _systemDbStatusModel.PropertyChanged += OnSystemDbStatusModelPropertyChanged;
	        }

	        if (null != _wizardHelper)
	        {
		        _wizardHelper.BeginWizard += OnBeginWizard;
		        _wizardHelper.EndWizard += OnEndWizard;
	        }

            base.OnInitModule();
        }

	    /// <summary>
	    /// Restarts the refreshing that OnBeginWizard stopped, for the same three models.
	    /// </summary>
	    private void OnEndWizard(object sender, EventArgs e)
	    {
		    if (null != _statusModel)
		    {
				_statusModel.StartRefreshing();
			}

		    if (null != _setupModel)
		    {
				_setupModel.StartRefreshing();
			}

		    if (null != _connectionStatusModel)
		    {
				_connectionStatusModel.StartRefreshing();
			}
	    }

	    /// <summary>
	    /// Stops the three refreshing models while the database wizard runs. OnEndWizard restarts
	    /// them.
	    /// </summary>
	    private void OnBeginWizard(object sender, EventArgs e)
	    {
		    if (null != _statusModel)
		    {
				_statusModel.StopRefreshing();
			}

		    if (null != _setupModel)
		    {
				_setupModel.StopRefreshing();
			}

		    if (null != _connectionStatusModel)
		    {
				_connectionStatusModel.StopRefreshing();
			}
	    }

	    /// <summary>
	    /// Only forwards notifications for the two pass-through properties, because their getters
	    /// read the values from the model.
	    /// </summary>
	    private void OnSystemDbStatusModelPropertyChanged(object sender, PropertyChangedEventArgs e)
	    {
		    var iModel = sender as ISystemDbStatusModel;
		    if (null != iModel)
		    {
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
		/// Unlike the database status, the service status is copied into a local property, and its
		/// setter raises the notification.
		/// </summary>
		private void OnSystemServiceStatusModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var iModel = sender as ISystemServiceStatusModel;
			if (null != iModel && e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.Status))
			{
				SystemServiceStatus = iModel.Status;
			}
		}

        /// <summary>
        /// Does nothing unless CanSave allows it. Values are copied to the setup model before Save.
        /// AcceptChanges runs last, so the tracked fields take the saved values as their new
        /// baseline only after Save and base.OnSave return. If either throws, the fields stay
        /// marked as changed.
        /// </summary>
        protected override void OnSave()
        {
            if (CanSave)
            {
                _setupModel.IsMaintenanceEnabled = IsMaintenanceEnabled;
                _setupModel.DeleteAfterAge = DeleteAfterAge;
                _setupModel.DeleteAfterAgeUnit = DeleteAfterAgeUnit;
                _setupModel.ArchiveDeletedRecords = ArchiveDeletedRecords;
                _setupModel.ArchiveFile = ArchiveFile;
                _setupModel.AppendDateAndTimeToArchive = AppendDateAndTimeToArchive;
                _setupModel.MaintenanceRecurrence = MaintenanceRecurrence;
                _setupModel.MaintenanceStartTime = MaintenanceStartTime;
                _setupModel.MaintenanceDayOfWeek = MaintenanceDayOfWeek;

                _setupModel.Save();

                base.OnSave();

                Array.ForEach(_properties, p => p.AcceptChanges());
            }
        }

        /// <summary>
        /// Only a closing deactivation detaches the handlers. A plain deactivation leaves them
        /// attached, so the screen keeps receiving updates.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                if (null != _statusModel)
                {
                    _statusModel.PropertyChanged -= OnStatusModelPropertyChanged;
                }

                if (null != _setupModel)
                {
                    _setupModel.PropertyChanged -= OnSetupModelPropertyChanged;
                }

	            if (null != _connectionStatusModel)
	            {
		            _connectionStatusModel.PropertyChanged -= OnConnectionStatusModelPropertyChanged;
	            }

				if (null != _systemServiceStatusModel)
				{
					_systemServiceStatusModel.PropertyChanged -= OnSystemServiceStatusModelPropertyChanged;
				}

		        if (null != _systemDbStatusModel)
		        {
			        _systemDbStatusModel.PropertyChanged -= OnSystemDbStatusModelPropertyChanged;
		        }

		        if (null != _wizardHelper)
		        {
			        _wizardHelper.BeginWizard -= OnBeginWizard;
			        _wizardHelper.EndWizard -= OnEndWizard;
		        }
	        }

			base.OnDeactivate(close);
        }

		#region Action Methods

		public void StartSystemService()
		{
			_systemServiceStatusModel.StartSystemService();
		}

        /// <summary>
        /// Opens the save dialog with the current value preselected, starting in its directory, or
        /// in the default archive path when the value is blank. A null result leaves ArchiveFile
        /// unchanged.
        /// </summary>
        public void BrowseForArchiveFile()
        {
            string archiveFileName;
            string archivePath;

            GetArchiveFilePath(ArchiveFile, out archiveFileName, out archivePath);

	        var resultFileName = _fileNameService.GetSingleFileNameForSave(Resources.SystemDbMaintenanceViewModel_SelectArchiveFile, ArchiveFile, 
				false, BtStrings.IDS_BACKUP_FILE_EXTENSION, BtStrings.IDS_BACKUP_FILE_MASK, archivePath, true, false, true);
            if (null != resultFileName)
            {
                ArchiveFile = resultFileName;
            }
        }

        /// <summary>
        /// Both checks must pass, in order. If the user declines to save pending changes, the
        /// running check and its message are skipped and nothing starts.
        /// </summary>
        public void RunNow()
        {
            if (CheckDataSaved() && !CheckMaintenanceRunning())
            {
                _statusModel.RunScheduledMaintenance();
            }
        }

		/// <summary>
		/// Shows the last error message copied from the status model.
		/// </summary>
		public void DisplayError()
		{
			_notificationService.Notify(ErrorMessage);
		}

	    public void LaunchDatabaseWizard()
	    {
		    _wizardHelper.ShowWizard();
	    }

	    #endregion

	    #region Message Handling

		/// <summary>
		/// A save request from elsewhere. OnSave still applies its CanSave check.
		/// </summary>
		public void Handle(SaveMaintenanceDataMessage message)
        {
            OnSave();
        }

		/// <summary>
		/// The permission setter decides whether a notification is raised.
		/// </summary>
		public void Handle(CurrentUserPermissionsChangedMessage message)
		{
			CurrentUserPermissions = message.CurrentUserPermissions;
		}

		#endregion



		#region Helpers

	    /// <summary>
	    /// Copies run times, status and error message into local properties. A change to either
	    /// IsLocalMaintenanceRunning or ErrorMessage also re-evaluates CanRunNow.
	    /// </summary>
	    private void OnStatusModelPropertyChanged(object sender, PropertyChangedEventArgs e)
	    {
		    // The branches are exclusive, so one event updates at most one property. Values are
		    // copied into this screen's own properties, so bindings get notifications raised by
		    // the screen.
		    var info = sender as IMaintenanceStatusModel;
		    if (null != info)
		    {
			    if (e.PropertyName == PropertyUtility.GetPropertyName(() => info.NextRunTime))
			    {
				    NextRunTime = info.NextRunTime;
			    }
			    else if (e.PropertyName == PropertyUtility.GetPropertyName(() => info.LastRunTime))
			    {
				    LastRunTime = info.LastRunTime;
			    }
			    else if (e.PropertyName == PropertyUtility.GetPropertyName(() => info.LastRunStatus))
			    {
				    LastRunStatus = info.LastRunStatus;
			    }
			    else if (e.PropertyName == PropertyUtility.GetPropertyName(() => info.IsLocalMaintenanceRunning))
			    {
				    NotifyOfPropertyChange(() => CanRunNow);
			    }
				else if (e.PropertyName == PropertyUtility.GetPropertyName(() => info.ErrorMessage))
				{
					ErrorMessage = info.ErrorMessage;
					// ErrorMessage is updated before CanRunNow is re-raised, so anything
					// re-reading both sees the new error.
					NotifyOfPropertyChange(() => CanRunNow);
				}
		    }
	    }

        private void OnSetupModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var setup = sender as IMaintenanceSetupModel;
            if (null != setup)
            {
                // Each incoming value goes through a tracked setter, so it also passes through
                // UpdateHasDataChanged.
                if (e.PropertyName == PropertyUtility.GetPropertyName(() => setup.IsMaintenanceEnabled))
                {
                    IsMaintenanceEnabled = setup.IsMaintenanceEnabled;
                }
                else if (e.PropertyName == PropertyUtility.GetPropertyName(() => setup.DeleteAfterAge))
                {
                    DeleteAfterAge = setup.DeleteAfterAge;
                }
                else if (e.PropertyName == PropertyUtility.GetPropertyName(() => setup.DeleteAfterAgeUnit))
                {
                    DeleteAfterAgeUnit = setup.DeleteAfterAgeUnit;
                }
                else if (e.PropertyName == PropertyUtility.GetPropertyName(() => setup.ArchiveDeletedRecords))
                {
                    ArchiveDeletedRecords = setup.ArchiveDeletedRecords;
                }
                else if (e.PropertyName == PropertyUtility.GetPropertyName(() => setup.ArchiveFile))
                {
                    ArchiveFile = setup.ArchiveFile;
					// The value is assigned while the flag is still false, so validation triggered
					// by that assignment passes. Later edits are validated.
					_archiveFileIsInitialized = true;
                }
                else if (e.PropertyName == PropertyUtility.GetPropertyName(() => setup.AppendDateAndTimeToArchive))
                {
                    AppendDateAndTimeToArchive = setup.AppendDateAndTimeToArchive;
                }
                else if (e.PropertyName == PropertyUtility.GetPropertyName(() => setup.MaintenanceRecurrence))
                {
                    MaintenanceRecurrence = setup.MaintenanceRecurrence;
                }
                else if (e.PropertyName == PropertyUtility.GetPropertyName(() => setup.MaintenanceStartTime))
                {
                    MaintenanceStartTime = setup.MaintenanceStartTime;
                }
                else if (e.PropertyName == PropertyUtility.GetPropertyName(() => setup.MaintenanceDayOfWeek))
                {
                    MaintenanceDayOfWeek = setup.MaintenanceDayOfWeek;
                }
            }
        }

        /// <summary>
        /// Example: editing DeleteAfterAge marks its tracker as changed, so Any returns true.
        /// HasDataChanged becomes true and the shared model's MaintenanceDataChanged is set to
        /// match. The property notification is raised last, after both flags are current.
        /// </summary>
        private void UpdateHasDataChanged(string propertyName)
        {
            HasDataChanged = _properties.Any(p => p.IsChanged);
            _sharedDataModel.MaintenanceDataChanged = HasDataChanged;
            NotifyOfPropertyChange(propertyName);
        }

		/// <summary>
		/// Parses and returns the given archive file's file name and path
		/// </summary>
        private void GetArchiveFilePath(string archiveFile, out string fileName, out string path)
        {
            // Blank or whitespace input gives the default file name and the directory from
            // Utils.GetArchivePath.
            if (string.IsNullOrWhiteSpace(archiveFile))
            {
                fileName = DefaultArchiveFileName;
                Utils.GetArchivePath(out path);
                return;
            }

            try
            {
                // Example: "D:\Backups\sys.bak" gives path "D:\Backups" and name "sys.bak". For a
                // root such as "D:\", GetDirectoryName returns null, so the root itself is the
                // path, and the file name comes out empty.
                path = Path.GetDirectoryName(archiveFile) ?? Path.GetPathRoot(archiveFile);
            }
            catch (Exception)
            {
                // Ignore failures here...(we will just use the default path instead)
                Utils.GetArchivePath(out path);
            }

            try
            {
                fileName = Path.GetFileName(archiveFile);
            }
            catch (Exception)
            {
                fileName = DefaultArchiveFileName;
            }
        }

        /// <summary>
        /// Returns true when the shared model reports nothing pending. Otherwise it asks Yes/No.
        /// Yes saves this screen, then the shared model, and returns true. No returns false and
        /// saves nothing.
        /// </summary>
        private bool CheckDataSaved()
        {
            var message = Resources.SystemDbMaintenanceViewModel_CheckDataSaved;
            var canContinue = true;
            if (_sharedDataModel.DataHasChanged)
            {
                canContinue = _notificationService.Notify(message, Resources.SaveChanges, NotificationResultOption.YesNo, NotificationImage.Question) == NotificationResult.Yes;
                if (canContinue)
                {
                    OnSave();
                    _sharedDataModel.SaveData();
                }
            }
            return canContinue;
        }

        /// <summary>
        /// Checks IsMaintenanceRunning, not the IsLocalMaintenanceRunning flag behind CanRunNow.
        /// When maintenance is running, it informs the user and returns true, which stops RunNow.
        /// </summary>
        private bool CheckMaintenanceRunning()
        {
            var running = _statusModel.IsMaintenanceRunning;
            if (running)
            {
                _notificationService.Notify(Resources.MaintenanceTaskRunning, DisplayName, NotificationResultOption.OK, NotificationImage.Information);
            }

            return running;
        }

		/// <summary>
		/// Checks run in order: required first, then path and name. RequiredAttribute fails on
		/// null, empty or whitespace-only text, so an empty value reports only the required
		/// message.
		/// </summary>
		private ValidationResult ValidateArchiveFile()
		{
			// defer validation until the first time this value is used in the Data Service
			if (!_archiveFileIsInitialized)
			{
				return ValidationResult.Success;
			}

			string value = ArchiveFile;
            var requiredAttribute = new RequiredAttribute { ErrorMessage = Resources.FileNameIsRequired };
			if (!requiredAttribute.IsValid(value))
			{
				return new ValidationResult(requiredAttribute.ErrorMessage);
			}

			if (!_fileAndPathValidator.ValidateFilePathAndName(value))
			{
				return new ValidationResult(Resources.InvalidPathOrFileName);
			}

			return ValidationResult.Success;
		}

		private void OnConnectionStatusModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Compares against the injected model's property name rather than the sender's, and
			// raises this screen's SystemDatabaseIsSetup notification.
			if (e.PropertyName == PropertyUtility.GetPropertyName(() => _connectionStatusModel.DatabaseIsSetUp))
			{
				NotifyOfPropertyChange(() => SystemDatabaseIsSetup);
			}
		}

		/// <summary>
		/// Resolves the relative help file path through HelpUtility's localized lookup.
		/// </summary>
		private string GetHelpPath()
		{
			const string helpPath = "Help\\AdminConsole.chm";
			return HelpUtility.GetLocalizedHelpFilePath(helpPath);
		}

		#endregion
	}
}
