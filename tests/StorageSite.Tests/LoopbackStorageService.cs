using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Seagull.Services.StorageSite.Accounts;
using Seagull.Services.StorageSite.Contracts;

namespace StorageSite.Tests
{
    /// <summary>
    /// Test helper: a loopback storage service that keeps each account as its XML, as the storage
    /// server does, and counts the calls it gets.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public sealed class LoopbackStorageService : ICloudAccountStorageService, IDisposable
    {
        private readonly ServiceHost _host;

        public LoopbackStorageService()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _host = new ServiceHost(this);
            _host.AddServiceEndpoint(typeof(ICloudAccountStorageService), new NetTcpBinding(), string.Format("net.tcp://localhost:{0}/StorageSite", Port));
            _host.Open();
        }

        public int Port { get; private set; }

        public Dictionary<string, string> Stored { get; } = new Dictionary<string, string>();

        public int Calls { get; private set; }

        public CloudAccountResponse AddCloudAccount(AddCloudAccountRequest request)
        {
            Calls++;
            Stored[request.CloudAccount.AccountName] = request.CloudAccount.ToXML();
            return new CloudAccountResponse();
        }

        public CloudAccountResponse GetCloudAccount(CloudAccountRequest request)
        {
            Calls++;
            string xml;
            return Stored.TryGetValue(request.AccountName, out xml)
                ? new CloudAccountResponse { CloudAccount = StorageAccount.FromXML(xml) }
                : new CloudAccountResponse { Error = true, ErrorMessage = "No account " + request.AccountName };
        }

        public CloudAccountCollectionResponse GetCloudAccounts(GetStorageAccountsRequest request)
        {
            Calls++;
            var accounts = Stored.Values.Select(StorageAccount.FromXML).ToList();
            var types = request.AccountTypes ?? new List<AccountType>();
            return new CloudAccountCollectionResponse
            {
                Accounts = accounts.Where(a => types.Count == 0
                    || types.Contains(AccountType.FTP) && a is FtpStorageAccount
                    || types.Contains(AccountType.SFTP) && a is SFtpStorageAccount).ToList()
            };
        }

        public CloudAccountResponse GetCloudAccountAccessToken(CloudAccountRequest request) { throw new NotSupportedException(); }

        public CloudAccountResponse RemoveCloudAccount(CloudAccountRequest request) { throw new NotSupportedException(); }

        public CloudAccountResponse UnAuthorizeCloudAccount(CloudAccountRequest request) { throw new NotSupportedException(); }

        public CloudAccountResponse RenameCloudAccount(RenameCloudAccountRequest request) { throw new NotSupportedException(); }

        public void Dispose()
        {
            _host.Close();
        }
    }
}
