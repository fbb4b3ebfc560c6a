/*
 * Edits a hosted account of one of three kinds: FTP or FTPS, both FtpStorageAccount told apart by
 * UseSecuredFTP, or SFTP. The user can switch between these kinds. The IsFtpAccount,
 * IsFtpSslAccount and IsSftpAccount getters are derived from the current Account. Setting one to
 * true builds the matching option view model and account through the manager the first time,
 * reuses them after that, and swaps Account through HostedAccount. HostName, Port and Timeout read
 * and write the current account directly, each reporting DataChanged to the base, and
 * CanSaveAccount asks the option view model of the current kind for errors.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.ComponentModel;

using Caliburn.Micro;
using Seagull.IntegrationUI.CloudStorage.Properties;
using Seagull.Services.StorageSite.Accounts;

namespace Seagull.IntegrationUI.CloudStorage.ViewModels
{
    /// <summary>
    /// View model that controls a hosted account (SSH, FTP, FTPS)
    /// </summary>
    public class HostedAccountViewModel : AccountBaseViewModel<HostedAccountViewModel>
    {
        /// <summary>
        /// Each option view model keeps its account across kind switches, so going from FTP to SFTP
        /// and back restores the earlier FTP settings.
        /// </summary>
        FtpOptionViewModel _ftpOptionViewModel = null;
        SftpOptionViewModel _sftpOptionViewModel = null;
        /// <summary>
        /// Matches any character other than letters, digits, dot and hyphen; "srv-1.local" has
        /// none, while "my_host" or "host:21" has one.
        /// </summary>
        Regex specialCharsReg = new Regex("[^a-zA-Z0-9\\.-]");

        /// <summary>
        /// Only the manager goes to the base, and neither option view model is created here.
        /// </summary>
        public HostedAccountViewModel(string accountName, StorageAccountManagerViewModel mgr)
            : base(mgr)
        {

        }

        /// <summary>
        /// Of the three flag assignments only the one that is true runs its setter, which finds
        /// _ftpOptionViewModel already built and reuses it.
        /// </summary>
        public HostedAccountViewModel(FtpStorageAccount ftpAccount, StorageAccountManagerViewModel mgr)
            : base(ftpAccount, mgr)
        {
            _ftpOptionViewModel = new FtpOptionViewModel(ftpAccount);
            _ftpOptionViewModel.PropertyChanged += new PropertyChangedEventHandler(OptionViewModelChange);
            IsFtpAccount = (!ftpAccount.UseSecuredFTP);
            IsFtpSslAccount = ftpAccount.UseSecuredFTP;
            IsSftpAccount = false;
        }

        /// <summary>
        /// Any property change in either option view model marks this account as changed.
        /// </summary>
        private void OptionViewModelChange(object sender, PropertyChangedEventArgs e)
        {
            DataChanged();
        }

        public HostedAccountViewModel(SFtpStorageAccount sftpAccount, StorageAccountManagerViewModel mgr)
            : base(sftpAccount, mgr)
        {
            _sftpOptionViewModel = new SftpOptionViewModel(sftpAccount);
            _sftpOptionViewModel.PropertyChanged += new PropertyChangedEventHandler(OptionViewModelChange);
            IsFtpAccount = false;
            IsSftpAccount = true;
        }

        /// <summary>
        /// Anything that is neither FTP nor FTPS reports the SFTP name.
        /// </summary>
        public override string AccountType
        {
            get
            {
                if (IsFtpAccount)
                {
                    return Resources.CloudAccountType_FTP;
                }
                else if (IsFtpSslAccount)
                {
                    return Resources.CloudAccountType_FTPS;
                }
                return Resources.CloudAccountType_SFTP;
            }
        }

        /// <summary>
        /// Falls back to the FTP icon when no kind matches, such as when Account is not a hosted
        /// account.
        /// </summary>
        public override System.Uri Image
        {
            get
            {
                if (IsFtpAccount)
                {
                    return new System.Uri("pack://application:,,,/Seagull.Framework;component/Images/Repository/FTP_32x32.png");
                }
                else if (IsFtpSslAccount)
                {
                    return new System.Uri("pack://application:,,,/Seagull.Framework;component/Images/Repository/FTPSecure_32x32.png");
                }
                else if (IsSftpAccount)
                {
                    return new System.Uri("pack://application:,,,/Seagull.Framework;component/Images/Repository/FTPSSL_32x32.png");
                }
                return new System.Uri("pack://application:,,,/Seagull.Framework;component/Images/Repository/FTP_32x32.png");
            }
        }

        /// <summary>
        /// Order matters in the setter: the old option view is deactivated before Account changes,
        /// because AccountOptionView is derived from Account, and the new one is activated
        /// afterwards.
        /// </summary>
        private HostedStorageAccount HostedAccount
        {
            get { return Account as HostedStorageAccount; }
            set
            {
                if (!object.ReferenceEquals(Account, value))
                {
                    if (AccountOptionView != null)
                    {
                        AccountOptionView.Deactivate(false);
                    }
                    Account = value;
                    AccountOptionView.Activate();
                    NotifyOfPropertyChange(() => this.AccountOptionView);
                    NotifyOfPropertyChange(() => this.Port);
                    NotifyOfPropertyChange(() => this.AccountName);
                    NotifyOfPropertyChange(() => this.IsFtpAccount);
                    NotifyOfPropertyChange(() => this.IsFtpSslAccount);
                    NotifyOfPropertyChange(() => this.IsSftpAccount);
                    NotifyOfPropertyChange(() => this.Image);
                    DataChanged();
                }
                // Raised even for the same reference, because switching between FTP and FTPS keeps
                // one FtpStorageAccount and only flips UseSecuredFTP, which changes AccountType.
                NotifyOfPropertyChange(() => this.AccountType);
            }
        }

        /// <summary>
        /// FTP and FTPS share one option view model; every other case returns the SFTP one, which
        /// stays null unless the SFTP constructor or the IsSftpAccount setter built it.
        /// </summary>
        public Screen AccountOptionView
        {
            get
            {
                if (IsFtpAccount || IsFtpSslAccount)
                {
                    return _ftpOptionViewModel;
                }
                else
                {
                    return _sftpOptionViewModel;
                }

            }
        }

        /// <summary>
        /// Setting false is ignored; a switch happens only when the flag is set to true.
        /// </summary>
        public bool IsFtpAccount
        {
            get
            {
                return (HostedAccount is FtpStorageAccount && !((FtpStorageAccount)HostedAccount).UseSecuredFTP);
            }
            set
            {
                if (value == true)
                {
                    if (_ftpOptionViewModel == null)
                    {
                        // The first switch to FTP or FTPS creates a new account through the
                        // manager with the default FTP name; later switches reuse it.
                        _ftpOptionViewModel = new FtpOptionViewModel(_mgr.CreateNewHostedStorageAccount<FtpStorageAccount>(Resources.CloudAccountName_FTP));
                        _ftpOptionViewModel.PropertyChanged += new PropertyChangedEventHandler(OptionViewModelChange);
                    }
                    // The flag is flipped before the account is assigned, so the notifications
                    // raised by HostedAccount already read the new kind.
                    _ftpOptionViewModel.Account.UseSecuredFTP = false;
                    DataChanged();
                    HostedAccount = _ftpOptionViewModel.Account;
                }
            }
        }

        /// <summary>
        /// True only for an FtpStorageAccount with UseSecuredFTP set; it shares its option view
        /// model and account with IsFtpAccount.
        /// </summary>
        public bool IsFtpSslAccount
        {
            get
            {
                return (HostedAccount is FtpStorageAccount && ((FtpStorageAccount)HostedAccount).UseSecuredFTP);
            }
            set
            {
                if (value == true)
                {
                    if (_ftpOptionViewModel == null)
                    {
                        FtpStorageAccount account = _mgr.CreateNewHostedStorageAccount<FtpStorageAccount>(Resources.CloudAccountName_FTP);
                        _ftpOptionViewModel = new FtpOptionViewModel(account);
                        _ftpOptionViewModel.PropertyChanged += new PropertyChangedEventHandler(OptionViewModelChange);
                    }
                    _ftpOptionViewModel.Account.UseSecuredFTP = true;
                    DataChanged();
                    HostedAccount = _ftpOptionViewModel.Account;
                }
            }
        }


        /// <summary>
        /// Derived from the account's type alone; the setter creates its SFTP account once, with
        /// the default SFTP name.
        /// </summary>
        public bool IsSftpAccount
        {
            get
            {
                return (HostedAccount is SFtpStorageAccount);
            }
            set
            {
                if (value == true)
                {
                    if (_sftpOptionViewModel == null)
                    {
                        SFtpStorageAccount account = _mgr.CreateNewHostedStorageAccount<SFtpStorageAccount>(Resources.CloudAccountName_SFTP);
                        _sftpOptionViewModel = new SftpOptionViewModel(account);
                        _sftpOptionViewModel.PropertyChanged += new PropertyChangedEventHandler(OptionViewModelChange);
                    }
                    HostedAccount = _sftpOptionViewModel.Account;
                    DataChanged();
                }
            }
        }

        public string HostName
        {
            get { return HostedAccount.Host; }
            set
            {
                // Input is trimmed, so " srv " is stored as "srv".
                HostedAccount.Host = value.Trim();
                NotifyOfPropertyChange(() => this.HostName);
                DataChanged();
            }
        }

        public int Port
        {
            get { return HostedAccount.Port; }
            set
            {
                HostedAccount.Port = value;
                NotifyOfPropertyChange(() => this.Port);
                DataChanged();
            }
        }

        public int Timeout
        {
            get { return HostedAccount.Timeout; }
            set
            {
                HostedAccount.Timeout = value;
                NotifyOfPropertyChange(() => this.Timeout);
                DataChanged();
            }

        }

        /// <summary>
        /// Activates the current option view and re-raises the kind flags, so a reactivated screen
        /// shows the account's present state.
        /// </summary>
        protected override void OnActivate()
        {
            if (AccountOptionView != null)
            {
                AccountOptionView.Activate();
            }
            NotifyOfPropertyChange(() => this.AccountOptionView);
            NotifyOfPropertyChange(() => this.IsFtpAccount);
            NotifyOfPropertyChange(() => this.IsFtpSslAccount);
            NotifyOfPropertyChange(() => this.IsSftpAccount);

            base.OnActivate();
        }


        /// <summary>
        /// Only the option view model of the current kind is asked for errors; the other one is
        /// ignored.
        /// </summary>
        protected override bool CanSaveAccount()
        {
            if (IsFtpAccount || IsFtpSslAccount)
            {
                return (!_ftpOptionViewModel.HasErrors);
            }
            else
            {
                return (!_sftpOptionViewModel.HasErrors);
            }
        }

        protected override ValidationResult ValidateAccountName()
        {
            return base.ValidateAccountName();
        }

        /// <summary>
        /// Empty or blank names are rejected first. After that a name is invalid if it starts with
        /// '-' or '.' or holds a character the regex catches, so "-srv" fails while "srv." passes.
        /// </summary>
        private ValidationResult ValidateHostName()
        {
            string hostName = HostName;
            if (string.IsNullOrWhiteSpace(hostName))
            {
                return new ValidationResult(Resources.ValidationError_EmptyHostName);
            }
            else if (hostName.StartsWith("-") || hostName.StartsWith(".") || specialCharsReg.IsMatch(hostName))
            {
                return new ValidationResult(Resources.ValidationError_HostNameNotValid);
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Only the lower bound is checked: 0 fails, while 70000 passes.
        /// </summary>
        private ValidationResult ValidatePort()
        {
            int port = Port;
            if (port < 1)
            {
                return new ValidationResult(Resources.ValidationError_Port_LessThanOne);
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Zero is accepted; only negative timeouts fail.
        /// </summary>
        private ValidationResult ValidateTimeout()
        {
            int timeout = Timeout;
            if (timeout < 0)
            {
                return new ValidationResult(Resources.ValidationError_Timeout_LessThanZero);
            }
            return ValidationResult.Success;
        }
    }
}
