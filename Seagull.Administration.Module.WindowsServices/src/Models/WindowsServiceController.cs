/*
 * Wraps one Windows service, identified by name, as an observable model whose ServiceStatus,
 * ServiceMessage and HasServiceError properties are fed by callbacks handed to the static
 * WindowsServiceManager. The constructor reads the status once. MonitorServiceStatus then starts a
 * background poll that keeps the status current, while StartService, StopService and
 * RestartService launch background start or stop loops that report progress through the same
 * setters. These callbacks run on task threads while callers may also write the properties, so
 * each setter takes its own lock. A restart is a stop whose completion callback calls
 * StartService, so the two phases run in sequence.
 */
using System.Threading;
using Seagull.Administration.Module.WindowsServices.Models.Interfaces;
using Seagull.Wpf.Mvvm;
using Seagull.Framework.Extensions;
using Seagull.Administration.Module.WindowsServices.Properties;
using System.ServiceProcess;
using Seagull.Framework.Logging;

namespace Seagull.Administration.Module.WindowsServices.Models
{
  /// <summary>
  /// Every start, stop or poll returns before the service has changed, and its results arrive later
  /// through the property setters.
  /// </summary>
  public class WindowsServiceController : PropertyNotifierBase, IWindowsServiceController
  {
    #region Fields

    private static Log _log = new Log();

    private string _serviceName;

    private WindowsServiceControllerStatus _serviceStatus = WindowsServiceControllerStatus.Stopped;
    private bool _hasServiceError;
    private string _serviceMessage = string.Empty;

    /// <summary>
    /// Each property has its own lock object, so a writer to one property never waits on a writer
    /// to another; the getters read without locking.
    /// </summary>
    private object _serviceStatusLock = new object();
    private object _hasServiceErrorLock = new object();
    private object _serviceMessageLock = new object();

    #endregion

    #region Constructor

