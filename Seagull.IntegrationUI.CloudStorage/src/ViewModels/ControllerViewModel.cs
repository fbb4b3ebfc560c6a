/*
 * Conducts three child screens, an error view, the storage account manager and a waiting view,
 * keeping one active at a time. A background worker loads the storage accounts: on activation it
 * is started once while the waiting view shows, and its OnFinished handler fills the manager or
 * switches to the error view. The class also takes messages from the event aggregator: change
 * messages mark the data dirty, account requests start another load, and permission changes
 * recheck access. When access is denied, the error view shows an access-denied message instead of
 * the accounts. SaveAccounts saves only when the account manager is the active screen.
 */
using System;
using System.Linq.Expressions;
using Caliburn.Micro;
using Seagull.Framework.Logging;
using Seagull.IntegrationUI.CloudStorage.Messages;
using Seagull.IntegrationUI.CloudStorage.Model;
using Seagull.Administration.Common.Messages;
using Seagull.Security;
using System.ServiceModel;
using System.Security.Principal;

namespace Seagull.IntegrationUI.CloudStorage.ViewModels
{
    public class ControllerViewModel : Conductor<IScreen>.Collection.OneActive, IHandle<HasChangedMessage>,
        IHandle<GetStorageAccountsMessage>,
        IHandle<CurrentUserPermissionsChangedMessage>
    {
        //
        // VARIABLES DECLARATION
        //
        #region VARIABLES DECLARATION

        // THE BG THREAD THAT RETRIEVES THE CURRENT LIST OF STORAGE ACCOUNTS FROM DB
        GetStorageAccountsBackgroundWorker _getAccountWorker = new GetStorageAccountsBackgroundWorker();

        // A REFERENCE TO ITS CHILD VIEW MODELS
        ErrorViewModel           _errorView;
        /// <summary>
        /// Receives the loaded accounts and does the saving; it is the screen shown after a
        /// successful load.
        /// </summary>
        StorageAccountManagerViewModel _storageAccounts;
        WaitingViewModel   _waitingView;
        IWindowManager			_windowManager;
        /// <summary>
        /// Starts true and changes only through CheckPermissions; while false, every load result is
        /// replaced by the access-denied message.
        /// </summary>
        bool _hasPermission = true;

        #endregion VARIABLES DECLARATION

        public ControllerViewModel(IWindowManager windowManager)
        {
            _windowManager = windowManager;
            _errorView       = new ErrorViewModel();
            _errorView.ErrorText = Properties.Resources.BarTenderSystemServiceNotRunning;

            _storageAccounts = new StorageAccountManagerViewModel(_windowManager);
            // Ties the manager's activation and deactivation to this conductor.
            _storageAccounts.ConductWith(this);

            _waitingView     = new WaitingViewModel();

            // ADD TO THE INTERNAL COLLECTION OF SCREENS
            this.Items.Add(_errorView);
            this.Items.Add(_storageAccounts);
            this.Items.Add(_waitingView);

            //
            // CONFIGURE THE BGWORKER
            //
            _getAccountWorker.OnFinished += new GetStorageAccountsOnFinishEventHandler(_getAccountWorker_OnFinished);

            // SUBSCRIBE FOR UPCOMING MESSAGES
            IEventAggregator theEventAggregator = IoC.Get<IEventAggregator>();
            // Needed for the IHandle methods to receive published messages.
            theEventAggregator.Subscribe(this);
        }

        //
        // PUBLIC INTERFACE
        //

        #region PUBLIC INTERFACE

        public string SelectedAccountName { get; set; }

        #endregion PUBLIC INTERFACE

        //
        // PRIVATE IMPLEMENTATION
        //

        #region PRIVATE IMPLEMENTATION

        // IDENTIFIES BG THREAD FAULT

        private void _getAccountWorker_OnFinished(object sender, GetStorageAccountsEventArgs e)
        {
            // Checked before the result is used, so the accounts are never shown to a user without
            // the permission.
            if (!_hasPermission)
            {
                ShowNoPermissionsMessage();
                return;
            }

            if (! ReferenceEquals(e.Error, null))
            {
                string errorMsg = e.Error.Message;

                // An unreachable endpoint gets the service-not-running text with the details
                // added; other errors show their raw message.
                if (e.Error is EndpointNotFoundException)
                {
                    _errorView.ErrorText = string.Format(Properties.Resources.BarTenderSystemServiceNotRunningWithDetails, errorMsg);
                }
                else
                {
                    _errorView.ErrorText = errorMsg;
                }

                _log.Error(errorMsg);

                this.ActivateItem(_errorView);
                // Cleared so the next activation tries the load again.
                _attemptedAccountRetrieval = false;
                return;
            }

            // Clearing before adding prevents duplicates when the accounts are reloaded.
            _storageAccounts.ClearAccounts();
            _storageAccounts.AddAccounts(e.Accounts);
            // Restores the selection by name after the list is rebuilt.
            _storageAccounts.SelectAccount(SelectedAccountName);
            this.ActivateItem(_storageAccounts);
        }

        // PREPARE VIEWS

        protected override void OnActivate()
        {
            // Keeps repeated activations from restarting the load once an attempt is running or
            // has finished.
            if (! _attemptedAccountRetrieval)
            {
                // The load runs in the background, so the waiting view is shown until OnFinished
                // switches screens.
                _getAccountWorker.Start();
                if (!_hasPermission)
                {
                    ShowNoPermissionsMessage();
                }
                else
                {
                    this.ActivateItem(_waitingView);
                }
                _attemptedAccountRetrieval = true;
            }

            base.OnActivate();
        }

        // HANDLES SAVING HASCHANGED ACCORDING TO THE ACTIONS OF THE SUBORDINATE WORKERS

        public string SaveAccounts()
        {
            // The dirty flag is cleared even when nothing is saved, and the empty string is
            // returned.
            HasDataChanged = false; 
            if (this.ActiveItem == _storageAccounts)
            {
                return _storageAccounts.SaveAccounts();
            }

            return string.Empty;
        }

        private static Log _log = new Log();
        private bool _attemptedAccountRetrieval;
        private bool _hasDataChanged;

        #endregion PRIVATE IMPLEMENTATION

        /// <summary>
        /// Gets/sets flag indicating objects have been changed
        /// </summary>
        public bool HasDataChanged
        {
            get { return _hasDataChanged; }
            set
            {
                _hasDataChanged = value;
                NotifyOfPropertyChange(() => HasDataChanged);
            }
        }

        /// <summary>
        /// Set the view model to changed/dirty
        /// </summary>
        /// <param name="message"></param>
        public void Handle(HasChangedMessage message)
        {
            HasDataChanged = true;
        }


        #region IHandle<GetStorageAccountsMessage> Members

        /// <summary>
        /// Refresh the display
        /// </summary>
        /// <param name="message"></param>
        public void Handle(GetStorageAccountsMessage message)
        {
            // Marks the retrieval as attempted, so a later activation does not start a second
            // load.
            _getAccountWorker.Start();
            _attemptedAccountRetrieval = true;
        }

        #endregion

        #region IHandle<CurrentUserPermissionsChangedMessage> Members

        public void Handle(CurrentUserPermissionsChangedMessage message)
        {
            CheckPermissions();
        }

        public void CheckPermissions()
        {
            // Updates the flag that OnActivate and the load handler check.
            _hasPermission = SecurityManager.Instance.HasPermission(Security.SecurityPermission.Integration);

            if (!_hasPermission)
            {
                ShowNoPermissionsMessage();
            }
        }

        private void ShowNoPermissionsMessage()
        {
            // Builds the denial text from the current Windows user's name and the integration
            // permission and application texts.
            _errorView.ErrorText = SecurityMessage.GetDescription(SecurityMessage.MsgNum.mnuReportAccessDenied2, new string[] { WindowsIdentity.GetCurrent().Name, SecurityManager.SecurityPermissionText(Security.SecurityPermission.Integration), SecurityManager.SecurityApplicationText(SecurityPermission.Integration) });

            this.ActivateItem(_errorView);
        }

        #endregion
    }
}
