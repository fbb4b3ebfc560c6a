using System;
using System.Linq;
using Seagull.Administration;
using Seagull.Administration.Interfaces;
using Seagull.Administration.Module.CloudStorage.ViewModels;
using Seagull.IntegrationUI.CloudStorage.Model;
using Seagull.IntegrationUI.CloudStorage.Properties;
using Seagull.IntegrationUI.CloudStorage.ViewModels;
using Seagull.Services.StorageSite.Accounts;
using Seagull.Services.StorageSite.Client;
using Seagull.Wpf.Mvvm.Services;
using Ninject;
using Xunit;

namespace IntegrationUI.Tests
{
    /// <summary>007's storage-account editor in the console's Cloud Storage page, saving through 062's vault (served by 059 at P+12).</summary>
    [Collection("Service")]
    public class CloudStorageTests
    {
        private readonly ServiceFixture _service;

        public CloudStorageTests(ServiceFixture service)
        {
            _service = service;
        }

        private static StorageAccountManagerViewModel Manager(MainViewModel page)
        {
            return page.Controller.Items.OfType<StorageAccountManagerViewModel>().Single();
        }

        /// <summary>
        /// An FTP account's editor in the page's account list. The list's own add, delete and activation name a WPF Thickness,
        /// which Mono cannot load, so the editor is put in the list as AddAccounts puts it and driven directly.
        /// </summary>
        private static HostedAccountViewModel Ftp(StorageAccountManagerViewModel manager, string name)
        {
            var ftp = new HostedAccountViewModel(new FtpStorageAccount { AccountName = name, Host = "127.0.0.1", Port = 2121, UserName = "Default" }, manager);
            manager.Items.Add(ftp);
            return ftp;
        }

        [Fact]
        public void TheConsoleLoadsTheCloudStoragePage()
        {
            var names = _service.Kernel.Get<PluginLocator>().Plugins.Select(a => a.GetName().Name);
            Assert.Contains("Seagull.Administration.Module.CloudStorage", names);
            Assert.Contains(_service.Kernel.GetBindings(typeof(IAdministrationModule)), b => b.BindingConfiguration.Implementation == typeof(MainViewModel));
            var page = _service.Kernel.Get<MainViewModel>();
            Assert.Equal(AdministrationModuleCategories.IntegrationServiceCategory, page.Category);
            Assert.Equal(Resources.AccountList_Title, page.DisplayName);
        }

        [Fact]
        public void AnAccountWithAnEmptyNameOrABadPortIsNotValid()
        {
            var page = _service.Kernel.Get<MainViewModel>();
            var manager = Manager(page);
            var ftp = Ftp(manager, "Site");
            Assert.False(ftp.HasErrors);

            ftp.AccountName = " ";
            Assert.True(page.HasDataChanged);
            Assert.Equal(Resources.ValidationError_AccountName_Empty, ftp["AccountName"]);
            ftp.AccountName = "Site";
            ftp.Port = 0;
            Assert.Equal(Resources.ValidationError_Port_LessThanOne, ftp["Port"]);
            Assert.True(ftp.HasErrors);
            Ftp(manager, "Other").AccountName = "Site";
            Assert.Equal(Resources.ValidationError_AccountName_AlreadyExists, ftp["AccountName"]);

            // Invalid accounts are not saved.
            manager.SaveAccounts();
            Assert.DoesNotContain(new CloudAccountVault { UseCaching = false }.GetAllAccounts(), a => a.AccountName == "Site");
        }

        [Fact]
        public void AccountsAreSavedEditedLoadedAndDeletedThroughTheVault()
        {
            var manager = Manager(_service.Kernel.Get<MainViewModel>());
            string name = "Ftp" + Guid.NewGuid().ToString("N");
            var ftp = Ftp(manager, name);
            manager.SaveAccounts();
            var vault = new CloudAccountVault { UseCaching = false };
            Assert.Equal(2121, ((FtpStorageAccount)vault.GetAccountInformation(name)).Port);

            ftp.Port = 2122;
            ftp.AccountName = name + "B";
            manager.SaveAccounts();
            Assert.Equal(2122, ((FtpStorageAccount)vault.GetAccountInformation(name + "B")).Port);
            Assert.DoesNotContain(vault.GetAllAccounts(), a => a.AccountName == name);

            // A second rename replaces the entry that the first one saved.
            ftp.AccountName = name + "C";
            manager.SaveAccounts();
            Assert.DoesNotContain(vault.GetAllAccounts(), a => a.AccountName == name + "B");

            // The page's background load reads it back.
            var loaded = new System.Collections.Concurrent.BlockingCollection<GetStorageAccountsEventArgs>();
            var worker = new GetStorageAccountsBackgroundWorker();
            worker.OnFinished += (s, e) => loaded.Add(e);
            worker.Start();
            GetStorageAccountsEventArgs result;
            Assert.True(loaded.TryTake(out result, 30000));
            Assert.Contains(result.Accounts, a => a.AccountName == name + "C");

            ftp.DeleteAccount();
            Assert.DoesNotContain(vault.GetAllAccounts(), a => a.AccountName == name + "C");
        }

        /// <summary>Keeps what the page tells the user instead of showing a message box.</summary>
        private class RecordingNotification : INotification
        {
            public readonly System.Collections.Generic.List<string> Messages = new System.Collections.Generic.List<string>();
            public NotificationResult Notify(string message) { Messages.Add(message); return NotificationResult.OK; }
            public NotificationResult Notify(string message, string caption) { return Notify(message); }
            public NotificationResult Notify(string message, string caption, NotificationResultOption option) { return Notify(message); }
            public NotificationResult Notify(string message, string caption, NotificationResultOption option, NotificationImage image) { return Notify(message); }
            public NotificationResult Notify(string message, string caption, NotificationResultOption option, NotificationImage image, NotificationResult defaultResult) { return Notify(message); }
        }

        [Fact]
        public void AnAccountTheVaultRefusesToStoreIsReportedOnSave()
        {
            var notification = new RecordingNotification();
            var getInstance = Caliburn.Micro.IoC.GetInstance;
            Caliburn.Micro.IoC.GetInstance = (service, key) => service == typeof(INotification) ? notification : getInstance(service, key);
            try
            {
                var manager = Manager(_service.Kernel.Get<MainViewModel>());
                string name = "Taken" + Guid.NewGuid().ToString("N");
                var vault = new CloudAccountVault { UseCaching = false };
                // The vault already holds an SFTP account of that name, so an FTP account cannot be stored under it.
                vault.AddAccount(new SFtpStorageAccount { AccountName = name });
                Ftp(manager, name);

                manager.SaveAccounts();

                Assert.Contains("already existing account", Assert.Single(notification.Messages));
                Assert.IsType<SFtpStorageAccount>(vault.GetAccountInformation(name));
                vault.RemoveAccount(name);
            }
            finally
            {
                Caliburn.Micro.IoC.GetInstance = getInstance;
            }
        }
    }
}
