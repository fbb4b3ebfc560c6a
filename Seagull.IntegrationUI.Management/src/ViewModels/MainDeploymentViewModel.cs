/*
 * Drives the deployment screen: it lists deployment history, scheduled deployments and deployment
 * plans, and turns button commands into calls on an IntegrationDeploymentServiceClient proxy. The
 * screen's data is read by a background task that starts on first activation. It polls the service
 * about once a second and swaps in a new collection when an item count, or a hash of item
 * checksums, differs. Most user actions only call the service and leave it to that poll to show
 * the result. Deploy, edit, deploy-now and plan submission follow one pattern: call once without
 * overwrite, and if the service lists integrations it did not overwrite, ask the user and call
 * again with overwrite set. The add and update calls write their messages and deploy method into
 * fields that Messages and OutDeployMethod expose, and the deployment plan collection is guarded
 * by a lock shared by the poll and the reorder action.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using DevExpress.Mvvm;
using Ninject;
using Seagull.Framework;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Serialization;
using Seagull.IntegrationUI.Management.Models;
using Seagull.IntegrationUI.Management.Utilities;
using Seagull.IntegrationUI.Management.ViewModels;
using Seagull.IntegrationUI.Management.ViewModels.Messages;
using Seagull.IntegrationUI.Messaging;
using Seagull.IntegrationUI.Messaging.ViewModels;
using Seagull.Services.Deployment;
using Seagull.Wpf;
using Seagull.Wpf.Controls;
using Seagull.Wpf.Mvvm;
using Seagull.Wpf.Mvvm.Services;
using Seagull.Wpf.ValueConverters;
using System.IO;
using Seagull.Librarian;
using Seagull.IntegrationUI.Management.ValueConverters;

namespace Seagull.IntegrationUI.Management.ViewModels
{
    /// <summary>
    /// A Caliburn.Micro screen that also receives AddNewDeploymentMessage through the event
    /// aggregator it subscribes to in the constructor, and handles that message the same way as the
    /// add-deployment button.
    /// </summary>
    public class MainDeploymentViewModel : Screen, IHandle<AddNewDeploymentMessage>
    {
        /// <summary>
        /// The four command fields are static, so all instances share them; the constructor assigns
        /// each one, and the public command properties create one lazily only while the field is
        /// still null.
        /// </summary>
        private static ICommand _removeScheduledDeploymentCommand;
        private static ICommand _editScheduledDeploymentCommand;
        private static ICommand _deployScheduledDeploymentNowCommand;
        private static ICommand _addNewDeploymentCommand;        
        /// <summary>
        /// Written through out parameters by the AddDeployment and UpdateScheduledDeployment calls;
        /// Deploy and the edit handler read it through Messages right after those calls, so it
        /// always holds the latest call's messages.
        /// </summary>
        private List<string> _messages;
        /// <summary>
        /// Filled by the same out parameters as _messages; until a deploy or update call runs it
        /// stays NeverExecuted.
        /// </summary>
        private Seagull.Services.Integration.Management.DeployMethod _deployMethod = Seagull.Services.Integration.Management.DeployMethod.NeverExecuted;
        private readonly INotification _notification;
        private MainIntegrationDashboardViewModel _integrationMainViewModel;
        /// <summary>
        /// Built once per instance from the current user name and the process's session id, so two
        /// users on one machine, or one user in two sessions, get different names;
        /// GetServiceInstanceName returns it when IsInteractive is true.
        /// </summary>
        private string _desktopInstanceName = String.Format("Desktop-{0}-{1}", Environment.UserName, Process.GetCurrentProcess().SessionId);
        /// <summary>
        /// Read from application settings under ServiceSettings.DefaultInstanceName, falling back
        /// to "Service" when the key gives no value.
        /// </summary>
        private string _serviceInstanceName = Seagull.Framework.Extensions.AppConfigExtensions.Get<string>("ServiceSettings.DefaultInstanceName", "Service");        
        /// <summary>
        /// Its token is passed to the monitor task and its wait handle is the only entry in the
        /// task's wait array, so signalling it ends the poll loop.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Lock object shared by the monitor's plan refresh and ChangeDeploymentPlansOrder, so the
        /// plan collection is not replaced while positions are being numbered and sent.
        /// </summary>
        private object _syncDeploymentPlanCollection = new object();
        /// <summary>
        /// Set before the monitor task starts, so repeated activations of the screen start at most
        /// one poll loop per instance.
        /// </summary>
        private bool _deploymentMonitorCreated;
        private static Log _log = new Log();
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Backs IsInteractive; GetServiceInstanceName reads it to choose between the desktop and
        /// the service instance name.
        /// </summary>
        private bool _isInteractive;

        /// <summary>
        /// Called by the IsInteractive setter with the new value first and the old value second,
        /// and only when the value actually changes.
        /// </summary>
        public Action<bool, bool> OnInteractiveChanged { get; set; }
        public Func<string, Seagull.Services.Integration.Management.DeploySettings> OnDeploying { get; set; }
        public Action<string> OnDeployed { get; set; }
        public Action OnViewDeployedIntegrations { get; set; }

        /// <summary>
        /// Resolves the notification service, the dashboard view model and the event aggregator
        /// from the container instead of taking them as parameters. Subscribing to the aggregator
        /// is what routes AddNewDeploymentMessage to Handle. All three collections start empty and
        /// are later replaced, not edited, by the monitor once it starts polling.
        /// </summary>
        [Inject]
        public MainDeploymentViewModel()
        {
            _notification = IoC.Get<INotification>();
            _integrationMainViewModel = IoC.Get<MainIntegrationDashboardViewModel>();
            _eventAggregator = IoC.Get<IEventAggregator>();
            _eventAggregator.Subscribe(this);

            // Binds the shared static command fields to this instance's handlers, without a
            // can-execute predicate.
            _removeScheduledDeploymentCommand = new RelayCommand(param => this.RemoveScheduledDeploymentButtonClicked(param));
            _editScheduledDeploymentCommand = new RelayCommand(param => this.EditScheduledDeploymentButtonClicked(param));
            _deployScheduledDeploymentNowCommand = new RelayCommand(param => this.DeployScheduledDeploymentNowButtonClicked(param));
            _addNewDeploymentCommand = new RelayCommand(param => this.AddNewDeploymentButtonClicked());

            IntegrationDeploymentCollection = new ObservableCollection<Models.IntegrationDeployment>();
            ScheduledIntegrationDeploymentCollection = new ObservableCollection<Models.ScheduledIntegrationDeployment>();
            DeploymentsRowDoubleClickCommand = new DelegateCommand<object>(ExecuteDeploymentsRowDoubleClickCommand);
            CopyMessageToClipboardCommand = new DelegateCommand<object>(ExecuteCopyMessageToClipboardCommand);
            ExportDeploymentsCommand = new DelegateCommand<string>(ExecuteExportDeploymentsCommand);

            DeploymentPlanCollection = new ObservableCollection<Models.DeploymentPlan>();
            // Set through the property so a change notification is raised and a bound panel starts
            // hidden.
            ShowModalNotification = false;            
        }

        #region Public Method

        /// <summary>
        /// Opens the add-deployment dialog with no preset source path or deployment name; the bool
        /// result of DeployOnSchedule is dropped here.
        /// </summary>
        public void AddNewDeployment()
        {
            this.DeployOnSchedule("", "");
        }

        /// <summary>
        /// Switches which name GetServiceInstanceName returns, and lets a host react to the switch
        /// through OnInteractiveChanged.
        /// </summary>
        public bool IsInteractive
        {
            get
            {
                return this._isInteractive;
            }
            set
            {
                // The callback runs before the field is updated, so the old value is still stored
                // while it runs; the property change notification is raised on every set, even
                // when the value did not change.
                if (value != this._isInteractive)
                {
                    if (this.OnInteractiveChanged != null)
                    {
                        this.OnInteractiveChanged(value, this._isInteractive);
                    }
                }
                this._isInteractive = value;
                this.NotifyOfPropertyChange(() => this.IsInteractive);
            }
        }

        /// <summary>
        /// Replaced by the monitor only when the service's history list has a different item count
        /// from this one; it is also what WriteToFile serializes on export.
        /// </summary>
        public ObservableCollection<Models.IntegrationDeployment> IntegrationDeploymentCollection { get; set; }

        public ObservableCollection<Models.ScheduledIntegrationDeployment> ScheduledIntegrationDeploymentCollection { get; set; }

        /// <summary>
        /// Grows with the row count and is capped: 4 rows give 4 * 30 + 25 = 145, 20 rows give 625,
        /// which is clipped to 500, and an empty or null collection gives 50. The monitor raises a
        /// change for this property whenever it swaps IntegrationDeploymentCollection.
        /// </summary>
        public int IntegrationDeploymentCollectionGridMaxHeight
        {
            get
            {
                int height = 0;

                if (IntegrationDeploymentCollection != null && IntegrationDeploymentCollection.Count > 0)
                    height = IntegrationDeploymentCollection.Count * 30 + 25;
                else height = 50;

                return height <= 500 ? height : 500;
            }
        }

        /// <summary>
        /// Same formula as the history grid height, applied to the scheduled deployment count; the
        /// monitor raises its change notification after replacing
        /// ScheduledIntegrationDeploymentCollection.
        /// </summary>
        public int ScheduledIntegrationDeploymentCollectionGridMaxHeight
        {
            get
            {
                int height = 0;

                if (ScheduledIntegrationDeploymentCollection != null && ScheduledIntegrationDeploymentCollection.Count > 0)
                    height = ScheduledIntegrationDeploymentCollection.Count * 30 + 25;
                else height = 50;

                return height <= 500 ? height : 500;
            }
        }

        /// <summary>
        /// Exposes _messages; a value set from outside is replaced by the next add or update call,
        /// which writes the field directly through out parameters.
        /// </summary>
        public List<string> Messages
        {
            get { return _messages; }
            set { _messages = value; }
        }

        /// <summary>
        /// Exposes _deployMethod as last reported by the service through an out parameter of the
        /// add or update call.
        /// </summary>
        public Seagull.Services.Integration.Management.DeployMethod OutDeployMethod
        {
            get { return _deployMethod; }
            set { _deployMethod = value; }
        }
         
        /// <summary>
        /// Replaced wholesale by the monitor, inside the plan lock, when the plan checksum hash
        /// differs; ChangeDeploymentPlansOrder reads it under the same lock.
        /// </summary>
        public ObservableCollection<Models.DeploymentPlan> DeploymentPlanCollection { get; set; }

       

        /// <summary>
        /// Selected tab index
        /// </summary>
        private int _selectedTabIndex;
        /// <summary>
        /// Deploy sets it to 0 after a successful deployment and AddToDeploymentPlan sets it to 1
        /// after a plan is added, so the view changes tab through this binding.
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                return this._selectedTabIndex;
            }
            set
            {
                this._selectedTabIndex = value;
                this.NotifyOfPropertyChange(() => SelectedTabIndex);
            }
        }

        public ICommand DeploymentsRowDoubleClickCommand { get; private set; }
        public ICommand CopyMessageToClipboardCommand { get; private set; }
        public ICommand ExportDeploymentsCommand { get; private set; }

        /// <summary>
        /// Indicates error message panel to be visible.
        /// </summary>
        private bool _showModelNotification;
        /// <summary>
        /// Set true by the monitor on each failed poll and false on each successful one, so the
        /// panel hides again by itself once the service answers.
        /// </summary>
        public bool ShowModalNotification
        {
            get { return _showModelNotification; }
            private set
            {
                _showModelNotification = value;
                this.NotifyOfPropertyChange(() => ShowModalNotification);
            }
        }
        /// <summary>
        /// Error message notification panel type.
        /// </summary>
        private NotificationPanelType _modalNotificationPanelType = NotificationPanelType.Critical;
        /// <summary>
        /// The monitor only ever sets Critical, which is also the field's starting value.
        /// </summary>
        public NotificationPanelType ModalNotificationType
        {
            get { return _modalNotificationPanelType; }
            private set
            {
                _modalNotificationPanelType = value;
                this.NotifyOfPropertyChange(() => ModalNotificationType);
            }
        }
        /// <summary>
        /// Error message text indicating service connection error.
        /// </summary>
        private string _modalNotificationText = string.Empty;
        /// <summary>
        /// The monitor changes it only when the composed error text differs from the last text it
        /// set.
        /// </summary>
        public string ModalNotificationText
        {
            get { return _modalNotificationText; }
            private set
            {
                _modalNotificationText = value;
                this.NotifyOfPropertyChange(() => ModalNotificationText);
            }
        }

        public string HelpPath { get; set; }

        #endregion

        #region Private Method

        /// <summary>
        /// Creates a new service client and returns its IsAlive result; DeployOnSchedule uses this
        /// as the gate before opening the add dialog.
        /// </summary>
        private bool IsInstanceAlive(string instanceName)
        {
            Models.IntegrationDeploymentServiceClient proxy = new Models.IntegrationDeploymentServiceClient();
            return proxy.IsAlive();
        }

        /// <summary>
        /// With IsInteractive true it returns the Desktop-user-session name built at construction;
        /// otherwise it returns the configured service name.
        /// </summary>
        private string GetServiceInstanceName()
        {
            return _isInteractive ? _desktopInstanceName : _serviceInstanceName;
        }

        /// <summary>
        /// Set false by the monitor whenever a poll pass, or the loop itself, fails.
        /// </summary>
        private bool ServiceRunning { get; set; }

        /// <summary>
        /// Reduces a list to one comparable string. Each item's Checksum is appended in list order,
        /// the UTF-8 bytes of the result are hashed with MD5, and BitConverter formats the digest
        /// as hyphen-separated hex pairs. Because order is part of the input, the same items in a
        /// different order can hash differently, while two empty lists hash equally, so an empty
        /// service list matches an empty screen list.
        /// </summary>
        private string CalculateClientDeploymentCollectionChecksum(List<Models.ScheduledIntegrationDeployment> clientDeploymentCollection)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Models.Deployment deployment in clientDeploymentCollection)
            {
                sb.Append(deployment.Checksum);
            }

            string hash = string.Empty;
            using (MD5 md5Hash = MD5.Create())
            {
                hash = BitConverter.ToString(md5Hash.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString())));
            }
            return hash;
        }

        /// <summary>
        /// Starts the background poll at most once; OnActivate calls this on every activation, and
        /// the flag makes every call after the first return at once.
        /// </summary>
        private void CreateIntegrationDeploymentMonitor()
        {
            if (_deploymentMonitorCreated)
            {
                return;
            }
            _deploymentMonitorCreated = true;

            CancellationToken cancelToken = _cancelTokenSource.Token;

            // The task is created with LongRunning because it loops for the screen's lifetime, and
            // the token passed as the second argument keeps it from starting if cancellation was
            // already requested.
            Task.Factory.StartNew((x) =>
            {
                // Remembers the last error text shown, across loop passes, so repeated identical
                // failures do not reset ModalNotificationText every second.
                string dialogMsgCache = string.Empty;
                try
                {
                    WaitHandle[] waitHandles = new WaitHandle[]
                    {
                        cancelToken.WaitHandle
                    };

                    // WaitAny returns 0 only when the token's handle is signalled; after 1000 ms
                    // without a signal it returns WaitHandle.WaitTimeout, so the body runs about
                    // once a second until cancellation.
                    while (WaitHandle.WaitAny(waitHandles, 1000) != 0)
                    {
                        // Throws OperationCanceledException if cancellation arrived between the
                        // wait and this point; that exception lies outside the per-pass try, so
                        // the outer catch logs it and the loop ends.
                        cancelToken.ThrowIfCancellationRequested();
                        try
                        {
                            // A new client is created on each pass; any exception from the calls
                            // below lands in the inner catch, which shows the connection panel and
                            // lets the loop try again a second later.
                            var proxy = new Models.IntegrationDeploymentServiceClient();

                            var clientIntegrationDeploymentCollection = proxy.LoadIntegrationDeploymentCollection();
                            // A null result leaves the history grid as it is; otherwise only a
                            // change in item count swaps in a new collection and refreshes the
                            // grid height.
                            if (clientIntegrationDeploymentCollection != null)
                            {
                                // Compare client integration deployment collection item count against service integration deployment collection item count
                                if (clientIntegrationDeploymentCollection.Count != this.IntegrationDeploymentCollection.Count)
                                {
                                    this.IntegrationDeploymentCollection = new ObservableCollection<Models.IntegrationDeployment>(clientIntegrationDeploymentCollection);
                                    this.NotifyOfPropertyChange(() => this.IntegrationDeploymentCollection);
                                    this.NotifyOfPropertyChange(() => this.IntegrationDeploymentCollectionGridMaxHeight);
                                }
                            }

                            // Scheduled deployments are compared by the hash of their checksums,
                            // so an edit that keeps the count the same is still detected; a null
                            // list would throw inside the checksum helper and be handled by the
                            // inner catch.
                            var clientDeploymentCollection = proxy.LoadScheduledIntegrationDeploymentCollection();
                            // Compare client deployment collectioon item check sum against service deployment collection check sum
                            if (CalculateClientDeploymentCollectionChecksum(clientDeploymentCollection) != CalculateClientDeploymentCollectionChecksum(this.ScheduledIntegrationDeploymentCollection.ToList()))
                            {
                                // The collection is replaced rather than edited, so the grid
                                // rebinds through the property change raised next, and the height
                                // is re-read with it.
                                this.ScheduledIntegrationDeploymentCollection = new ObservableCollection<Models.ScheduledIntegrationDeployment>(clientDeploymentCollection);
                                this.NotifyOfPropertyChange(() => this.ScheduledIntegrationDeploymentCollection);
                                this.NotifyOfPropertyChange(() => this.ScheduledIntegrationDeploymentCollectionGridMaxHeight);
                            }

                            // Fetching, comparing and swapping plans under the shared lock keeps
                            // ChangeDeploymentPlansOrder from numbering one collection while this
                            // pass replaces it.
                            lock (_syncDeploymentPlanCollection)
                            {
                                var clientDeploymentPlanCollection = proxy.GetDeploymentPlanCollection();
                                // Compare client deployment plan collection item check sum against service deployment plan collection check sum
                                if (CalculateClientDeploymentPlanCollectionChecksum(clientDeploymentPlanCollection) != CalculateClientDeploymentPlanCollectionChecksum(this.DeploymentPlanCollection.ToList()))
                                {
                                    this.DeploymentPlanCollection = new ObservableCollection<Models.DeploymentPlan>(clientDeploymentPlanCollection);
                                    this.NotifyOfPropertyChange(() => this.DeploymentPlanCollection);
                                }
                            }

                            // Reached only when all three reads succeed, which hides the error
                            // panel left by an earlier failed pass.
                            this.ShowModalNotification = false;
                        }
                        catch (Exception ex)
                        {
                            _log.Trace("Monitoring integration deployment service has failed. Details: {0}", ex.FlattenMessage());
                            // Any failed pass marks the service as not running and raises the
                            // Critical panel; the loop itself keeps going.
                            this.ServiceRunning = false;

                            this.ShowModalNotification = true;
                            this.ModalNotificationType = NotificationPanelType.Critical;

                            // An EndpointNotFoundException gets only the generic connection text;
                            // any other exception also gets a blank line and the flattened
                            // exception details.
                            var exceptionMessage = Seagull.IntegrationUI.Management.Properties.Resources.ServiceConnection_DeployErrorDescription;
                            if (!(ex is EndpointNotFoundException))
                            {
                                exceptionMessage += "\n\n";
                                exceptionMessage += string.Format(Seagull.IntegrationUI.Management.Properties.Resources.ErrorMessage_Details, ex.FlattenMessage());
                            }

                            // Example: three passes failing with the same endpoint error set the
                            // text once; a different exception after them sets it again and
                            // becomes the new cached text.
                            if (exceptionMessage != dialogMsgCache)
                            {
                                this.ModalNotificationText = exceptionMessage;
                                dialogMsgCache = exceptionMessage;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached on cancellation or on an exception outside the per-pass try; the
                    // task then ends and no further polling happens, while
                    // _deploymentMonitorCreated stays true.
                    _log.Trace("Monitoring integration deployment service has failed. Details: {0}", ex.FlattenMessage());
                    this.ServiceRunning = false;
                }
            }, cancelToken, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Same hashing as the scheduled deployment helper, applied to plan checksums; since order
        /// is part of the input, a change in plan order changes the hash when the moved plans have
        /// different checksums.
        /// </summary>
        private string CalculateClientDeploymentPlanCollectionChecksum(List<Models.DeploymentPlan> clientDeploymentPlanCollection)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Models.DeploymentPlan deploymentPlan in clientDeploymentPlanCollection)
            {
                sb.Append(deploymentPlan.Checksum);
            }

            string hash = string.Empty;
            using (MD5 md5Hash = MD5.Create())
            {
                hash = BitConverter.ToString(md5Hash.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString())));
            }
            return hash;
        }

        /// <summary>
        /// Serializes the deployment history collection, not the scheduled or plan lists, and
        /// writes it as UTF-8, either straight to the chosen path or, for a repository path,
        /// through a sandbox copy that is then submitted.
        /// </summary>
        private void WriteToFile(string path)
        {
            RepositoryClientSupport support = new RepositoryClientSupport();

            string content = Serializer.ToString(this.IntegrationDeploymentCollection);

            // Repository paths go through a sandbox copy; every other path type falls to the plain
            // File.WriteAllText below.
            if (RepositoryClientSupport.GetPathType(path) == RepositoryClientSupport.PathType.FenvetiaLibrarian)
            {
                // Get file path in sandbox.
                string sandboxPath = support.GetFileSystemPath(path, true, true, true);
                // A blank sandbox path means nothing is written and no message is shown.
                if (!string.IsNullOrWhiteSpace(sandboxPath))
                {
                    // Write file in sandbox.
                    File.WriteAllText(sandboxPath, content, Encoding.UTF8);

                    // Submit file.
                    IntPtr mainWindowHandle = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
                    bool isLatestVersion = false;
                    // isLatestVersion starts false and is set by Submit through ref; a false value
                    // after the call leads to the Release below.
                    support.Submit(path, sandboxPath, mainWindowHandle, SubmitType.Manual, ref isLatestVersion);

                    // If submit fails, we have to release file.
                    if (!isLatestVersion)
                    {
                        support.Release(sandboxPath);
                    }
                }
            }
            else
            {
                // Any other path is created or overwritten directly, with no confirmation asked
                // here.
                File.WriteAllText(path, content, Encoding.UTF8);
            }
        }

        #endregion

        #region RemoveScheduledDeploymentButtonClicked

        /// <summary>
        /// Returns the shared static command; the lazy branch, with CanClick as predicate, runs
        /// only while the field is null, and the constructor already assigns it.
        /// </summary>
        public ICommand RemoveScheduledDeploymentCommand
        {
            get
            {
                if (_removeScheduledDeploymentCommand == null)
                {
                    _removeScheduledDeploymentCommand = new RelayCommand(param => this.RemoveScheduledDeploymentButtonClicked(param), param => this.CanClick);
                }
                return _removeScheduledDeploymentCommand;
            }
        }

        /// <summary>
        /// Acts only on a ScheduledIntegrationDeployment row and asks the service to remove that
        /// entry by GUID. No message is shown here; the scheduled grid changes on a later monitor
        /// pass, through the checksum comparison.
        /// </summary>
        private void RemoveScheduledDeploymentButtonClicked(object obj)
        {
            Models.ScheduledIntegrationDeployment scheduledIntegrationDeployment = obj as Models.ScheduledIntegrationDeployment;
            if (scheduledIntegrationDeployment == null)
            {
                return;
            }

            BusyCursor.Wait();

            // Without administer permission nothing is sent to the service.
            if (!Utility.HasPermissionToAdministerIntegrations()) 
            {
                return;
            }

            var proxy = new Models.IntegrationDeploymentServiceClient();
            proxy.RemoveScheduledDeployment(scheduledIntegrationDeployment.GUID);
        }

        /// <summary>
        /// Always true, so the lazily created commands are always enabled.
        /// </summary>
        private bool CanClick
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region EditScheduledDeploymentButtonClicked

        /// <summary>
        /// Returns the shared static command, creating one with the CanClick predicate only while
        /// the field is still null.
        /// </summary>
        public ICommand EditScheduledDeploymentCommand
        {
            get
            {
                if (_editScheduledDeploymentCommand == null)
                {
                    _editScheduledDeploymentCommand = new RelayCommand(param => this.EditScheduledDeploymentButtonClicked(param), param => this.CanClick);
                }
                return _editScheduledDeploymentCommand;
            }
        }

        /// <summary>
        /// Opens the add-deployment dialog preloaded with the selected scheduled deployment and, on
        /// OK, sends the edited settings to the service as an update of the same GUID. The plan
        /// name is copied from the original entry rather than from the dialog.
        /// </summary>
        private void EditScheduledDeploymentButtonClicked(object obj)
        {
            // A second lookup of the notification service; only the catch block below uses this
            // local, while the overwrite prompt uses the field.
            INotification notification = IoC.Get<INotification>();

            Models.ScheduledIntegrationDeployment scheduledIntegrationDeployment = obj as Models.ScheduledIntegrationDeployment;
            if (scheduledIntegrationDeployment == null)
            {
                return;
            }

            try
            {
                BusyCursor.Wait();

                AddDeploymentViewModel addDeploymentWindow = new AddDeploymentViewModel(scheduledIntegrationDeployment.Name,
                                                                                        scheduledIntegrationDeployment.SourcePath,
                                                                                        scheduledIntegrationDeployment.TargetServers,
                                                                                        scheduledIntegrationDeployment.Description,
                                                                                        scheduledIntegrationDeployment.DeploymentSchedule,
                                                                                        scheduledIntegrationDeployment.DeploymentRetrySettings,
                                                                                        scheduledIntegrationDeployment.Overwrite);
                addDeploymentWindow.HelpPath = this.HelpPath;
                var result = addDeploymentWindow.ShowDialog();
                // ShowDialog returns a nullable bool; only an explicit true continues, so closing
                // or cancelling leaves the schedule unchanged.
                if (result.HasValue && result.Value)
                {
                    // Permission is checked against the source path chosen in the dialog, which
                    // may differ from the original entry's path.
                    if (!Utility.HasPermissionToDeploy(addDeploymentWindow.SourcePath))
                    {
                        return;
                    }

                    IntegrationDeploymentSettings integrationDeploymentSettings = new IntegrationDeploymentSettings();
                    integrationDeploymentSettings.Name = addDeploymentWindow.DeploymentName;
                    integrationDeploymentSettings.SourcePath = addDeploymentWindow.SourcePath;
                    integrationDeploymentSettings.TargetServers.AddRange(addDeploymentWindow.TargetServers.ToList());
                    integrationDeploymentSettings.Description = addDeploymentWindow.DeploymentDescription;
                    integrationDeploymentSettings.IsTest = false;
                    integrationDeploymentSettings.DeploymentSchedule = addDeploymentWindow.DeploymentSchedule;
                    // The timestamp is reset to now on every edit.
                    integrationDeploymentSettings.DeploymentTimestamp = DateTime.Now;
                    integrationDeploymentSettings.DeploymentRetrySettings = addDeploymentWindow.DeploymentRetrySettings;
                    integrationDeploymentSettings.DeploymentPlanName = scheduledIntegrationDeployment.DeploymentPlanName;
                    integrationDeploymentSettings.Overwrite = addDeploymentWindow.Overwrite;
                    // Passes the settings object to the XML helper together with the source path
                    // before the update is sent; an exception there reaches the catch below and
                    // nothing is sent.
                    Utility.GetIntegrationFileXMLContent(integrationDeploymentSettings.SourcePath, integrationDeploymentSettings);

                    var proxy = new Models.IntegrationDeploymentServiceClient();
                    List<string> integrationsNotOverwritten;
                    // The out parameters write straight into _deployMethod and _messages, so
                    // Messages reflects this call.
                    proxy.UpdateScheduledDeployment(scheduledIntegrationDeployment.GUID, integrationDeploymentSettings, out _deployMethod, out _messages, out integrationsNotOverwritten);
                    // Example: if the service reports two integrations it kept, the user is asked
                    // once, with their names joined by commas; Yes repeats the update with
                    // Overwrite true, while No keeps the first call's result and its messages.
                    if (integrationsNotOverwritten != null && integrationsNotOverwritten.Count > 0)
                    {
                        string dialogMsg = String.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_IntegrationFile_AlreadyExists, Path.GetFileName(integrationDeploymentSettings.SourcePath), string.Join(",", integrationsNotOverwritten));

                        if (_notification.Notify(dialogMsg, string.Empty, NotificationResultOption.YesNo, NotificationImage.Question) == NotificationResult.Yes)
                        {
                            // Resubmit Update Scheduled Deployment.
                            integrationDeploymentSettings.Overwrite = true;
                            proxy.UpdateScheduledDeployment(scheduledIntegrationDeployment.GUID, integrationDeploymentSettings, out _deployMethod, out _messages, out integrationsNotOverwritten);
                        }
                    }

                    // Any message from the service is shown in the error dialog, as Deploy does.
                    if (this.Messages != null && this.Messages.Count > 0)
                    {
                        ErrorMessagesViewModel messageWindow = IoC.Get<ErrorMessagesViewModel>();
                        messageWindow.Name = Path.GetFileNameWithoutExtension(integrationDeploymentSettings.SourcePath);
                        messageWindow.LastErrorMessage = string.Join(Environment.NewLine, this.Messages);
                        messageWindow.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in the dialog, the XML read or the service calls ends here with one
                // Critical notification and a log entry.
                var msg = String.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_Msg_DeployToIntegrationDeploymentServiceFailed, ex.FlattenMessage());
                notification.Notify(msg, string.Empty, NotificationResultOption.Ok, NotificationImage.Critical);
                _log.Error(msg);
            }
        }

        #endregion

        #region DeployScheduledDeploymentNowButtonClicked

        public ICommand DeployScheduledDeploymentNowCommand
        {
            get
            {
                if (_deployScheduledDeploymentNowCommand == null)
                {
                    _deployScheduledDeploymentNowCommand = new RelayCommand(param => this.DeployScheduledDeploymentNowButtonClicked(param), param => this.CanClick);
                }
                return _deployScheduledDeploymentNowCommand;
            }
        }

        /// <summary>
        /// Asks the service to run the scheduled deployment with this GUID at once. The first call
        /// never overwrites; on conflicts the user may retry with overwrite, and a No leaves things
        /// as the first call finished them. No success message is shown.
        /// </summary>
        private void DeployScheduledDeploymentNowButtonClicked(object obj)
        {
            Models.ScheduledIntegrationDeployment scheduledIntegrationDeployment = obj as Models.ScheduledIntegrationDeployment;
            if (scheduledIntegrationDeployment == null)
            {
                return;
            }

            try
            {
                BusyCursor.Wait();

                if (!Utility.HasPermissionToAdministerIntegrations()) 
                {
                    return;
                }

                var proxy = new Models.IntegrationDeploymentServiceClient();
                List<string> integrationsNotOverwritten;
                bool overwrite = false;
                proxy.DeployScheduledDeploymentNow(scheduledIntegrationDeployment.GUID, overwrite, out integrationsNotOverwritten);
                if (integrationsNotOverwritten != null && integrationsNotOverwritten.Count > 0)
                {
                    // The conflict message names the scheduled deployment's source file and the
                    // integrations the service kept, separated by commas.
                    string dialogMsg = String.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_IntegrationFile_AlreadyExists, Path.GetFileName(scheduledIntegrationDeployment.SourcePath), string.Join(",", integrationsNotOverwritten));

                    if (_notification.Notify(dialogMsg, string.Empty, NotificationResultOption.YesNo, NotificationImage.Question) == NotificationResult.Yes)
                    {
                        // Resubmit DeployScheduledDeploymentNow.
                        overwrite = true;
                        proxy.DeployScheduledDeploymentNow(scheduledIntegrationDeployment.GUID, overwrite, out integrationsNotOverwritten);
                    }
                }
            }
            catch (Exception ex)
            {
                var msg = String.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_Msg_DeployToIntegrationDeploymentServiceFailed, ex.FlattenMessage());
                _notification.Notify(msg, string.Empty, NotificationResultOption.Ok, NotificationImage.Critical);
                _log.Error(msg);
            }
        }

        #endregion

        #region AddNewDeploymentButtonClicked

        /// <summary>
        /// Returns the shared static command, creating one with the CanClick predicate only while
        /// the field is still null.
        /// </summary>
        public ICommand AddNewDeploymentCommand
        {
            get
            {
                if (_addNewDeploymentCommand == null)
                {
                    _addNewDeploymentCommand = new RelayCommand(param => this.AddNewDeploymentButtonClicked(), param => this.CanClick);
                }
                return _addNewDeploymentCommand;
            }
        }

        /// <summary>
        /// Goes through AddNewDeployment, the same entry point that Handle uses for aggregator
        /// messages.
        /// </summary>
        private void AddNewDeploymentButtonClicked()
        {
            this.AddNewDeployment();
        }

        /// <summary>
        /// Receives AddNewDeploymentMessage from the event aggregator this instance subscribed to;
        /// no data from the message is used, only a non-null message leads to the dialog.
        /// </summary>
        public void Handle(AddNewDeploymentMessage message)
        {
            if (message == null)
            {
                return;
            }

            this.AddNewDeployment();
        }

        #endregion

        #region DeploymentsRowDoubleClickCommand
        /// <summary>
        /// Shows the details dialog for a double-clicked row; rows that are not Models.Deployment,
        /// or that have a blank message, do nothing.
        /// </summary>
        public void ExecuteDeploymentsRowDoubleClickCommand(object row)
        {
            this.ShowErrorMessagesDialog(row);
        }
        #endregion

        #region CopyMessageToClipboardCommand
        /// <summary>
        /// Only IntegrationDeployment rows are copied; scheduled rows and other objects are
        /// ignored.
        /// </summary>
        public void ExecuteCopyMessageToClipboardCommand(object obj)
        {
            Models.IntegrationDeployment al = obj as Models.IntegrationDeployment;
            if (al == null)
            {
                return;
            }
            Clipboard.SetText(al.Message);
        }
        #endregion

        #region ExportDeploymentsCommand
        /// <summary>
        /// The export type argument is only checked for being non-blank; the file format is then
        /// chosen by the extension of the file picked in the save dialog.
        /// </summary>
        public void ExecuteExportDeploymentsCommand(string exportType)
        {
            if (string.IsNullOrWhiteSpace(exportType))
            {
                return;
            }

            IntegrationFileDialog openFileDialog = IoC.Get<IntegrationFileDialog>();
            openFileDialog.Filter = Seagull.IntegrationUI.Management.Properties.Resources.Deployment_FileDialog_FilterDescriptionForExport;
            openFileDialog.DefaultExt = ".xml";

            openFileDialog.Save(new Action<string>((selectedFile) =>
            {
                string strExtension = Path.GetExtension(selectedFile);
                // Lowercasing makes .XML and .Xml take the xml branch; a name without an extension
                // gives an empty string and lands in the default branch with an error.
                string lowerExtension = strExtension.ToLower();
                switch (lowerExtension)
                {
                    case ".xml":
                        {
                            this.WriteToFile(selectedFile);
                            break;
                        }
                    default:
                        {
                            string dialogMsg = String.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_ExportDeployments_FileExtInvalid, selectedFile);
                            _notification.Notify(dialogMsg, Seagull.IntegrationUI.Management.Properties.Resources.MessageHeader, NotificationResultOption.Ok, NotificationImage.Critical);
                            _log.Error(dialogMsg);
                            break;
                        }
                }
            }));            
        }
        #endregion

        #region DeployOnSchedule

        /// <summary>
        /// Returns true only when Deploy succeeds; a service that does not answer, a cancelled
        /// dialog and any exception all return false. Because the service check comes first, the
        /// dialog is not shown at all when IsAlive reports false.
        /// </summary>
        public bool DeployOnSchedule(string sourcePath = "", string deploymentName = "")
        {
            try
            {
                BusyCursor.Wait();

                if (!IsInstanceAlive(_serviceInstanceName))
                {
                    // The failure text is formatted with this machine's name.
                    var msg = string.Format(Seagull.IntegrationUI.Management.Properties.Resources.IntegrationServer_ConnectFailed, Environment.MachineName);
                    _notification.Notify(msg, string.Empty, NotificationResultOption.Ok, NotificationImage.Critical);
                    _log.Error(msg);

                    return false;
                }

                var addDeploymentWindow = new AddDeploymentViewModel(sourcePath, deploymentName);
                addDeploymentWindow.HelpPath = this.HelpPath;
                var result = addDeploymentWindow.ShowDialog();

                // Unlike the edit path, DeploymentPlanName is not set here, and the permission
                // check happens later, inside Deploy.
                if (result.HasValue && result.Value)
                {
                    IntegrationDeploymentSettings integrationDeploymentSettings = new IntegrationDeploymentSettings();
                    integrationDeploymentSettings.Name = addDeploymentWindow.DeploymentName;
                    integrationDeploymentSettings.SourcePath = addDeploymentWindow.SourcePath;
                    integrationDeploymentSettings.TargetServers.AddRange(addDeploymentWindow.TargetServers.ToList());
                    integrationDeploymentSettings.Description = addDeploymentWindow.DeploymentDescription;
                    integrationDeploymentSettings.IsTest = false;
                    integrationDeploymentSettings.DeploymentSchedule = addDeploymentWindow.DeploymentSchedule;
                    integrationDeploymentSettings.DeploymentTimestamp = DateTime.Now;
                    integrationDeploymentSettings.DeploymentRetrySettings = addDeploymentWindow.DeploymentRetrySettings;
                    integrationDeploymentSettings.Overwrite = addDeploymentWindow.Overwrite;                    
                    return this.Deploy(integrationDeploymentSettings);
                }
            }
            catch (Exception ex)
            {
                var msg = String.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_Msg_DeployToIntegrationDeploymentServiceFailed, ex.FlattenMessage());
                _notification.Notify(msg, string.Empty, NotificationResultOption.Ok, NotificationImage.Critical);
                _log.Error(msg);
            }

            return false;
        }

        /// <summary>
        /// Runs the add-deployment exchange for prepared settings and reports success. A null or
        /// empty SourcePath returns false without calling the service. The XML helper runs before
        /// the permission check, so an exception from it reaches the catch and notifies the user
        /// even when permission would be denied.
        /// </summary>
        public bool Deploy(IntegrationDeploymentSettings integrationDeploymentSettings)
        {
            BusyCursor.Wait();
            try
            {
                if (!string.IsNullOrEmpty(integrationDeploymentSettings.SourcePath))
                {
                    Utility.GetIntegrationFileXMLContent(integrationDeploymentSettings.SourcePath, integrationDeploymentSettings);                

                    if (!Utility.HasPermissionToDeploy(integrationDeploymentSettings.SourcePath)) 
                    {
                        return false;
                    }

                    Models.IntegrationDeploymentServiceClient proxy = new Models.IntegrationDeploymentServiceClient();
                    List<string> integrationsNotOverwritten;
                    // The out parameters overwrite _deployMethod and _messages, so the Messages
                    // check below sees only this call's messages, or the resubmitted call's if the
                    // user chose to overwrite.
                    proxy.AddDeployment(integrationDeploymentSettings, out _deployMethod, out _messages, out integrationsNotOverwritten);
                    // Declining the overwrite prompt returns false at once, without showing any
                    // service messages from the first call.
                    if (integrationsNotOverwritten != null && integrationsNotOverwritten.Count > 0)
                    {
                        string dialogMsg = String.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_IntegrationFile_AlreadyExists, Path.GetFileName(integrationDeploymentSettings.SourcePath), string.Join(",", integrationsNotOverwritten));

                        if (_notification.Notify(dialogMsg, string.Empty, NotificationResultOption.YesNo, NotificationImage.Question) == NotificationResult.Yes)
                        {
                            // Resubmit AddDeployment.
                            integrationDeploymentSettings.Overwrite = true;
                            proxy.AddDeployment(integrationDeploymentSettings, out _deployMethod, out _messages, out integrationsNotOverwritten);
                        }
                        else
                        {
                            return false;
                        }
                    }

                    // Any message counts as failure: each message goes on its own line in the
                    // error dialog, titled with the source file name without extension, and the
                    // method returns false. Example: messages A and B are shown as A and B on two
                    // lines.
                    if (this.Messages != null && this.Messages.Count > 0)
                    {
                        StringBuilder result = new StringBuilder();
                        foreach (string message in this.Messages)
                        {
                            result.AppendLine(message);
                        }

                        ErrorMessagesViewModel messageWindow = IoC.Get<ErrorMessagesViewModel>();
                        messageWindow.Name = Path.GetFileNameWithoutExtension(integrationDeploymentSettings.SourcePath);
                        messageWindow.LastErrorMessage = result.ToString();
                        messageWindow.ShowDialog();
                        return false;
                    }
                    else
                    {
                        // Only a call with no messages reaches this branch; it switches to the
                        // first tab and reports success.
                        this.SelectedTabIndex = 0;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                var msg = String.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_Msg_DeployToIntegrationDeploymentServiceFailed, ex.FlattenMessage());
                _notification.Notify(msg, string.Empty, NotificationResultOption.Ok, NotificationImage.Critical);
                _log.Error(msg);
            }

            return false;
        }
        #endregion

        #region ViewDeployedIntegrations

        /// <summary>
        /// Delegates to the host's callback when one is set; with none set, the call only requests
        /// the busy cursor.
        /// </summary>
        public void ViewDeployedIntegrations()
        {
            BusyCursor.Wait();
            if (this.OnViewDeployedIntegrations != null)
            {
                this.OnViewDeployedIntegrations();
            }
        }

        /// <summary>
        /// Caliburn.Micro pairs this Can guard with ViewDeployedIntegrations, so that action is
        /// enabled only when a host has supplied OnViewDeployedIntegrations.
        /// </summary>
        public bool CanViewDeployedIntegrations
        {
            get
            {
                return this.OnViewDeployedIntegrations != null;
            }
        }

        #endregion        

        #region ShowErrorMessagesDialog

        /// <summary>
        /// Builds an IntegrationMessage from a deployment row and shows it in the message details
        /// dialog. Severity is Error only for Failed status; every other status is shown as
        /// ActivityCompleted. User is the current Windows user of this process.
        /// </summary>
        public void ShowErrorMessagesDialog(object obj)
        {
            Models.Deployment deployment = obj as Models.Deployment;
            if (deployment == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(deployment.Message))
            {
                return;
            }

            BusyCursor.Wait();

            IntegrationMessage integrationMessage = new IntegrationMessage();
            integrationMessage.IntegrationName = deployment.Name;
            integrationMessage.IntegrationFileName = Path.GetFileName(deployment.SourcePath);
            integrationMessage.User = Environment.UserName;
            integrationMessage.SeverityLevel = deployment.Status == IntegrationDeploymentStatus.Failed
                ? IntegrationMessageSeverityLevel.Error
                : IntegrationMessageSeverityLevel.ActivityCompleted;
            integrationMessage.Message = deployment.Message;
            // Both the tick count and the DateTime come from the same deployment timestamp.
            integrationMessage.MessageTimestampTicks = deployment.DeploymentTimestamp.Ticks;
            integrationMessage.MessageTimestamp = deployment.DeploymentTimestamp;
            integrationMessage.IgnoreFiltering = true;

            // A history row names one target server; any other row is handled as a scheduled
            // deployment, and its server list is turned into one string by ListToStringConverter.
            if (deployment is Models.IntegrationDeployment)
            {
                Models.IntegrationDeployment integrationDeployment = deployment as Models.IntegrationDeployment;
                integrationMessage.MachineName = integrationDeployment.TargetServer;
            }
            else
            {
                Models.ScheduledIntegrationDeployment scheduledIntegrationDeployment = deployment as Models.ScheduledIntegrationDeployment;
                integrationMessage.MachineName = new ListToStringConverter().Convert(scheduledIntegrationDeployment.TargetServers, typeof(List<string>), null, null).ToString();
            }            

            MessageDetailsViewModel detailsWindow = new MessageDetailsViewModel(integrationMessage);
            detailsWindow.ShowDialog();
        }
        #endregion        

        #region DeploymentPlan

        /// <summary>
        /// Opens an empty plan dialog; this method itself does not touch DeploymentPlanCollection.
        /// </summary>
        public void AddDeploymentPlan()
        {
            BusyCursor.Wait();
            new AddDeploymentPlanViewModel() { HelpPath = this.HelpPath }.ShowDialog();
        }
    
        /// <summary>
        /// Wraps one deployment row into a new single-deployment plan on the service. The plan name
        /// starts from a resource format filled with the deployment name, and the service makes it
        /// unique. The settings' DeploymentPlanName, first copied from the row, is then replaced by
        /// that unique name, so the deployment points at its new plan. On success the view moves to
        /// tab 1.
        /// </summary>
        public void AddToDeploymentPlan(object obj)
        {
            Models.Deployment deployment = obj as Models.Deployment;
            if (deployment == null)
            {
                return;
            }

            try
            {
                BusyCursor.Wait();

                IntegrationDeploymentSettings integrationDeploymentSettings = new IntegrationDeploymentSettings();

                integrationDeploymentSettings.Name = deployment.Name;
                integrationDeploymentSettings.SourcePath = deployment.SourcePath;                
                integrationDeploymentSettings.Description = deployment.Description;
                integrationDeploymentSettings.IsTest = false;
                integrationDeploymentSettings.DeploymentSchedule = deployment.DeploymentSchedule;
                integrationDeploymentSettings.DeploymentTimestamp = DateTime.Now;
                integrationDeploymentSettings.DeploymentRetrySettings = deployment.DeploymentRetrySettings;
                integrationDeploymentSettings.DeploymentPlanName = deployment.DeploymentPlanName;
                Utility.GetIntegrationFileXMLContent(integrationDeploymentSettings.SourcePath, integrationDeploymentSettings);

                // Here the XML helper and the permission check both run before target servers are
                // added, and a denied permission returns with no notification from this method.
                if (!Utility.HasPermissionToDeploy(integrationDeploymentSettings.SourcePath))
                {
                    return;
                }

                // History rows contribute their single TargetServer; scheduled rows contribute
                // their whole server list.
                if (deployment is Models.IntegrationDeployment)
                {
                    Models.IntegrationDeployment integrationDeployment = deployment as Models.IntegrationDeployment;
                    integrationDeploymentSettings.TargetServers.Add(integrationDeployment.TargetServer);
                }
                else
                {
                    Models.ScheduledIntegrationDeployment scheduledIntegrationDeployment = deployment as Models.ScheduledIntegrationDeployment;
                    integrationDeploymentSettings.TargetServers.AddRange(scheduledIntegrationDeployment.TargetServers);
                }

                Models.IntegrationDeploymentServiceClient proxy = new Models.IntegrationDeploymentServiceClient();

                Models.DeploymentPlan deploymentPlan = new Models.DeploymentPlan();

                string deploymentNameBestTofit = string.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_AddToDeploymentPlan_PlanName, deployment.Name);
                deploymentPlan.Name = proxy.GetUniqueDeploymentPlanName(deploymentNameBestTofit);
                deploymentPlan.DeploymentName = integrationDeploymentSettings.Name;
                integrationDeploymentSettings.DeploymentPlanName = deploymentPlan.Name;
                deploymentPlan.Deployments.Add(integrationDeploymentSettings);
                // The second argument is false for this call; a false return leaves the tab
                // unchanged and shows nothing.
                if (proxy.AddDeploymentPlan(deploymentPlan, false))
                {
                    this.SelectedTabIndex = 1;
                }
            }
            catch (Exception ex)
            {
                // The failure text names the deployment; a null row never gets here, because the
                // check above returned first.
                string msg = String.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_AddToDeploymentPlan_Failed, deployment.Name, ex.FlattenMessage());
                _notification.Notify(msg, Seagull.IntegrationUI.Management.Properties.Resources.MessageHeader, NotificationResultOption.Ok, NotificationImage.Critical);
            }
        }

        /// <summary>
        /// Removes the plan by GUID on the service after the administer check;
        /// DeploymentPlanCollection is left for the monitor to update.
        /// </summary>
        public void RemoveDeploymentPlan(object obj)
        {
            Models.DeploymentPlan deploymentPlanCollection = obj as Models.DeploymentPlan;
            if (deploymentPlanCollection == null)
            {
                return;
            }

            try
            {
                BusyCursor.Wait();

                if (!Utility.HasPermissionToAdministerIntegrations()) 
                {
                    return;
                }

                Models.IntegrationDeploymentServiceClient proxy = new Models.IntegrationDeploymentServiceClient();

                proxy.RemoveDeploymentPlan(deploymentPlanCollection.GUID);
            }
            catch (Exception ex)
            {
                string msg = String.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_RemoveDeploymentPlan_Failed, deploymentPlanCollection.FriendlyName, ex.FlattenMessage());
                _notification.Notify(msg, Seagull.IntegrationUI.Management.Properties.Resources.MessageHeader, NotificationResultOption.Ok, NotificationImage.Critical);
            }
        }

        /// <summary>
        /// Submits a plan with the same overwrite retry as single deployments. The conflict prompt
        /// names only the first deployment's source file, or an empty name when the plan has none.
        /// A success note is shown whenever the final result is true, including when the user
        /// declined the overwrite and the first call had already returned true.
        /// </summary>
        public void SubmitDeploymentPlan(object obj)
        {
            Models.DeploymentPlan deploymentPlanCollection = obj as Models.DeploymentPlan;
            if (deploymentPlanCollection == null)
            {
                return;
            }

            try
            {
                BusyCursor.Wait();

                if (!Utility.HasPermissionToAdministerIntegrations()) 
                {
                    return;
                }

                List<string> integrationsNotOverwritten;
                bool overwrite = false;
                string msg = string.Empty;

                Models.IntegrationDeploymentServiceClient proxy = new Models.IntegrationDeploymentServiceClient();
                bool result = proxy.SubmitDeploymentPlan(deploymentPlanCollection.GUID, overwrite, out integrationsNotOverwritten);
                if (integrationsNotOverwritten != null && integrationsNotOverwritten.Count > 0)
                {
                    string name = string.Empty;
                    if (deploymentPlanCollection.Deployments != null && deploymentPlanCollection.Deployments.Count() > 0)
                    {
                        name = Path.GetFileName(deploymentPlanCollection.Deployments[0].SourcePath);
                    }

                    msg = String.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_IntegrationFile_AlreadyExists, name, string.Join(",", integrationsNotOverwritten));

                    if (_notification.Notify(msg, string.Empty, NotificationResultOption.YesNo, NotificationImage.Question) == NotificationResult.Yes)
                    {
                        // Resubmit SubmitDeploymentPlan
                        overwrite = true;
                        result = proxy.SubmitDeploymentPlan(deploymentPlanCollection.GUID, overwrite, out integrationsNotOverwritten);
                    }
                }

                if (result)
                {
                    msg = string.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_SubmitDeploymentPlan_Success, deploymentPlanCollection.FriendlyName);
                    _notification.Notify(msg, Seagull.IntegrationUI.Management.Properties.Resources.MessageHeader, NotificationResultOption.Ok, NotificationImage.Information);
                }
            }
            catch (Exception ex)
            {
                string msg = String.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_SubmitDeploymentPlan_Failed, deploymentPlanCollection.FriendlyName, ex.FlattenMessage());
                _notification.Notify(msg, Seagull.IntegrationUI.Management.Properties.Resources.MessageHeader, NotificationResultOption.Ok, NotificationImage.Critical);
            }
        }

        /// <summary>
        /// The dialog receives the row object itself in Edit mode, unlike CreateNewDeploymentPlan,
        /// which passes a deep clone.
        /// </summary>
        public void EditDeploymentPlan(object obj)
        {
            Models.DeploymentPlan deploymentPlanCollection = obj as Models.DeploymentPlan;
            if (deploymentPlanCollection == null)
            {
                return;
            }

            BusyCursor.Wait();

            new AddDeploymentPlanViewModel(deploymentPlanCollection, DeploymentPlanType.Edit) { HelpPath = this.HelpPath }.ShowDialog();
        }

        /// <summary>
        /// Duplicates a plan. The deep clone leaves the original row untouched, the service
        /// supplies a unique name built from the duplicate-name format, and a fresh GUID keeps the
        /// copy from addressing the original plan. The copy is then opened in Duplicate mode.
        /// </summary>
        public void CreateNewDeploymentPlan(object obj)
        {
            Models.DeploymentPlan deploymentPlanCollection = obj as Models.DeploymentPlan;
            if (deploymentPlanCollection == null)
            {
                return;
            }

            try
            {
                BusyCursor.Wait();

                Models.DeploymentPlan editedDeploymentPlanCollection = Seagull.Framework.Utility.ClassUtility.DeepClone(deploymentPlanCollection);
                Models.IntegrationDeploymentServiceClient proxy = new Models.IntegrationDeploymentServiceClient();
                string deploymentNameBestTofit = String.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_DuplicatePlanName, deploymentPlanCollection.Name);
                editedDeploymentPlanCollection.Name = proxy.GetUniqueDeploymentPlanName(deploymentNameBestTofit);
                editedDeploymentPlanCollection.GUID = Guid.NewGuid();

                new AddDeploymentPlanViewModel(editedDeploymentPlanCollection, DeploymentPlanType.Duplicate) { HelpPath = this.HelpPath }.ShowDialog();
            }
            catch (Exception ex)
            {
                string msg = String.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_AddDeploymentPlan_Failed, deploymentPlanCollection.FriendlyName, ex.FlattenMessage());
                _notification.Notify(msg, Seagull.IntegrationUI.Management.Properties.Resources.MessageHeader, NotificationResultOption.Ok, NotificationImage.Critical);
            }
        }
        /// <summary>
        /// Numbers the plans 1, 2, 3 and so on in their current order in DeploymentPlanCollection,
        /// and sends the GUID-to-position pairs to the service. Example: plans shown as C, A, B get
        /// C=1, A=2, B=3. A repeated GUID would make ToDictionary throw, which ends in the failure
        /// notification.
        /// </summary>
        public void ChangeDeploymentPlansOrder()
        {
            try
            {
                // The lock is held across the numbering and the service call, so the monitor
                // cannot swap the collection between the two.
                lock (_syncDeploymentPlanCollection)
                {
                    BusyCursor.Wait();

                    int positionID = 1;

                    foreach (Models.DeploymentPlan plan in DeploymentPlanCollection)
                    {
                        plan.PositionID = positionID++;
                    }

                    Dictionary<Guid, int> deploymentPositions = this.DeploymentPlanCollection.Select(plan => new { plan.GUID, plan.PositionID }).ToDictionary(t => t.GUID, t => t.PositionID);

                    var proxy = new Models.IntegrationDeploymentServiceClient();
                    proxy.ChangeDeploymentPlansOrder(deploymentPositions.ToList());
                }
            }
            catch (Exception ex)
            {
                string msg = String.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_ChangeDeploymentPlansOrder_Failed, ex.FlattenMessage());
                _notification.Notify(msg, Seagull.IntegrationUI.Management.Properties.Resources.MessageHeader, NotificationResultOption.Ok, NotificationImage.Critical);
            }
        }

        #endregion

        #region ClearDeploymentHistory

        /// <summary>
        /// Asks the service to clear deployment history after the administer check; the history
        /// grid changes once the monitor sees a different item count.
        /// </summary>
        public void ClearDeploymentHistory()
        {
            try
            {
                BusyCursor.Wait();

                if (!Utility.HasPermissionToAdministerIntegrations()) 
                {
                    return;
                }

                var proxy = new Models.IntegrationDeploymentServiceClient();
                proxy.ClearDeploymentHistory();
            }
            catch (Exception ex)
            {
                string msg = String.Format(Seagull.IntegrationUI.Management.Properties.Resources.Deployment_ClearDeploymentHistory_Failed, ex.FlattenMessage());
                _notification.Notify(msg, Seagull.IntegrationUI.Management.Properties.Resources.MessageHeader, NotificationResultOption.Ok, NotificationImage.Critical);
            }
        }
        
        #endregion

        /// <summary>
        /// The deployment monitor is created before base activation and the dashboard monitors are
        /// started after it; the flag inside CreateIntegrationDeploymentMonitor means repeat
        /// activations start no second poll.
        /// </summary>
        protected override void OnActivate()
        {
            this.CreateIntegrationDeploymentMonitor();
            base.OnActivate();

            this._integrationMainViewModel.StartMonitors();
        }
        /// <summary>
        /// Stops only the dashboard monitors; nothing here signals _cancelTokenSource, so the
        /// deployment poll keeps running after deactivation.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            this._integrationMainViewModel.StopMonitors();
            base.OnDeactivate(close);
        }
    }
}
