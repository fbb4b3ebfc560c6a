using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IntegrationService.Tests;
using Seagull.CloudStorage;
using Seagull.Services.StorageSite.Accounts;
using Seagull.Services.StorageSite.Client;
using Seagull.Services.StorageSite.Contracts;
using Seagull.Services.StorageSite.Server;
using Seagull.Services.StorageSite.Server.AccountStorageBackends;
using Xunit;

namespace StorageSite.Tests
{
    public class StorageSiteServiceTests
    {
        // 059 on the integration port 5500 serves the storage site at 5512 (App.config's client endpoint).
        private const int IntegrationPort = 5500, StorageSitePort = 5512;

        [Fact]
        public void VaultServedByIntegrationServiceAddsListsReadsAuthorisesAndRemovesAnAccount()
        {
            string name = "Vault" + Guid.NewGuid().ToString("N");
            var vault = new CloudAccountVault("127.0.0.1", StorageSitePort) { UseCaching = false };
            using (ServiceProcess.StartConsole(IntegrationPort))
            {
                vault.AddAccount(new CloudStorageAccount(CloudStorageAccountType.Dropbox) { AccountName = name, IsAuthenticated = true, AccessToken = "token" });
            }

            // Started again, the service reads the account back from its file.
            using (ServiceProcess.StartConsole(IntegrationPort))
            {
                Assert.Contains(name, vault.GetAllAccounts().Select(a => a.AccountName));
                Assert.Contains(name, vault.GetAccountsByType(CloudAccountType.Dropbox).Select(a => a.AccountName));
                Assert.Equal("token", vault.GetAuthenticationInformation(name).AccessToken);
                Assert.Contains(name, vault.GetAuthorizedAccounts().Select(a => a.AccountName));
                Assert.True(SeagullDropboxClient.AccountExists(name));

                vault.UnAuthorizeAccount(name);
                var read = (CloudStorageAccount)vault.GetAccountInformation(name);
                Assert.False(read.IsAuthenticated);
                Assert.Equal(string.Empty, read.AccessToken);

                vault.RemoveAccount(name);
                Assert.Throws<Exception>(() => vault.GetAccountInformation(name));
                Assert.DoesNotContain(name, vault.GetAllAccounts().Select(a => a.AccountName));
            }
        }

        [Fact]
        public void AuthenticatedAccountsOfTheCloudTypeAreListedAndOtherTypesAreRefused()
        {
            var service = StartService();
            service.AddCloudAccount(new AddCloudAccountRequest { CloudAccount = new CloudStorageAccount(CloudStorageAccountType.Dropbox) { AccountName = "D", IsAuthenticated = true } });
            service.AddCloudAccount(new AddCloudAccountRequest { CloudAccount = new FtpStorageAccount { AccountName = "F" } });

            var cloud = service.GetCloudAccounts(new GetStorageAccountsRequest { AccountTypes = new List<AccountType> { AccountType.Cloud }, IsAuthenticated = true });
            var ftp = service.GetCloudAccounts(new GetStorageAccountsRequest { AccountTypes = new List<AccountType> { AccountType.Ftp }, IsAuthenticated = true });

            Assert.False(cloud.Error, cloud.ErrorMessage);
            Assert.Equal(new[] { "D" }, cloud.Accounts.Select(a => a.AccountName));
            Assert.True(ftp.Error);
        }

        [Fact]
        public void FileBackEndKeepsWebDavAccounts()
        {
            var service = StartService();

            var added = service.AddCloudAccount(new AddCloudAccountRequest { CloudAccount = new WebDavStorageAccount { AccountName = "W", Host = "dav.example" } });

            Assert.False(added.Error, added.ErrorMessage);
            var read = new LocalFile().Load()["W"];
            Assert.Equal("dav.example", ((WebDavStorageAccount)read).Host);
        }

        private static CloudAccountStorageService StartService()
        {
            var service = new CloudAccountStorageService { StorageMethod = new LocalFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Accounts.xml")) };
            service.Start();
            return service;
        }
    }
}
