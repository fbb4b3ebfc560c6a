/*
 * Backs the encryption settings page of the administration console. It mirrors the security
 * model's encryption keys into a change-tracked collection of key view models, lets the user add
 * and delete keys and pick the active one, and switches document encryption on or off. Every edit
 * goes straight into the shared SecurityModel, and HasDataChanged is raised for edits made after
 * construction, so OnSave can persist the model and then accept the collection's changes.
 * Property-changed events from the security model and from the service and database status models
 * all end in RefreshModalNotifications, which sets the single banner's text, type and visibility.
 * The status-model handlers are attached in OnInitModule and detached when the page closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Caliburn.Micro;
using Seagull.Administration.Common;
using Seagull.Administration.Common.Messages;
using Seagull.Administration.Common.Models;
using Seagull.Administration.Interfaces;
using Seagull.Administration.Module.Security.Properties;
using Seagull.Administration.Module.Security.Services;
using Seagull.Framework.Utility;
using Seagull.Security;
using Seagull.Security.Encryptor;
using Seagull.Wpf.Controls;
using Seagull.Wpf.Mvvm;
using Seagull.Wpf.Mvvm.Services;

namespace Seagull.Administration.Module.Security.ViewModels
{
    /// <summary>
    /// Implements the modal-notification and database-wizard client contracts and receives
    /// permission-change messages through the event aggregator, to which the constructor
    /// subscribes.
    /// </summary>
    public class SecurityEncryptionViewModel : AdministrationModuleScreen<SecurityEncryptionViewModel>, IPageModalNotification, ISystemDatabaseWizardClient,
        IHandle<CurrentUserPermissionsChangedMessage>
    {
        #region Private Members

        /// <summary>
        /// Shared model that every edit on this page reads and writes; OnSave persists it through
        /// Save.
        /// </summary>
        private readonly SecurityModel _securityModel;
        private readonly INotification _notification;
        /// <summary>
        /// Dialog model used by NewKey; it is given the current key list each time it is shown.
        /// </summary>
        private readonly NewEncryptionKeyViewModel _newKeyViewModel;
        private readonly ISystemServiceStatusModel _systemServiceStatusModel;
        private readonly ISystemDbStatusModel _systemDbStatusModel;
        private readonly SystemDatabaseWizardHelper _systemDatabaseWizardHelper;
        /// <summary>
        /// Key highlighted in the list; it drives deletion only and need not be the active key.
        /// </summary>
        private EncryptionKeyViewModel _selectedEncryptionKey;
        /// <summary>
        /// Key used for encryption, kept in step with _securityModel.ActiveKey by the
        /// ActiveEncryptionKey setter.
        /// </summary>
        private EncryptionKeyViewModel _activeEncryptionKey;
        private ObservableCollectionWithItemAndChangeTracking<EncryptionKeyViewModel> _encryptionKeys;
        /// <summary>
        /// Holds the IsSecurityEnabled value; it is given NotifyOfPropertyChange and the property
        /// expression so that changes can be announced for IsSecurityEnabled.
        /// </summary>
        private AutoNotifyProperty<bool> _isEnabled;
        /// <summary>
        /// Last permission list received; it is null until the first
        /// CurrentUserPermissionsChangedMessage, so that first message always counts as a change.
        /// </summary>
        private IEnumerable<SecurityPermission> _currentUserPermissions;
        #endregion

        [Ninject.Inject]
        public SecurityEncryptionViewModel(SecurityModel securityModel, NewEncryptionKeyViewModel newKeyViewModel,
            ISystemServiceStatusModel systemServiceStatusModel, ISystemDbStatusModel systemDbStatusModel,
            SystemDatabaseWizardHelper systemDatabaseWizardHelper, INotification notification, IEventAggregator eventAggregator)
        {
            // Set first so that the collection load and the ActiveEncryptionKey assignment below
            // do not mark the page as changed; it is cleared at the end of the constructor.
            InitializationInProgress = true;
            eventAggregator.Subscribe(this);

            _securityModel = securityModel;
            _newKeyViewModel = newKeyViewModel;
            _systemServiceStatusModel = systemServiceStatusModel;
            _systemDbStatusModel = systemDbStatusModel;
            _systemDatabaseWizardHelper = systemDatabaseWizardHelper;
            _notification = notification;
            _isEnabled = new AutoNotifyProperty<bool>(() => IsSecurityEnabled, NotifyOfPropertyChange, true);
            // Keeps IsSecurityEnabled and the banner current when security is switched on or off
            // through the shared model.
            _securityModel.PropertyChanged += SecurityModel_PropertyChanged;

            DisplayName = Resources.SecurityEncryptionViewModel_DisplayName;
            Category = AdministrationModuleCategories.SecurityCategory;
            PageId = "Security/Encryption";
            SortKey = Resources.SecurityEncryptionViewModel_SortKey;
            IsRoot = false;
            HelpPath = GetHelpPath();
            HelpKeyword = "Sec_Encryption.html";

            // The collection must exist before SetActiveKey, which searches it for the model's
            // active key.
            InitKeyCollection();
            // With no active key in the model, ActiveEncryptionKey stays null and the model's
            // ActiveKey is not touched.
            if (_securityModel.ActiveKey != null)
            {
                SetActiveKey();
            }
            // Initial value read from the model; SecurityModel_PropertyChanged keeps it current
            // afterwards.
            IsSecurityEnabled = _securityModel.IsSecurityEnabled;
            InitializationInProgress = false;
        }

        #region Private Methods
        /// <summary>
        /// Builds one view model per key element, in the model's order, then accepts changes so the
        /// loaded items do not count as edits. The change handler is attached only after loading,
        /// so loading raises neither HasDataChanged nor the Can* notifications.
        /// </summary>
        private void InitKeyCollection()
        {
            EncryptionKeys = new ObservableCollectionWithItemAndChangeTracking<EncryptionKeyViewModel>();

            foreach (EncryptionKeyElement key in _securityModel.EncryptionKeys)
            {
                EncryptionKeys.Add(new EncryptionKeyViewModel(key));
            }

            //Don't mark as changed
            EncryptionKeys.AcceptChanges();

            EncryptionKeys.CollectionChanged += EncryptionKeysOnCollectionChanged;

            //Default to first key
            SelectedEncryptionKey = EncryptionKeys.FirstOrDefault();
        }

        /// <summary>
        /// Runs on each add or remove in EncryptionKeys, as done by NewKey and DeleteKey.
        /// </summary>
        private void EncryptionKeysOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // The compound OR can only set the flag, never clear it; changes made during
            // construction leave it as it was.
            HasDataChanged |= !InitializationInProgress;

            // Removing the last key also switches encryption off, since no key remains; the
            // EncryptDocuments setter raises its own notifications and dirties the page.
            if (!CanEncryptDocuments)
            {
                EncryptDocuments = false;
            }

            // Both flags depend on the key count, so the view re-reads them after every collection
            // change.
            NotifyOfPropertyChange(() => CanEncryptDocuments);
            NotifyOfPropertyChange(() => CanSelectKey);
        }

        private int SortEncryptionKeysByName(EncryptionKeyElement x, EncryptionKeyElement y)
        {
            return x.EncryptionKeyName.CompareTo(y.EncryptionKeyName);
        }

        /// <summary>
        /// Matches on name and creation date, so a wrapper is found even when its element is a
        /// different instance from the model's active key. Only the first match is taken; if
        /// nothing matches, ActiveEncryptionKey keeps its value. The caller must make sure
        /// ActiveKey is not null, as the constructor does.
        /// </summary>
        private void SetActiveKey()
        {
            EncryptionKeyElement activeKey = _securityModel.ActiveKey;
            foreach (EncryptionKeyViewModel encryptionKey in EncryptionKeys)
            {
                if (encryptionKey.KeyElement.EncryptionKeyName == activeKey.EncryptionKeyName && encryptionKey.KeyElement.CreationDate == activeKey.CreationDate)
                {
                    // Assigning the property rather than the field also writes the key back to the
                    // model; during construction this does not raise HasDataChanged.
                    ActiveEncryptionKey = encryptionKey;
                    break;
                }
            }
        }

        private string GetHelpPath()
        {
            return HelpUtility.GetLocalizedHelpFilePath(@"Help\AdminConsole.chm");
        }

        /// <summary>
        /// Reacts only to Status changes, re-raising SystemServiceStatus for the view and
        /// recomputing the banner; other property names are ignored.
        /// </summary>
        private void OnSystemServiceStatusModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var iModel = sender as ISystemServiceStatusModel;

            if ((iModel != null) && (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.Status)))
            {
                NotifyOfPropertyChange(() => SystemServiceStatus);
                RefreshModalNotifications();
            }
        }

        /// <summary>
        /// Status and ConnectionErrorMessage both feed the banner, so either triggers a refresh;
        /// the two checks are independent.
        /// </summary>
        private void OnSystemDbStatusModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ISystemDbStatusModel iModel = sender as ISystemDbStatusModel;

            if (iModel != null)
            {
                if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.Status))
                {
                    NotifyOfPropertyChange(() => SystemDatabaseStatus);
                    RefreshModalNotifications();
                }

                if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.ConnectionErrorMessage))
                {
                    NotifyOfPropertyChange(() => ConnectionErrorMessage);
                    RefreshModalNotifications();
                }
            }
        }

        /// <summary>
        /// Mirrors the model's IsSecurityEnabled into this page and refreshes the banner, which
        /// depends on it.
        /// </summary>
        private void SecurityModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => _securityModel.IsSecurityEnabled))
            {
                IsSecurityEnabled = _securityModel.IsSecurityEnabled;
                RefreshModalNotifications();
            }
        }

        /// <summary>
        /// Picks one banner in priority order: missing permission first; then, with security off,
        /// the system service state; then, with security on and database storage, the database
        /// state. ShowModalNotification is reset to false before the switches, so a state without a
        /// case, or a storage method other than the database, hides the banner and leaves the
        /// previous type and text in place.
        /// </summary>
        private void RefreshModalNotifications()
        {
            if (!CurrentUserHasRights)
            {
                ModalNotificationType = NotificationPanelType.Error;
                // Uses an empty name if the Windows identity reports none.
                string username = System.Security.Principal.WindowsIdentity.GetCurrent().Name ?? string.Empty;
                ModalNotificationText = SecurityMessage.GetDescription(SecurityMessage.MsgNum.User_DoesNotHaveThatRight_1015, username, SecurityManager.SecurityPermissionText(SecurityPermission.SECURITY_SIGNATURES_CONFIGURE_917505), SecurityManager.SecurityApplicationText(SecurityPermission.SECURITY_SIGNATURES_CONFIGURE_917505));
                ShowModalNotification = true;
            }
            else
            {
                ShowModalNotification = false;
                // Example: with security off and the service Stopped, an Error banner is shown
                // whose text carries the start-service tag that OnHyperlinkClick acts on.
                if (!IsSecurityEnabled)
                {
                    switch (SystemServiceStatus)
                    {
                        case SystemServiceStatus.Missing:
                            ModalNotificationType = NotificationPanelType.Warning;
                            ModalNotificationText = string.Format(Common.Properties.Resources.ComponentNotInstalled, Common.Properties.Resources.SystemServiceName);
                            ShowModalNotification = true;
                            break;
                        case SystemServiceStatus.Stopped:
                            ModalNotificationType = NotificationPanelType.Error;
                            ModalNotificationText = string.Format(Common.Properties.Resources.ServiceNotRunning, Common.Properties.Resources.SystemServiceName, Common.Properties.Resources.TagStartService);
                            ShowModalNotification = true;
                            break;
                        case SystemServiceStatus.Starting:
                            ModalNotificationType = NotificationPanelType.WarningLight;
                            ModalNotificationText = string.Format(Common.Properties.Resources.ServiceStarting, Common.Properties.Resources.SystemServiceName);
                            ShowModalNotification = true;
                            break;
                        case SystemServiceStatus.Stopping:
                            ModalNotificationType = NotificationPanelType.Error;
                            ModalNotificationText = string.Format(Common.Properties.Resources.ServiceStopping, Common.Properties.Resources.SystemServiceName);
                            ShowModalNotification = true;
                            break;
                        case SystemServiceStatus.Installed:
                            ModalNotificationType = NotificationPanelType.WarningLight;
                            ModalNotificationText = string.Format(Resources.FunctionalityNotAvailableNoSecurity, Resources.SecurityEncryptionViewModel_DisplayName, Resources.SecurityStorageViewModel_DisplayName, Resources.SecurityStorageView_IsSecurityEnabled);
                            ShowModalNotification = true;
                            break;
                        default:
                            break;
                    }
                }
                else if (_securityModel.StorageMethod == SecurityStorageElement.MethodOption.Database)
                {
                    // Reached only when security is on and settings are kept in the database;
                    // other storage methods never show a database banner.
                    switch (SystemDatabaseStatus)
                    {
                        case SystemDatabaseStatus.NotExists:
                            ModalNotificationType = NotificationPanelType.Error;
                            ModalNotificationText = string.Format(Resources.SystemDbDoesNotExist2, Common.Properties.Resources.TagRunSystemDbWizard, Resources.SystemDatabaseWizard);
                            ShowModalNotification = true;
                            break;
                        case SystemDatabaseStatus.ConnectionError:
                            ModalNotificationType = NotificationPanelType.Warning;
                            ModalNotificationText = string.Format(Common.Properties.Resources.SystemDbConnectionError, ConnectionErrorMessage);
                            ShowModalNotification = true;
                            break;
                        case SystemDatabaseStatus.Initialized:
                            ShowModalNotification = false;
                            break;
                    }
                }
            }
            // Raised by hand because these are auto-properties that send no notification of their
            // own.
            NotifyOfPropertyChange(() => ModalNotificationType);
            NotifyOfPropertyChange(() => ModalNotificationText);
            NotifyOfPropertyChange(() => ShowModalNotification);
        }


        #endregion

        #region Public Methods
        /// <summary>
        /// Reached from the database banner's link through OnHyperlinkClick.
        /// </summary>
        public void LaunchDatabaseWizard()
        {
            _systemDatabaseWizardHelper.ShowWizard();
        }

        /// <summary>
        /// Gets or sets the selected encryptionkey.
        /// Used by view to get/set property.
        /// </summary>
        public EncryptionKeyViewModel SelectedEncryptionKey
        {
            get { return _selectedEncryptionKey; }
            set
            {
                // Setting the same key again sends no notifications; CanDeleteKey depends on the
                // selection, so it is re-raised as well.
                if (value != _selectedEncryptionKey)
                {
                    _selectedEncryptionKey = value;
                    NotifyOfPropertyChange(() => SelectedEncryptionKey);
                    NotifyOfPropertyChange(() => CanDeleteKey);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can Delete Key. 
        /// Used by view to display state of delete button.
        /// </summary>
        public bool CanDeleteKey
        {
            // Needs both a non-empty list and a selection.
            get { return EncryptionKeys.Any() && (SelectedEncryptionKey != null); }
        }


        /// <summary>
        /// Gets or sets the active key.
        /// Used in view DataBinding to SelectedValue.
        /// </summary>
        public EncryptionKeyViewModel ActiveEncryptionKey
        {
            get { return _activeEncryptionKey; }
            set
            {
                // There is no equality check, so every assignment notifies and, after
                // construction, marks the page changed even when the same key is chosen again.
                _activeEncryptionKey = value;

                NotifyOfPropertyChange(() => ActiveEncryptionKey);
                // A null key clears the model's active key as well.
                if (_activeEncryptionKey != null)
                {
                    //This gets around underlying model bug (using reference equality rather than value equality)
                    if (!ReferenceEquals(_securityModel.ActiveKey, _activeEncryptionKey.KeyElement))
                        _securityModel.ActiveKey = _activeEncryptionKey.KeyElement;
                }
                else
                    _securityModel.ActiveKey = null;
                // During construction the flag is left alone, so SetActiveKey does not make a
                // newly opened page dirty.
                HasDataChanged |= !InitializationInProgress;
            }
        }

        /// <summary>
        /// The current status of the Seagull System Service.
        /// </summary>
        public SystemServiceStatus SystemServiceStatus
        {
            // Read live from the status model; OnSystemServiceStatusModelPropertyChanged raises
            // its change notification.
            get { return _systemServiceStatusModel.Status; }
        }

        /// <summary>
        /// The current status of the System Database.
        /// </summary>
        public SystemDatabaseStatus SystemDatabaseStatus
        {
            get { return _systemDbStatusModel.Status; }
        }

        /// <summary>
        /// A verbose error message for when the database is in the ConnectionError state.
        /// </summary>
        public string ConnectionErrorMessage
        {
            get { return _systemDbStatusModel.ConnectionErrorMessage; }
        }

        /// <summary>
        /// Determines if documents are to be encrypted or not when the save or 
        /// print functions are used.
        /// </summary>
        public bool EncryptDocuments
        {
            // Stored only in the security model; the view model keeps no copy of it.
            get { return _securityModel.EncryptDocuments; }
            set
            {
                // Equal values are ignored, so switching encryption off when it is already off
                // raises nothing and does not dirty the page.
                if (value != _securityModel.EncryptDocuments)
                {
                    _securityModel.EncryptDocuments = value;

                    NotifyOfPropertyChange(() => EncryptDocuments);
                    // CanSelectKey depends on this flag, so it is re-raised with it.
                    NotifyOfPropertyChange(() => CanSelectKey);
                    HasDataChanged |= !InitializationInProgress;
                }
            }
        }

        /// <summary>
        /// Determines if encrypting documents is possible. Simply tests if any keys
        /// are in the encryption key collection.
        /// </summary>
        public bool CanEncryptDocuments
        {
            get { return EncryptionKeys.Any(); }
        }

        /// <summary>
        /// Collection of <see cref="EncryptionKeyViewModel"/> objects.
        /// </summary>
        public ObservableCollectionWithItemAndChangeTracking<EncryptionKeyViewModel> EncryptionKeys
        {
            get { return _encryptionKeys; }
            // Only InitKeyCollection replaces the collection.
            private set
            {
                if (value != _encryptionKeys)
                {
                    _encryptionKeys = value;
                    NotifyOfPropertyChange(() => EncryptionKeys);
                }
            }
        }

        /// <summary>
        /// Determines if encryption keys are selectable.
        /// </summary>
        public bool CanSelectKey
        {
            // Example: with two keys and encryption off, the keys are listed but cannot be
            // selected.
            get { return CanEncryptDocuments && EncryptDocuments; }
        }

        /// <summary>
        /// Assignments go through _isEnabled, which announces the change.
        /// </summary>
        public bool IsSecurityEnabled
        {
            get { return _isEnabled.Value; }
            protected set { _isEnabled.Value = value; }
        }

        public bool CurrentUserHasRights
        {
            get
            {
                // Asks the global SecurityManager on every read rather than using the cached
                // permission list.
                return SecurityManager.Instance.HasPermission(SecurityPermission.SECURITY_SIGNATURES_CONFIGURE_917505);
            }
        }

        /// <summary>
        /// Fed by permission-change messages. A refresh runs on the first message, or when
        /// SequenceEqual finds the new list different element by element, in order, from the last
        /// one, so the same permissions in another order also count as a change.
        /// </summary>
        private IEnumerable<SecurityPermission> CurrentUserPermissions
        {
            get { return _currentUserPermissions; }
            set
            {
                if (_currentUserPermissions == null || !value.SequenceEqual(_currentUserPermissions))
                {
                    _currentUserPermissions = value;
                    NotifyOfPropertyChange(() => CurrentUserHasRights);
                    RefreshModalNotifications();
                }
            }
        }

        protected override void OnContextChanged()
        {
            // Sets the editions that license the encryption feature before the base class handles
            // the context change.
            Editions = Licensing.SupportedEditionsForFeature(Licensing.SecurityFeature.Encryption);
            base.OnContextChanged();
        }

        protected override void OnSave()
        {
            // When CanSave is false nothing is written, but base.OnSave still runs.
            if (CanSave)
            {
                try
                {
                    _securityModel.Save();
                    // Change tracking is reset only after the model has saved; if Save throws, the
                    // collection keeps its pending changes and the error is shown in a dialog.
                    if (EncryptionKeys.IsChanged)
                        EncryptionKeys.AcceptChanges();
                }
                catch (UnauthorizedAccessException ue)
                {
                    string message = string.Format(Resources.Security_UnauthorizedAccessException_Save, ue.Message);
                    _notification.Notify(message, Resources.SecurityStorageView_SecurityStorageHeader, Wpf.Mvvm.Services.NotificationResultOption.Ok, NotificationImage.Error);
                }
                catch (Exception ex)
                {
                    string message = string.Format(Resources.Security_GeneralException_Save, ex.Message);
                    _notification.Notify(message, Resources.SecurityStorageView_SecurityStorageHeader, Wpf.Mvvm.Services.NotificationResultOption.Ok, NotificationImage.Error);
                }
            }
            base.OnSave();
        }

        /// <summary>
        /// The status handlers are attached here, not in the constructor, and removed in
        /// OnDeactivate only when the page closes; a deactivation without closing keeps them
        /// attached.
        /// </summary>
        protected override void OnInitModule()
        {
            if (_systemServiceStatusModel != null)
            {
                _systemServiceStatusModel.PropertyChanged += OnSystemServiceStatusModelPropertyChanged;
            }

            if (_systemDbStatusModel != null)
            {
                _systemDbStatusModel.PropertyChanged += OnSystemDbStatusModelPropertyChanged;
            }

            base.OnInitModule();
        }

        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                if (_systemServiceStatusModel != null)
                {
                    _systemServiceStatusModel.PropertyChanged -= OnSystemServiceStatusModelPropertyChanged;
                }

                if (_systemDbStatusModel != null)
                {
                    _systemDbStatusModel.PropertyChanged -= OnSystemDbStatusModelPropertyChanged;
                }
            }

            base.OnDeactivate(close);
        }

        /// <summary>
        /// Adds the key entered in the new key dialog. Used by View.
        /// </summary>
        public void NewKey()
        {
            // The dialog receives the current keys and returns null on cancel. The new element is
            // added to both the view list and the model so that the two stay matched, and the add
            // raises EncryptionKeysOnCollectionChanged, which marks the page changed.
            EncryptionKeyElement newKey = _newKeyViewModel.ShowDialog(EncryptionKeys);
            if (newKey != null)
            {
                EncryptionKeys.Add(new EncryptionKeyViewModel(newKey));
                _securityModel.EncryptionKeys.Add(newKey);
                NotifyOfPropertyChange(() => CanDeleteKey);
            }
        }

        /// <summary>
        /// Deletes the selected key, asking first when it is the active key. Used by View.
        /// </summary>
        public void DeleteKey()
        {
            NotificationResult result = NotificationResult.Yes;

            bool activeKeyDeleted = false;

            // Compares by reference. Only deleting the active key asks first, with No as the
            // default answer; any other key is deleted without asking.
            if (ReferenceEquals(SelectedEncryptionKey, ActiveEncryptionKey))
            {
                result = _notification.Notify(Resources.SecurityEncryptionViewModel_DeleteActiveKey, DisplayName, Wpf.Mvvm.Services.NotificationResultOption.YesNoCancel, NotificationImage.Question, NotificationResult.No);
                activeKeyDeleted = true;
            }

            // Both No and Cancel leave everything unchanged.
            if (result == NotificationResult.Yes)
            {
                // Removed from the model first, then from the view list, whose change handler
                // marks the page dirty and clears EncryptDocuments when no keys remain.
                if (_securityModel.EncryptionKeys.Contains(SelectedEncryptionKey.KeyElement))
                    _securityModel.EncryptionKeys.Remove(SelectedEncryptionKey.KeyElement);

                EncryptionKeys.Remove(SelectedEncryptionKey);
                // ActiveEncryptionKey itself is not cleared here; only encryption is switched off.
                if (activeKeyDeleted)
                    EncryptDocuments = false;
                NotifyOfPropertyChange(() => CanDeleteKey);
            }
        }

        /// <summary>
        /// Starts the system service.
        /// </summary>
        public void StartSystemService()
        {
            _systemServiceStatusModel.StartSystemService();
        }

        /// <summary>
        /// Shows the encryptor dialog, owned by the main window.
        /// </summary>
        public void ModifyKey()
        {
            try
            {
                EncryptorDialog dlg = new EncryptorDialog();
                // Wraps the main window's native handle so that the dialog opens owned by that
                // window.
                var helper = new WindowInteropHelper(System.Windows.Application.Current.MainWindow);
                IntPtr hWnd = helper.Handle;
                dlg.Show(new WindowWrapper(hWnd));
            }
            catch
            {
            }
        }

        /// <summary>
        /// These three are set only by RefreshModalNotifications, which raises their change
        /// notifications.
        /// </summary>
        public bool ShowModalNotification { get; private set; }

        public NotificationPanelType ModalNotificationType { get; private set; }

        public string ModalNotificationText { get; private set; }

        /// <summary>
        /// Hyperlink ids are the resource tags placed in the banner texts; unknown ids do nothing.
        /// </summary>
        public void OnHyperlinkClick(string hyperlinkId)
        {
            if (hyperlinkId == Common.Properties.Resources.TagStartService)
            {
                StartSystemService();
            }
            else if (hyperlinkId == Common.Properties.Resources.TagRunSystemDbWizard)
            {
                LaunchDatabaseWizard();
            }
        }
        #endregion

        /// <summary>
        /// Arrives through the aggregator subscription made in the constructor; the
        /// CurrentUserPermissions setter decides whether a refresh is needed.
        /// </summary>
        public void Handle(CurrentUserPermissionsChangedMessage message)
        {
            CurrentUserPermissions = message.CurrentUserPermissions;
        }
    }
}
