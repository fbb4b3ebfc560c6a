/*
 * Runs Windows service queries and commands through ServiceController and reports results only
 * through caller-supplied callbacks, any of which may be null. StartService and StopService share
 * one polling loop in StartStopService, and MonitorServiceStatus runs a poll that continues until
 * cancelled. Both kinds of loop run on a Task and return a CancellationTokenSource whose
 * cancellation ends the loop at its next wait without further callbacks. Callbacks therefore run
 * on a pool thread, not the caller's.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace Seagull.Administration.Module.WindowsServices.Models
{
  public static class WindowsServiceManager
  {
    #region Public Methods

    public static ServiceControllerStatus
    GetServiceStatus(string serviceName, Action<Exception> onException)
    {
      try
      {
        var controller = new ServiceController(serviceName);
        return controller.Status;
      }
      catch (Exception exception)
      {
        if (onException != null)
        {
          onException(exception);
        }

        // After reporting the exception, returns Stopped so the caller still gets a status value.
        return ServiceControllerStatus.Stopped;
      }
    }

    public static CancellationTokenSource
    StartService(string serviceName, int timeoutMilliseconds,
                 Action<ServiceControllerStatus> onUpdateStatus, Action onComplete,
                 Action onTimeout, Action<Exception> onException)
    {
      return
        StartStopService(true, serviceName, timeoutMilliseconds, onUpdateStatus, onComplete, onTimeout,
                         onException);
    }

    public static CancellationTokenSource
    StopService(string serviceName, int timeoutMilliseconds, Action<ServiceControllerStatus> onUpdateStatus,
                Action onComplete, Action onTimeout, Action<Exception> onException)
    {
      return StartStopService(false, serviceName, timeoutMilliseconds, onUpdateStatus, onComplete, onTimeout, onException);
    }

    public static CancellationTokenSource MonitorServiceStatus(string serviceName, int frameMilliseconds,
                                                               Action<ServiceControllerStatus>
                                                                 onMonitorStatus,
                                                               Action<Exception> onException)
    {
      var cancelSource = new CancellationTokenSource();
      var cancelToken = cancelSource.Token;

      Task.Factory.StartNew(() =>
        {
          try
          {
            var cancel = new[] { cancelToken.WaitHandle };

            // WaitAny returns 0 only when the token's handle is signalled; a timeout returns
            // another value, so each timeout is one poll tick. For example, frameMilliseconds 1000
            // gives about one read per second until Cancel.
            while (WaitHandle.WaitAny(cancel, frameMilliseconds) != 0)
            {
              // A failed read is reported, and polling continues on the next tick.
              try
              {
                var controller = new ServiceController(serviceName);
                var status = controller.Status;
                if (onMonitorStatus != null) onMonitorStatus(status);
              }
              catch(Exception exception)
              {
                if (onException != null) onException(exception);
              }
            }
          }
          catch (Exception exception)
          {
            if (onException != null) onException(exception);
          }
        }, cancelToken);

      return cancelSource;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Polls every 200 ms and issues Start or Stop at most once, when the service sits in the
    /// opposite steady state. It ends on reaching the target state, on timeout, or on cancellation.
    /// </summary>
    private static CancellationTokenSource
    StartStopService(bool start, string serviceName, int timeoutMilliseconds,
                     Action<ServiceControllerStatus> onUpdateStatus, Action onComplete, Action onTimeout,
                     Action<Exception> onException)
    {
      var cancelSource = new CancellationTokenSource();
      var cancelToken = cancelSource.Token;

      Task.Factory.StartNew(() =>
        {
          try
          {
            var controller = new ServiceController(serviceName);

            const int waitMilliseconds = 200;
            var totalWaitTime = 0;
            var actionInvoked = false; // only going to invoke start/stop action once
            var targetStatus = start ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;

            var cancel = new[] { cancelToken.WaitHandle };
            while (WaitHandle.WaitAny(cancel, waitMilliseconds) != 0)
            {
              // Elapsed time is counted by ticks rather than by clock: 30000 ms allows 150 polls,
              // and the first poll comes after the first 200 ms wait.
              totalWaitTime += waitMilliseconds;

              // The reused controller caches Status between reads, so it must be refreshed each
              // tick.
              controller.Refresh();
              ServiceControllerStatus status = controller.Status;

              // if we haven't already done an action on start/stop, then do it now
              if (!actionInvoked)
              {
                // A service that is already starting or stopping is only watched, and one already
                // at the target completes with no command sent.
                if (start &&
                    status == ServiceControllerStatus.Stopped)
                {
                  controller.Start();
                  actionInvoked = true;
                }
                else if (!start && status == ServiceControllerStatus.Running)
                {
                  controller.Stop();
                  actionInvoked = true;
                }
              }

              if (onUpdateStatus != null)
              {
                onUpdateStatus(status);
              }

              // Completion is checked before the timeout, so reaching the target on the last tick
              // still counts as complete.
              if (controller.Status == targetStatus)
              {
                if (onComplete != null)
                {
                  onComplete();
                }
                break;
              }

              if (totalWaitTime >= timeoutMilliseconds)
              {
                if (onTimeout != null)
                {
                  onTimeout();
                }
                break;
              }
            }
          }
          catch (Exception exception)
          {
            // Any exception, such as a missing service or a rejected command, ends the operation
            // here; neither onComplete nor onTimeout runs in that case.
            if (onException != null)
            {
              onException(exception);
            }
          }
        },
        cancelToken);

      return cancelSource;
    }

    #endregion
  }
}
