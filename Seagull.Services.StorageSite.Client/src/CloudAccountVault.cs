/*
 * Wraps the storage-site service in a simpler API for looking up, adding, removing, renaming and
 * de-authorizing storage accounts. Each service call opens a fresh client from
 * GetAccountStorageClient, disposes it after the one call, and turns an error response into a
 * plain Exception carrying the service's message. Single-account lookups, token lookups and the
 * full account list are kept in SeagullMemoryCache, with an absolute expiry CachedTime seconds
 * ahead. Type-filtered and authorized-account queries are not cached. The endpoint used depends on
 * which constructor ran and whether ServerName or PortNumber was assigned afterwards.
 */
namespace Seagull.Services.StorageSite.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Seagull.Framework.Utility;
    using Seagull.Services.StorageSite.Accounts;
    using Seagull.Services.StorageSite.Contracts;

    /// <summary>
    /// GetAccountsByTypes casts these members numerically to AccountType, so each member's position
    /// decides which AccountType it maps to.
    /// </summary>
    public enum CloudAccountType
    {
        Unknown,
        Dropbox,
        FTP,
        SFTP
    }

    public class CloudAccountVault
    {
        private string _serverName;
        private int _portNumber;
        /// <summary>
        /// Stays true only for the parameterless constructor until ServerName or PortNumber is
        /// assigned. While it is true, clients come from the configuration-aware CreateClient().
        /// </summary>
        private bool _useConfigurationEndpoint;

        /// <summary>
        /// Copies the configured host and port so the properties report them. Because the flag
        /// stays set, calls still go through CreateClient(), which may use a named endpoint instead
        /// of these values.
        /// </summary>
        public CloudAccountVault()
        {
            _serverName = CloudAccountStorageClient.ServerName;
            _portNumber = CloudAccountStorageClient.Port;
            _useConfigurationEndpoint = true;

            InitVault();
        }

        /// <summary>
        /// Assigning through the properties applies their fallbacks and clears the flag, so this
        /// vault always uses the host-and-port overload.
        /// </summary>
        public CloudAccountVault(string serverName, int portNumber)
        {
            ServerName = serverName;
            PortNumber = portNumber;

            InitVault();
        }

        /// <summary>
        /// Enables caching with a 30-second lifetime by default.
        /// </summary>
        private void InitVault()
        {
            UseCaching = true;
            CachedTime = 30;
        }

        public string ServerName
        {
            get
            {
                return _serverName;
            }

            set
            {
                // A blank value falls back to the configured server name. The flag is cleared in
                // both branches.
                if (string.IsNullOrWhiteSpace(value))
                {
                    _serverName = CloudAccountStorageClient.ServerName;
                }
                else
                {
                    _serverName = value;
                }

                _useConfigurationEndpoint = false;
            }
        }

        public int PortNumber
        {
            get
            {
                return _portNumber;
            }

            set
            {
                // Zero or a negative value falls back to the configured port; for example, -1
                // becomes CloudAccountStorageClient.Port.
                if (value <= 0)
                {
                    _portNumber = CloudAccountStorageClient.Port;
                }
                else
                {
                    _portNumber = value;
                }

                _useConfigurationEndpoint = false;
            }
        }

        public bool UseCaching
        {
            get;
            set;
        }

        /// <summary>
        /// Number of seconds added to DateTime.Now to form each cache entry's absolute expiry.
        /// </summary>
        public uint CachedTime
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a new client on every call, and callers dispose it after a single request.
        /// </summary>
        internal CloudAccountStorageClient GetAccountStorageClient()
        {
            if (_useConfigurationEndpoint)
            {
                return CloudAccountStorageClient.CreateClient();
            }
            else
            {
                return CloudAccountStorageClient.CreateClient(this.ServerName, this.PortNumber);
            }
        }

        /// <summary>
        /// A cache hit returns without contacting the service. On a miss, the result is stored
        /// under the returned AccountName, so later lookups hit only when that name equals the
        /// requested one.
        /// </summary>
        public StorageAccount GetAccountInformation(string accountName)
        {
            // See if we have this account Cached
            StorageAccount retVal = null;
            if (UseCaching)
            {
                retVal = SeagullMemoryCache.Get<StorageAccount>(accountName);
            }

            if (ReferenceEquals(retVal, null))
            {
                // Not cached, request it from the storage service
                CloudAccountResponse response = null;
                CloudAccountRequest accountRequest = new CloudAccountRequest() { AccountName = accountName };
                using (CloudAccountStorageClient client = GetAccountStorageClient())
                {
                    response = client.GetCloudAccount(accountRequest);
                }

                // An error response throws before anything is cached.
                if (response.Error)
                {
                    throw new Exception(response.ErrorMessage);
                }

                retVal = response.CloudAccount;

                // Place in the cache 
                if (UseCaching)
                {
                    SeagullMemoryCache.Add(retVal, retVal.AccountName, DateTime.Now.AddSeconds(CachedTime));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Rejects null before a connection is opened. The cache is neither read nor updated.
        /// </summary>
        public void AddAccount(StorageAccount account)
        {
            if (ReferenceEquals(account, null))
            {
                throw new ArgumentNullException("account", Properties.Resources.CanNotAddNullAccount);
            }

            AddCloudAccountRequest request = new AddCloudAccountRequest() { CloudAccount = account };
            CloudAccountResponse response = null;
            using (CloudAccountStorageClient client = GetAccountStorageClient())
            {
                response = client.AddCloudAccount(request);
            }

            if (response.Error)
            {
                throw new Exception(response.ErrorMessage);
            }
        }

        /// <summary>
        /// Leaves any cached entry in place, so GetAccountInformation can still return the removed
        /// account until CachedTime passes.
        /// </summary>
        public void RemoveAccount(string accountName)
        {
            CloudAccountResponse response = null;
            CloudAccountRequest request = new CloudAccountRequest() { AccountName = accountName };
            using (CloudAccountStorageClient client = GetAccountStorageClient())
            {
                response = client.RemoveCloudAccount(request);
            }

            if (response.Error)
            {
                throw new Exception(response.ErrorMessage);
            }
        }

        /// <summary>
        /// Uses the same bare account-name key as GetAccountInformation. A cached entry is served
        /// only when its access token is non-blank; otherwise it is evicted and fetched again.
        /// </summary>
        public CloudStorageAccount GetAuthenticationInformation(string accountName)
        {
            // See if we got it cached
            CloudStorageAccount retVal = null;
            if (UseCaching)
            {
                retVal = SeagullMemoryCache.Get<CloudStorageAccount>(accountName);
            }

            if (!ReferenceEquals(retVal, null))
            {
                if (!string.IsNullOrWhiteSpace(retVal.AccessToken))
                {
                    return retVal;
                }
                else
                {
                    // The access token is empty so this is invalid
                    SeagullMemoryCache.Remove(accountName);
                    retVal = null;
                }
            }

            if (ReferenceEquals(retVal, null))
            {
                CloudAccountResponse response = null;
                CloudAccountRequest request = new CloudAccountRequest() { AccountName = accountName };
                using (CloudAccountStorageClient client = GetAccountStorageClient())
                {
                    response = client.GetCloudAccountAccessToken(request);
                }

                if (response.Error)
                {
                    throw new Exception(response.ErrorMessage);
                }

                // A null account also fails this check, because the is test is false for null.
                if (!(response.CloudAccount is CloudStorageAccount))
                {
                    throw new Exception("Can not request authentication information from a non-cloud account type.");
                }

                retVal = response.CloudAccount as CloudStorageAccount;

                // Place in the cache
                if (UseCaching)
                {
                    // Stored under the returned AccountName, with the same CachedTime expiry as
                    // plain lookups.
                    SeagullMemoryCache.Add(retVal, retVal.AccountName, DateTime.Now.AddSeconds(CachedTime));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Wraps the single type in a one-element list. Results are never cached.
        /// </summary>
        public List<StorageAccount> GetAccountsByType(CloudAccountType type)
        {
            List<CloudAccountType> accountTypes = new List<CloudAccountType>();
            accountTypes.Add(type);
            return GetAccountsByTypes(accountTypes);
        }

        public List<StorageAccount> GetAccountsByTypes(List<CloudAccountType> types)
        {
            CloudAccountCollectionResponse response = null;
            List<AccountType> convertedTypes = new List<AccountType>();
            // For example, CloudAccountType.FTP, with value 2, becomes (AccountType)2. A null list
            // throws at this foreach.
            foreach (CloudAccountType type in types)
            {
                convertedTypes.Add((AccountType)type);
            }

            GetStorageAccountsRequest request = new GetStorageAccountsRequest()
            {
                AccountTypes = convertedTypes
            };

            using (CloudAccountStorageClient client = GetAccountStorageClient())
            {
                response = client.GetCloudAccounts(request);
            }

            if (response.Error)
            {
                throw new Exception(response.ErrorMessage);
            }

            // A missing collection becomes an empty list, so this method never returns null.
            if (ReferenceEquals(response.Accounts, null))
            {
                return new List<StorageAccount>();
            }

            return response.Accounts;
        }

        /// <summary>
        /// Caches under the fixed key "AllAccounts" and, on a miss, sends a request with no
        /// properties set.
        /// </summary>
        public List<StorageAccount> GetAllAccounts()
        {
            // See if we got it cached
            List<StorageAccount> retVal = null;
            if (UseCaching)
            {
                retVal = SeagullMemoryCache.Get<List<StorageAccount>>("AllAccounts");
            }

            if (ReferenceEquals(retVal, null))
            {
                CloudAccountCollectionResponse response = null;
                GetStorageAccountsRequest request = new GetStorageAccountsRequest();
                using (CloudAccountStorageClient client = GetAccountStorageClient())
                {
                    response = client.GetCloudAccounts(request);
                }

                if (response.Error)
                {
                    throw new Exception(response.ErrorMessage);
                }

                if (ReferenceEquals(response.Accounts, null))
                {
                    // An empty result is returned without caching, so the next call asks the
                    // service again.
                    return new List<StorageAccount>();
                }

                retVal = response.Accounts;

                // Place in the cache
                if (UseCaching)
                {
                    SeagullMemoryCache.Add(retVal, "AllAccounts", DateTime.Now.AddSeconds(CachedTime));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Sends IsAuthenticated = true and bypasses the cache.
        /// </summary>
        public List<CloudStorageAccount> GetAuthorizedAccounts()
        {
            CloudAccountCollectionResponse response = null;
            GetStorageAccountsRequest request = new GetStorageAccountsRequest() { IsAuthenticated = true };
            using (CloudAccountStorageClient client = GetAccountStorageClient())
            {
                response = client.GetCloudAccounts(request);
            }

            if (response.Error)
            {
                throw new Exception(response.ErrorMessage);
            }

            List<CloudStorageAccount> retVal = new List<CloudStorageAccount>();
            if (response.Accounts != null)
            {
                // The foreach casts each StorageAccount to CloudStorageAccount, so any other
                // account type in the result throws InvalidCastException.
                foreach (CloudStorageAccount account in response.Accounts)
                {
                    retVal.Add(account);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Leaves the cache untouched, so GetAuthenticationInformation may keep serving a cached
        /// token until it expires.
        /// </summary>
        public void UnAuthorizeAccount(string accountName)
        {
            CloudAccountResponse response = null;
            CloudAccountRequest request = new CloudAccountRequest() { AccountName = accountName };
            using (CloudAccountStorageClient client = GetAccountStorageClient())
            {
                response = client.UnAuthorizeCloudAccount(request);
            }

            if (response.Error)
            {
                throw new Exception(response.ErrorMessage);
            }
        }

        /// <summary>
        /// Sends both names in one request. Entries cached under the old name remain until they
        /// expire.
        /// </summary>
        public void RenameAccount(string oldAccountName, string newAccountName)
        {
            CloudAccountResponse response = null;
            RenameCloudAccountRequest request = new RenameCloudAccountRequest()
            {
                OldAccountName = oldAccountName,
                NewAccountName = newAccountName
            };

            using (CloudAccountStorageClient client = GetAccountStorageClient())
            {
                response = client.RenameCloudAccount(request);
            }

            if (response.Error)
            {
                throw new Exception(response.ErrorMessage);
            }
        }
    }
}
