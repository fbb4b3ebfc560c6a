/*
 * View model for the admin console page that chooses where security settings are stored (local
 * file, shared file or database), how storage errors are handled, and whether security is enabled.
 * Nearly every editable property reads and writes through the shared SecurityModel. Each setter
 * raises notifications for the flags derived from it and marks HasDataChanged, except while the
 * constructor runs. The page watches the system service and database status models and a
 * permissions-changed message. From these it recomputes a modal notification panel shown when the
 * user lacks rights or the service or database is not ready. OnSave persists through the model and
 * reports failures through the notification service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Linq.Expressions;

using Caliburn.Micro;

using Microsoft.Win32;

using Ninject;

using Seagull.Administration.Common;
using Seagull.Administration.Common.Messages;
using Seagull.Administration.Common.Models;
using Seagull.Administration.Interfaces;
using Seagull.Administration.Module.Security.Properties;
using Seagull.Administration.ViewModels;

using Seagull.BtSystem.BtStringResources;

using Seagull.Framework.Utility;

using Seagull.IO;
using Seagull.Security;
using Seagull.Wpf.Controls;
using Seagull.Wpf.Mvvm.Services;

namespace Seagull.Administration.Module.Security.ViewModels
{
    public class SecurityStorageViewModel : AdministrationModuleScreen<SecurityStorageViewModel>, IPageModalNotification, IHandle<CurrentUserPermissionsChangedMessage>
    {
        #region Constants

        // NOTE: This class is intended to be used with the old Administration Console
        //       Security Editor and this constant must match the one in there.
        private const string _xmlExtension = ".xml";

        #endregion Constants

        #region Fields

        /// <summary>
        /// NinjectBindings binds SecurityModel in singleton scope, so this page edits the same
        /// settings object every other consumer in the kernel resolves.
        /// </summary>
        private readonly SecurityModel _securityModel;
        private readonly IFileNameService _fileNameService;
        private readonly FileAndPathValidator _fileAndPathValidator;
        private readonly ISystemServiceStatusModel _systemServiceStatusModel;
        private readonly ISystemDbStatusModel _systemDbStatusModel;
        private readonly SystemDatabaseWizardHelper _wizardHelper;
        private readonly INotification _notification;
        [Localizable(false)]
        private readonly string _localFile;
        /// <summary>
        /// Stays null until the first CurrentUserPermissionsChangedMessage arrives. It is used only
        /// to detect whether the permission set has changed.
        /// </summary>
        private IEnumerable<SecurityPermission> _currentUserPermissions;

        #endregion Fields

        #region Constructor

        [Inject()]
        public SecurityStorageViewModel(SecurityModel securityModel, IFileNameService fileNameService,
            ISystemServiceStatusModel systemServiceStatusModel, ISystemDbStatusModel systemDbStatusModel,
            FileAndPathValidator fileValidator, SystemDatabaseWizardHelper systemDatabaseWizardHelper,
            INotification notification, 
            IEventAggregator eventAggregator)
        {
            // While this flag is true, the setters and the model change handler skip marking
            // HasDataChanged, so building the page does not make it look edited.
            InitializationInProgress = true;
            // Subscribing registers this instance with the aggregator, which is how
            // Handle(CurrentUserPermissionsChangedMessage) gets called.
            eventAggregator.Subscribe(this);

            _wizardHelper = systemDatabaseWizardHelper;
            _systemServiceStatusModel = systemServiceStatusModel;
            _systemDbStatusModel = systemDbStatusModel;
            _securityModel = securityModel;
            // Changes the model raises itself, not only those made through this page, reach
            // securityModel_PropertyChanged.
            _securityModel.PropertyChanged += securityModel_PropertyChanged;
            _fileNameService = fileNameService;
            _fileAndPathValidator = fileValidator;
            _notification = notification;
            // The local settings path is fixed at construction, under a fixed subfolder of the
            // machine-wide common application data folder.
            _localFile = String.Format(@"{0}\Seagull Security\SecuritySettings.xml",
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            
            DisplayName = Resources.SecurityStorageViewModel_DisplayName;
            Category = AdministrationModuleCategories.SecurityCategory;
            PageId = "Security";
            SortKey = Resources.SecurityStorageViewModel_SortKey;
            IsRoot = true;

            HelpPath = GetHelpPath();
            HelpKeyword = "Sec_MainPage.html";

            // Initialization ends only after all assignments, so any change notification raised
            // above leaves HasDataChanged untouched.
            InitializationInProgress = false;
        }

        #endregion Constructor

        #region Method

        private string GetHelpPath()
        {
            return HelpUtility.GetLocalizedHelpFilePath("Help\\AdminConsole.chm");
        }

        /// <summary>
        /// The view model's own IsSecurityEnabled is used only to get the property name, which
        /// matches the model's property name. A change made in the model is copied here and marks
        /// the page dirty unless the constructor is still running.
        /// </summary>
        private void securityModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => IsSecurityEnabled))
            {
                IsSecurityEnabled = _securityModel.IsSecurityEnabled;
                HasDataChanged |= !InitializationInProgress;
            }
        }

        /// <summary>
        /// The modal panel depends on the service status. For example, Stopped shows an error with
        /// a start-service link, so every status change recomputes the panel before the bound
        /// status is re-announced.
        /// </summary>
        private void OnSystemServiceStatusModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var iModel = sender as ISystemServiceStatusModel;
            if (iModel != null)
            {
                if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.Status))
                {
                    RefreshModalNotifications();
                    NotifyOfPropertyChange(() => SystemServiceStatus);
                }
            }
        }

        /// <summary>
        /// Re-announces only the status and error-message properties that depend on the database
        /// model. It does not recompute the modal panel.
        /// </summary>
        private void OnSystemDbStatusModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var iModel = sender as ISystemDbStatusModel;
            if (iModel != null)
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
        /// CreateSubKey opens the key under the current user hive, creating it if absent, so
        /// browsing can itself create the key. If the value is missing, is not a string or is
        /// empty, the result falls back to the root of the system directory's drive, for example
        /// "C:\" when the system directory is C:\Windows.
        /// </summary>
        [Localizable(false)] // The registry key is not localizable
        private string GetDefaultSharedFileDirectory()
        {
            var key = Registry.CurrentUser.CreateSubKey(RegistrySupport.KeySecurityCenter);
            var fileDir = key.GetValue(RegistrySupport.SharedFileDir) as string;
            if (string.IsNullOrEmpty(fileDir))
            {
                fileDir = Path.GetPathRoot(Environment.SystemDirectory);
            }

            return fileDir;
        }

        /// <summary>
        /// Checks run in order and the first failure is returned. Checks are skipped when storage
        /// is not a shared file; the name must be non-blank, pass the path validator, have an .xml
        /// extension compared without case, not be the local security file, and be creatable when a
        /// save is in progress. For example, "D:\sec\settings.XML" passes the extension check,
        /// while "D:\sec\settings" fails with the generic invalid-path message.
        /// </summary>
        private ValidationResult ValidateSharedStorageFileName()
        {
            string fileName = SharedStorageFileName;

            // No data to validate any more if not using shared file storage
            if (!UseSharedFileStorage)
            {
                return ValidationResult.Success;
            }

            // Always need a filename if validating
            var required = new RequiredAttribute
                {
                    ErrorMessage = Resources.SecurityStorageViewModel_ValidateSharedStorageFileName_FileNameRequired
                };
            // RequiredAttribute with its default settings rejects null, empty and whitespace-only
            // strings.
            if (!required.IsValid(fileName))
            {
                return new ValidationResult(required.ErrorMessage);
            }

            // Validate the filename
            if (_fileAndPathValidator.ValidateFilePathAndName(fileName))
            {
                // Any exception from the extension lookup is reported with the same generic
                // invalid-path message as a wrong or missing extension.
                try
                {
                    // Make sure the security file is .XML

                    var fileExt = Path.GetExtension(fileName);

                    if (string.IsNullOrWhiteSpace(fileExt))
                    {
                        return new ValidationResult(BtStrings.IDS_INVALID_PATH_OR_FILENAME);
                    }

                    if (!fileExt.Equals(_xmlExtension, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return new ValidationResult(BtStrings.IDS_INVALID_PATH_OR_FILENAME);
                    }
                }
                catch
                {
                    return new ValidationResult(BtStrings.IDS_INVALID_PATH_OR_FILENAME);
                }
            }
            else
            {
                return new ValidationResult(BtStrings.IDS_INVALID_PATH_OR_FILENAME);
            }

            // Attempt to use local file name
            if (SecurityManager.IsLocalSecurityFile(fileName))
            {
                return new ValidationResult(string.Format(Resources.SecurityStorageViewModel_ValidateSharedStorageFileName_FileLoadError, Context.ApplicationName));
            }

            // Attempt to use invalid file name
            if (IsDuringSave && !_fileAndPathValidator.ValidateFileIsCreatable(fileName))
            {
                return new ValidationResult(string.Format(Resources.SecurityStorageViewModel_ValidateSharedStorageFileName_FileCreateError, Context.ApplicationName));
            }

            // All is well
            return ValidationResult.Success;
        }

        /// <summary>
        /// Refresh ModalNotification properties to reflect current conditions.
        /// NOTE: this routine does not deal with accessing a local version of the security file
        /// if the shared version is not available, and use of that file is allowed.
        /// Therefore initial launch (and re-launch) of Admin Console when the active version
        /// of the file is 'Local' may incorrectly indicate a problem with shared file storage.
        /// </summary>
        private void RefreshModalNotifications()
        {
            // The missing-rights message takes priority over every service or database condition.
            // The current Windows user name is put into the text, or an empty string if it is
            // null.
            if (!CurrentUserHasRights)
            {
                // User does not have rights to access the security editor
                ModalNotificationType = NotificationPanelType.Error;
                string user = System.Security.Principal.WindowsIdentity.GetCurrent().Name ?? string.Empty;
                ModalNotificationText =
                    SecurityMessage.GetDescription(
                        SecurityMessage.MsgNum.IDU_USER_NO_RIGHTS,
                        user,
                        SecurityManager.SecurityPermissionText(SecurityPermission.ModifySecurityEditor),
                        SecurityManager.SecurityApplicationText(SecurityPermission.ModifySecurityEditor));
                ShowModalNotification = true;
            }
            else
            {
                // A service status value not handled in this switch leaves the panel type, text
                // and visibility as they were before the call.
                switch (SystemServiceStatus)
                {
                    case SystemServiceStatus.NotInstalled:
                        ModalNotificationType = NotificationPanelType.Information;
                        ModalNotificationText = string.Format(Common.Properties.Resources.ComponentNotInstalled, Common.Properties.Resources.SystemServiceName);
                        ShowModalNotification = true;
                        break;
                    case SystemServiceStatus.Stopped:
                        ModalNotificationType = NotificationPanelType.Error;
                        ModalNotificationText = string.Format(Common.Properties.Resources.ServiceNotRunning, Common.Properties.Resources.SystemServiceName, Common.Properties.Resources.TagStartService);
                        ShowModalNotification = true;
                        break;
                    case SystemServiceStatus.StartPending:
                        ModalNotificationType = NotificationPanelType.Processing;
                        ModalNotificationText = String.Format(Common.Properties.Resources.ServiceStarting, Common.Properties.Resources.SystemServiceName);
                        ShowModalNotification = true;
                        break;
                    case SystemServiceStatus.StopPending:
                        ModalNotificationType = NotificationPanelType.Error;
                        ModalNotificationText = String.Format(Common.Properties.Resources.ServiceStopping, Common.Properties.Resources.SystemServiceName);
                        ShowModalNotification = true;
                        break;

                    case SystemServiceStatus.Running:
                        // With the service running, only NeedSetup shows a panel, with the
                        // connection error in its text. Every other database status hides the
                        // panel.
                        switch (SystemDatabaseStatus)
                        {
                            case SystemDatabaseStatus.NeedSetup:
                                ModalNotificationType = NotificationPanelType.Information;
                                ModalNotificationText = string.Format(Common.Properties.Resources.SystemDbConnectionError, ConnectionErrorMessage);
                                ShowModalNotification = true;
                                break;
                            default:
                                ShowModalNotification = false;
                                break;
                        }
                        break;
                }
            }
            // The three panel properties are auto-properties with private setters that raise
            // nothing themselves, so the change is announced here explicitly once all of them are
            // set.
            NotifyOfPropertyChange(() => ModalNotificationType);
            NotifyOfPropertyChange(() => ModalNotificationText);
            NotifyOfPropertyChange(() => ShowModalNotification);
        }

        /// <summary>
        /// Reached only through OnHyperlinkClick when the start-service link in the Stopped message
        /// is clicked.
        /// </summary>
        private void StartSystemService()
        {
            _systemServiceStatusModel.StartSystemService();
        }


        /// <summary>
        /// The supported editions are recomputed from licensing on every context change, before the
        /// base class handles the change.
        /// </summary>
        protected override void OnContextChanged()
        {
            Editions = Licensing.SupportedEditionsForFeature(Licensing.SecurityFeature.Security);
            base.OnContextChanged();
        }


        /// <summary>
        /// Nothing happens unless CanSave is true. HasDataChanged is cleared only after a
        /// successful save, so a failed save leaves the page dirty and lets the user retry.
        /// UnauthorizedAccessException is caught first so access failures get their own message;
        /// any other exception gets the general save message.
        /// </summary>
        protected override void OnSave()
        {
            if (CanSave)
            {
                try
                {
                    _securityModel.Save();
                    HasDataChanged = false;
                }
                catch (UnauthorizedAccessException ex)
                {
                    string msg = string.Format(Resources.Security_UnauthorizedAccessException_Save, ex.Message);
                    _notification.Notify(msg, Resources.SecurityStorageView_SecurityStorageHeader,
                                         NotificationResultOption.Ok,
                                         NotificationImage.Critical);
                }
                catch (Exception e)
                {
                    string msg = string.Format(Resources.Security_GeneralException_Save, e.Message);
                    _notification.Notify(msg, Resources.SecurityStorageView_SecurityStorageHeader,
                         NotificationResultOption.Ok,
                         NotificationImage.Critical);
                }
            }
        }

        #endregion Method
        
        #region Method (override)

        /// <summary>
        /// The status-model handlers are attached here rather than in the constructor. OnDeactivate
        /// removes them only when the page closes, so every attach is paired with a detach.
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

        /// <summary>
        /// A plain deactivation, without close, keeps the handlers attached, so the panel stays
        /// current while the page is hidden.
        /// </summary>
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

        protected override void OnRegister()
        {
            base.OnRegister();
        }

        protected override void OnUnregister()
        {
            base.OnUnregister();
        }

        #endregion Method (override)

        #region Properties

        #region General

        public bool IsSecurityEnabled
        {
            get
            {
                return _securityModel.IsSecurityEnabled;
            }
            set
            {
                if (value != _securityModel.IsSecurityEnabled)
                {
                    _securityModel.IsSecurityEnabled = value;
                    NotifyOfPropertyChange(() => IsSecurityEnabled);
                    HasDataChanged |= !InitializationInProgress;
                }
            }
        }

        #endregion General

        #region Storage

        /// <summary>
        /// True for the shared-file and database methods and false for Local, so error-handling
        /// choices apply only to those two. It changes only through StorageMethod, whose setter
        /// announces it.
        /// </summary>
        public bool IsErrorHandlingAllowed
        {
            get
            {
                return (StorageMethod == SecurityStorageElement.MethodOption.File ||
                    StorageMethod == SecurityStorageElement.MethodOption.Database);
            }
        }
        
        /// <summary>
        /// UseLocalFileStorage, UseSharedFileStorage, UseDatabaseStorage and IsErrorHandlingAllowed
        /// are computed from this value, so the setter re-announces each of them. It also
        /// re-announces SharedStorageFileName, whose validation depends on whether shared-file
        /// storage is selected.
        /// </summary>
        public SecurityStorageElement.MethodOption StorageMethod
        {
            get
            {
                return _securityModel.StorageMethod;
            }
            set
            {
                if (value != _securityModel.StorageMethod)
                {
                    _securityModel.StorageMethod = value;
                    NotifyOfPropertyChange(() => StorageMethod);
                    NotifyOfPropertyChange(() => UseLocalFileStorage);
                    NotifyOfPropertyChange(() => UseSharedFileStorage);
                    NotifyOfPropertyChange(() => UseDatabaseStorage);
                    NotifyOfPropertyChange(() => IsErrorHandlingAllowed);
                    NotifyOfPropertyChange(() => SharedStorageFileName);
                    HasDataChanged |= !InitializationInProgress;
                }
            }
        }

        /// <summary>
        /// Radio-button pattern: assigning false does nothing and assigning true switches the
        /// storage method. The other two flags then read false and are refreshed by StorageMethod's
        /// notifications.
        /// </summary>
        public bool UseLocalFileStorage
        {
            get
            {
                return StorageMethod == SecurityStorageElement.MethodOption.Local;
            }
            set
            {
                if (value &&
                    StorageMethod != SecurityStorageElement.MethodOption.Local)
                {
                    StorageMethod = SecurityStorageElement.MethodOption.Local;
                }
            }
        }

        public bool UseSharedFileStorage
        {
            get
            {
                return StorageMethod == SecurityStorageElement.MethodOption.File;
            }
            set
            {
                if (value &&
                    StorageMethod != SecurityStorageElement.MethodOption.File)
                {
                    StorageMethod = SecurityStorageElement.MethodOption.File;
                }
            }
        }

        public bool UseDatabaseStorage
        {
            get
            {
                return StorageMethod == SecurityStorageElement.MethodOption.Database;
            }
            set
            {
                if (value &&
                    StorageMethod != SecurityStorageElement.MethodOption.Database)
                {
                    StorageMethod = SecurityStorageElement.MethodOption.Database;
                }
            }
        }

        /// <summary>
        /// ErrorHandlingDenyAll and ErrorHandlingUseCached are computed from this value, so the
        /// setter re-announces both whenever it changes.
        /// </summary>
        public SecurityStorageElement.ErrorHandlingOption ErrorHandlingMethod
        {
            get
            {
                return _securityModel.ErrorHandlingMethod;
            }
            set
            {
                if (value != _securityModel.ErrorHandlingMethod)
                {
                    _securityModel.ErrorHandlingMethod = value;
                    NotifyOfPropertyChange(() => ErrorHandlingMethod);
                    NotifyOfPropertyChange(() => ErrorHandlingDenyAll);
                    NotifyOfPropertyChange(() => ErrorHandlingUseCached);
                    HasDataChanged |= !InitializationInProgress;
                }
            }
        }

        /// <summary>
        /// As with the storage flags, only assigning true has an effect. It selects Deny, and the
        /// notifications from ErrorHandlingMethod clear the Cache flag in the view.
        /// </summary>
        public bool ErrorHandlingDenyAll
        {
            get
            {
                return ErrorHandlingMethod == SecurityStorageElement.ErrorHandlingOption.Deny;
            }
            set
            {
                if (value &&
                    ErrorHandlingMethod != SecurityStorageElement.ErrorHandlingOption.Deny)
                {
                    ErrorHandlingMethod = SecurityStorageElement.ErrorHandlingOption.Deny;
                }
            }
        }

        public bool ErrorHandlingUseCached
        {
            get
            {
                return ErrorHandlingMethod == SecurityStorageElement.ErrorHandlingOption.Cache;
            }
            set
            {
                if (value &&
                    ErrorHandlingMethod != SecurityStorageElement.ErrorHandlingOption.Cache)
                {
                    ErrorHandlingMethod = SecurityStorageElement.ErrorHandlingOption.Cache;
                }
            }
        }

        /// <summary>
        /// Reads and writes the model's FileName directly. Validation of the value is done by
        /// ValidateSharedStorageFileName, not by this setter.
        /// </summary>
        public string SharedStorageFileName
        {
            get
            {
                return _securityModel.FileName;
            }
            set
            {
                if (value != _securityModel.FileName)
                {
                    _securityModel.FileName = value;
                    NotifyOfPropertyChange(() => SharedStorageFileName);
                    HasDataChanged |= !InitializationInProgress;
                }
            }
        }

        /// <summary>
        /// Fixed when the page is constructed; it never follows the model or the registry.
        /// </summary>
        public string LocalStorageFileName
        {
            get { return _localFile; }
        }

        /// <summary>
        /// Read live from the status model on each access. Change notifications come from
        /// OnSystemServiceStatusModelPropertyChanged.
        /// </summary>
        public SystemServiceStatus SystemServiceStatus
        {
            get
            {
                return _systemServiceStatusModel.Status;
            }
        }

        public SystemDatabaseStatus SystemDatabaseStatus
        {
            get
            {
                return _systemDbStatusModel.Status;
            }
        }

        public string ConnectionErrorMessage
        {
            get { return _systemDbStatusModel.ConnectionErrorMessage; }
        }

        # endregion Storage

        # region Application Rights

        /// <summary>
        /// Queried from SecurityManager on every read rather than from the stored permission list,
        /// which only triggers the re-announcement.
        /// </summary>
        public bool CurrentUserHasRights
        {
            get { return SecurityManager.Instance.HasPermission(SecurityPermission.ModifySecurityEditor); }
        }

        private IEnumerable<SecurityPermission> CurrentUserPermissions
        {
            get { return _currentUserPermissions; }
            set
            {
                // The first assignment is always accepted because the field starts null. After
                // that, a change needs the sequences to differ element by element in order, so the
                // same permissions in a different order also count as a change and refresh the
                // panel.
                if (_currentUserPermissions == null || !value.SequenceEqual(_currentUserPermissions))
                {
                    _currentUserPermissions = value;
                    RefreshModalNotifications();
                    NotifyOfPropertyChange(() => CurrentUserHasRights);
                }
            }
        }

        #endregion Application Rights

        #endregion Properties

        #region Event Handlers

        /// <summary>
        /// The dialog starts in the registry-configured shared directory, or the system drive root.
        /// A null result, as when the dialog is cancelled, keeps the current name. Any other result
        /// is assigned through the property, which marks the page dirty.
        /// </summary>
        public void SharedFileBrowse()
        {
            string fileDir = GetDefaultSharedFileDirectory();

            string fileName = _fileNameService.GetSingleFileNameForOpen(Resources.SecurityStorageViewModel_SharedFileBrowse_Description,
                                                                        SharedStorageFileName,
                                                                        false,
                                                                        BtStrings.IDS_XML_FILE_EXTENSION,
                                                                        BtStrings.IDS_XML_FILE_MASK,
                                                                        fileDir, true);
            if (fileName != null)
            {
                SharedStorageFileName = fileName;
            }
        }

        /// <summary>
        /// Navigation works only when the parent is the AdministrationViewModel. With any other
        /// parent the call does nothing.
        /// </summary>
        public void SetupSystemDatabase()
        {
            var adminViewModel = Parent as AdministrationViewModel;
            if (adminViewModel != null)
            {
                adminViewModel.SelectItem("SystemDatabase");
            }
        }

        public void LaunchDatabaseWizard()
        {
            _wizardHelper.ShowWizard();
        }

        #endregion Event Handlers

        #region Message Handlers

        /// <summary>
        /// Delivered by the event aggregator this instance subscribed to in the constructor. The
        /// setter decides whether the panel needs refreshing.
        /// </summary>
        public void Handle(CurrentUserPermissionsChangedMessage message)
        {
            CurrentUserPermissions = message.CurrentUserPermissions;
        }

        #endregion Message Handlers

        #region IPageModalNotification Members

        /// <summary>
        /// Set only by RefreshModalNotifications, which also raises its change notification.
        /// </summary>
        public bool ShowModalNotification { get; private set; }

        public NotificationPanelType ModalNotificationType { get; private set; }

        public string ModalNotificationText { get; private set; }

        /// <summary>
        /// The id is compared with the same resource tag put into the Stopped message's text. Only
        /// that link starts the service, and every other id is ignored.
        /// </summary>
        public void OnHyperlinkClick(string hyperlinkId)
        {
            if (hyperlinkId == Common.Properties.Resources.TagStartService)
            {
                StartSystemService();
            }
        }

        #endregion IPageModalNotification Members
    }
}