    public WindowsServiceController(string serviceName)
    {
      _serviceName = serviceName;
      HasServiceError = false;

      // GetServiceStatus calls this lambda before it returns, so the error flag is already set
      // inside the constructor, where the view model checks HasServiceError to decide whether to
      // show the service.
      ServiceStatus =
      (WindowsServiceControllerStatus) WindowsServiceManager.GetServiceStatus(_serviceName, exception =>
        {
          _log.Error("Unable to get windows service status for the {0}. Details: {1}",
                      _serviceName, exception.FlattenMessage());
          ServiceStatus = WindowsServiceControllerStatus.NotInstalled;
          HasServiceError = true;
        });
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// This is written from the constructor and from manager callbacks on background threads;
    /// SetProperty receives the backing field by reference and a lambda naming the property.
    /// </summary>
    public WindowsServiceControllerStatus ServiceStatus
    {
      get { return _serviceStatus; }
      set
      {
        lock (_serviceStatusLock)
        {
          SetProperty(ref _serviceStatus, value, () => ServiceStatus);
        }
      }
    }

    public string ServiceMessage
    {
      get { return _serviceMessage; }
      set
      {
        lock (_serviceMessageLock)
        {
          SetProperty(ref _serviceMessage, value, () => ServiceMessage);
        }
      }
    }

    public bool HasServiceError
    {
      get { return _hasServiceError; }
      private set
      {
        lock (_hasServiceErrorLock)
        {
          SetProperty(ref _hasServiceError, value, () => HasServiceError);
        }
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Polls the service every 1000 ms on a background task and returns its token source; the
    /// caller must cancel it to end the poll, as the view model does on deactivation.
    /// </summary>
    public CancellationTokenSource MonitorServiceStatus()
    {
      return WindowsServiceManager.MonitorServiceStatus(_serviceName, 1000,
        (status) =>
        {
          ServiceStatus = (WindowsServiceControllerStatus)status;
          HasServiceError = false;

          // A poll clears the message only when the service is not Stopped. For example, if a
          // start fails, the status becomes Unknown and the message is set; the next poll reads
          // Stopped and clears the error flag but keeps the message visible.
          if (ServiceStatus != WindowsServiceControllerStatus.Stopped)
          {
            ServiceMessage = string.Empty;
          }
        },
        exception =>
        {
          // A failed poll marks the state Unknown with the exception text, and the next successful
          // poll clears the error flag again.
          HasServiceError = true;
          ServiceStatus = WindowsServiceControllerStatus.Unknown;
          ServiceMessage = exception.FlattenMessage(); 
        });
    }

    public void StartService()
    {
      _log.Info("Starting {0}.", _serviceName);

      // Clears any earlier error before launching, so the view's Can* checks reflect the new
      // attempt.
      HasServiceError = false;
      ServiceMessage = string.Empty;
      // Returns at once. The loop polls every 200 ms for up to 30000 ms, and its completion and
      // timeout callbacks only log, so the status stays at the last reported value.
      WindowsServiceManager.StartService(_serviceName, 30000,
                               status =>
                               {
                                 ServiceStatus = (WindowsServiceControllerStatus) status;
                                 HasServiceError = false;
                                 ServiceMessage = string.Empty;
                               },
                               () =>
                               {
                                 // service is running
                                 _log.Info("{0} startup complete.", _serviceName);
                               },
                               () =>
                               {
                                 // timed out waiting for service to start
                                 _log.Error("Timed out while trying to start the {0}.", _serviceName);
                               },
                               exception =>
                               {
                                 // exception starting service
                                 _log.Error("Unable to start the {0}. Details: {1}", _serviceName, exception.FlattenMessage());
                                 HasServiceError = true;
                                 ServiceStatus = WindowsServiceControllerStatus.Unknown;
                                 ServiceMessage = exception.FlattenMessage(); 
                               });
      
      // Raised right after the task is queued, normally before its first poll, which waits 200 ms.
      NotifyOfPropertyChange(() => ServiceStatus);
    }

    public void StopService()
    {
      StopOrRestartService(false);
    }

    public void RestartService()
    {
      // From Stopped there is nothing to stop, so a restart is just a start; any other status,
      // including Unknown or NotInstalled, goes through the stop path.
      if (ServiceStatus == WindowsServiceControllerStatus.Stopped)
      {
        // service isn't running, just kick it off
        StartService();
      }
      else
      {
        StopOrRestartService(true);
      }
    }

    private void StopOrRestartService(bool restart)
    {
      _log.Info("Stopping {0}", _serviceName);

      HasServiceError = false;
      ServiceMessage = string.Empty;
      WindowsServiceManager.StopService(_serviceName, 30000,
                               (status) =>
                               {
                                 ServiceStatus = (WindowsServiceControllerStatus) status;
                                 HasServiceError = false;
                                 ServiceMessage = string.Empty;
                               },
                               () =>
                               {
                                 _log.Info("{0} stop complete.", _serviceName);
                                 // This runs on the manager's task thread once the service reports
                                 // Stopped; a timeout or exception while stopping skips the
                                 // restart.
                                 if (restart)
                                 {
                                   StartService();
                                 }
                               },
                               () =>
                               {
                                 // timed out waiting for service to stop
                                 _log.Error("Timed out while trying to stop the {0}", _serviceName);
                               },
                               exception =>
                               {
                                 _log.Error("Unable to stop {0}. Details: {1}", _serviceName, exception.FlattenMessage());
                                 HasServiceError = true;
                                 ServiceStatus = WindowsServiceControllerStatus.Unknown;
                                 ServiceMessage = exception.FlattenMessage(); 
                               });

      NotifyOfPropertyChange(() => ServiceStatus);
    }

    /// <summary>
    /// Maps the status to a resource string; a value not listed in the switch yields an empty
    /// string.
    /// </summary>
    public string ToStatusString()
    {
      var statusString = string.Empty;
      switch (ServiceStatus)
      {
        case WindowsServiceControllerStatus.ContinuePending:
          statusString = Resources.WindowsService_Continuing;
          break;
        case WindowsServiceControllerStatus.Paused:
          statusString = Resources.WindowsService_Paused;
          break;
        case WindowsServiceControllerStatus.PausePending:
          statusString = Resources.WindowsService_Pausing;
          break;
        case WindowsServiceControllerStatus.Running:
          statusString = Resources.WindowsService_Running;
          break;
        case WindowsServiceControllerStatus.StartPending:
          statusString = Resources.WindowsService_Starting;
          break;
        case WindowsServiceControllerStatus.Stopped:
          statusString = Resources.WindowsService_Stopped;
          break;
        case WindowsServiceControllerStatus.StopPending:
          statusString = Resources.WindowsService_Stopping;
          break;
        case WindowsServiceControllerStatus.NotInstalled:
          statusString = Resources.WindowsService_NotInstalled;
          break;
        case WindowsServiceControllerStatus.Unknown:
          statusString = Resources.WindowsService_Unknown;
          break;
      }
      return statusString;
    }

    #endregion
  }
}
