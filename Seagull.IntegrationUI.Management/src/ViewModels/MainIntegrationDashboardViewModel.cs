/*
 * Hosts the management dashboard as a Caliburn.Micro conductor that switches between a
 * connection-error page, a servers page and an integrations page, with one of them active at a
 * time. Initialization builds a server model for each connection, plus three monitors for it: one
 * for collections, one for file changes and one for the service connection. The monitors call back
 * onto the UI thread to refresh content and choose the page again. ServiceRunning is guarded by a
 * lock, and ActivatePageView uses it to decide between the error page with a modal notice and the
 * requested page; _activePageID then drives the title, navigation bar and back-button properties.
 * Event aggregator messages select servers or integrations and forward playback requests to a
 * service client built from the active server's connection info.
 */
using Caliburn.Micro;
using Ninject;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.IntegrationUI.Management.Models;
using Seagull.IntegrationUI.Management.ViewModels.Interfaces;
using Seagull.IntegrationUI.Management.ViewModels.Messages;
using Seagull.IntegrationUI.Messaging;
using Seagull.IntegrationUI.Messaging.Models;
using Seagull.IntegrationUI.Messaging.ViewModels.Messages;
using Seagull.Services.Integration;
using Seagull.Services.Integration.Management;
using Seagull.Wpf.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Seagull.IntegrationUI.Management.ViewModels
{
    /// <summary>
    /// Handles six message types from the shared event aggregator, to which the constructor
    /// subscribes this instance.
    /// </summary>
    public class MainIntegrationDashboardViewModel :
        Conductor<Screen>.Collection.OneActive,
        IHandle<SelectIntegrationMessage>,
        IHandle<ChangeViewModelMessage>,
        IHandle<SelectIntegrationServerMessage>,
        IHandle<DeletedIntegrationFileMessage>,
        IHandle<PlaybackIntegrationMessage>,
        IHandle<PlaybackActionMessage>
    {

        #region constructor

        /// <summary>
        /// Resolves its collaborators through the IoC service locator instead of constructor
        /// parameters. Items starts with only the error page; the servers and integrations pages
        /// are created later by InitializePageViewModels.
        /// </summary>
        [Inject]
        public MainIntegrationDashboardViewModel()
        {            
            //set this to true until we get our first response from the server so that we get a "Starting the Integration Service" message
            this.WindowsServiceCheckEnabled = true;

            // _modelRoot is read once here, but several methods below resolve ModelRoot again at
            // call time.
            _eventAggregator = IoC.Get<IEventAggregator>();
            _modelRoot = IoC.Get<ModelRoot>();
            _serviceConnectionErrorViewModel = IoC.Get<ServiceConnectionErrorViewModel>();
            // ConductWith ties the error page's activation and deactivation to this conductor's
            // own lifecycle.
            _serviceConnectionErrorViewModel.ConductWith(this);

            //startup page
            this.Items.Add(_serviceConnectionErrorViewModel);
            _integrationServerCollection = _modelRoot.IntegrationServerCollection;

            // Subscribing last means no handler can run before the fields above are assigned.
            _eventAggregator.Subscribe(this);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Returns to the servers page. The setter re-runs ActivatePageView, which updates
        /// _activePageID and the view properties.
        /// </summary>
        public void Back()
        {
            this.ActivePageViewModel = _integrationServersPageViewModel;
        }

        /// <summary>
        /// Invoked on the UI thread by the connection monitor's running callback, after the page
        /// has been chosen again; it may be left null.
        /// </summary>
        public Action OnIntegrationServiceRunning { get; set; }

        /// <summary>
        /// Invoked on the UI thread by the connection monitor's stopped callback, after collection
        /// monitoring has been disabled; it may be left null.
        /// </summary>
        public Action OnIntegrationServiceStopped { get; set; }

        #endregion


        #region public properties      
        
        /// <summary>
        /// Stays null until InitializePageViewModels has created the servers page.
        /// </summary>
        public IntegrationServerCollectionViewModel IntegrationServerCollectionViewModel
        {
            get
            {                
                if (_integrationServersPageViewModel == null)
                    return null;

                return _integrationServersPageViewModel.IntegrationServerCollectionViewModel;
            }
        }

        /// <summary>
        /// Back navigation is offered only while the integrations page is active. Every other page
        /// ID, including both error pages, gives false.
        /// </summary>
        public bool CanBack
        {
            get
            {
                switch (_activePageID)
                {
                    case PageIdentifiers.Integrations:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// The server drop-down shows on the servers page and on the two connection-problem pages.
        /// It is hidden on the pages that work inside a single server's integrations.
        /// </summary>
        public Visibility IntegrationServerDropDownVisibility
        {
            get
            {
                switch (_activePageID)
                {
                    case PageIdentifiers.NoService:
                    case PageIdentifiers.NoServerConnection:
                    case PageIdentifiers.IntegrationServers:
                        return Visibility.Visible;
                    case PageIdentifiers.NoIntegrations:
                    case PageIdentifiers.LoadIntegrations:
                    case PageIdentifiers.Integrations:
                    default:
                        return Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Read through ServiceRunning. While it is false, the dashboard treats the service as
        /// running whatever the monitors report.
        /// </summary>
        public bool WindowsServiceCheckEnabled { get; set; }

        private bool _showNavigationButton = true;

        /// <summary>
        /// Combines the caller's preference with CanBack, so setting it true still hides the button
        /// outside the integrations page. UpdateViewProperties raises its change again whenever the
        /// page changes.
        /// </summary>
        public bool ShowNavigationButton
        {
            get 
            {
                return _showNavigationButton && CanBack;
            }
            set
            {
                _showNavigationButton = value;
                NotifyOfPropertyChange(() => ShowNavigationButton);
            }
        }

        private bool _showNavigationBarInternal = true;

        /// <summary>
        /// Set by UpdateViewProperties for each page ID: false for the no-integrations and servers
        /// pages, true for all the others.
        /// </summary>
        public bool ShowNavigationBarInternal
        {
            get { return _showNavigationBarInternal; }
            set
            {
                _showNavigationBarInternal = value;
                NotifyOfPropertyChange(() => ShowNavigationBarInternal);
            }
        }       

        /// <summary>
        /// Builds a new list on every read by joining each server's history filter list in
        /// collection order. For example, servers holding 3 and 2 filters give 5 items, with the
        /// first server's three first. Adding to or removing from the returned list does not change
        /// the models.
        /// </summary>
        public List<HistoryFilterItem> HistoryFilterItems
        {
            get
            {
                var list = new List<HistoryFilterItem>();
                var modelRoot = IoC.Get<ModelRoot>();

                foreach (var server in modelRoot.IntegrationServerCollection)
                {
                    foreach (var filterItem in server.IntegrationFileCollection.HistoryFilterList)
                    {
                        list.Add(filterItem);
                    }
                }

                return list;
            }
        }
        #endregion

        #region Modal Notification for page

        /// <summary>
        /// The three modal properties have private setters and are changed only by
        /// ActivatePageView. The notice is shown with the Error type and the connect-error text
        /// while the service is not running, and hidden otherwise.
        /// </summary>
        private bool _showModelNotification = false;

        public bool ShowModalNotification
        {
            get { return _showModelNotification; }
            private set
            {
                _showModelNotification = value;
                NotifyOfPropertyChange(() => ShowModalNotification);
            }
        }

        /// <summary>
        /// Error is also the only type ActivatePageView ever assigns.
        /// </summary>
        private NotificationPanelType _modalNotificationPanelType = NotificationPanelType.Error;

        public NotificationPanelType ModalNotificationType
        {
            get { return _modalNotificationPanelType; }
            private set
            {
                _modalNotificationPanelType = value;
                NotifyOfPropertyChange(() => ModalNotificationType);
            }
        }

        private string _modalNotificationText = string.Empty;

        public string ModalNotificationText
        {
            get { return _modalNotificationText; }
            private set
            {
                _modalNotificationText = value;
                NotifyOfPropertyChange(() => ModalNotificationText);
            }
        }

        #endregion
        
        #region IDashboard methods

        /// <summary>
        /// This starts up the dashboard using an application context.
        /// </summary>
        public void InitializeForAdminConsole(List<IntegrationServiceConnectionInfo> serviceConnectionInfoList)
        {
            // InitializePageViewModels reads the app source when it first creates the integrations
            // page, so that page keeps the source from the first Initialize call.
            _currentAppSource = AppSource.AdminConsole;

            var modelRoot = IoC.Get<ModelRoot>();

            // Returns before touching monitors or pages if the container yields no model root.
            if (modelRoot == null)
                return;

            // The watcher targets the local machine on the configured port, with the framework's
            // default service port as the fallback value, and is limited to the two integration
            // service sources added below.
            var messageWatcher = IoC.Get<MessageWatcher>();

            //Create the Real Time History Window Watcher that Watches for messages from the BarTender System Service.
            messageWatcher.MessageServer = Environment.MachineName;
            messageWatcher.MessageServerPort = AppConfigExtensions.Get("ServiceSettings.DefaultPort", Framework.Services.ServiceConstants.DefaultServicePort);

            //Watch for a Messages from the Integration Service
            messageWatcher.ServiceSourcesToWatch.Add("Service.Integration.Server:Service");
            messageWatcher.ServiceSourcesToWatch.Add("Service.Integration.Automation:Service");

            //Start the Watcher.
            messageWatcher.Start();

            // Servers are rebuilt from scratch. The collection is cleared, and each connection
            // info adds a server together with its three monitors. firstIntegrationServer keeps
            // the server from the first entry so it can be preselected; an empty list adds nothing
            // and skips the preselection.
            IntegrationServer firstIntegrationServer = null;
            
            modelRoot.IntegrationServerCollection.Clear();
            IntegrationServer integrationServer;
            foreach (var serviceConnectionInfo in serviceConnectionInfoList)
            {
                integrationServer = AddIntegrationServer(serviceConnectionInfo, AppSource.AdminConsole); 

                if (firstIntegrationServer == null)
                {
                    firstIntegrationServer = integrationServer;
                }
            }

            // Order matters. RefreshAllContent runs while the page view models may still be null,
            // so it only toggles collection monitoring. StartMonitors then creates the pages
            // through StartMonitoringIntegrationService and ActivatePageView, and
            // InitializePageViewModels guarantees they exist for the assignment below.
            RefreshAllContent();
            StartMonitors();
            InitializePageViewModels();

            // The server is set directly on the integrations page, and the active page does not
            // change.
            if (firstIntegrationServer != null)
            {
                //Make sure the first integration service is selected in the ui.
                _integrationsPageViewModel.IntegrationServer = firstIntegrationServer;
            }
        }

        //Initialize the Dashboard from the Integration Builder
        public void InitializeForIntegrationBuilder(Models.IntegrationServiceConnectionInfo serviceConnectionInfo)
        {
            // Unlike the admin console path, this one cancels and discards every existing monitor
            // first. Only the three monitors created for this single connection remain afterwards.
            _currentAppSource = AppSource.IntegrationBuilder;

            var modelRoot = IoC.Get<ModelRoot>();

            if (modelRoot == null)
                return;

            CancelAllMonitors();

            // The previous selection is read before the server collection is cleared, while the
            // integrations page still holds the old models. Both GUIDs stay empty unless the
            // integrations page is active with a file selected; the integration GUID also needs an
            // active integration.
            Guid integrationGUID = Guid.Empty;
            Guid integrationFileGUID = Guid.Empty;
            GetActiveIntegrationGUID(out integrationFileGUID, out integrationGUID);
           
            modelRoot.IntegrationServerCollection.Clear();          
            IntegrationServer integrationServer = AddIntegrationServer(serviceConnectionInfo, AppSource.IntegrationBuilder);

            // Collection monitors are re-enabled by the last step of RefreshAllContent.
            // StartMonitoringIntegrationService then chooses the page and enables the connection
            // monitor.
            RefreshAllContent();
            StartMonitoringIntegrationService();

            // The default choice is the only integration of the first file, when that file holds
            // exactly one. An earlier selection found again by its GUIDs overrides it.
            Models.Integration integration = GetSingleIntegrationIfOnlyOne(integrationServer);

            if (integrationGUID != Guid.Empty)
            {
                //Switch to the Integration File and Integration that was Selected before switching to the Integration Builder.

                var priorIntegration = GetIntegrationFromGUID(integrationServer, integrationFileGUID, integrationGUID);
                // If the earlier selection no longer exists on the new server, the
                // single-integration default stands, and it may be null.
                if (priorIntegration != null)
                {
                    integration = priorIntegration;
                }
            }

            if (integration != null)
            {
                // Selection goes through the aggregator, so Handle(SelectIntegrationMessage)
                // resolves it against the current collections and switches to the integrations
                // page.
                _eventAggregator.Publish(new SelectIntegrationMessage(integration));
            }
        }

        /// <summary>
        /// Matches the server by the string form of its connection info, then the file and
        /// integration by GUID. A miss at any level returns silently without publishing anything.
        /// </summary>
        public void SelectIntegration(IntegrationServiceConnectionInfo connectionInfo, Guid integrationFileGUID, Guid integrationGUID)
        {
            var server = FindIntegrationServer(connectionInfo);

            if (server == null)
            {
                return;
            }

            var integration = GetIntegrationFromGUID(server, integrationFileGUID, integrationGUID);

            if (integration != null)
            {
                _eventAggregator.Publish(new SelectIntegrationMessage(integration));
            }
        }

        /// <summary>
        /// Collection monitoring is disabled while the refresh runs and re-enabled at the end, even
        /// when the servers page does not exist yet and nothing else happens.
        /// </summary>
        public void RefreshAllContent()
        {
            StopMonitoringCollections();

            //Update the backend model
            if (_integrationServersPageViewModel != null)
            {
                // The active integration is captured only while the integrations page is active.
                // It is captured before RefreshConnection so it can be republished afterwards and
                // found again by GUID in the refreshed models.
                Models.Integration activeIntegration = null;
                if (ActivePageViewModel == _integrationsPageViewModel)
                    activeIntegration = _integrationsPageViewModel.ActiveIntegration;

                _integrationServersPageViewModel.RefreshConnection();
                // Recomputed from IsAlive on every server; the getter still reports true while the
                // service check is disabled.
                ServiceRunning = AnyIntegrationServersConnected();

                //Updates the View.
                if (activeIntegration != null)
                {
                    _eventAggregator.Publish(new SelectIntegrationMessage(activeIntegration));
                }

                // Published whenever the servers page exists, whether or not an integration was
                // republished.
                _eventAggregator.Publish(new CollectionsChangedMessage());
            }

            StartMonitoringCollections();
        }

        /// <summary>
        /// Disables the connection monitors and the collection monitors without cancelling them, so
        /// StartMonitors can re-enable the same instances.
        /// </summary>
        public void StopMonitors()
        {
            StopMonitoringIntegrationService();
            StopMonitoringCollections();            
        }

        /// <summary>
        /// Service monitoring comes first because it re-runs ActivatePageView, which may create the
        /// page view models; collection monitoring is enabled afterwards.
        /// </summary>
        public void StartMonitors()
        {
            StartMonitoringIntegrationService();
            StartMonitoringCollections();
        }

        #endregion

        #region Caliburn Micro events

        /// <summary>
        /// Monitoring follows the conductor lifecycle: it is enabled on activation and disabled on
        /// deactivation.
        /// </summary>
        protected override void OnActivate()
        {
            _log.Trace("Integration service UI view activated.");
            StartMonitors();

            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            _log.Trace("Integration service UI view deactivated.");
            StopMonitors();

            base.OnDeactivate(close);
        }

        #endregion

        #region member variables

        private static Log _log = new Log();

        private readonly IEventAggregator _eventAggregator;
        private ServiceConnectionErrorViewModel _serviceConnectionErrorViewModel;
        private IntegrationServersPageViewModel _integrationServersPageViewModel;
        private IntegrationsPageViewModel _integrationsPageViewModel;
        private IntegrationServerCollection _integrationServerCollection;
        private readonly ModelRoot _modelRoot;
        /// <summary>
        /// Updated only by ActivatePageView, and read by CanBack,
        /// IntegrationServerDropDownVisibility and UpdateViewProperties. It holds the enum's
        /// default value until the first activation.
        /// </summary>
        private PageIdentifiers _activePageID;
        private AppSource _currentAppSource;

        /// <summary>
        /// Each AddIntegrationServer call appends one monitor to each of these three lists, so they
        /// grow together with one entry per added server. Only CancelAllMonitors empties them.
        /// </summary>
        private List<IntegrationMonitor> _integrationMonitorList = new List<IntegrationMonitor>();
        private List<IntegrationFileChangeMonitor> _integrationFileChangeMonitorList = new List<IntegrationFileChangeMonitor>();
        private List<IntegrationServiceConnectionMonitor> _integrationServiceConnectionMonitorList = new List<Models.IntegrationServiceConnectionMonitor>();

        private object _serviceConnectedLock = new object();

        #endregion
      
        #region private monitoring methods

        private bool ServiceRunning
        {
            get
            {
                // Monitor.Enter with lockTaken lets the finally block release the lock only when
                // it was actually acquired.
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_serviceConnectedLock, ref lockTaken);
                    // When WindowsServiceCheckEnabled is false this always reports running, so the
                    // error page is never shown. It may be read and written from more than one
                    // thread, which is why access goes through the lock.
                    return this.WindowsServiceCheckEnabled == false ? true : _serviceRunning;
                }
                finally
                {
                    if (lockTaken) { Monitor.Exit(_serviceConnectedLock); }
                }
            }
            set
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_serviceConnectedLock, ref lockTaken);
                    _serviceRunning = value;
                }
                finally
                {
                    if (lockTaken) { Monitor.Exit(_serviceConnectedLock); }
                }
            }
        }

        /// <summary>
        /// Starts true; StartMonitoringIntegrationService resets it from the servers' IsAlive
        /// checks.
        /// </summary>
        private bool _serviceRunning = true;        

        /// <summary>
        /// Uses the same rule as AnyIntegrationServersConnected and stops at the first live server.
        /// With an empty collection the flag stays false, which shows the error page unless the
        /// check is disabled. The page is then chosen again and the connection monitors are
        /// enabled.
        /// </summary>
        private void StartMonitoringIntegrationService() 
        {
            ServiceRunning = false;

            foreach (var integrationServer in _integrationServerCollection)
            {
                //Check for the easy one first.  see if any of the monitored servers can be successfully checked.
                //if one is running then activate the page.
                if (integrationServer.IsAlive())
                {
                    ServiceRunning = true;
                    break;
                }
            }

            ActivatePageView();
            _integrationServiceConnectionMonitorList.ForEach(item => { item.Enabled = true; });
        }

        /// <summary>
        /// Disables without cancelling, so StartMonitoringIntegrationService can enable the same
        /// monitors again.
        /// </summary>
        public void StopMonitoringIntegrationService()
        {
            _integrationServiceConnectionMonitorList.ForEach(item => { item.Enabled = false; });
        }

        private void StartMonitoringCollections()
        {
            //start the monitoring...
            _integrationMonitorList.ForEach(item => { item.Enabled = true; });
            _integrationFileChangeMonitorList.ForEach(item => { item.Enabled = true; });
        }

        private void StopMonitoringCollections()
        {
            _integrationMonitorList.ForEach(item => { item.Enabled = false; });
            _integrationFileChangeMonitorList.ForEach(item => { item.Enabled = false; });
        }

        /// <summary>
        /// Cancels every monitor and then forgets it. The error callbacks created below ignore
        /// OperationCanceledException, so an exception of that type reported after cancelling is
        /// not logged.
        /// </summary>
        private void CancelAllMonitors()
        {
            _integrationMonitorList.ForEach(item => { item.Cancel(); });
            _integrationFileChangeMonitorList.ForEach(item => { item.Cancel(); });
            _integrationServiceConnectionMonitorList.ForEach(item => { item.Cancel(); });

            _integrationMonitorList.Clear();
            _integrationFileChangeMonitorList.Clear();
            _integrationServiceConnectionMonitorList.Clear();            
        }

        #endregion

        #region private helper methods

        /// <summary>
        /// Makes sure the page view models exist, then chooses the error page or the requested page
        /// from ServiceRunning. The error page is activated only when it is not already active, but
        /// the modal notice is set on every call made while the service is not running.
        /// </summary>
        private void ActivatePageView()
        {
            InitializePageViewModels();
        
            if (ServiceRunning == false)
            {
                if (base.ActiveItem != _serviceConnectionErrorViewModel)
                {
                    base.ActivateItem(_serviceConnectionErrorViewModel);
                    _activePageID = _serviceConnectionErrorViewModel.ID;
                    UpdateViewProperties();
                }

                ShowModalNotification = true;
                ModalNotificationType = NotificationPanelType.Error;
                ModalNotificationText = Properties.Resources.ServiceConnection_ConnectErrorDescription;
            }
            else
            {
                ShowModalNotification = false;
                base.ActivateItem(ActivePageViewModel);
                // Only pages that implement IPage supply an ID. The collection monitors watch a
                // single integration only while the integrations page is active.
                if ((this.ActivePageViewModel is IPage<PageIdentifiers>))
                {
                    _activePageID = (this.ActivePageViewModel as IPage<PageIdentifiers>).ID;
                    _integrationMonitorList.ForEach(item => { item.MonitorSingleIntegrationEnabled = _activePageID == PageIdentifiers.Integrations; });
                }

                UpdateViewProperties();
            }
        }

        /// <summary>
        /// Can be called repeatedly: each page is created once, conducted with this instance and
        /// added to Items. The first creation points the active page at the servers page by setting
        /// the field, not the setter, which avoids re-entering ActivatePageView.
        /// </summary>
        private void InitializePageViewModels()
        {
            if (_integrationServersPageViewModel == null)
            {
                _integrationServersPageViewModel = new IntegrationServersPageViewModel();
                _integrationServersPageViewModel.ConductWith(this);

                this.Items.Add(_integrationServersPageViewModel);

                //start on the integration servers page.
                _activePageViewModel = _integrationServersPageViewModel;              
            }

            if (_integrationsPageViewModel == null)
            {
                // The integrations page keeps the app source it was created with; later Initialize
                // calls with another source do not recreate it.
                _integrationsPageViewModel = new IntegrationsPageViewModel(_currentAppSource);
                _integrationsPageViewModel.ConductWith(this);
                this.Items.Add(_integrationsPageViewModel);
            }
        }                

        /// <summary>
        /// Maps the page ID to the window title and the navigation bar flag. It then raises change
        /// notifications for the three computed properties that depend on the page ID.
        /// </summary>
        private void UpdateViewProperties()
        {
            switch (_activePageID)
            {
                case PageIdentifiers.NoService:
                    this.DisplayName = Properties.Resources.StartingIntegrationService;
                    ShowNavigationBarInternal = true;
                    break;
                case PageIdentifiers.NoIntegrations:
                    this.DisplayName = string.Empty;
                    ShowNavigationBarInternal = false;
                    break;
                case PageIdentifiers.LoadIntegrations:
                    this.DisplayName = Properties.Resources.LoadNewIntegrationFiles;
                    ShowNavigationBarInternal = true;
                    break;
                case PageIdentifiers.IntegrationServers:
                    {
                        this.DisplayName = string.Empty;
                    }
                    ShowNavigationBarInternal = false;
                    break;
                // The title becomes address / file / integration. For example, server host01 with
                // file Labels and integration Print gives "host01 / Labels / Print". If any link
                // from server to integration collection is null, the previous title is kept.
                case PageIdentifiers.Integrations:
                    if (_integrationsPageViewModel != null)
                    {
                        var server = _integrationsPageViewModel.IntegrationServer;
                        if (server != null)
                        {                           
                            var fileCollection = server.IntegrationFileCollection;
                            if (fileCollection != null)
                            {
                                var file = fileCollection.ActiveItem;
                                if (file != null)
                                {
                                    var integrationCollection = file.IntegrationCollection;
                                    if (integrationCollection != null)
                                    {
                                        // An integration collection with no active item leaves
                                        // the integration name empty.
                                        var integration = integrationCollection.ActiveItem;
                                        string address = server.ServiceConnectionInfo.Address;
                                        string fileName = file.Name;
                                        string integrationName = integration != null ? integration.Name : string.Empty;

                                        this.DisplayName = string.Format("{0} / {1} / {2}", address, fileName, integrationName);
                                    }
                                }
                            }
                        }

                        // The child view shows the full path title when navigation is enabled and
                        // only its own name otherwise. Its back button follows the combined
                        // ShowNavigationButton value.
                        if (_integrationsPageViewModel.IntegrationViewModel != null)
                        {
                            _integrationsPageViewModel.IntegrationViewModel.DisplayName = _showNavigationButton ? this.DisplayName : _integrationsPageViewModel.IntegrationViewModel.Name;
                            _integrationsPageViewModel.IntegrationViewModel.ShowNavigationButton = ShowNavigationButton;
                        }
                    }
                    ShowNavigationBarInternal = true;
                    break;
                case PageIdentifiers.NoServerConnection:
                    this.DisplayName = string.Empty;
                    ShowNavigationBarInternal = true;
                    break;                

            }

            this.NotifyOfPropertyChange(() => CanBack);
            this.NotifyOfPropertyChange(() => IntegrationServerDropDownVisibility);
            this.NotifyOfPropertyChange(() => ShowNavigationButton);
        }

        /// <summary>
        /// Adds the server to the model and connects it, then creates one collection monitor, one
        /// file-change monitor and one connection monitor for it. The Start methods later switch
        /// these monitors on.
        /// </summary>
        private IntegrationServer AddIntegrationServer(IntegrationServiceConnectionInfo serviceConnectionInfo, AppSource appSource)
        {
            var modelRoot = IoC.Get<ModelRoot>();

            IntegrationServer integrationServer = modelRoot.IntegrationServerCollection.AddIntegrationServer(serviceConnectionInfo);
            integrationServer.Connect(serviceConnectionInfo);
            
            //Create Integration Monitor
            //Monitors changes in connected Integration Serve exceptions, etc.
            //Fires off messages whenever something changes
            _integrationMonitorList.Add(CreateIntegrationMonitor(integrationServer, serviceConnectionInfo));            

            //Create File Monitor
            //Monitors changes in Integration Files.
            _integrationFileChangeMonitorList.Add(CreateIntegrationFileChangeMonitor(integrationServer, serviceConnectionInfo, appSource));

            _integrationServiceConnectionMonitorList.Add(this.CreateIntegrationServerServiceMonitor(serviceConnectionInfo));
            
            return integrationServer;
        }

        /// <summary>
        /// Compares connection infos by their ToString result, so two separate objects that
        /// describe the same connection match. The first match wins, and null is returned when
        /// nothing matches.
        /// </summary>
        private IntegrationServer FindIntegrationServer(IntegrationServiceConnectionInfo serviceConnectionInfo)
        {
            var modelRoot = IoC.Get<ModelRoot>();

            foreach (var server in modelRoot.IntegrationServerCollection)
            {
                if (server.ServiceConnectionInfo.ToString() == serviceConnectionInfo.ToString())
                {
                    return server;
                }
            }

            return null;
        }

        /// <summary>
        /// Failures reach the callback. Cancellations are filtered out; any other error is logged
        /// together with the server's connection string.
        /// </summary>
        private IntegrationMonitor CreateIntegrationMonitor(IntegrationServer integrationServer, IntegrationServiceConnectionInfo serviceConnectionInfo) 
        {
            var integrationMonitor = new IntegrationMonitor();

            integrationMonitor.Monitor(integrationServer, serviceConnectionInfo, 100, (exception) =>
            {
                if (exception is OperationCanceledException == false)
                {
                    _log.Error("Monitoring collections for state changes and performance counters for {0} has failed. Details: {1}", integrationServer.ServiceConnectionInfo.ToString(), exception.FlattenMessage());
                }
            });

            return integrationMonitor;
        }

        private IntegrationFileChangeMonitor CreateIntegrationFileChangeMonitor(IntegrationServer integrationServer, IntegrationServiceConnectionInfo serviceConnectionInfo ,AppSource appSource)
        {

            // Admin console servers take file changes from the service; every other app source
            // takes them from the file.
            IntegrationFileChangeMonitor.MonitorMethod integrationFileMonitorSource = appSource == AppSource.AdminConsole ? IntegrationFileChangeMonitor.MonitorMethod.FromService : IntegrationFileChangeMonitor.MonitorMethod.FromFile;
            var integrationFileChangeMonitor = new IntegrationFileChangeMonitor();

            integrationFileChangeMonitor.Monitor(integrationServer, 
                                                 serviceConnectionInfo,
                                                 integrationFileMonitorSource, 
                                                 5000, 
                                                 () => 
                                                 { 
                                                     //Now finally, display the results in the GUI.
                                                     Execute.OnUIThread(()=> 
                                                     {
                                                         RefreshAllContent();
                                                     });
                                                 }, 
                                                            
                                                                   (exception) => 
                                                                   {
                                                                       if (exception is OperationCanceledException == false)
                                                                            _log.Error("Monitoring Integration File changes for {0} has failed. Details: {1}", integrationServer.ServiceConnectionInfo.ToString(), exception.FlattenMessage());
                                                                   });
            return integrationFileChangeMonitor;
        }

        private IntegrationServiceConnectionMonitor CreateIntegrationServerServiceMonitor(IntegrationServiceConnectionInfo serviceConnectionInfo)
        {
            // Each connection monitor gets its own lock object, so it serialises only that
            // monitor's running and stopped callbacks.
            var monitorLock = new object();            
            var integrationServerServiceMonitor = new IntegrationServiceConnectionMonitor();
            
            integrationServerServiceMonitor.Monitor(serviceConnectionInfo, 5000, 
                //This gets hit when we got a response from all of the servers that says that at least one of them is running.
                (connectionInfo) => 
                { 
                    lock (monitorLock)
                    {
                        Execute.OnUIThread(() =>
                        {
                            _log.Trace("Connecting to BarTender Integration Service...");
                            RefreshAllContent();
                            this.ServiceRunning = true;
                            ActivatePageView();

                            if (OnIntegrationServiceRunning != null)
                                OnIntegrationServiceRunning();
                        });
                    }
                }, 
            
                //Fires off whenever we hit a state transition where the service goes from Forever Retry to Connected.
                (connectionInfo) => 
                {
                    lock (monitorLock)
                    {
                        Execute.OnUIThread(() =>
                        {
                            _log.Trace("Disconnecting from BarTender Integration Service...");
                            RefreshAllContent();
                            this.ServiceRunning = AnyIntegrationServersConnected();                            
                            ActivatePageView();
                            StopMonitoringCollections();

                            if (OnIntegrationServiceStopped != null)
                                OnIntegrationServiceStopped();
                        });
                    }
                },

                (exception) => 
                {
                    if (exception is OperationCanceledException == false)
                    {
                        _log.Error("Monitoring integration service has failed. Details: {0}", exception.FlattenMessage());
                        Execute.OnUIThread(() =>
                        {
                            this.ServiceRunning = false;
                            this.ActivatePageView();
                        });
                    }
                });

            return integrationServerServiceMonitor;
        }

        /// <summary>
        /// Helper method to get the GUIDs of the selected integration and integration file.
        /// </summary>
        private void GetActiveIntegrationGUID(out Guid integrationFileGuid, out Guid integrationGuid)
        {
            // Both outputs start as Guid.Empty, so callers can test for that value to detect that
            // nothing was selected.
            integrationFileGuid = Guid.Empty;
            integrationGuid = Guid.Empty;
            var integrationsPageViewModel = this.ActivePageViewModel as IntegrationsPageViewModel;
            if (integrationsPageViewModel != null)
            {
                var integrationFile = integrationsPageViewModel.IntegrationFile;

                if (integrationFile != null)
                {
                    integrationFileGuid = integrationFile.GUID;
                    Models.Integration integration = integrationFile.IntegrationCollection.ActiveItem;

                    if (integration != null)
                    {
                        integrationGuid = integration.GUID;
                    }
                }
            }
        }

      
        /// <summary>
        /// Looks up the file and then the integration by GUID with FirstOrDefault, so the first
        /// match wins. A missing collection, file or integration yields null.
        /// </summary>
        private Models.Integration GetIntegrationFromGUID(IntegrationServer integrationServer, Guid integrationFileGuid, Guid integrationGuid)
        {
            if (integrationServer != null && integrationServer != null)
            {
                var modelIntegrationFileCollection = integrationServer.IntegrationFileCollection;
                if (modelIntegrationFileCollection != null)
                {
                    var integrationFile = modelIntegrationFileCollection.FirstOrDefault(i => i.GUID == integrationFileGuid);
                    if (integrationFile != null)
                    {
                        var integratiomCollection = integrationFile.IntegrationCollection;
                        var integration = integratiomCollection.FirstOrDefault(i => i.GUID == integrationGuid);
                        if (integration != null)
                        {
                            return integration;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an integration only when the first file in the collection holds exactly one.
        /// With two or more integrations, or with no files at all, it returns null and nothing is
        /// selected automatically. Files after the first are not examined.
        /// </summary>
        private Models.Integration GetSingleIntegrationIfOnlyOne(IntegrationServer integrationServer)
        {
            if (integrationServer != null)
            {
                var modelIntegrationFileCollection = integrationServer.IntegrationFileCollection;
                if (modelIntegrationFileCollection != null && modelIntegrationFileCollection.Count != 0)
                {

                    var integrationFile = modelIntegrationFileCollection.First();
                    if (integrationFile != null)
                    {
                        if (integrationFile.IntegrationCollection.Count == 1)
                        {
                            Models.Integration integration = integrationFile.IntegrationCollection.First();
                            if (integration != null)
                            {
                                return integration;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True as soon as one server answers IsAlive; an empty collection gives false.
        /// </summary>
        private bool AnyIntegrationServersConnected()
        {
            bool isConnected = false;
            foreach (var integrationServer in _integrationServerCollection)
            {
                if (integrationServer.IsAlive())
                {
                    isConnected = true;
                    break;
                }
            }
            return isConnected;
        }

        #endregion

        #region IHandle
        /// <summary>
        /// Selects the server on the servers page and makes that page active. The message is
        /// ignored when it carries no server or before the page exists.
        /// </summary>
        public void Handle(SelectIntegrationServerMessage message)
        {
            if (message == null)
                return;

            if (message.IntegrationServer != null)
            {
                if (_integrationServersPageViewModel == null)
                    return;

                _integrationServersPageViewModel.SelectIntegrationServer(message.IntegrationServer);
                this.ActivePageViewModel = _integrationServersPageViewModel;
            }
        }

        /// <summary>
        /// Resolves the message's integration to the instances held in the current collections: the
        /// server by its service client GUID, the file by its integration file GUID and the
        /// integration by its GUID. The message's own object may have been captured by
        /// RefreshAllContent before the models were refreshed.
        /// </summary>
        public void Handle(SelectIntegrationMessage message)
        {
            if (message == null || message.Integration == null)
                return;
            if (_integrationServerCollection.Count == 0)
                return;

            //Need to find the right ITEM instead of just setting the active integration file
            //List box and delete doesn't always work without correct item.

            //Find the correct Integration Server Instance.            
            var server = _integrationServerCollection.Where(item => item.GUID == message.Integration.ServiceClient.GUID).FirstOrDefault();

            if (server == null)
                return;

            var integrationFileCollection = server.IntegrationFileCollection;

            if (integrationFileCollection == null)
                return;

            if (integrationFileCollection.Count == 0)
                return;

            //Find the correct Integration File
            var integrationFile = integrationFileCollection.Where(file => file.GUID == message.Integration.IntegrationFileGUID).FirstOrDefault();

            if (integrationFile == null)
                return;

            //Find the correct integration.
            var integrationCollection = integrationFile.IntegrationCollection;

            if (integrationCollection == null)
                return;

            if (integrationCollection.Count == 0)
                return;

            var integration = integrationCollection.Where(item => item.GUID == message.Integration.GUID).FirstOrDefault();

            if (integration == null)
                return;

            // Active items are set on the models even when the integrations page does not exist;
            // only the page switch depends on that page.
            integrationFileCollection.ActiveItem = integrationFile;
            integrationCollection.ActiveItem = integration;       

            if (_integrationsPageViewModel == null)
                return;

            _integrationsPageViewModel.SelectIntegrationFile(integrationFile, integration, server);

            this.ActivePageViewModel = _integrationsPageViewModel;
        }

        private Caliburn.Micro.Screen _activePageViewModel;

        /// <summary>
        /// Setting the active page always re-runs ActivatePageView, even when the value is
        /// unchanged, so the error state, page ID and titles are refreshed on every assignment.
        /// </summary>
        private Caliburn.Micro.Screen ActivePageViewModel
        {
            get
            {
                return _activePageViewModel;
            }
            set
            {
                _activePageViewModel = value;
                ActivatePageView();
            }
        }

        /// <summary>
        /// Any non-null change message only refreshes the title and navigation properties; the
        /// active page stays as it is.
        /// </summary>
        public void Handle(ChangeViewModelMessage message)
        {
            if (message == null)
                return;

            this.UpdateViewProperties();
        }

       public void Handle(DeletedIntegrationFileMessage message)
        {
        }

        /// <summary>
        /// Builds a new service client from the connection of the integrations page's current
        /// server. It parses the state XML for the file and integration GUIDs and sends the raw XML
        /// along with them. Nothing is sent when no server is selected.
        /// </summary>
        public void Handle(PlaybackIntegrationMessage message)
        {
            if (message != null)
            {
                var server = _integrationsPageViewModel.IntegrationServer;

                if (server != null)
                {
                    var connectionInfo = server.ServiceConnectionInfo;
                    var integrationService = new Seagull.Services.Integration.Management.IntegrationService(connectionInfo.Address, connectionInfo.ServicePort, connectionInfo.ServiceInstanceName);
                    var state = IntegrationActionState.FromXML(message.StateXML);
                    integrationService.PlaybackIntegration(state.IntegrationFileGUID, state.IntegrationGUID, message.StateXML);
                }
            }
        }

        /// <summary>
        /// Follows the same path as integration playback, adding the action GUID taken from the
        /// state so that a single action is targeted.
        /// </summary>
        public void Handle(PlaybackActionMessage message)
        {
            if (message != null)
            {
                var server = _integrationsPageViewModel.IntegrationServer;

                if (server != null)
                {
                    var connectionInfo = server.ServiceConnectionInfo;
                    var integrationService = new Seagull.Services.Integration.Management.IntegrationService(connectionInfo.Address, connectionInfo.ServicePort, connectionInfo.ServiceInstanceName);
                    var state = IntegrationActionState.FromXML(message.StateXML);
                    integrationService.PlaybackAction(state.IntegrationFileGUID, state.IntegrationGUID, state.ActionGUID, message.StateXML);
                }
            }
        }
        #endregion        
    }
}
