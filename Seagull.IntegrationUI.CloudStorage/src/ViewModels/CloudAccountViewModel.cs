/*
 * Holds the view model for one Dropbox cloud storage account, letting the user sign in, refresh or
 * remove the authorization, and set the certificate revocation check flags. The constructors call
 * CreateAuthenticator, which pairs an authenticator with a BackgroundWorker. Authenticate starts
 * that worker; DoWork calls the authenticator off the UI thread, and RunWorkerCompleted copies the
 * token and display name back into the account. The stored access token and the worker's busy
 * state decide CanAuthenticate, and Status, CanRefreshAccount and CanRemoveAuthorization are all
 * derived from it. Setters mark the manager dirty through DataChanged before raising property
 * change notifications.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel;
using System.Text.RegularExpressions;

using Caliburn.Micro;
using Seagull.Framework.Logging;
using Seagull.IntegrationUI.CloudStorage.CloudAuthentication;
using Seagull.IntegrationUI.CloudStorage.Properties;
using Seagull.Services.StorageSite.Accounts;
using Seagull.Services.StorageSite.Client;
using Seagull.Wpf.Mvvm.Services;

namespace Seagull.IntegrationUI.CloudStorage.ViewModels
{
    public class CloudAccountViewModel : AccountBaseViewModel<CloudAccountViewModel>
    {
        /// <summary>
        /// The account edited by this view model; it holds the token, display name and check flags.
        /// </summary>
        CloudStorageAccount _accountData = null;
        /// <summary>
        /// Created in CreateAuthenticator; its IsBusy state is what disables authentication while a
        /// sign-in is running.
        /// </summary>
        private BackgroundWorker _authenticatorWorker = null;
        private ICloudAuthenticator _authenticator;


        public CloudAccountViewModel(string accountName, StorageAccountManagerViewModel mgr)
            :base(mgr)
        {
            // A new account starts as Dropbox, with both certificate checks turned off.
            _accountData    = new CloudStorageAccount(CloudStorageAccountType.Dropbox) { AccountName = accountName, CheckOCSP = false, CheckCRL = false };
            // Gives the base class the same object, so both sides edit one account.
            Account = _accountData;
            
            // Must follow the assignment of _accountData, because CreateAuthenticator switches on
            // its Type and copies its AccessToken.
            CreateAuthenticator();
        }

        public CloudAccountViewModel(CloudStorageAccount account, StorageAccountManagerViewModel mgr)
            : base(account, mgr)
        {
            _accountData = account;
            CreateAuthenticator();
        }

        /// <summary>
        /// Dropbox maps to its resource name; every other type shows the unknown-account text.
        /// </summary>
        public override string AccountType
        {
            get
            {
                switch (_accountData.Type)
                {
                    case CloudStorageAccountType.Dropbox:
                        return Properties.Resources.Dropbox;
                    default:
                        return Properties.Resources.UnknownAccount;
                }
            }
        }

        public override Uri Image
        {
            get
            {
                switch (_accountData.Type)
                {
                    case CloudStorageAccountType.Dropbox:
                        return new Uri("pack://application:,,,/Seagull.Framework;component/Images/Repository/Dropbox_48x48.png");
                    default:
                        return new Uri(string.Empty);
                }
            }
        }

        public string Server
        {
            get
            {
                switch (_accountData.Type)
                {
                    case CloudStorageAccountType.Dropbox:
                        return Properties.Resources.Dropbox_Server;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the user name from the account
        /// </summary>
        public string AccountDisplayName
        {
            get { return _accountData.DisplayName; }
            // A null or blank value is ignored, so an empty name from the authenticator cannot
            // wipe the stored one.
            set
            {
                if(!string.IsNullOrWhiteSpace(value))
                {
                    _accountData.DisplayName = value;
                    DataChanged();
                    NotifyOfPropertyChange(() => AccountDisplayName);
                }
            }
        }

        /// <summary>
        /// Authenticate for cloudstroage accounts
        /// </summary>
        public void Authenticate()
        {
            // Does nothing while a run is in progress, so repeated clicks start only one sign-in.
            // The wait cursor stays set until RunWorkerCompleted or OnDeactivate resets it.
            if (_authenticatorWorker != null && !_authenticatorWorker.IsBusy)
            {
                _authenticatorWorker.RunWorkerAsync();
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                // Raised after the worker starts, so IsBusy is already true and the button
                // disables.
                this.NotifyOfPropertyChange(() => CanAuthenticate);
            }
        }

        /// <summary>
        /// Gets whether the account being displayed can log in 
        /// </summary>
        public bool CanAuthenticate
        {
            get
            {
                // True only when no run is active and no token is stored. For example, with token
                // "abc" and an idle worker it returns false: Status reads Authorized, and Refresh
                // and Remove are enabled.
                if (_authenticatorWorker.IsBusy)
                {
                    return false;
                }
                return string.IsNullOrWhiteSpace(_accountData.AccessToken);
            }
        }

        public bool CheckOCSP
        {
            get { return _accountData.CheckOCSP; }
            set
            {
                // Read in DoWork and passed to the authenticator on the next sign-in.
                _accountData.CheckOCSP = value;
                DataChanged();
                NotifyOfPropertyChange(() => CheckOCSP);

            }
        }
        public bool CheckCRL
        {
            get { return _accountData.CheckCRL; }
            set
            {
                _accountData.CheckCRL = value;
                DataChanged();
                NotifyOfPropertyChange(() => CheckCRL);
            }
        }

        private void CreateAuthenticator()
        {
            // Only Dropbox gets an authenticator.
            switch(_accountData.Type)
            {
                  case CloudStorageAccountType.Dropbox:
                   _authenticator = new DropboxAuthenticator();
                    break;
            }
            // Seeds the authenticator with the stored token, which DropboxAuthenticator hands to
            // its client.
            _authenticator.AccessToken = _accountData.AccessToken;
            _authenticatorWorker = new System.ComponentModel.BackgroundWorker();
            // Required for the CancelAsync call in OnDeactivate; BackgroundWorker rejects
            // cancellation without it.
            _authenticatorWorker.WorkerSupportsCancellation = true;
            _authenticatorWorker.DoWork += AuthenticatorWorker_DoWork;
            _authenticatorWorker.RunWorkerCompleted += AuthenticatorWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// Gets the authentication status
        /// </summary>
        public string Status
        {
            get
            {
                return CanAuthenticate ? Properties.Resources.CloudAccount_UnAuthorized : Properties.Resources.CloudAccount_Authorized;
            }
        }

        /// <summary>
        /// Refreshes the access to the account
        /// </summary>
        public void RefreshAccount()
        {
            // The account data and the authenticator are both cleared, so the sign-in that follows
            // obtains new access.
            _accountData.AccessToken = string.Empty;
            _accountData.DisplayName = string.Empty;
            _authenticator.AccessToken = string.Empty;
            // Authenticate notifies only CanAuthenticate. Status and the other flags update only
            // when a successful run completes.
            Authenticate();
        }

        public bool CanRefreshAccount
        {
            get
            {
                return !CanAuthenticate;
            }
        }


        /// <summary>
        /// Remove credential access from the account and delete from the vault
        /// </summary>
        public void RemoveAuthorization()
        {
            try
            {
                // The vault call comes before the local fields change, so if it throws, the
                // account keeps its token and state.
                CloudAccountVault vault = new CloudAccountVault();
                vault.UnAuthorizeAccount(_accountData.AccountName);
                _accountData.AccessToken = string.Empty;
                // Assigned directly rather than through AccountDisplayName, which would ignore
                // blank values and mark the data changed.
                _accountData.DisplayName = Properties.Resources.UnknownAccount;
                _accountData.IsAuthenticated = false;
                if (_authenticator != null)
                {
                    _authenticator.AccessToken = string.Empty;
                }
                NotifyOfPropertyChange(() => CanAuthenticate);
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => AccountName);
                NotifyOfPropertyChange(() => CanRemoveAuthorization);
                NotifyOfPropertyChange(() => CanRefreshAccount);
            }
            catch (EndpointNotFoundException ex)
            {
                // This exception means the service endpoint could not be reached, so the user sees
                // the service-not-running text instead of the raw message. It is caught before the
                // general handler.
                var notification = IoC.Get<INotification>();
                notification.Notify((Properties.Resources.BarTenderSystemServiceNotRunning));
                _log.Error(ex.Message);

            }
            catch (Exception ex)
            {
                var notification = IoC.Get<INotification>();
                notification.Notify((ex.Message));
                _log.Error(ex.Message);
            }
        }


        public bool CanRemoveAuthorization
        {
            get
            {
                return !CanAuthenticate;
            }
        }

        /// <summary>
        /// Validation of properties in the accounts
        /// </summary>
        /// <returns></returns>
        protected override ValidationResult ValidateAccountName()
        {
            // Any character outside ASCII letters and digits makes the name invalid; otherwise the
            // base class rules apply.
            string testAccountName = this.AccountName;

            if (specialCharsReg.IsMatch((testAccountName)))
            {
                return new ValidationResult(Resources.ValidationError_CloudAccountName_InvalidCharacters);
            }

            return base.ValidateAccountName();
        }

        /// <summary>
        /// Set the view to its starting point on activate
        /// </summary>
        protected override void OnActivate()
        {
            NotifyOfPropertyChange(() => CanAuthenticate);
        }
        /// <summary>
        /// Cancel all async operations on deactivation
        /// </summary>
        /// <param name="close"></param>
        protected override void OnDeactivate(bool close)
        {
            // Cancellation is cooperative: DoWork checks it only after Authenticate returns, so a
            // running sign-in finishes, but its result is then discarded.
            if (_authenticatorWorker.IsBusy)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                _authenticatorWorker.CancelAsync();
            }

            base.OnDeactivate(close);
        }

        /// <summary>
        /// Perform authentication in a worker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AuthenticatorWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; the result is a bool telling whether a non-blank token
            // came back.
            e.Result = _authenticator.Authenticate(CheckCRL, CheckOCSP);
            // Checked after the call, so a deactivation during sign-in marks the run cancelled.
            if (_authenticatorWorker.CancellationPending)
            {
                e.Cancel = true;
            }

        }

        /// <summary>
        /// Handles end of authentication
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AuthenticatorWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reset first, so the cursor returns whatever the outcome.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

            // A cancelled run changes nothing; returning here also skips the CanAuthenticate
            // notification in the finally block.
            if (e.Cancelled)
            {
                return;
            }

            try
            {
                // An exception thrown inside DoWork arrives here and is shown to the user and
                // logged.
                if (!ReferenceEquals(e.Error, null))
                {
                    var notification = IoC.Get<INotification>();
                    notification.Notify(e.Error.Message);
                    _log.Error(e.Error.Message);
                }
                else
                {
                    // A false result leaves the account untouched; the finally block still
                    // re-enables the authenticate action.
                    if (!ReferenceEquals(e.Result, null) && e.Result is bool && ((bool)e.Result))
                    {
                        _accountData.AccessToken = _authenticator.AccessToken;
                        _accountData.IsAuthenticated = true;
                        // Goes through the setter, so a blank name is skipped and the manager is
                        // marked changed.
                        AccountDisplayName = _authenticator.DisplayName;
                        NotifyOfPropertyChange(() => Status);
                        NotifyOfPropertyChange(() => CanRemoveAuthorization);
                        NotifyOfPropertyChange(() => CanRefreshAccount);
                        NotifyOfPropertyChange(() => AccountDisplayName);
                    }
                }
            }
            finally
            {
                NotifyOfPropertyChange(() => CanAuthenticate);
            }
        }

        /// <summary>
        /// For example, "Box-1" matches on '-' and fails, while "Box1" passes.
        /// </summary>
        private Regex specialCharsReg = new Regex(@"[^a-zA-Z0-9]");
        private static Log _log = new Log();

    }
}
