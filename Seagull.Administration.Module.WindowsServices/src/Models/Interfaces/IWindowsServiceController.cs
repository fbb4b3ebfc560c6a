/*
 * Controls one Windows service: start, stop or restart it, monitor its status via a returned
 * CancellationTokenSource, and report its status, message and error state.
 */
using System.Threading;

namespace Seagull.Administration.Module.WindowsServices.Models.Interfaces
{
    public interface IWindowsServiceController
    {
        bool HasServiceError { get; }

        WindowsServiceControllerStatus ServiceStatus { get; set; }

        string ServiceMessage { get; set; }

        CancellationTokenSource MonitorServiceStatus();

        void StartService();

        void StopService();
        void RestartService();

        string ToStatusString();
    }
}
