using Seagull.Services.StorageSite.Contracts;
using Seagull.Services.StorageSite.Server;

namespace Seagull.Services.Hosts.Integration.Messaging
{
    /// <summary>
    /// The storage-account vault (the storage site service, with its file back end) that the main
    /// instance serves at port P+8: net.tcp://server:P+8/StorageSite.
    /// </summary>
    public partial class IntegrationWCFServices
    {
        public const int StorageSitePortOffset = 8;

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
