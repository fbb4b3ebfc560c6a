/*
 * Edits a WebDAV account on top of AccountBaseViewModel, keeping a typed reference to the same
 * WebDavStorageAccount object that the base saves to the vault. Each setter writes its field,
 * raises its property change and publishes HasChangedMessage through DataChanged. Its own
 * validators check host name, port, timeout and user name, and the account name rules come from
 * the base class.
 */
using System;

using Seagull.Framework.Logging;
using Seagull.Services.StorageSite.Accounts;
using System.ComponentModel.DataAnnotations;
using Seagull.Wpf.Mvvm;
using System.Text.RegularExpressions;

namespace Seagull.IntegrationUI.CloudStorage.ViewModels
{
    public class WebDavOptionViewModel : AccountBaseViewModel<WebDavOptionViewModel>
    {
        private static Log _log = new Log();

        private Regex specialCharsReg = new Regex(@"[^a-zA-Z0-9\.-]");

        private WebDavStorageAccount _accountData;

        /// <summary>
        /// Used for a brand-new account: the typed field and the base Account point at one new
        /// object, and the base keeps an empty previous name, so the first save only adds.
        /// </summary>
        public WebDavOptionViewModel(string accountName, StorageAccountManagerViewModel mgr) : base(mgr)
        {
            this._accountData = new WebDavStorageAccount() { AccountName = accountName };
            this.Account = _accountData;
        }

        public WebDavOptionViewModel(WebDavStorageAccount account, StorageAccountManagerViewModel mgr) : base(account, mgr)
        {
            this._accountData = account;
        }

        public override Uri Image
        {
            get
            {
                return new Uri("pack://application:,,,/Seagull.Framework;component/Images/Repository/WebDav_32x32.png");
            }
        }

        public override string AccountType
        {
            get
            {
                return Properties.Resources.CloudAccountType_WebDav;
            }
        }

        public bool UseHttps
        {
            get { return _accountData.UseSecureConnection;  }
            set
            {
                _accountData.UseSecureConnection = value;
                // Switching protocol resets the port to its default, 443 or 80, and discards any
                // custom port. The Port setter also publishes a change, so one toggle publishes
                // twice.
                Port = value ? 443 : 80;
                NotifyOfPropertyChange(() => UseHttps);
                DataChanged();
            }
        }

        public bool CheckCRL
        {
            get { return _accountData.CheckCRL; }
            set 
            { 
                _accountData.CheckCRL = value;
                NotifyOfPropertyChange(() => CheckCRL);
                DataChanged();
            }
        }

        public bool CheckOCSP
        {
            get { return _accountData.CheckOCSP; }
            set
            {
                _accountData.CheckOCSP = value;
                NotifyOfPropertyChange(() => CheckOCSP);
                DataChanged();
            }
        }

        public string UserName
        {
            get { return _accountData.UserName; }
            set
            {
                _accountData.UserName = value.Trim();
                NotifyOfPropertyChange(() => UserName);
                DataChanged();
            }
        }

        public string Password
        {
            get { return _accountData.Password.Value; }
            set
            {
                _accountData.Password.Value = value.Trim();
                NotifyOfPropertyChange(() => Password);
                DataChanged();
            }
        }

        public string HostName
        {
            get { return _accountData.Host; }
            set
            {
                // Like UserName and Password, the value is trimmed before it is stored, so
                // assigning null throws.
                _accountData.Host = value.Trim();
                NotifyOfPropertyChange(() => HostName);
                DataChanged();
            }
        }

        public int Port
        {
            get { return _accountData.Port; }
            set
            {
                _accountData.Port = value;
                NotifyOfPropertyChange(() => Port);
                DataChanged();
            }
        }

        public int Timeout
        {
            get { return _accountData.Timeout; }
            set
            {
                _accountData.Timeout = value;
                NotifyOfPropertyChange(() => Timeout);
                DataChanged();
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
        }

        /// <summary>
        /// Same test as the base IsValid check, so saving needs every validator to pass.
        /// </summary>
        protected override bool CanSaveAccount()
        {
            return !this.HasErrors;
        }



        #region IAccountViewModel-methods

        /// <summary>
        /// Delegates unchanged, so WebDAV account names follow the base rules, including the
        /// uniqueness check against the manager.
        /// </summary>
        protected override ValidationResult ValidateAccountName()
        {
            return base.ValidateAccountName();
        }

        private ValidationResult ValidateHostName()
        {
            string hostName = HostName;
            if (string.IsNullOrWhiteSpace(hostName))
            {
                return new ValidationResult(Properties.Resources.ValidationError_EmptyHostName);
            }
            // hostname starts with - or . or special characters
            else if (hostName.StartsWith("-") || hostName.StartsWith(".") || specialCharsReg.IsMatch(hostName))
            {
                return new ValidationResult(Properties.Resources.ValidationError_HostNameNotValid);
            }


            return ValidationResult.Success;
        }

        private ValidationResult ValidatePort()
        {
            int port = Port;
            // Only negative values fail; 0 is accepted.
            if (port < 0)
            {
                return new ValidationResult(Properties.Resources.ValidationError_Port_LessThanOne);
            }


            return ValidationResult.Success;
        }

        private ValidationResult ValidateTimeout()
        {
            int timeout = Timeout;
            // Only negative values fail; 0 means the value is accepted as is.
            if (timeout < 0)
            {
                return new ValidationResult(Properties.Resources.ValidationError_Timeout_LessThanZero);
            }


            return ValidationResult.Success;
        }


        private ValidationResult ValidateUserName()
        {
            string username = UserName;
            if (string.IsNullOrWhiteSpace(username))
            {
                return new ValidationResult(Properties.Resources.ValidationError_EmptyUserName);
            }

            return ValidationResult.Success;
        }
        #endregion
    }
}
