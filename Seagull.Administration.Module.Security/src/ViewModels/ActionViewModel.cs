namespace Seagull.Administration.Module.Security.ViewModels {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics.Contracts;
    using System.Linq;
    using System.Linq.Expressions;
    using Caliburn.Micro;
    using Seagull.Administration.Common;
    using Seagull.Administration.Common.Messages;
    using Seagull.Administration.Common.Models;
    using Seagull.Administration.Interfaces;
    using Seagull.Framework.Utility;
    using Seagull.Security;
    using Seagull.Wpf.Controls;
    using Seagull.Wpf.Mvvm;

    /// <summary>
    /// Base for security pages. It forwards system database and service status changes to the page,
    /// tracks the current user's permissions, and holds one permissions model per application.
    /// TViewModel must be a page that also shows modal notifications, can open the database wizard
    /// and receives permission-change messages.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public abstract class ActionViewModel<TViewModel> : 
        AdministrationModuleScreen<TViewModel>
        where TViewModel : AdministrationModuleScreen<TViewModel>, IPageModalNotification, ISystemDatabaseWizardClient, IHandle<CurrentUserPermissionsChangedMessage>
    {
        private readonly Licensing.SecurityFeature _securityFeature; // The security feature associated with this view model
        private readonly IDictionary<SecurityApplication, ApplicationActionElement> _actionSource; // The description source object
        private readonly ISystemServiceStatusModel _systemServiceStatusModel; // The system service status model object
        private readonly ISystemDbStatusModel _systemDbStatusModel; // The system database status model
        private readonly SystemDatabaseWizardHelper _systemDatabaseWizardHelper; // The system database wizard delegate helper for this viewmodel

        private ObservableDictionaryWithItemAndChangeTracking<SecurityApplication, ActionPermissionsViewModel> _applications; // The collection of applications and their corresponding permission collection models
        private AutoNotifyProperty<string> _listCaption; // The caption for the actions list (i.e., user/group specific or generic)
        private readonly AutoNotifyProperty<bool> _isEnabled; // Whether or not this viewmodel is currently enabled for data changes
        private IEnumerable<SecurityPermission> _currentUserPermissions; // The current effective permissions for the current user (for all security)

        /// <summary>
        /// The page's feature decides its editions; one permissions model is built per application of the action source.
        /// </summary>
        protected ActionViewModel(Licensing.SecurityFeature securityFeature, IDictionary<SecurityApplication, ApplicationActionElement> actionSource,
            ISystemServiceStatusModel systemServiceStatusModel, ISystemDbStatusModel systemDbStatusModel,
            SystemDatabaseWizardHelper systemDatabaseWizardHelper, IEventAggregator eventAggregator)
        {
            InitializationInProgress = true;
            _securityFeature = securityFeature;
            _actionSource = actionSource;
            _systemServiceStatusModel = systemServiceStatusModel;
            _systemDbStatusModel = systemDbStatusModel;
            _systemDatabaseWizardHelper = systemDatabaseWizardHelper;
            _listCaption = new AutoNotifyProperty<string>(() => ListCaption, NotifyOfPropertyChange, true);
            _isEnabled = new AutoNotifyProperty<bool>(() => IsEnabled, NotifyOfPropertyChange, true);

            Applications = new ObservableDictionaryWithItemAndChangeTracking<SecurityApplication, ActionPermissionsViewModel>();
            InitApplications();
            Applications.AcceptChanges();
            Applications.ItemChanged += Applications_ItemChanged;
            eventAggregator.Subscribe(this);
            InitializationInProgress = false;
        }

        ~ActionViewModel()
        {
            Applications.ItemChanged -= Applications_ItemChanged;
        }

        /// <summary>
        /// Performs module-specific initialization after construction is complete
        /// </summary>
        protected override void OnInitModule()
        {
            // Either status model may be null, so each subscription is optional. Both are removed
            // in OnDeactivate, but only when the page closes.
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
        /// Performs module-specific activities during deactivation
        /// </summary>
        /// <param name="close">Indicates whether this instance will be closed.</param>
        /// <remarks>Removing all subscribers that have 'this' as the target of the subscription (without checking). This prevents mistakes due to shared-lifetime between event rasiers and receivers.</remarks>
        protected override void OnDeactivate(bool close)
        {
            // A page that is deactivated without closing keeps its subscriptions and goes on
            // forwarding status changes.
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
        /// Handle processing that occurs when the selected context is refreshed.
        /// </summary>
        /// <remarks>We have to override this method and call it in place of the built-in context handling, because we need to define the _security feature after ContextGuids exist, but before Editions can be defined.</remarks>
        protected override void OnContextChanged()
        {
            Editions = Seagull.Security.Licensing.SupportedEditionsForFeature(_securityFeature);
            base.OnContextChanged();
        }

        /// <summary>
        /// Handles module-specific logic for saving data.
        /// </summary>
        protected override void OnSave()
        {
            // Changes are accepted only after the base save returns. If the base save throws, the
            // tracked changes remain and the page stays dirty.
            base.OnSave();
            Applications.AcceptChanges();
        }

        /// <summary>
        /// Handle change notifications from the system database status model for 
        /// database connection status and error message updates.
        /// </summary>
        /// <param name="sender">The system database status model.</param>
        /// <param name="e">The NotifyPropertyChangedEventArg.</param>
        private void OnSystemDbStatusModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Validate args
            var iModel = sender as ISystemDbStatusModel;
            // Events from any sender that is not an ISystemDbStatusModel are ignored, as are
            // changes to properties other than Status and ConnectionErrorMessage.
            if (iModel != null)
            {
                // Forward notification to the page
                if (e.PropertyName == PropertyUtility.GetPropertyName<SystemDatabaseStatus>(() => iModel.Status))
                {
                    NotifyOfPropertyChange<SystemDatabaseStatus>(() => SystemDatabaseStatus);
                    // Each forwarded change also rebuilds the page's modal notification, so the
                    // panel follows the latest status or error text.
                    RefreshModalNotifications();
                }
                // Forward error message to the page
                if (e.PropertyName == PropertyUtility.GetPropertyName<string>(() => iModel.ConnectionErrorMessage))
                {
                    NotifyOfPropertyChange<string>(() => ConnectionErrorMessage);
                    RefreshModalNotifications();
                }
            }
        }

        /// <summary>
        /// Handle notifications of changes to property values on any instance of ActionPermissionsViewModel.
        /// </summary>
        /// <param name="sender">The applications collection.</param>
        /// <param name="e">The PropertyChangedExEventArgs.</param>
        /// <remarks>Received from the ObservableDictionaryWithItemAndChangeTracking, when we are monitoring changes to the collection.</remarks>
        private void Applications_ItemChanged(object sender, PropertyChangedExEventArgs e)
        {
            var permissions = e.ChangedInstance as ActionPermissionsViewModel;
            if (permissions != null)
            {
                // Only a change to Actions marks the page dirty. Other item changes still refresh
                // AllPermissions below.
                if (e.PropertyName == PropertyUtility.GetPropertyName<uint>(() => permissions.Actions))
                {
                    // The flag is only ever turned on here, never off. Changes made while
                    // initialization is in progress are not counted as user edits.
                    HasDataChanged |= !InitializationInProgress;
                }
                // AllPermissions is rebuilt on every read, so this notification makes bindings
                // fetch a new list.
                NotifyOfPropertyChange<List<ActionPermissionViewModel>>(()=>AllPermissions);
            }
        }

        /// <summary>
        /// Completes initialization of the _applications member.
        /// </summary>
        private void InitApplications()
        {
            var applicationActions = from a in _actionSource.Values.Cast<ApplicationActionElement>()
                                     where a.Application != SecurityApplication.None
                                     select a;
            // Initialize the applications dictionary, being sure the permissions enabled by default for this application are assigned accordingly
            foreach (var value in applicationActions)
            {
                Applications.Add(value.Application, new ActionPermissionsViewModel(value));
            }
        }

        /// <summary>
        /// Handle change notifications from the SQL system service status for service state updates.
        /// </summary>
        /// <param name="sender">The system service status model.</param>
        /// <param name="e">The NotifyPropertyChangedEventArg.</param>
        private void OnSystemServiceStatusModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Validate args
            var iModel = sender as ISystemServiceStatusModel;
            // Only Status changes are forwarded, and only when the sender is an
            // ISystemServiceStatusModel.
            if (iModel != null && e.PropertyName == PropertyUtility.GetPropertyName<SystemServiceStatus>(() => iModel.Status))
            {
                // Forward notification to the page
                NotifyOfPropertyChange<SystemServiceStatus>(() => SystemServiceStatus);
                RefreshModalNotifications();
            }
        }

        /// <summary>
        /// Refreshes the modal notification
        /// </summary>
        protected abstract void RefreshModalNotifications();

        /// <summary>
        /// Handles a click on a hyperlink identified by the given id.
        /// </summary>
        /// <param name="hyperlinkId">The id of the clicked hyperlink.</param>
        public abstract void OnHyperlinkClick(string hyperlinkId);

        /// <summary>
        /// The model object's status (viewed as the type it was instantiated as)
        /// </summary>
        public SystemDatabaseStatus SystemDatabaseStatus
        {
            get { return _systemDbStatusModel.Status; }
        }

        /// <summary>
        /// The most recently reported error message - useful to explain and source problems with Status indicating an Error condition.
        /// </summary>
        public string ConnectionErrorMessage
        {
            get { return _systemDbStatusModel.ConnectionErrorMessage; }
        }
        /// <summary>
        /// The model object's status (viewed as the type it was instantiated as)
        /// </summary>
        public SystemServiceStatus SystemServiceStatus
        {
            get { return _systemServiceStatusModel.Status; }
        }
        /// <summary>
        /// Contains a collection of all the action permissions organized by application.
        /// </summary>
        /// <remarks>This needs to be materialized to prevent OnChange issues during collection manipulation.</remarks>        
        public ObservableDictionaryWithItemAndChangeTracking<SecurityApplication, ActionPermissionsViewModel> Applications
        {
            get { return _applications; }
            protected set
            {
                if (!ReferenceEquals(_applications,value))
                {
                    _applications = value;
                    NotifyOfPropertyChange(() => Applications);
                }
            }
        }
        /// <summary>
        /// Gets all the action permissions (across all applications)
        /// </summary>
        /// <returns>Enumeration containing ApplicationPermissionViewModel instances in the collection.</returns>
        public List<ActionPermissionViewModel> AllPermissions
        {
            get
            {
                // A new list is built on each read. OrderBy is stable, so permissions of the same
                // application keep their order from the dictionary. For example, two applications
                // with 3 and 5 permissions give a list of 8 that is grouped by application name.
                return Applications.Values
                    .SelectMany(perms => perms.Permissions.Values)
                    .OrderBy(p => p.ApplicationName)
                    .ToList();
            }
        }

        /// <summary>
        /// Gets or sets the pages dialog caption for the action selection list
        /// </summary>
        public string ListCaption
        {
            get { return _listCaption.Value; }
            set { _listCaption.Value = value; }
        }

        /// <summary>
        /// Indicates whether the user (or group) selection/action selection is currently enabled for data entry
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled.Value; }
            protected set
            {
                // The notification is refreshed on every assignment, even when the value does not
                // change.
                _isEnabled.Value = value;
                RefreshModalNotifications();
            }
        }
        public virtual bool ShowSystemDbConnectionError { get { return true; }}

        /// <summary>
        /// Get the current user permissions, so we can decide whether to allow page interaction or not.
        /// </summary>
        public bool CurrentUserHasRights
        {
            get
            {
                // This reads SecurityManager directly rather than CurrentUserPermissions. The
                // setter below only decides when bindings are told to re-read it.
                return SecurityManager.Instance.HasPermission(SecurityPermission.SecurityAdminUsers);
            }
        }
        protected IEnumerable<SecurityPermission> CurrentUserPermissions 
        { 
            get 
            { 
                return _currentUserPermissions;
            }
            set 
            {
                // The first assignment is always stored. After that, SequenceEqual compares in
                // order, so the same permissions in a different order still count as a change and
                // trigger notifications.
                if (_currentUserPermissions == null || !value.SequenceEqual(_currentUserPermissions))
                {
                    _currentUserPermissions = value;
                    NotifyOfPropertyChange(() => CurrentUserHasRights);
                    RefreshModalNotifications();
                }
            } 
        }

        public void CheckAll()
        {
            // The loop runs over a snapshot list, so changes raised by each IsSelected assignment
            // do not disturb the enumeration.
            foreach(var p in AllPermissions)
            {
                p.IsSelected = true;
            }
        }

        public void UncheckAll()
        {
            foreach (var p in AllPermissions)
            {
                p.IsSelected = false;
            }
        }

        public void SelectAllForApplication(SecurityApplication application)
        {
            // The application must already be a key in Applications.
            Applications[application].SelectAll();
        }

        public void DeselectAllForApplication(SecurityApplication application)
        {
            Applications[application].DeselectAll();
        }

        #region Service Start UI support

        public void StartSystemService()
        {
            // This needs a service status model. The helper below likewise needs a wizard helper.
            Contract.Assert(_systemServiceStatusModel != null);
            _systemServiceStatusModel.StartSystemService();
        }

        #endregion Service Start UI support

        #region IPageModalNotification Implementation

        public bool ShowModalNotification { get; protected set; }
        public NotificationPanelType ModalNotificationType { get; protected set; }
        public string ModalNotificationText { get; protected set; }

        #endregion IPageModalNotification Implementation
        #region ISystemDatabaseWizardClient Implementation
        public void LaunchDatabaseWizard()
        {
            Contract.Assert(_systemDatabaseWizardHelper != null);
            _systemDatabaseWizardHelper.ShowWizard();
        }
        #endregion ISystemDatabaseWizardClient Implementation

        #region IHandle<CurrentUserPermissionsChangedMessage>
        public void Handle(CurrentUserPermissionsChangedMessage message)
        {
            // Every message is passed to the setter, which raises notifications only when the
            // permissions differ from the stored ones.
            CurrentUserPermissions = message.CurrentUserPermissions;
        }
        #endregion IHandle<CurrentUserPermissionsChangedMessage>
    }
}
