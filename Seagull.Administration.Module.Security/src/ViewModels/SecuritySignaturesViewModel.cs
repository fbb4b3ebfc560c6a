/*
 * Backs the electronic signatures page and hands the shared page behaviour to ActionViewModel,
 * which it gives the signing licence feature, the model's digital signature rights, the status
 * models and the wizard helper. It copies the security model's IsSecurityEnabled into IsEnabled,
 * saves the shared SecurityModel with error dialogs, and overrides the banner and hyperlink
 * handling. The banner follows the same priority as the encryption page: missing permission first,
 * then the service state when security is off, then the database state when security is on with
 * database storage.
 */
using System;
using Caliburn.Micro;
using Seagull.Administration.Common;
using Seagull.Administration.Common.Messages;
using Seagull.Administration.Common.Models;
using Seagull.Administration.Module.Security.Properties;
using Seagull.Administration.Module.Security.Services;
using Seagull.Framework.Utility;
using Seagull.Security;
using Seagull.Wpf.Mvvm.Services;

namespace Seagull.Administration.Module.Security.ViewModels
{
    public class SecuritySignaturesViewModel : ActionViewModel<SecuritySignaturesViewModel>, IPageModalNotification, ISystemDatabaseWizardClient,
        IHandle<CurrentUserPermissionsChangedMessage>
    {
        #region Private Members
        private readonly SecurityModel _securityModel;
        private readonly INotification _notification;
        #endregion

        /// <summary>
        /// The base class takes the licence feature, the rights and the status services; this class
        /// keeps only the security model and the notification service itself.
        /// </summary>
        public SecuritySignaturesViewModel(SecurityModel securityModel, ISystemServiceStatusModel systemServiceStatusModel, ISystemDbStatusModel systemDbStatusModel, INotification notification, IEventAggregator eventAggregator, SystemDatabaseWizardHelper systemDatabaseWizardHelper)
            : base(Licensing.SecurityFeature.Signing, securityModel.DigitalSignatureRights, systemServiceStatusModel, systemDbStatusModel, systemDatabaseWizardHelper, eventAggregator)
        {
            _securityModel = securityModel;
            _notification = notification;

            DisplayName = Resources.SecuritySignaturesViewModel_DisplayName;
            Category = Interfaces.AdministrationModuleCategories.SecurityCategory;
            PageId = "Security/ElectronicSignatures";
            SortKey = Resources.SecuritySignaturesViewModel_SortKey;
            ListCaption = Resources.SecuritySignaturesViewModel_ListCaption;
            IsRoot = false;
            HelpPath = GetHelpPath();
            HelpKeyword = "Sec_ElectronicSig_Overview.html";

            // The handler is attached before IsSecurityEnabled is read, so later toggles through
            // the shared model keep IsEnabled current.
            _securityModel.PropertyChanged += SecurityModel_PropertyChanged;
            IsEnabled = _securityModel.IsSecurityEnabled;
        }

        #region Private Methods
        private string GetHelpPath()
        {
            return HelpUtility.GetLocalizedHelpFilePath(@"Help\AdminConsole.chm");
        }

        /// <summary>
        /// Copies IsSecurityEnabled only; other model properties are ignored.
        /// </summary>
        private void SecurityModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => _securityModel.IsSecurityEnabled))
            {
                IsEnabled = _securityModel.IsSecurityEnabled;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Reports false whatever the database state is.
        /// </summary>
        public override bool ShowSystemDbConnectionError
        {
            get { return false; }
        }

        /// <summary>
        /// base.OnSave is called only after the model has saved without throwing; after a failure,
        /// or when CanSave is false, the base is not called.
        /// </summary>
        protected override void OnSave()
        {
            if (CanSave)
            {
                try
                {
                    _securityModel.Save();
                    base.OnSave();
                }
                catch (UnauthorizedAccessException ue)
                {
                    // Access denial gets its own message; both error dialogs use the storage
                    // page's header.
                    string message = string.Format(Resources.Security_UnauthorizedAccessException_Save, ue.Message);
                    _notification.Notify(message, Resources.SecurityStorageView_SecurityStorageHeader, Wpf.Mvvm.Services.NotificationResultOption.Ok, NotificationImage.Error);
                }
                catch (Exception ex)
                {
                    string message = string.Format(Resources.Security_GeneralException_Save, ex.Message);
                    _notification.Notify(message, Resources.SecurityStorageView_SecurityStorageHeader, Wpf.Mvvm.Services.NotificationResultOption.Ok, NotificationImage.Error);
                }
            }
        }

        /// <summary>
        /// Replaces the base banner logic. ShowModalNotification is reset before the switches, so a
        /// state without a case hides the banner but keeps the last type and text.
        /// </summary>
        protected override void RefreshModalNotifications()
        {
            // The permission check comes first, so a user without the right sees only this
            // message, whatever the service or database state.
            if (!CurrentUserHasRights)
            {
                ModalNotificationType = Wpf.Controls.NotificationPanelType.Error;
                string username = System.Security.Principal.WindowsIdentity.GetCurrent().Name ?? string.Empty;
                ModalNotificationText = SecurityMessage.GetDescription(SecurityMessage.MsgNum.User_DoesNotHaveThatRight_1015, username, SecurityManager.SecurityPermissionText(SecurityPermission.SECURITY_SIGNATURES_CONFIGURE_917505), SecurityManager.SecurityApplicationText(SecurityPermission.SECURITY_SIGNATURES_CONFIGURE_917505));
                ShowModalNotification = true;
            }
            else
            {
                ShowModalNotification = false;
                // Example: with security off and the service Starting, a WarningLight banner with
                // the service-starting text is shown.
                if (!IsEnabled)
                {
                    switch (SystemServiceStatus)
                    {
                        case SystemServiceStatus.Missing:
                            ModalNotificationType = Wpf.Controls.NotificationPanelType.Warning;
                            ModalNotificationText = string.Format(Common.Properties.Resources.ComponentNotInstalled, Common.Properties.Resources.SystemServiceName);
                            ShowModalNotification = true;
                            break;
                        case SystemServiceStatus.Stopped:
                            ModalNotificationType = Wpf.Controls.NotificationPanelType.Error;
                            ModalNotificationText = string.Format(Common.Properties.Resources.ServiceNotRunning, Common.Properties.Resources.SystemServiceName, Common.Properties.Resources.TagStartService);
                            ShowModalNotification = true;
                            break;
                        case SystemServiceStatus.Starting:
                            ModalNotificationType = Wpf.Controls.NotificationPanelType.WarningLight;
                            ModalNotificationText = string.Format(Common.Properties.Resources.ServiceStarting, Common.Properties.Resources.SystemServiceName);
                            ShowModalNotification = true;
                            break;
                        case SystemServiceStatus.Stopping:
                            ModalNotificationType = Wpf.Controls.NotificationPanelType.Error;
                            ModalNotificationText = string.Format(Common.Properties.Resources.ServiceStopping, Common.Properties.Resources.SystemServiceName);
                            ShowModalNotification = true;
                            break;
                        case SystemServiceStatus.Installed:
                            ModalNotificationType = Wpf.Controls.NotificationPanelType.WarningLight;
                            ModalNotificationText = string.Format(Resources.FunctionalityNotAvailableNoSecurity, Resources.SecuritySignaturesViewModel_DisplayName, Resources.SecurityStorageViewModel_DisplayName, Resources.SecurityStorageView_IsSecurityEnabled);
                            ShowModalNotification = true;
                            break;
                        default:
                            break;
                    }
                }
                else if (_securityModel.StorageMethod == SecurityStorageElement.MethodOption.Database)
                {
                    // Reached only when security is on and the storage method is the database.
                    switch (SystemDatabaseStatus)
                    {
                        case SystemDatabaseStatus.NotExists:
                            ModalNotificationType = Wpf.Controls.NotificationPanelType.Error;
                            ModalNotificationText = string.Format(Resources.SystemDbDoesNotExist2, Common.Properties.Resources.TagRunSystemDbWizard, Resources.SystemDatabaseWizard);
                            ShowModalNotification = true;
                            break;
                        case SystemDatabaseStatus.ConnectionError:
                            ModalNotificationType = Wpf.Controls.NotificationPanelType.Warning;
                            ModalNotificationText = string.Format(Common.Properties.Resources.SystemDbConnectionError, ConnectionErrorMessage);
                            ShowModalNotification = true;
                            break;
                        case SystemDatabaseStatus.Initialized:
                            ShowModalNotification = false;
                            break;
                    }
                }
            }
            // The banner properties are announced by hand after every refresh.
            NotifyOfPropertyChange(() => ModalNotificationType);
            NotifyOfPropertyChange(() => ModalNotificationText);
            NotifyOfPropertyChange(() => ShowModalNotification);
        }

        /// <summary>
        /// Sends banner links to the base-class actions by their resource tag; any other id is
        /// ignored.
        /// </summary>
        public override void OnHyperlinkClick(string hyperlinkId)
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
    }
}
