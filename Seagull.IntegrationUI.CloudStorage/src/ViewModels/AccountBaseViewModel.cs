/*
 * Edits one storage account and saves it to CloudAccountVault, as the shared base for the account
 * editors that StorageAccountManagerViewModel holds. Setters write straight into the wrapped
 * StorageAccount and publish HasChangedMessage. Name validation rejects bad names and asks the
 * manager whether a sibling already uses the name. SaveAccount keys the vault by the last saved
 * name and removes the old entry after a rename. DeleteAccount removes the entry under the current
 * name when CanDeleteAccount allows it. Derived types supply Image and AccountType and may
 * override the Can* checks and the On* hooks, which run only after the vault call succeeds.
 */
using System;
using Seagull.Services.StorageSite.Accounts;
using Seagull.Wpf.Mvvm;
using Seagull.Wpf.Mvvm.Services;
using System.Text.RegularExpressions;
using Seagull.Services.StorageSite.Client;
using Caliburn.Micro;
using Seagull.IntegrationUI.CloudStorage.Messages;

namespace Seagull.IntegrationUI.CloudStorage.ViewModels
{
    public abstract class AccountBaseViewModel<TViewModel> : ScreenWithValidation<TViewModel>, IAccountViewModel where TViewModel : AccountBaseViewModel<TViewModel>
    {
        private bool IsValid
        {
            get { return !HasErrors; }
        }

        /// <summary>
        /// Empty for a new account until its first save, so SaveAccount never tries to remove a
        /// previous vault entry for it.
        /// </summary>
        private string _oldAccountName = string.Empty;
        /// <summary>
        /// Resolved from the IoC container when the instance is built, so the container must be
        /// configured before any account view model is created.
        /// </summary>
        private IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();

        private StorageAccount _account;

        private Regex specialCharsReg = new Regex(@"[^a-zA-Z0-9\s]");

        protected StorageAccountManagerViewModel _mgr;


        /// <summary>
        /// Leaves the account null, so a derived constructor must assign Account before AccountName
        /// is used; _oldAccountName stays empty.
        /// </summary>
        public AccountBaseViewModel(StorageAccountManagerViewModel mgr)
        {

            _mgr = mgr;
        }

        /// <summary>
        /// Records the loaded name so that a later rename can remove the vault entry stored under
        /// it.
        /// </summary>
        public AccountBaseViewModel(StorageAccount account, StorageAccountManagerViewModel mgr)
        {
            _oldAccountName = account.AccountName;
            _account = account;
            _mgr = mgr;
        }

        protected StorageAccount Account
        {
            get { return _account; }
            set { _account = value; }
        }

        protected void DataChanged()
        {
            _eventAggregator.Publish(new HasChangedMessage());
        }

        public virtual string AccountName
        {
            get { return _account.AccountName; }
            set
            {
                _account.AccountName = value;
                DataChanged();
                NotifyOfPropertyChange(() => AccountName);
            }
        }


        public abstract Uri Image { get; }

        protected virtual bool CanDeleteAccount()
        {
            return true;
        }


        protected virtual bool CanSaveAccount()
        {
            return IsValid;
        }





        public abstract string AccountType { get;}




        protected virtual void OnAccountDeleted()
        {
        }

        protected virtual void OnAccountSaved()
        {
        }


        #region IAccountViewModel-implementation

        /// <summary>
        /// Any exception from the vault or the hook is discarded, so a failed delete is silent and
        /// OnAccountDeleted does not run.
        /// </summary>
        public virtual void DeleteAccount()
        {
            try
            {
                if (this.CanDeleteAccount())
                {
                    CloudAccountVault cl = new CloudAccountVault();
                    cl.RemoveAccount(_account.AccountName);

                    OnAccountDeleted();
                }
            }
            catch
            {

            }
        }

        public virtual void SaveAccount()
        {
            try
            {
                // Nothing is saved while validation errors remain; failures inside are shown to the user.
                if (this.CanSaveAccount() && IsValid)
                {
                    CloudAccountVault cl = new CloudAccountVault();

                    // Example: an account saved as "Alpha", renamed to "Beta" and saved again has
                    // "Alpha" removed and "Beta" added, and "Beta" becomes the old name for the
                    // next rename. A failed removal is ignored so that the add still runs.
                    if (!string.IsNullOrWhiteSpace(_oldAccountName) && (!_oldAccountName.Equals(this.AccountName)))
                    {
                        try
                        {
                            cl.RemoveAccount(_oldAccountName);
                        }
                        catch { }
                    }


                    cl.AddAccount(_account);
                    // Runs only after a successful add, so a failing AddAccount leaves the
                    // previous name recorded.
                    _oldAccountName = _account.AccountName;

                    OnAccountSaved();
                }
            }
            catch (Exception ex)
            {
                var notification = IoC.Get<INotification>();
                notification.Notify(ex.Message);
            }
        }



        /// <summary>
        /// Checks run in order and stop at the first failure: blank, over 512 characters, any
        /// character other than ASCII letters, digits or whitespace ("My-Drive" fails on the
        /// hyphen), and last, uniqueness among the manager's accounts.
        /// </summary>
        protected virtual System.ComponentModel.DataAnnotations.ValidationResult ValidateAccountName()
        {
            //  Validate AccountName
            string accountName = AccountName;
            if (string.IsNullOrWhiteSpace(accountName))
            {
                return new System.ComponentModel.DataAnnotations.ValidationResult(Properties.Resources.ValidationError_AccountName_Empty);
            }
            // check for length
            else if (accountName.Length > 512)
            {
                return new System.ComponentModel.DataAnnotations.ValidationResult(Properties.Resources.ValidationError_AccountName_TooLong);
            }
            // special characters
            else if (specialCharsReg.IsMatch(accountName))
            {
                return new System.ComponentModel.DataAnnotations.ValidationResult(Properties.Resources.ValidationError_AccountName_InvalidCharacters);
            }

            return _mgr.ValidateAccountName(this);
        }


        #endregion
    }
}
