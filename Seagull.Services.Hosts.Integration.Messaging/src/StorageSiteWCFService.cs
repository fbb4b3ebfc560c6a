using Seagull.Services.StorageSite.Contracts;
using Seagull.Services.StorageSite.Server;

namespace Seagull.Services.Hosts.Integration.Messaging
{
    /// <summary>
    /// The storage-account vault (the storage site service, with its file back end) that the main
    /// instance serves at port P+12: net.tcp://server:P+12/StorageSite (P+8 and P+9 are the performance services).
    /// </summary>
    public partial class IntegrationWCFServices
    {
        public const int StorageSitePortOffset = 12;

        private CloudAccountStorageService _storageSite;

        private void StartStorageSite(string server, int port)
        {
            _storageSite = new CloudAccountStorageService();
            _storageSite.Start();
            Open(_storageSite, typeof(ICloudAccountStorageService), string.Format("net.tcp://{0}:{1}/StorageSite", server, port + StorageSitePortOffset));
        }

        private void StopStorageSite()
        {
            if (_storageSite != null)
            {
                _storageSite.Stop();
                _storageSite = null;
            }
        }
    }
}
