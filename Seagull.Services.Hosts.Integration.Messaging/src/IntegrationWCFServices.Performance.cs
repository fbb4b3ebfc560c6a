using Seagull.Services.Performance.Contracts;
using Seagull.Services.Performance.Server;

namespace Seagull.Services.Hosts.Integration.Messaging
{
    /// <summary>
    /// The performance service of an instance (the counter data sets of its integrations, which
    /// live in the instance's application domain): net.tcp://server:P+8/Integration/instance/Performance,
    /// the "-Test" instance's at P+9.
    /// </summary>
    public partial class IntegrationWCFServices
    {
        public const int PerformancePortOffset = 8;

        private void OpenPerformanceService(string address, int port, bool testInstance)
        {
            Open(new PerformanceService(), typeof(IPerformanceService), string.Format(address, port + PerformancePortOffset + (testInstance ? 1 : 0), _instanceName + "/Performance"));
        }
    }
}
