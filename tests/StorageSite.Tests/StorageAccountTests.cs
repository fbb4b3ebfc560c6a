using System;
using System.Collections.Generic;
using System.Linq;
using Seagull.Services.StorageSite.Accounts;
using Seagull.Services.StorageSite.Client;
using Xunit;

namespace StorageSite.Tests
{
    public class StorageAccountTests
    {
        [Fact]
        public void AccountPasswordTravelsEncryptedAndReadsBack()
        {
            using (var service = new LoopbackStorageService())
            {
                var vault = new CloudAccountVault("localhost", service.Port) { UseCaching = false };
                var account = new FtpStorageAccount { AccountName = "Labels", Host = "ftp.example", UserName = "printer" };
                account.Password.Value = "s3cret!";

                vault.AddAccount(account);
                var read = (FtpStorageAccount)vault.GetAccountInformation("Labels");

                Assert.Equal("s3cret!", read.Password.Value);
                Assert.Equal("printer", read.UserName);
                Assert.Equal(21, read.Port);
                Assert.DoesNotContain("s3cret", service.Stored["Labels"]);
            }
        }

        [Fact]
        public void CloudAccessTokenIsStoredEncryptedAndAPlainStoredTokenStillReads()
        {
            string xml = new CloudStorageAccount(CloudStorageAccountType.Dropbox) { AccountName = "D", IsAuthenticated = true, AccessToken = "t0ken" }.ToXML();

            Assert.DoesNotContain("t0ken", xml);
            Assert.Equal("t0ken", ((CloudStorageAccount)StorageAccount.FromXML(xml)).AccessToken);
            Assert.Equal("old", ((CloudStorageAccount)StorageAccount.FromXML("<CloudStorageAccount AccountName='D' AccessToken='old' />")).AccessToken);
        }

        [Fact]
        public void VaultRejectsNullAndReportsServiceErrors()
        {
            using (var service = new LoopbackStorageService())
            {
                var vault = new CloudAccountVault("localhost", service.Port);

                Assert.Throws<ArgumentNullException>(() => vault.AddAccount(null));
                Assert.Equal(0, service.Calls);
                Assert.Equal("No account Missing", Assert.Throws<Exception>(() => vault.GetAccountInformation("Missing")).Message);
            }
        }

        [Fact]
        public void VaultServesRepeatedLookupsFromItsCache()
        {
            using (var service = new LoopbackStorageService())
            {
                var vault = new CloudAccountVault("localhost", service.Port);
                vault.AddAccount(new SFtpStorageAccount { AccountName = "Cached" });

                vault.GetAccountInformation("Cached");
                vault.GetAccountInformation("Cached");

                Assert.Equal(2, service.Calls);
            }
        }

        [Fact]
        public void VaultFiltersAccountsByType()
        {
            using (var service = new LoopbackStorageService())
            {
                var vault = new CloudAccountVault("localhost", service.Port);
                vault.AddAccount(new FtpStorageAccount { AccountName = "F" });
                vault.AddAccount(new SFtpStorageAccount { AccountName = "S" });

                var found = vault.GetAccountsByType(CloudAccountType.SFTP);

                Assert.Equal(new[] { "S" }, found.Select(a => a.AccountName));
            }
        }

        [Fact]
        public void FromXmlPicksTheAccountTypeByRootAndLeavesOutAnEmptyPassword()
        {
            string xml = new SFtpStorageAccount { AccountName = "A", PrivateKeyFile = "key" }.ToXML();

            var read = StorageAccount.FromXML(xml);

            Assert.DoesNotContain("Password", xml);
            Assert.IsType<SFtpStorageAccount>(read);
            Assert.Equal("key", ((SFtpStorageAccount)read).PrivateKeyFile);
            Assert.Equal(string.Empty, ((SFtpStorageAccount)read).Password.Value);
            Assert.Throws<ArgumentException>(() => StorageAccount.FromXML(""));
        }
    }
}
