/*
 * Drives a page for editing which accounts hold security rights and for saving those rights
 * through a shared SecurityModel. Each UserRightElement in the model is wrapped in a
 * SecurityPrincipalViewModel inside a change-tracking collection, and adds and removes are applied
 * to both the list and the model's SID-keyed dictionary. A banner (the modal notification) is
 * rebuilt by RefreshModalNotifications from four inputs: the current user's rights, whether
 * security is enabled, the system service status and, for database storage, the system database
 * status. Those inputs arrive through PropertyChanged handlers on the models and a permissions
 * message from the event aggregator. InitializationInProgress gates every HasDataChanged update,
 * so setup and loading never mark the page dirty.
 */
namespace Seagull.Administration.Module.Security.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Threading;
    using System.Linq.Expressions;
    using Caliburn.Micro;
    using Seagull.Administration.Common;
    using Seagull.Administration.Common.Messages;
    using Seagull.Administration.Common.Models;
    using Seagull.Administration.Interfaces;
    using Seagull.Administration.Module.Security.Properties;
    using Seagull.Framework;
    using Seagull.Framework.Extensions;
    using Seagull.Framework.Utility;
    using Seagull.Security;
    using Seagull.Wpf.Controls;
    using Seagull.Wpf.Mvvm;
    using Seagull.Wpf.Mvvm.Services;
    using System.Security.Principal;
    using System.Windows;
    using Seagull.Administration.Module.Security.Views;

    /// <summary>
    /// The event aggregator delivers CurrentUserPermissionsChangedMessage to Handle, and the
    /// IPageModalNotification members expose the banner state that RefreshModalNotifications
    /// computes.
    /// </summary>
    public class SecurityPermissionsViewModel : AdministrationModuleScreen<SecurityPermissionsViewModel>,
        IPageModalNotification,
        ISystemDatabaseWizardClient,
        IHandle<CurrentUserPermissionsChangedMessage>
    {
        /// <summary>
        /// Shared with the rest of the page: principals added or removed here are written straight
        /// into its UserRights dictionary, and Save persists them.
        /// </summary>
        private readonly SecurityModel _securityModel;
        private readonly UserSearchViewModel _searchViewModel;
        private readonly EffectivePermissionsViewModel _effectivePermissionsViewModel;
        private readonly ISystemServiceStatusModel _systemServiceStatusModel;
        private readonly INotification _notification;
        private readonly SystemDatabaseWizardHelper _systemDatabaseWizardHelper;
        private readonly ISystemDbStatusModel _systemDbStatusModel;
        /// <summary>
        /// Each wrapper raises PropertyChanged through NotifyOfPropertyChange for the property
        /// named by the lambda it is given, so the plain setters below need no explicit
        /// notification.
        /// </summary>
        private readonly AutoNotifyProperty<bool> _isSecurityEnabled;
        private readonly AutoNotifyProperty<bool> _bypassSecurity;
        private readonly AutoNotifyProperty<SystemServiceStatus> _systemServiceStatus;
        /// <summary>
        /// Replaced only through the SecurityPrincipals setter, which also raises the property
        /// change and the dirty flag.
        /// </summary>
        private ObservableCollectionWithItemAndChangeTracking<SecurityPrincipalViewModel> _securityPrincipals;
        private SecurityPrincipalViewModel _selectedSecurityPrincipal;
        /// <summary>
        /// Stays null until the first permissions message arrives; the setter of
        /// CurrentUserPermissions compares against it to skip unchanged sets.
        /// </summary>
        private IEnumerable<SecurityPermission> _currentUserPermissions;

        /// <summary>
        /// The whole body runs with InitializationInProgress set, so the collection assignment and
        /// the seeded statuses leave HasDataChanged untouched.
        /// </summary>
        [Ninject.Inject]
        public SecurityPermissionsViewModel(SecurityModel securityModel, UserSearchViewModel searchViewModel,
            EffectivePermissionsViewModel effectivePermissionsViewModel, ISystemServiceStatusModel systemServiceStatusModel,
            ISystemDbStatusModel systemDbStatusModel, SystemDatabaseWizardHelper systemDatabaseWizardHelper,
            INotification notification, IEventAggregator eventAggregator)
        {
            InitializationInProgress = true;
            // Registers this instance so that Handle receives
            // CurrentUserPermissionsChangedMessage.
            eventAggregator.Subscribe(this);

            _securityModel = securityModel;
            _searchViewModel = searchViewModel;
            _effectivePermissionsViewModel = effectivePermissionsViewModel;
            _systemServiceStatusModel = systemServiceStatusModel;
            _systemDbStatusModel = systemDbStatusModel;
            _systemDatabaseWizardHelper = systemDatabaseWizardHelper;
            _notification = notification;
            _isSecurityEnabled = new AutoNotifyProperty<bool>(() => IsSecurityEnabled, NotifyOfPropertyChange, true);
            _bypassSecurity = new AutoNotifyProperty<bool>(() => BypassSecurity, NotifyOfPropertyChange, true);
            _systemServiceStatus = new AutoNotifyProperty<SystemServiceStatus>(() => SystemServiceStatus, NotifyOfPropertyChange, true);

            // Assigning through the property raises its change notification. While the flag is
            // set, that assignment does not count as an edit.
            SecurityPrincipals = new ObservableCollectionWithItemAndChangeTracking<SecurityPrincipalViewModel>();
            ((INotifyPropertyChanged)SecurityPrincipals).PropertyChanged += SecurityPrincipals_PropertyChanged;
            // Keeps IsSecurityEnabled in step with the model after construction. Each update also
            // rebuilds the banner.
            _securityModel.PropertyChanged += SecurityModel_PropertyChanged;

            DisplayName = Resources.SecurityPermissionsViewModel_DisplayName;
            Category = AdministrationModuleCategories.SecurityCategory;
            PageId = "Security/Permissions";
            SortKey = Resources.SecurityPermissionsViewModel_SortKey;
            IsRoot = false;
            // The page's help resolves to a localized help file plus the keyword on the next line.
            HelpPath = GetHelpPath();
            HelpKeyword = "Sec_Permissions.html";

            // The service status is seeded before IsSecurityEnabled, because the IsSecurityEnabled
            // setter rebuilds the banner and that rebuild already reads SystemServiceStatus.
            SystemServiceStatus = _systemServiceStatusModel.Status;
            IsSecurityEnabled = _securityModel.IsSecurityEnabled;
            InitializationInProgress = false;
        }

        /// <summary>
        /// Only the IsSecurityEnabled property of the model is mirrored; other model property
        /// changes are ignored here.
        /// </summary>
        private void SecurityModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => _securityModel.IsSecurityEnabled))
            {
                IsSecurityEnabled = _securityModel.IsSecurityEnabled;
            }
        }

        /// <summary>
        /// Every assignment rebuilds the banner, even when the value is unchanged.
        /// </summary>
        public bool IsSecurityEnabled
        {
            get { return _isSecurityEnabled.Value; }
            private set
            {
                _isSecurityEnabled.Value = value;
                RefreshModalNotifications();
            }
        }

        /// <summary>
        /// Set only from the command-line context in OnContextChanged. When true, the access-denied
        /// check in RefreshModalNotifications is skipped.
        /// </summary>
        public bool BypassSecurity
        {
            get { return _bypassSecurity.Value; }
            private set
            {
                _bypassSecurity.Value = value;
            }
        }

        private string GetHelpPath()
        {
            return HelpUtility.GetLocalizedHelpFilePath("Help\\AdminConsole.chm");
        }

        /// <summary>
        /// Because the flag is OR-ed in, HasDataChanged never goes back to false here. For example,
        /// the collection raising IsChanged twice (true, then false) still leaves the page dirty
        /// until OnSave clears it.
        /// </summary>
        private void SecurityPrincipals_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => SecurityPrincipals.IsChanged))
            {
                // Flags set by the collection while OnInitialize fills it are ignored, so loading
                // never counts as an unsaved edit.
                HasDataChanged |= !InitializationInProgress;
            }
        }

        /// <summary>
        /// BypassSecurity and Editions are set before the base call runs.
        /// </summary>
        protected override void OnContextChanged()
        {
            IDictionary<string, string[]> args = Context.Args;
            // Only the key's presence matters; any value passed with UnlockSecurity is ignored.
            BypassSecurity = args.Keys.Contains(GlobalCommandLineOptions.UnlockSecurity);

            // Limits the page to the editions licensed for the security feature.
            Editions = Licensing.SupportedEditionsForFeature(Licensing.SecurityFeature.Security);

            base.OnContextChanged();
        }

        protected override void OnInitialize()
        {
            // Every HasDataChanged update checks this flag; it must be cleared only after
            // base.OnInitialize so the initial load and selection leave the page clean.
            InitializationInProgress = true;

            // Principals are listed by name, so the first one selected below is alphabetical, not
            // in storage order.
            IEnumerable<UserRightElement> userRights = _securityModel.UserRights.Values.Cast<UserRightElement>().OrderBy(element => element.Name);
            // The result of SafeAdd is ignored here, unlike in AddUsers, because nothing loaded at
            // this point may mark the page dirty.
            foreach (UserRightElement userRight in userRights)
            {
                SecurityPrincipalViewModel securityPrincipal = new SecurityPrincipalViewModel(userRight);
                SecurityPrincipals.SafeAdd(securityPrincipal);
            }

            // With no rights in the model, nothing is selected and CanRemove stays false.
            if (SecurityPrincipals.Any())
            {
                SelectedSecurityPrincipal = SecurityPrincipals.First();
            }
            base.OnInitialize();

            InitializationInProgress = false;
        }

        protected override void OnInitModule()
        {
            // Both status models may be missing, so subscription is guarded; note that
            // SystemDatabaseStatus and ConnectionErrorMessage read _systemDbStatusModel without
            // such a check.
            if (_systemServiceStatusModel != null)
            {
                _systemServiceStatusModel.PropertyChanged += OnSystemServiceStatusModelPropertyChanged;
            }

            if (_systemDbStatusModel != null)
            {
                _systemDbStatusModel.PropertyChanged += OnSystemDbStatusModelPropertyChanged;
            }

            // The base call runs after both handlers are attached.
            base.OnInitModule();
        }

        /// <summary>
        /// Handlers are detached only when the screen closes; a plain deactivation keeps them so
        /// status changes still reach the banner.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            // A deactivation without close skips this block, so the handlers stay attached.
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
        /// Sender is cast rather than the field being used, so the event from whichever service
        /// model raised it is read. Unlike the rights handler, this setter does not refresh the
        /// banner, so the refresh is called explicitly.
        /// </summary>
        private void OnSystemServiceStatusModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of Status matters; other properties on the service model are ignored.
            ISystemServiceStatusModel iModel = sender as ISystemServiceStatusModel;
            if (iModel != null && e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.Status))
            {
                SystemServiceStatus = iModel.Status;
                RefreshModalNotifications();
            }
        }

        /// <summary>
        /// A single event names one property, so at most one of the two branches runs per call.
        /// Both branches re-raise the page property and then rebuild the banner.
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
                // A new connection error text refreshes the banner too, because the
                // ConnectionError panel embeds it.
                if (e.PropertyName == PropertyUtility.GetPropertyName(() => iModel.ConnectionErrorMessage))
                {
                    NotifyOfPropertyChange(() => ConnectionErrorMessage);
                    RefreshModalNotifications();
                }
            }
        }

        /// <summary>
        /// Read live from the database status model with no cached copy. The view sees changes only
        /// through the notification raised in OnSystemDbStatusModelPropertyChanged.
        /// </summary>
        public SystemDatabaseStatus SystemDatabaseStatus
        {
            get { return _systemDbStatusModel.Status; }
        }

        /// <summary>
        /// Also read live; it fills the ConnectionError banner text.
        /// </summary>
        public string ConnectionErrorMessage
        {
            get { return _systemDbStatusModel.ConnectionErrorMessage; }
        }

        /// <summary>
        /// Unlike the database status, this one is a cached copy, updated by the constructor and by
        /// the service model handler.
        /// </summary>
        public SystemServiceStatus SystemServiceStatus
        {
            get { return _systemServiceStatus.Value; }
            private set
            {
                _systemServiceStatus.Value = value;
            }
        }

        /// <summary>
        /// Nothing happens when CanSave is false. On success, the model is written first, then the
        /// collection's tracking is reset, then the dirty flag is cleared.
        /// </summary>
        protected override void OnSave()
        {
            if (CanSave)
            {
                try
                {
                    // Tracked changes are accepted only after the model saved without throwing; on
                    // failure the page stays dirty and the error goes into a dialog.
                    _securityModel.Save();
                    // AcceptChanges resets the collection's IsChanged tracking, so the next edit
                    // registers as a fresh change.
                    if (SecurityPrincipals.IsChanged)
                    {
                        SecurityPrincipals.AcceptChanges();
                    }

                    HasDataChanged = false;
                }
                catch (UnauthorizedAccessException ex)
                {
                    // The more specific UnauthorizedAccessException is caught before the general
                    // Exception, so it gets its own message text; both are shown under the storage
                    // header as an error dialog.
                    string message = string.Format(Resources.Security_UnauthorizedAccessException_Save, ex.Message);
                    _notification.Notify(message, Resources.SecurityStorageView_SecurityStorageHeader, NotificationResultOption.OK, NotificationImage.Error);
                }
                catch (Exception ex)
                {
                    string message = string.Format(Resources.Security_GeneralException_Save, ex.Message);
                    _notification.Notify(message, Resources.SecurityStorageView_SecurityStorageHeader, NotificationResultOption.OK, NotificationImage.Error);
                }
            }
        }

        /// <summary>
        /// The setter is private; the constructor is the only assignment shown, and there the
        /// initialization flag keeps the page clean.
        /// </summary>
        public ObservableCollectionWithItemAndChangeTracking<SecurityPrincipalViewModel> SecurityPrincipals
        {
            get { return _securityPrincipals; }
            private set
            {
                _securityPrincipals = value;
                NotifyOfPropertyChange(() => SecurityPrincipals);
                HasDataChanged |= !InitializationInProgress;
            }
        }

        /// <summary>
        /// Setting the selection raises only its own change. CanRemove is re-raised by Add and by
        /// the removal path instead.
        /// </summary>
        public SecurityPrincipalViewModel SelectedSecurityPrincipal
        {
            get { return _selectedSecurityPrincipal; }
            set
            {
                _selectedSecurityPrincipal = value;
                NotifyOfPropertyChange(() => SelectedSecurityPrincipal);
            }
        }

        /// <summary>
        /// Passes straight through to the model, so the value is saved along with the user rights
        /// by OnSave.
        /// </summary>
        public bool AllowLoginOverride
        {
            get { return _securityModel.AllowLoginOverride; }
            set
            {
                // Setting the same value does nothing, so rebinding does not mark the page dirty.
                if (value != _securityModel.AllowLoginOverride)
                {
                    _securityModel.AllowLoginOverride = value;

                    // CanSave is raised because the option changes what can be saved.
                    NotifyOfPropertyChange(() => CanSave);
                    NotifyOfPropertyChange(() => AllowLoginOverride);
                    HasDataChanged |= !InitializationInProgress;
                }
            }
        }

        /// <summary>
        /// A null dialog result is treated like Cancel, so only an explicit true adds the selected
        /// accounts.
        /// </summary>
        public void Add()
        {
            bool? dialogResult = _searchViewModel.ShowDialog();

            if (dialogResult ?? false)
            {
                AddUsers(_searchViewModel.SelectedResults);
                // The count may have grown past one, which can enable removal.
                NotifyOfPropertyChange(() => CanRemove);
            }
        }

        /// <summary>
        /// Each new account is added both as a principal view model and as a UserRightElement in
        /// the model, so the list and the model stay in step for Save.
        /// </summary>
        private void AddUsers(IEnumerable<UserAccountViewModel> users)
        {
            foreach (UserAccountViewModel u in UsersNotInSecurityPrincipals(users))
            {
                // The element is built from the account's name, domain, caption, SID and account
                // type, and its SID becomes the model dictionary key.
                UserRightElement userRight = new UserRightElement(u.Name, u.Domain, u.Caption, u.SID, u.AccountType);

                bool userWasAdded = SecurityPrincipals.SafeAdd(new SecurityPrincipalViewModel(userRight));
                // The model dictionary is keyed by SID, so a SID already present is left as it is
                // rather than added twice.
                if (!_securityModel.UserRights.ContainsKey(userRight.SID))
                {
                    _securityModel.UserRights.Add(userRight.SID, userRight);
                }

                // Adding during initialization must not mark the page dirty; outside it, the flag
                // is raised only when SafeAdd actually put the principal in the list.
                HasDataChanged |= InitializationInProgress ? false : userWasAdded;
            }
        }

        /// <summary>
        /// Always acts on the current selection; the view is expected to enable this only while
        /// CanRemove is true.
        /// </summary>
        public void Remove()
        {
            NotifyAndRemoveSecurityPrincipal(SelectedSecurityPrincipal);
        }

        /// <summary>
        /// Removes the principal from both the view list and the model dictionary by SID, so the
        /// removal is persisted on the next Save.
        /// </summary>
        private void RemoveSecurityPrincipal(SecurityPrincipalViewModel principalToRemove)
        {
            SecurityPrincipals.Remove(principalToRemove);
            _securityModel.UserRights.Remove(principalToRemove.SID);
            HasDataChanged |= !InitializationInProgress;
        }

        private void NotifyAndRemoveSecurityPrincipal(SecurityPrincipalViewModel principalToRemove)
        {
            // Only an explicit Yes removes; No or closing the dialog leaves the list untouched.
            const NotificationResult result = NotificationResult.Yes;

            NotificationResult reply = _notification.Notify(
                Resources.SecurityPermissionsViewModel_NotifyAndRemoveSecurityPrincipal,
                 DisplayName,
                 NotificationResultOption.YesNo,
                 NotificationImage.Warning);

            if (reply == result)
            {
                // For example, with three principals, removing index 2 gives index 1, which is the
                // new last item. Removing index 0 keeps index 0, which then holds the former
                // second item.
                int principal2RemoveIndex = SecurityPrincipals.IndexOf(principalToRemove);
                // When the principal is last in the list the index steps back one, so after
                // removal it points at the new last item; otherwise the item that slides into the
                // removed slot becomes selected.
                if (principal2RemoveIndex >= (SecurityPrincipals.Count - 1))
                {
                    principal2RemoveIndex--;
                }

                RemoveSecurityPrincipal(principalToRemove);

                // CanRemove keeps at least two principals before removal, so the adjusted index is
                // always within the shrunk list here; a direct call with a single principal would
                // leave the index at -1 and ElementAt would throw.
                SelectedSecurityPrincipal = SecurityPrincipals.ElementAt(principal2RemoveIndex);
                // The count has shrunk, which may disable further removal.
                NotifyOfPropertyChange(() => CanRemove);
            }
        }

        public bool CanRemove
        {
            get
            {
                if (SelectedSecurityPrincipal == null)
                    return false;

                // The last remaining principal can never be removed, so the list is never empty
                // through the UI.
                if (SecurityPrincipals.Count <= 1)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Each candidate is compared against every shown principal, so the cost grows with both
        /// list sizes.
        /// </summary>
        private IEnumerable<UserAccountViewModel> UsersNotInSecurityPrincipals(IEnumerable<UserAccountViewModel> users)
        {
            // Accounts whose SID is already shown are filtered out, so adding the same user twice
            // is a no-op.
            return users.Where(u => SecurityPrincipals.All(sp => sp.SID != u.SID));
        }

        /// <summary>
        /// Passing null as the principal opens the effective-permissions dialog without a
        /// preselected principal, unlike EffectivePermissionsForPrincipal.
        /// </summary>
        public void ShowEffectivePermissions()
        {
            _effectivePermissionsViewModel.ShowDialog(SecurityPrincipals, null);
        }

        /// <summary>
        /// Per-item commands such as this one ignore a null principal, so firing one without an
        /// item does nothing.
        /// </summary>
        public void AllowAllForPrincipal(SecurityPrincipalViewModel principal)
        {
            if (principal != null)
            {
                principal.AllowAll();
            }
        }

        public void DenyAllForPrincipal(SecurityPrincipalViewModel principal)
        {
            if (principal != null)
            {
                principal.DenyAll();
            }
        }

        public void DeselectAllForPrincipal(SecurityPrincipalViewModel principal)
        {
            if (principal != null)
            {
                principal.DeselectAll();
            }
        }

        public void ResetToDefaultsForPrincipal(SecurityPrincipalViewModel principal)
        {
            if (principal != null)
            {
                principal.ResetToDefaults();
            }
        }

        /// <summary>
        /// Applies the same more-than-one rule as CanRemove, but for the given item rather than the
        /// selection, and still asks for confirmation before removing.
        /// </summary>
        public void RemovePrincipal(SecurityPrincipalViewModel principal)
        {
            if (principal != null && SecurityPrincipals.Count > 1)
            {
                NotifyAndRemoveSecurityPrincipal(principal);
            }
        }

        public void EffectivePermissionsForPrincipal(SecurityPrincipalViewModel principal)
        {
            // Opens the same dialog as ShowEffectivePermissions with the given principal
            // preselected.
            _effectivePermissionsViewModel.ShowDialog(SecurityPrincipals, principal);
        }

        /// <summary>
        /// Reached from the wizard link in the DoesNotExist banner via OnHyperlinkClick.
        /// </summary>
        public void LaunchDatabaseWizard()
        {
            _systemDatabaseWizardHelper.ShowWizard();
        }

        /// <summary>
        /// Called from the IsSecurityEnabled setter, the status handlers and
        /// CurrentUserPermissions. Each call recomputes the whole banner from current state rather
        /// than patching it.
        /// </summary>
        private void RefreshModalNotifications()
        {
            // The panel is hidden first so that any status without a matching case below leaves
            // nothing shown from an earlier refresh.
            ShowModalNotification = false;

            // The rights check comes first, so a user without Create, Read and Update sees only
            // the access-denied panel, even when the service or database is also down. The
            // UnlockSecurity command-line option skips it.
            if (!CurrentUserHasRights && !BypassSecurity)
            {
                ModalNotificationType = NotificationPanelType.IsError | NotificationPanelType.DisplayHyperlinks;

                // A null name falls back to an empty string so that formatting the message still
                // succeeds.
                string currentUser = WindowsIdentity.GetCurrent().Name ?? string.Empty;

                // The message names the current Windows account and the text for the Create, Read
                // and Update permissions that CurrentUserHasRights checks.
                ModalNotificationText =
                    SecurityMessage.GetDescription(
                        SecurityMessage.MsgNum.COMMON_SEC_MANAGEER_ACCESS_DENIED,
                       currentUser,
                      SecurityManager.SecurityPermissionText(SecurityPermission.Create |
                                                             SecurityPermission.Read |
                                                             SecurityPermission.Update) ,
                     SecurityManager.SecurityApplicationText(SecurityPermission.Create |
                                                             SecurityPermission.Read |
                                                             SecurityPermission.Update))
                                                          ;
                ShowModalNotification = true;
            }
            else
            {
            // Service states are reported only while security is disabled. With security enabled,
            // only database storage is checked, and any other storage method leaves the banner
            // hidden.
            if (!IsSecurityEnabled)
            {
                switch (SystemServiceStatus)
                {
                    case SystemServiceStatus.NotInstalled:
                        ModalNotificationType = NotificationPanelType.IsInformation;
                        ModalNotificationText = string.Format(Administration.Common.Properties.Resources.ComponentNotInstalled,
                                                              Administration.Common.Properties.Resources.SystemServiceName);
                        ShowModalNotification = true;
                        break;

                    case SystemServiceStatus.Inactive:
                        // This text embeds the start-service tag, which OnHyperlinkClick maps to
                        // StartSystemService.
                        ModalNotificationType = NotificationPanelType.IsError | NotificationPanelType.DisplayHyperlinks;
                        ModalNotificationText = string.Format(Administration.Common.Properties.Resources.ServiceNotRunning,
                                                              Administration.Common.Properties.Resources.SystemServiceName,
                                                              Administration.Common.Properties.Resources.TagStartService);
                        ShowModalNotification = true;
                        break;

                    case SystemServiceStatus.Starting:
                        ModalNotificationType = NotificationPanelType.IsWarning;
                        ModalNotificationText = string.Format(Administration.Common.Properties.Resources.ServiceStarting,
                                                              Administration.Common.Properties.Resources.SystemServiceName);
                        ShowModalNotification = true;
                        break;

                    case SystemServiceStatus.Stopping:
                        // Stopping is shown as an error with links, although its text does not use
                        // the start-service tag.
                        ModalNotificationType = NotificationPanelType.IsError | NotificationPanelType.DisplayHyperlinks;
                        ModalNotificationText = string.Format(Administration.Common.Properties.Resources.ServiceStopping,
                                                              Administration.Common.Properties.Resources.SystemServiceName);
                        ShowModalNotification = true;
                        break;

                    case SystemServiceStatus.Disabled:
                        // With the service disabled, the banner points to the storage page's
                        // setting for enabling security.
                        ModalNotificationType = NotificationPanelType.IsWarning;
                        ModalNotificationText = string.Format(Resources.FunctionalityNotAvailableNoSecurity,
                                                               Resources.SecurityPermissionsViewModel_DisplayName,
                                                               Resources.SecurityStorageViewModel_DisplayName,
                                                               Resources.SecurityStorageView_IsSecurityEnabled);
                        ShowModalNotification = true;
                        break;
                }
            }
            else if (_securityModel.StorageMethod == SecurityStorageElement.MethodOption.Database)
            {
                switch (SystemDatabaseStatus)
                {
                    case SystemDatabaseStatus.DoesNotExist:
                        ModalNotificationType = NotificationPanelType.IsError | NotificationPanelType.DisplayHyperlinks;
                        // This text embeds the wizard tag, which OnHyperlinkClick maps to
                        // LaunchDatabaseWizard.
                        ModalNotificationText = string.Format(Resources.SystemDbDoesNotExist2, Administration.Common.Properties.Resources.TagRunSystemDbWizard, Resources.SystemDatabaseWizard);
                        ShowModalNotification = true;
                        break;

                    case SystemDatabaseStatus.ConnectionError:
                        ModalNotificationType = NotificationPanelType.IsInformation;
                        // The banner embeds the live ConnectionErrorMessage, which is why a new
                        // error text triggers a refresh.
                        ModalNotificationText = string.Format(Administration.Common.Properties.Resources.SystemDbConnectionError, ConnectionErrorMessage);
                        ShowModalNotification = true;
                        break;

                    case SystemDatabaseStatus.Ok:
                        // An Ok database keeps the banner hidden.
                        ShowModalNotification = false;
                        break;
                }
            }
            }

            // The three modal properties are auto-properties with private setters, so the view
            // learns of changes only through these explicit notifications.
            NotifyOfPropertyChange(() => ModalNotificationType);
            NotifyOfPropertyChange(() => ModalNotificationText);
            NotifyOfPropertyChange(() => ShowModalNotification);
        }

        /// <summary>
        /// Reached only through the start-service link in the Inactive banner.
        /// </summary>
        private void StartSystemService()
        {
            _systemServiceStatusModel.StartSystemService();
        }

        /// <summary>
        /// Queried from SecurityManager each time it is read rather than cached, so re-raising it
        /// after a permissions message makes the view re-read the current answer.
        /// </summary>
        public bool CurrentUserHasRights
        {
            get { return SecurityManager.Instance.HasPermission(SecurityPermission.Create | SecurityPermission.Read | SecurityPermission.Update); }
        }

        /// <summary>
        /// The stored permissions are used only to detect a change; the banner and
        /// CurrentUserHasRights still read SecurityManager directly.
        /// </summary>
        private IEnumerable<SecurityPermission> CurrentUserPermissions
        {
            get
            {
                return _currentUserPermissions;
            }
            set
            {
                // Only a changed permission set refreshes the banner and re-raises
                // CurrentUserHasRights and BypassSecurity; the first value is always taken because
                // nothing is stored yet. A null incoming value with a stored list throws in
                // SequenceEqual.
                if (_currentUserPermissions == null || !value.SequenceEqual(_currentUserPermissions))
                {
                    _currentUserPermissions = value;
                    RefreshModalNotifications();

                    NotifyOfPropertyChange(() => CurrentUserHasRights);
                    NotifyOfPropertyChange(() => BypassSecurity);
                }
            }
        }

        #region IPageModalNotification
        /// <summary>
        /// Computed only by RefreshModalNotifications; the view reads these three properties as the
        /// banner's visibility, style and text.
        /// </summary>
        public bool ShowModalNotification { get; private set; }
        public NotificationPanelType ModalNotificationType { get; private set; }
        public string ModalNotificationText { get; private set; }

        /// <summary>
        /// Link ids that match neither tag are ignored.
        /// </summary>
        public void OnHyperlinkClick(string hyperlinkId)
        {
            // Link ids are compared with the same resource tags placed in the notification texts,
            // so the tags and these branches must stay in step.
            if (hyperlinkId == Administration.Common.Properties.Resources.TagStartService)
            {
                StartSystemService();
            }
            else if (hyperlinkId == Administration.Common.Properties.Resources.TagRunSystemDbWizard)
            {
                LaunchDatabaseWizard();
            }
        }
        #endregion

        /// <summary>
        /// Routing through the CurrentUserPermissions setter means a message with an unchanged
        /// permission set causes no banner refresh.
        /// </summary>
        public void Handle(CurrentUserPermissionsChangedMessage message)
        {
            CurrentUserPermissions = message.CurrentUserPermissions;
        }
    }
}
