/*
 * Backs the system database setup page: it shows connection, service and database details and
 * edits six logging and cache settings. The constructor wraps each bindable value in an
 * AutoNotifyProperty. The editable ones use change-tracking wrappers, collected in _properties,
 * whose callback UpdateHasDataChanged recomputes the dirty flag and copies it into the shared data
 * model. OnInitModule hooks the models' PropertyChanged events and the wizard events, then starts
 * refreshing. Model changes are copied into the wrappers. OnSave writes the wrappers back, saves
 * and accepts the changes. Closing the page unhooks the same handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using System.Windows;
using Caliburn.Micro;
using Ninject;
using Seagull.Administration.Common;
using Seagull.Administration.Common.Messages;
using Seagull.Administration.Common.Models;
using Seagull.Administration.Interfaces;
using Seagull.Administration.Module.SystemDb.Messages;
using Seagull.Administration.Module.SystemDb.Models;
using Seagull.Framework.Utility;
using Seagull.Security;
using Seagull.Wpf.Mvvm;

namespace Seagull.Administration.Module.SystemDb.ViewModels
{
    /// <summary>
    /// Receives save and permission-change messages through the event aggregator, and acts as the
    /// database wizard's client.
    /// </summary>
    public class SystemDbSetupViewModel : AdministrationModuleScreen<SystemDbSetupViewModel>,
        IHandle<SaveSetupDataMessage>, IHandle<CurrentUserPermissionsChangedMessage>, ISystemDatabaseWizardClient
    {
        /// <summary>
        /// The wrappers must exist before the final line runs, because the SystemServiceStatus
        /// setter writes into _systemServiceStatus. Subscribing to the aggregator here is what
        /// routes the two Handle methods their messages.
        /// </summary>
        [Inject]
        public SystemDbSetupViewModel(IConnectionStatusModel connectionModel, ISystemDbSetupModel systemDbSetupModel,
            ISystemServiceStatusModel systemServiceStatusModel, ISystemDbStatusModel systemDbStatusModel,
            SharedDataModel sharedDataModel, SystemDatabaseWizardHelper wizardHelper, IEventAggregator eventAggregator)
        {
            _connectionModel = connectionModel;
            _systemDbSetupModel = systemDbSetupModel;
            _systemServiceStatusModel = systemServiceStatusModel;
            _systemDbStatusModel = systemDbStatusModel;
            _sharedDataModel = sharedDataModel;
            _wizardHelper = wizardHelper;
            eventAggregator.Subscribe(this);

            _systemServiceStatus = new AutoNotifyProperty<SystemServiceStatus>(() => SystemServiceStatus, NotifyOfPropertyChange, true);
            _databaseServerName = new AutoNotifyProperty<string>(() => DatabaseServerName, NotifyOfPropertyChange, true);
            _databaseName = new AutoNotifyProperty<string>(() => DatabaseName, NotifyOfPropertyChange, true);
            _databaseVersion = new AutoNotifyProperty<string>(() => DatabaseVersion, NotifyOfPropertyChange, true);
            _logToEventLog = new AutoNotifyPropertyWithChangeTracking<bool>(() => LogToEventLog, UpdateHasDataChanged, true);
            _logToSystemDb = new AutoNotifyPropertyWithChangeTracking<bool>(() => LogToSystemDb, UpdateHasDataChanged, true);
            _systemDbTraceLevel = new AutoNotifyPropertyWithChangeTracking<TraceLevel>(() => SystemDbTraceLevel, UpdateHasDataChanged, true);
            _eventLogTraceLevel = new AutoNotifyPropertyWithChangeTracking<TraceLevel>(() => EventLogTraceLevel, UpdateHasDataChanged, true);
            _isCacheEnabled = new AutoNotifyPropertyWithChangeTracking<bool>(() => IsCacheEnabled, UpdateHasDataChanged, true);
            _cacheSize = new AutoNotifyPropertyWithChangeTracking<int>(() => CacheSize, UpdateHasDataChanged, true);
            // These six wrappers are the whole editable state. UpdateHasDataChanged and OnSave
            // both iterate this array, so a new editable setting must be added here as well, or
            // edits to it will neither mark the page dirty nor be accepted after a save.
            _properties = new IRevertibleChangeTracking[] { _logToEventLog, _logToSystemDb, _systemDbTraceLevel, _eventLogTraceLevel, _isCacheEnabled, _cacheSize };

            DisplayName = Properties.Resources.SystemDbSetupViewModel_DisplayName;
            Category = AdministrationModuleCategories.SystemDataBaseCategory;
            PageId = "SystemDatabase";
            SortKey = Properties.Resources.SystemDbSetupViewModel_SortKey;
            IsRoot = true;
            Editions = Licensing.SupportedEditionsForFeature(Licensing.SecurityFeature.Logging);
            HelpPath = GetHelpPath();
            HelpKeyword = "SystemDatabase.html";
            // Seeds the current service status, because OnSystemServiceStatusModelPropertyChanged
            // only reports changes made after subscription.
            SystemServiceStatus = _systemServiceStatusModel.Status;
        }

        public string ConnectionErrorMessage
        {
            get { return _systemDbStatusModel.ConnectionErrorMessage; }
        }

        private readonly IConnectionStatusModel _connectionModel;
        private readonly ISystemDbSetupModel _systemDbSetupModel;
        private readonly ISystemServiceStatusModel _systemServiceStatusModel;
        private readonly ISystemDbStatusModel _systemDbStatusModel;
        private readonly SharedDataModel _sharedDataModel;
        private readonly IRevertibleChangeTracking[] _properties;
        private SystemDatabaseWizardHelper _wizardHelper;
        private readonly AutoNotifyProperty<SystemServiceStatus> _systemServiceStatus;
        private IEnumerable<SecurityPermission> _currentUserPermissions;
        private AutoNotifyPropertyWithChangeTracking<bool> _logToEventLog;
        private AutoNotifyPropertyWithChangeTracking<bool> _logToSystemDb;
        private AutoNotifyPropertyWithChangeTracking<TraceLevel> _systemDbTraceLevel;
        private AutoNotifyPropertyWithChangeTracking<TraceLevel> _eventLogTraceLevel;
        private AutoNotifyProperty<string> _databaseServerName;
        private AutoNotifyProperty<string> _databaseName;
        private AutoNotifyProperty<string> _databaseVersion;
        private AutoNotifyPropertyWithChangeTracking<bool> _isCacheEnabled;
        private AutoNotifyPropertyWithChangeTracking<int> _cacheSize;
        /// <summary>
        /// Holds the system drive size in megabytes; -1 means it has not been computed yet, and
        /// CacheMaximumSize fills it on first successful read.
        /// </summary>
        private long _cacheMaximumSize = -1;

        public SystemDatabaseStatus SystemDatabaseStatus
        {
            get { return _systemDbStatusModel.Status; }
        }

        public SystemServiceStatus SystemServiceStatus
        {
            get { return _systemServiceStatus.Value; }
            private set { _systemServiceStatus.Value = value; }
        }

        private IEnumerable<SecurityPermission> CurrentUserPermissions
        {
            get { return _currentUserPermissions; }
            set
            {
                // The first assignment is always stored. Later ones are stored only if the
                // sequence differs element by element in order. Only then is the view told to
                // re-read CurrentUserHasRights.
                if ((_currentUserPermissions == null) || !value.SequenceEqual(_currentUserPermissions))
                {
                    _currentUserPermissions = value;
                    NotifyOfPropertyChange(() => CurrentUserHasRights);
                }
            }
        }

        public bool CurrentUserHasRights
        {
            // The answer comes from SecurityManager, not from the stored permission list; that
            // list only decides when the change notification fires.
            get { return SecurityManager.Instance.HasPermission(SecurityPermission.StopStartSystemService); }
        }

        public string PermissionDeniedMessage
        {
            get
            {
                // Combines the current Windows account name with the display texts for the
                // StopStartSystemService permission and its application into the access-denied
                // message.
                return SecurityMessage.GetDescription(SecurityMessage.MsgNum.AccessDenied, WindowsIdentity.GetCurrent().Name,
                    SecurityManager.SecurityPermissionText(SecurityPermission.StopStartSystemService),
                    SecurityManager.SecurityApplicationText(SecurityPermission.StopStartSystemService));
            }
        }

        // ${CS_PROPERTY[PropertyName=LogToEventLog,PropertyType=AutoNotifyPropertyWithChangeTracking<bool>,PropertyAccess=GetSet]}
        public bool LogToEventLog
        {
            get { return _logToEventLog.Value; }
            set { _logToEventLog.Value = value; }
        }

        // ${/CS_PROPERTY}

        // ${CS_PROPERTY[PropertyName=LogToSystemDb,PropertyType=AutoNotifyPropertyWithChangeTracking<bool>,PropertyAccess=GetSet]}
        public bool LogToSystemDb
        {
            get { return _logToSystemDb.Value; }
            set { _logToSystemDb.Value = value; }
        }

        // ${/CS_PROPERTY}

        // ${CS_PROPERTY[PropertyName=SystemDbTraceLevel,PropertyType=AutoNotifyPropertyWithChangeTracking<TraceLevel>,PropertyAccess=GetSet]}
        public TraceLevel SystemDbTraceLevel
        {
            get { return _systemDbTraceLevel.Value; }
            set { _systemDbTraceLevel.Value = value; }
        }

        // ${/CS_PROPERTY}

        // ${CS_PROPERTY[PropertyName=EventLogTraceLevel,PropertyType=AutoNotifyPropertyWithChangeTracking<TraceLevel>,PropertyAccess=GetSet]}
        public TraceLevel EventLogTraceLevel
        {
            get { return _eventLogTraceLevel.Value; }
            set { _eventLogTraceLevel.Value = value; }
        }

        // ${/CS_PROPERTY}

        // ${CS_PROPERTY[PropertyName=DatabaseServerName,PropertyType=AutoNotifyProperty<string>,PropertyAccess=GetSet]}
        public string DatabaseServerName
        {
            get { return _databaseServerName.Value; }
            private set { _databaseServerName.Value = value; }
        }

        // ${/CS_PROPERTY}

        // ${CS_PROPERTY[PropertyName=DatabaseName,PropertyType=AutoNotifyProperty<string>,PropertyAccess=GetSet]}
        public string DatabaseName
        {
            get { return _databaseName.Value; }
            private set { _databaseName.Value = value; }
        }

        // ${/CS_PROPERTY}

        // ${CS_PROPERTY[PropertyName=DatabaseVersion,PropertyType=AutoNotifyProperty<string>,PropertyAccess=GetSet]}
        public string DatabaseVersion
        {
            get { return _databaseVersion.Value; }
            // The wrapper stores the formatted version, so reading DatabaseVersion never returns
            // the raw value from the connection model.
            private set { _databaseVersion.Value = FormatDbVersion(value); }
        }

        [Localizable(false)]
        private string FormatDbVersion(string rawVersion)
        {
            string result = null;
            if (!string.IsNullOrWhiteSpace(rawVersion))
            {
                try
                {
                    result = string.Format("{0:##0.00}", float.Parse(rawVersion) / 100);
                }
                catch (FormatException)
                {
                    result = null;
                }
            }
            return result;
        }
        // ${/CS_PROPERTY}

        public ConnectionStatus DatabaseConnectionStatus
        {
            get
            {
                // Every status other than AccessOk is reported as not connected.
                if (SystemDatabaseStatus != SystemDatabaseStatus.AccessOk)
                {
                    return ConnectionStatus.NotConnected;
                }
                return ConnectionStatus.Connected;
            }
        }

        // ${CS_PROPERTY[PropertyName=IsCacheEnabled,PropertyType=AutoNotifyPropertyWithChangeTracking<bool>,PropertyAccess=GetSet]}

        public bool IsCacheEnabled
        {
            get { return _isCacheEnabled.Value; }
            set { _isCacheEnabled.Value = value; }
        }

        // ${/CS_PROPERTY}

        // ${CS_PROPERTY[PropertyName=CacheSize,PropertyType=AutoNotifyPropertyWithChangeTracking<int>,PropertyAccess=GetSet]}


        public int CacheSize
        {
            get { return _cacheSize.Value; }
            set
            {
                // Clamps the value into the range from CacheMinimumSize to CacheMaximumSize. With
                // a maximum of 512000, a value of 0 becomes 1 and 600000 becomes 512000. If the
                // drive lookup failed, both limits are 0, so every value becomes 0.
                if (value < CacheMinimumSize)
                {
                    value = (int) CacheMinimumSize;
                }
                if (value > CacheMaximumSize)
                {
                    value = (int) CacheMaximumSize;
                }
                _cacheSize.Value = value;
            }
        }

        public long CacheMinimumSize
        {
            get
            {
                // The minimum is 1 MB unless the maximum is 1 or less, in which case it equals the
                // maximum. This keeps minimum at or below maximum, so the two clamps in CacheSize
                // never conflict.
                return (CacheMaximumSize > 1) ? 1 : CacheMaximumSize;
            }
        }

        public long CacheMaximumSize
        {
            get
            {
                // Computed lazily from the total size of the drive holding the system folder,
                // using integer division by 1048576 (1024 × 1024). A drive of 536,870,912,000
                // bytes gives 512000 MB. On any failure 0 is returned without being cached, so the
                // next read tries again.
                if (_cacheMaximumSize <= 0)
                {
                    try
                    {
                        string driveLetter = System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                        DriveInfo driveInfo = new DriveInfo(driveLetter);
                        _cacheMaximumSize = driveInfo.TotalSize/1048576; // Bytes to Megabytes
                    }
                    catch
                    {
                        return 0;
                    }
                }
                return _cacheMaximumSize;
            }
        }

        // ${/CS_PROPERTY}

        protected override void OnInitModule()
        {
            // Each handler is attached before its model starts refreshing, so changes raised once
            // refreshing begins reach this view model. Null models are skipped.
            if (_connectionModel != null)
            {
                _connectionModel.PropertyChanged += OnConnectionModelPropertyChanged;
                _connectionModel.StartRefreshing();
            }

            if (_systemDbSetupModel != null)
            {
                _systemDbSetupModel.PropertyChanged += OnSystemDbSetupModelPropertyChanged;
                _systemDbSetupModel.StartRefreshing();
            }

            if (_systemServiceStatusModel != null)
            {
                _systemServiceStatusModel.PropertyChanged += OnSystemServiceStatusModelPropertyChanged;
            }
            if (_systemDbStatusModel != null)
            {
                _systemDbStatusModel.PropertyChanged += OnSystemDbStatusModelPropertyChanged;
            }
            if (_wizardHelper != null)
            {
                _wizardHelper.BeginWizard += OnBeginWizard;
                _wizardHelper.EndWizard += OnEndWizard;
            }

            base.OnInitModule();
        }

        /// <summary>
        /// A Status change affects two computed properties, so both are re-announced. A connection
        /// error message change re-announces ConnectionErrorMessage.
        /// </summary>
        private void OnSystemDbStatusModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var iModel = sender as ISystemDbStatusModel;
            if (iModel != null)
            {
                if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.Status))
                {
                    NotifyOfPropertyChange(() => SystemDatabaseStatus);
                    NotifyOfPropertyChange(() => DatabaseConnectionStatus);
                }
                if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.ConnectionErrorMessage))
                {
                    NotifyOfPropertyChange(() => ConnectionErrorMessage);
                }
            }
        }

        /// <summary>
        /// Assigning through the wrapper raises the SystemServiceStatus notification for the view.
        /// </summary>
        private void OnSystemServiceStatusModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var iModel = sender as ISystemServiceStatusModel;
            if (iModel != null)
            {
                if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.Status))
                {
                    SystemServiceStatus = iModel.Status;
                }
            }
        }

        protected override void OnActivate()
        {
            // Update the maximum and minimum values when the tab becomes Active.
            NotifyOfPropertyChange(() => CacheMinimumSize);
            NotifyOfPropertyChange(() => CacheMaximumSize);

            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            // Handlers are removed only when the page closes. A plain deactivation keeps them, so
            // the values stay current when the page is shown again.
            if (close)
            {
                if (_connectionModel != null)
                {
                    _connectionModel.PropertyChanged -= OnConnectionModelPropertyChanged;
                }
                if (_systemDbSetupModel != null)
                {
                    _systemDbSetupModel.PropertyChanged -= OnSystemDbSetupModelPropertyChanged;
                }
                if (_systemServiceStatusModel != null)
                {
                    _systemServiceStatusModel.PropertyChanged -= OnSystemServiceStatusModelPropertyChanged;
                }
                if (_systemDbStatusModel != null)
                {
                    _systemDbStatusModel.PropertyChanged -= OnSystemDbStatusModelPropertyChanged;
                }
                if (_wizardHelper != null)
                {
                    _wizardHelper.BeginWizard -= OnBeginWizard;
                    _wizardHelper.EndWizard -= OnEndWizard;
                }
            }
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Resumes the refreshing that OnBeginWizard paused while the wizard was open.
        /// </summary>
        private void OnEndWizard(object sender, EventArgs e)
        {
            if (_connectionModel != null)
            {
                _connectionModel.StartRefreshing();
            }
        }

        /// <summary>
        /// Stops connection refreshing while the database wizard runs; OnEndWizard restarts it.
        /// </summary>
        private void OnBeginWizard(object sender, EventArgs e)
        {
            if (_connectionModel != null)
            {
                _connectionModel.StopRefreshing();
            }
        }

        protected override void OnSave()
        {
            // Nothing is written unless CanSave allows it. The steps run in order: copy the values
            // to the model, save, run base.OnSave, and only then accept the changes. If Save
            // throws, the edits stay marked as changed.
            if (CanSave)
            {
                _systemDbSetupModel.LogToEventLog = LogToEventLog;
                _systemDbSetupModel.EventLogTraceLevel = EventLogTraceLevel;
                _systemDbSetupModel.LogToSystemDb = LogToSystemDb;
                _systemDbSetupModel.SystemDbTraceLevel = SystemDbTraceLevel;
                _systemDbSetupModel.IsCacheEnabled = IsCacheEnabled;
                _systemDbSetupModel.CacheSize = CacheSize;

                _systemDbSetupModel.Save();

                base.OnSave();

                // Accepting resets each wrapper's IsChanged, so the next UpdateHasDataChanged call
                // reports the page as clean.
                Array.ForEach(_properties, p => p.AcceptChanges());
            }
        }

        /// <summary>
        /// A save requested through the aggregator takes the same path as a page save and is still
        /// gated by CanSave.
        /// </summary>
        public void Handle(SaveSetupDataMessage message)
        {
            OnSave();
        }

        public void LaunchDatabaseWizard()
        {
            // The helper raises BeginWizard and EndWizard, which pause and resume connection
            // refreshing here.
            _wizardHelper.ShowWizard();
        }


        public void StartSystemService()
        {
            _systemServiceStatusModel.StartSystemService();
        }

        public void Handle(CurrentUserPermissionsChangedMessage message)
        {
            CurrentUserPermissions = message.CurrentUserPermissions;
        }

        private void UpdateHasDataChanged(string propertyName)
        {
            // Called by each tracked wrapper with the changed property's name. The page counts as
            // dirty while any of the six settings differs from its accepted state. The flag is
            // mirrored into the shared model, and the property's own notification is then raised,
            // because the wrappers use this callback in place of NotifyOfPropertyChange.
            HasDataChanged = _properties.Any(p => p.IsChanged);
            _sharedDataModel.SetupDataChanged = HasDataChanged;
            NotifyOfPropertyChange(propertyName);
        }

        /// <summary>
        /// Returns the path of the Administration Console help file adjusted for the current language.
        /// </summary>
        /// <returns>Returns path name of the Administration Console help file.</returns>
        private string GetHelpPath()
        {
            return HelpUtility.GetLocalizedHelpFilePath(@"Help\AdminConsole.chm");
        }

        private void OnConnectionModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only one property is copied per event. Events with other names, or from a sender
            // that is not an IConnectionStatusModel, are ignored.
            var iModel = sender as IConnectionStatusModel;
            if (iModel != null)
            {
                if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.DatabaseServerName))
                {
                    DatabaseServerName = iModel.DatabaseServerName;
                }
                else if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.DatabaseName))
                {
                    DatabaseName = iModel.DatabaseName;
                }
                else if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.DatabaseVersion))
                {
                    DatabaseVersion = iModel.DatabaseVersion;
                }
            }
        }

        private void OnSystemDbSetupModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Values are copied through the public setters, so CacheSize is clamped to the current
            // drive-based range before it is stored: a model value of 0 becomes 1 when the maximum
            // is above 1.
            var iModel = sender as ISystemDbSetupModel;
            if (iModel != null)
            {
                if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.LogToEventLog))
                {
                    LogToEventLog = iModel.LogToEventLog;
                }
                else if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.LogToSystemDb))
                {
                    LogToSystemDb = iModel.LogToSystemDb;
                }
                else if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.SystemDbTraceLevel))
                {
                    SystemDbTraceLevel = iModel.SystemDbTraceLevel;
                }
                else if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.EventLogTraceLevel))
                {
                    EventLogTraceLevel = iModel.EventLogTraceLevel;
                }
                else if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.IsCacheEnabled))
                {
                    IsCacheEnabled = iModel.IsCacheEnabled;
                }
                else if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.CacheSize))
                {
                    CacheSize = iModel.CacheSize;
                }
            }
        }
    }
}
