/*
 * Holds the list of account editors as a Caliburn conductor with one active item, and builds the
 * matching view model for each account type when accounts are loaded or added. Every add, removal
 * or clear goes through Items. After each change, BorderThickness, ShowListView and ShowAddButton
 * are announced again because they are computed from Items.Count. Creating or removing an account
 * also publishes HasChangedMessage. Editors call back into ValidateAccountName to reject duplicate
 * names. SaveAccounts asks each editor to save and returns the active name, the same form
 * SelectAccount accepts to activate an item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Caliburn.Micro;
using Seagull.Framework.Logging;
using Seagull.Services.StorageSite.Accounts;
using Seagull.IntegrationUI.CloudStorage.ViewModels.Controls;
using Seagull.Services.StorageSite.Client;
using System.Linq.Expressions;
using Seagull.IntegrationUI.CloudStorage.Messages;
using System.Windows;
using Ninject;

namespace Seagull.IntegrationUI.CloudStorage.ViewModels
{
    public class StorageAccountManagerViewModel : Conductor<IScreen>.Collection.OneActive
    {
        private IWindowManager _windowMgr;
        private AddLocationComboBoxViewModel _addLocationDropdown;
        private AddLocationComboBoxViewModel _addLocationDropdownTopLevel;
        private string _selectedAccountName = string.Empty;

        private static Log _log = new Log();

        /// <summary>
        /// Ninject supplies the window manager, and both dropdowns get this manager as their owner.
        /// </summary>
        [Inject]
        public StorageAccountManagerViewModel(IWindowManager windowMgr)
        {
            _windowMgr = windowMgr;

            _addLocationDropdown = new AddLocationComboBoxViewModel(this);
            _addLocationDropdownTopLevel = new AddLocationComboBoxViewModel(this);
        }

        public AddLocationComboBoxViewModel AddLocationDropDown
        {
            get
            {
                return _addLocationDropdown;
            }
        }

        public AddLocationComboBoxViewModel AddLocationDropDownTopLevel
        {
            get
            {
                return _addLocationDropdownTopLevel;
            }
        }

        /// <summary>
        /// Adds editors without activating any. An account of an unsupported type throws from
        /// GetAccountViewForAccount, and the editors built before it stay in the list.
        /// </summary>
        public void AddAccounts(List<StorageAccount> accountList)
        {
            foreach (var account in accountList)
            {
                this.Items.Add(GetAccountViewForAccount(account));
            }

            NotifyOfPropertyChange(() => BorderThickness);
            NotifyOfPropertyChange(() => ShowAddButton);
            NotifyOfPropertyChange(() => ShowListView);
        }

        public void ClearAccounts()
        {
            this.Items.Clear();

            NotifyOfPropertyChange(() => BorderThickness);
            NotifyOfPropertyChange(() => ShowAddButton);
            NotifyOfPropertyChange(() => ShowListView);
        }


        public Thickness BorderThickness
        {
            // A right border of 2 separates the list from the editor, but only while at least one
            // account exists.
            get { return this.Items.Count > 0 ? new Thickness(0, 0, 2, 0) : new Thickness(0); }
        }

        public bool ShowListView
        {
            get { return this.Items.Count > 0; }
        }

        /// <summary>
        /// The inverse of ShowListView, so exactly one of the list and the add button is visible.
        /// </summary>
        public bool ShowAddButton
        {
            get { return this.Items.Count <=0; }
        }

        /// <summary>
        /// Announces the count-based properties again so the view matches any Items added before
        /// activation.
        /// </summary>
        protected override void OnActivate()
        {
            NotifyOfPropertyChange(() => BorderThickness);
            NotifyOfPropertyChange(() => ShowAddButton);
            NotifyOfPropertyChange(() => ShowListView);
            
            base.OnActivate();
        }
        

        public void AddAccount()
        {
            AddAccountPopupViewModel popup = new AddAccountPopupViewModel(this);
            // The settings are applied to the popup; with StaysOpen false it closes when the user
            // clicks outside it.
            _windowMgr.ShowPopup(popup, null,new Dictionary<string, object>() { { "IsOpen", false }, { "StaysOpen", false } });
        }



        /// <summary>
        /// The type tests run in this order and the first match wins. FTP and SFTP accounts share
        /// HostedAccountViewModel, and any other type throws NotSupportedException.
        /// </summary>
        private IAccountViewModel GetAccountViewForAccount(StorageAccount account)
        {
            // 1
            if (account is FtpStorageAccount)
            {
                var accountView = (account as FtpStorageAccount);
                if (accountView != null)
                    return new HostedAccountViewModel((account as FtpStorageAccount), this);
            }

            // 2
            if (account is SFtpStorageAccount)
            {
                var accountView = (account as SFtpStorageAccount);
                if (accountView != null)
                    return new HostedAccountViewModel((account as SFtpStorageAccount), this);
            }

            // 3
            if (account is CloudStorageAccount)
            {
                var accountView = (account as CloudStorageAccount);
                if (accountView != null)
                    return new CloudAccountViewModel((account as CloudStorageAccount), this);
            }

            // 4
            if (account is WebDavStorageAccount)
            {
                var accountView = (account as WebDavStorageAccount);
                if (accountView != null)
                    return new WebDavOptionViewModel((account as WebDavStorageAccount), this);
            }
            throw new NotSupportedException();
        }


        /// <summary>
        /// The template is used only for its type, plus the secure-FTP flag for FTP. The new
        /// account gets a unique default name, and hosted kinds also get the default user and host.
        /// The type tests are independent, so if a template matched more than one, the last
        /// assignment wins.
        /// </summary>
        internal IAccountViewModel AddNewStorageAccount(StorageAccount accountTemplate)
        {
            IAccountViewModel returnValue = null;
            if(accountTemplate is FtpStorageAccount)
            {
                var account = CreateNewHostedStorageAccount<FtpStorageAccount>(Properties.Resources.CloudAccountName_FTP);
                account.UseSecuredFTP = (accountTemplate as FtpStorageAccount).UseSecuredFTP;
                returnValue = new HostedAccountViewModel(account, this);
            }

            if (accountTemplate is SFtpStorageAccount)
            {
                var account = CreateNewHostedStorageAccount<SFtpStorageAccount>(Properties.Resources.CloudAccountName_SFTP);
                returnValue = new HostedAccountViewModel(account, this);
            }

            if (accountTemplate is CloudStorageAccount)
            {

                bool restricted = false;

                // restricted is passed as allowSpaces, so the new cloud account's default name has
                // its spaces removed.
                var account = new CloudStorageAccount()
                {
                    AccountName = GetNewAccountName(Properties.Resources.CloudAccountName_Dropbox, restricted)
                };
              returnValue = new CloudAccountViewModel(account, this);
            }

            if (accountTemplate is WebDavStorageAccount)
            {
                var account = CreateNewHostedStorageAccount<WebDavStorageAccount>(Properties.Resources.CloudAccountName_WebDav);
                returnValue = new WebDavOptionViewModel(account, this);
            }

            if (ReferenceEquals(returnValue, null))
            {
                throw new NotSupportedException();
            }


            // ActivateItem also adds the editor to Items, so it appears in the list and becomes
            // the active one.
            ActivateItem(returnValue);

            IoC.Get<IEventAggregator>().Publish(new HasChangedMessage());

            NotifyOfPropertyChange(() => BorderThickness);
            NotifyOfPropertyChange(() => ShowAddButton);
            NotifyOfPropertyChange(() => ShowListView);


            return returnValue;
        }

        public void DeleteItem(Object element)
        {
            if ((element != null) && (element is IAccountViewModel))
            {
                var viewModel = (element as IAccountViewModel);
                this.RemoveItem(viewModel);
            }
        }

        public void DeleteSelectedItem()
        {

            RemoveItem(this.ActiveItem as IAccountViewModel);
        }


        /// <summary>
        /// Chooses a new active item before the removal so a removed item never stays active.
        /// Example: with [A, B, C] and B active, removing B activates A; removing A activates B;
        /// removing the only item leaves nothing active.
        /// </summary>
        private void RemoveItem(IAccountViewModel item)
        {
            if (this.ActiveItem == item)
            {
                if (this.Items.Count > 1)
                {
                    int index = this.Items.IndexOf(item);

                    if (index == 0)
                    {
                        // proceed to next item
                        ActivateItem(Items[index + 1]);
                    }
                    else
                    {
                        // fall back to previous
                        ActivateItem(Items[index - 1]);
                    }
                }
                else
                {
                    this.ActiveItem = null;
                }
            }

            // Removes the vault entry before dropping the editor; the base DeleteAccount discards
            // its own failures, so the item still leaves the list.
            item.DeleteAccount();

            this.Items.Remove(item);


            IoC.Get<IEventAggregator>().Publish(new HasChangedMessage());


            NotifyOfPropertyChange(() => BorderThickness);
            NotifyOfPropertyChange(() => ShowAddButton);
            NotifyOfPropertyChange(() => ShowListView);
        }


        /// <summary>
        /// Tries the template, then "template 2", "template 3" and so on, and returns the first
        /// name that no current item uses (exact, case-sensitive match). Example: with "X" and "X
        /// 2" present it returns "X 3"; with allowSpaces false it compares and returns "X3". The
        /// loop ends because Items is finite.
        /// </summary>
        private string GetNewAccountName(string accountNameTemplate,bool allowSpaces=true)
        {
            string retVal;
            for (int i = 1; ; i++)
            {
                if (i == 1)
                {
                    retVal = accountNameTemplate;
                }
                else
                {
                    retVal = string.Format(accountNameTemplate + " {0}", i);
                }

                if (!allowSpaces)
                {
                    retVal = retVal.Replace(" ", "");
                }

                bool alreadyExists = false;
                foreach (IAccountViewModel item in Items)
                {
                    if (retVal == item.AccountName)
                    {
                        alreadyExists = true;
                    }
                }

                if(!alreadyExists)
                    return retVal;
            }
        }



        internal T CreateNewHostedStorageAccount<T>(string nameTemplate) where T : HostedStorageAccount,new()
        {
           var account = new T() 
           { 
                    AccountName = GetNewAccountName(nameTemplate,true),
                    UserName = Properties.Resources.CloudAccount_DefaultUserName , 
                    Host = Properties.Resources.CloudAccount_DefaultHostName, 
            };

            return account;
        }


        /// <summary>
        /// The base SaveAccount shows its own failures to the user instead of throwing, so one
        /// failed account does not stop the others. Returns the active account's name, or an empty
        /// string when none is active.
        /// </summary>
        public string SaveAccounts()
        {
            string retVal = string.Empty;

            // loop all accounts
            foreach (IAccountViewModel item in Items)
            {
                // call save 
                item.SaveAccount();
            }

            if (this.ActiveItem != null)
            {
                retVal = (this.ActiveItem as IAccountViewModel).AccountName;
            }
            
            return retVal;
        }


        /// <summary>
        /// The match is culture-sensitive and case-sensitive. A blank or unmatched name falls back
        /// to the first item, and an empty list leaves nothing active.
        /// </summary>
        internal void SelectAccount(string  selectedAccountName)
        {
            if (!string.IsNullOrWhiteSpace(selectedAccountName))
            {
                foreach (IAccountViewModel item in Items)
                {
                    if (item.AccountName.Equals(selectedAccountName, StringComparison.CurrentCulture))
                    {
                        ActivateItem(item);
                        return;
                    }
                }
            }

            // fall back to first item
            if (this.Items.Count > 0)
            {
                var previousItem = Items[0];
                this.ActivateItem(previousItem);
            }
        }

        internal System.ComponentModel.DataAnnotations.ValidationResult ValidateAccountName(IAccountViewModel account)
        {
            foreach (IAccountViewModel item in Items)
            {
                // Skips the caller by reference so an account never conflicts with itself; only
                // the candidate name is trimmed before the exact comparison.
                if ((!object.ReferenceEquals(account, item)) && (item.AccountName.Equals(account.AccountName.Trim())))
                {
                    return new System.ComponentModel.DataAnnotations.ValidationResult(Properties.Resources.ValidationError_AccountName_AlreadyExists);
                }
            }

            return System.ComponentModel.DataAnnotations.ValidationResult.Success;
        }
    }
}
