using System.ServiceModel;
using Seagull.Services.Performance.Contracts;
using Seagull.Services.Performance.Server;

namespace Seagull.Services.Hosts.PrintScheduler
{
    /// <summary>
    /// The performance service beside the print scheduler, at
    /// net.tcp://server:PrintSchedulerPort+1/PrintScheduler/instance/Performance.
    /// </summary>
    public partial class PrintSchedulerWCFService
    {
        public const int PerformancePortOffset = 1;

        private ServiceHost _performanceHost;

        private void OpenPerformanceService(string server, int port)
        {
            string address = string.Format("net.tcp://{0}:{1}/PrintScheduler/{2}/Performance", server, port + PerformancePortOffset, _instanceName);
            _performanceHost = new ServiceHost(new PerformanceService());
            _performanceHost.AddServiceEndpoint(typeof(IPerformanceService), new NetTcpBinding(), address);
            _performanceHost.Open();
            _log.Info("The performance service listens at {0}.", address);
        }

        private void ClosePerformanceService()
        {
            if (_performanceHost != null)
            {
                _performanceHost.Close();
                _performanceHost = null;
            }
        }
    }
}
