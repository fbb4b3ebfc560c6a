/*
 * Drives the security logging page of the administration console. The constructor hands the
 * logging rights from the shared security model to the base page and subscribes to that model.
 * Changes to the model's IsSecurityEnabled flag are then copied into IsEnabled, and the page's
 * notification banner is rebuilt. RefreshModalNotifications picks the banner's severity and text
 * from four things: the user's rights, the enabled state, the system service status and the system
 * database status, together with the storage method. Hyperlinks in those messages carry tag
 * resources as ids, and OnHyperlinkClick maps those ids back to starting the service or launching
 * the database wizard. Saving is delegated to the security model, and any failure is shown as an
 * error dialog.
 */
namespace Seagull.Administration.Module.Security.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Security.Principal;

    using Seagull.Administration.Common;
    using Seagull.Administration.Common.Messages;
    using Seagull.Administration.Common.Models;
    using Seagull.Administration.Interfaces;
    using Seagull.Administration.Module.Security.Properties;
    using Seagull.Framework.Utility;
    using Seagull.Framework.Wpf.Mvvm.Screen;
    using Seagull.Security;
    using static Seagull.Security.Licensing;
    using Seagull.Wpf.Controls;
    using Seagull.Wpf.Mvvm.Services;

    using Caliburn.Micro;

    /// <summary>
    /// ViewModel class for the SecurityLogging view.
    /// </summary>
    public class SecurityLoggingViewModel : ActionViewModel<SecurityLoggingViewModel>, IPageModalNotification, ISystemDatabaseWizardClient, IHandle<CurrentUserPermissionsChangedMessage>
    {
        /// <summary>
        /// The security model shared with the base page. It supplies IsSecurityEnabled and
        /// StorageMethod for the banner logic, and it performs the actual save.
        /// </summary>
        private readonly SecurityModel _securityModel;
        /// <summary>
        /// Used only by OnSave, to report save failures in an error dialog with a single Ok button.
        /// </summary>
        private readonly INotification _notification;

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityLoggingViewModel"/> class.
        /// </summary>
        /// <param name="securityModel">An implementation of <see cref="SecurityModel"/>.</param>
        /// <param name="systemServiceStatusModel">An implementation of <see cref="ISystemServiceStatusModel"/>.</param>
        /// <param name="systemDbStatusModel">An implementation of <see cref="ISystemDbStatusModel"/>.</param>
        /// <param name="systemDatabaseWizardHelper">An implementation of <see cref="SystemDatabaseWizardHelper"/>.</param>
        /// <param name="notification">An implementation of <see cref="INotification"/>.</param>
        /// <param name="eventAggregator">An implementation of <see cref="IEventAggregator"/>.</param>
        public SecurityLoggingViewModel(
            SecurityModel securityModel,
            ISystemServiceStatusModel systemServiceStatusModel,
            ISystemDbStatusModel systemDbStatusModel,
            SystemDatabaseWizardHelper systemDatabaseWizardHelper,
            INotification notification,
            IEventAggregator eventAggregator)
            : base(SecurityFeature.Security, securityModel.LoggingRights, systemServiceStatusModel, systemDbStatusModel, systemDatabaseWizardHelper, eventAggregator)
        {
            _securityModel = securityModel;
            _notification = notification;

            DisplayName = Resources.SecurityLoggingViewModel_DisplayName;
            Category = AdministrationModuleCategories.SecurityCategory;
            // A fixed page identifier string, unlike the display texts around it, which come from
            // localized resources.
            PageId = "Security/Logging";
            SortKey = Resources.SecurityLoggingViewModel_SortKey;
            ListCaption = Resources.SecurityLoggingViewModel_ListCaption;
            IsRoot = false;
            // Resolved once at construction, so the help path does not follow any later change of
            // the help file's localization.
            HelpPath = GetHelpPath();
            HelpKeyword = "Sec_Logging.html";

            // Keeps IsEnabled in step with the model for the life of this page. The constructor
            // itself only copies the current value and does not build the banner.
            _securityModel.PropertyChanged += SecurityModel_PropertyChanged;
            IsEnabled = _securityModel.IsSecurityEnabled;
        }

        private string GetHelpPath()
        {
            // The same relative help file path is used by UserSearchViewModel, so both pages open
            // the same localized help file.
            return HelpUtility.GetLocalizedHelpFilePath("Help\\AdminConsole.chm");
        }

        private void SecurityModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is taken from an expression rather than a literal, so renaming the
            // property keeps this check valid. Notifications for any other property are ignored.
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => _securityModel.IsSecurityEnabled))
            {
                IsEnabled = _securityModel.IsSecurityEnabled;
                // A change to IsEnabled moves RefreshModalNotifications to a different branch, so
                // the banner must be rebuilt right after the flag is copied.
                RefreshModalNotifications();
            }
        }

        /// <summary>
        /// Called when the current <see cref="ScreenBase"/> instance requests to be saved.
        /// </summary>
        protected override void OnSave()
        {
            // When CanSave is false the call does nothing and shows no message.
            if (CanSave)
            {
                try
                {
                    // The model is saved first, and base.OnSave runs only if that save did not
                    // throw. After a failure the base save step is skipped.
                    _securityModel.Save();
                    base.OnSave();
                }
                catch (UnauthorizedAccessException unauthorized)
                {
                    // This catch must come before the general Exception catch, because C# rejects
                    // a catch for a derived type that follows one for its base type. It gives
                    // access denials their own message text.
                    var msg = string.Format(Resources.Security_UnauthorizedAccessException_Save, unauthorized.Message);
                    _notification.Notify(msg, Resources.SecurityStorageView_SecurityStorageHeader, NotificationResultOption.Ok, NotificationImage.Error);
                }
                catch (Exception ex)
                {
                    // Any other failure is caught as well, so a save error never escapes to the
                    // caller. The user only sees the exception's message inside the general
                    // resource text.
                    var msg = string.Format(Resources.Security_GeneralException_Save, ex.Message);
                    _notification.Notify(msg, Resources.SecurityStorageView_SecurityStorageHeader, NotificationResultOption.Ok, NotificationImage.Error);
                }
            }
        }

        /// <summary>
        /// Refreshes the modal notification.
        /// </summary>
        protected override void RefreshModalNotifications()
        {
            // Missing rights take priority over every service and database condition. In that case
            // only the authorization error is shown.
            if (!CurrentUserHasRights)
            {
                ModalNotificationType = NotificationPanelType.Error;
                // Falls back to an empty string so that the message formatting never receives a
                // null user name.
                var currentUser = WindowsIdentity.GetCurrent().Name ?? string.Empty;
                ModalNotificationText = SecurityMessage.GetDescription(
                    SecurityMessage.MsgNum.Seagull_Authorization_Test_203,
                    currentUser,
                    SecurityManager.SecurityPermissionText(SecurityPermission.Administration),
                    SecurityManager.SecurityApplicationText(SecurityPermission.Administration));
                ShowModalNotification = true;
            }
            else
            {
                // The banner is hidden first. Any status value that no case below handles
                // therefore leaves it hidden, while the type and text from the previous call
                // remain set.
                ShowModalNotification = false;

                // With security disabled, the system service status is checked before the database
                // status.
                if (!IsEnabled)
                {
                    // There is no default case, so a service status other than the five listed
                    // leaves the banner hidden.
                    switch (SystemServiceStatus)
                    {
                        case SystemServiceStatus.NotInstalled:
                            ModalNotificationType = NotificationPanelType.Warning;
                            ModalNotificationText = string.Format(
                                Administration.Common.Properties.Resources.ComponentNotInstalled,
                                Administration.Common.Properties.Resources.SystemServiceName);
                            ShowModalNotification = true;
                            break;
                        case SystemServiceStatus.Stopped:
                            ModalNotificationType = NotificationPanelType.Error;
                            // TagStartService is inserted into the text and is also the hyperlink
                            // id that OnHyperlinkClick compares against to start the service.
                            ModalNotificationText = string.Format(
                                Administration.Common.Properties.Resources.ServiceNotRunning,
                                Administration.Common.Properties.Resources.SystemServiceName,
                                Administration.Common.Properties.Resources.TagStartService);
                            ShowModalNotification = true;
                            break;
                        case SystemServiceStatus.Starting:
                            ModalNotificationType = NotificationPanelType.Information;
                            ModalNotificationText = string.Format(
                                Administration.Common.Properties.Resources.ServiceStarting,
                                Administration.Common.Properties.Resources.SystemServiceName);
                            ShowModalNotification = true;
                            break;
                        case SystemServiceStatus.Stopping:
                            ModalNotificationType = NotificationPanelType.Error;
                            ModalNotificationText = string.Format(
                                Administration.Common.Properties.Resources.ServiceStopping,
                                Administration.Common.Properties.Resources.SystemServiceName);
                            ShowModalNotification = true;
                            break;
                        case SystemServiceStatus.Running:
                            // The service is running but security is disabled, so the database
                            // status selects among three informational or warning texts.
                            switch (SystemDatabaseStatus)
                            {
                                case SystemDatabaseStatus.RepositoryMissing:
                                    ModalNotificationType = NotificationPanelType.Information;
                                    ModalNotificationText = string.Format(
                                        Resources.FunctionalityNotAvailableNoSecurity,
                                        Resources.Logging,
                                        Resources.SecurityStorageViewModel_DisplayName,
                                        Resources.SecurityStorageView_IsSecurityEnabled);
                                    ShowModalNotification = true;
                                    break;
                                case SystemDatabaseStatus.ConnectionFailed:
                                    ModalNotificationType = NotificationPanelType.Warning;
                                    ModalNotificationText = string.Format(
                                        Resources.FunctionalityNotAvailableNoSecurity,
                                        Resources.Logging,
                                        Resources.SecurityEncryptionViewModel_DisplayName,
                                        Resources.SecurityStorageView_IsSecurityEnabled);
                                    ShowModalNotification = true;
                                    break;
                                // Covers Available and every other database status, so a running
                                // service with security disabled always shows a banner.
                                default:
                                    ModalNotificationType = NotificationPanelType.Information;
                                    ModalNotificationText = string.Format(
                                        Resources.FunctionalityNotAvailableNoSecurity,
                                        Resources.SecurityLoggingViewModel_DisplayName,
                                        Resources.SecurityStorageViewModel_DisplayName,
                                        Resources.SecurityStorageView_IsSecurityEnabled);
                                    ShowModalNotification = true;
                                    break;
                            }

                            break;
                    }
                }
                else if (_securityModel.StorageMethod == SecurityStorageElement.MethodOption.Database)
                {
                    switch (SystemDatabaseStatus)
                    {
                        case SystemDatabaseStatus.RepositoryMissing:
                            ModalNotificationType = NotificationPanelType.Error;
                            ModalNotificationText = string.Format(
                                Resources.SystemDbDoesNotExist2,
                                Administration.Common.Properties.Resources.TagRunSystemDbWizard);
                            ShowModalNotification = true;
                            break;
                        case SystemDatabaseStatus.ConnectionFailed:
                            ModalNotificationType = NotificationPanelType.Warning;
                            // The connection error text supplied by the base page is embedded in
                            // the message.
                            ModalNotificationText = string.Format(Administration.Common.Properties.Resources.SystemDbConnectionError, ConnectionErrorMessage);
                            ShowModalNotification = true;
                            break;
                        case SystemDatabaseStatus.Available:
                            ShowModalNotification = false;
                            break;
                    }
                }
                else
                {
                    // Security is enabled with a non-database storage method. Logging still
                    // depends on the system database, so its status is checked again, this time
                    // with logging-specific texts.
                    switch (SystemDatabaseStatus)
                    {
                        case SystemDatabaseStatus.RepositoryMissing:
                            ModalNotificationType = NotificationPanelType.Error;
                            ModalNotificationText = string.Format(
                                Resources.FeatureUnavailableNoSystemDb,
                                Resources.Logging,
                                Administration.Common.Properties.Resources.TagRunSystemDbWizard,
                                Resources.SystemDatabaseWizard);
                            ShowModalNotification = true;
                            break;
                        case SystemDatabaseStatus.ConnectionFailed:
                            ModalNotificationType = NotificationPanelType.Warning;
                            ModalNotificationText = string.Format(
                                Resources.SystemDbConnectionErrorForLogging,
                                ConnectionErrorMessage);
                            ShowModalNotification = true;
                            break;
                        case SystemDatabaseStatus.Available:
                            ShowModalNotification = false;
                            break;
                    }
                }
            }

            // All three notifications are raised together after every branch has finished. This
            // way the view re-reads the type, text and visibility as one consistent set.
            NotifyOfPropertyChange(() => ModalNotificationType);
            NotifyOfPropertyChange(() => ModalNotificationText);
            NotifyOfPropertyChange(() => ShowModalNotification);
        }

        /// <summary>
        /// Sent when a hyperlink is clicked in a user notification panel.
        /// </summary>
        /// <param name="hyperlinkId">A string identifying the hyperlink that was clicked.</param>
        public override void OnHyperlinkClick(string hyperlinkId)
        {
            // Ids are matched against the same resource strings that were inserted into the banner
            // texts. An id that matches neither tag is ignored.
            if (hyperlinkId == Administration.Common.Properties.Resources.TagStartService)
            {
                // Provided by the base page, and reached from the banner shown when the service is
                // stopped.
                StartSystemService();
            }
            else if (hyperlinkId == Administration.Common.Properties.Resources.TagRunSystemDbWizard)
            {
                // Provided by the base page, and reached from the banners shown when the system
                // database is missing.
                LaunchDatabaseWizard();
            }
        }
    }
}
