/*
 * Presents one Windows service to a view through Caliburn.Micro. It builds a
 * WindowsServiceController from the service name, exposes status text, message, visibilities and
 * Can* guards derived from it, and forwards Start, Stop and Restart to it. The controller's change
 * events are relayed as notifications for every derived property. Status polling runs only while
 * the screen is active: it starts in OnActivate and is cancelled in OnDeactivate.
 */
using System.ComponentModel;
using System.Windows;
using System.Threading;
using Seagull.Administration.Module.WindowsServices.Models;
using Seagull.Administration.Module.WindowsServices.Models.Interfaces;
using Caliburn.Micro;
using Seagull.Framework.Logging;

namespace Seagull.Administration.Module.WindowsServices.ViewModels
{
  public class WindowsServiceControllerViewModel : Screen
  {
    #region Fields

    private static Log _log = new Log();

    private CancellationTokenSource _monitorServiceCancelSource;
    private IWindowsServiceController _windowsServiceController;

    #endregion

    #region Constructors

    public WindowsServiceControllerViewModel(string serviceName, string serviceTitle, string serviceDescription)
    {
      _windowsServiceController = CreateWindowsServiceController(serviceName);
      // An empty name gives no controller, and a failed first status read sets HasServiceError; in
      // either case the service is hidden and its title and description stay null.
      if (_windowsServiceController == null ||
          _windowsServiceController.HasServiceError)
      {
        _log.Error("Windows Service Controller for service {0} could not be found.", serviceName);
        ServiceVisibility = Visibility.Collapsed;
      }
      else
      {
        ServiceTitle = serviceTitle;
        ServiceDescription = serviceDescription;
        ServiceVisibility = Visibility.Visible;
      }
    }

    #endregion

    #region Public Properties

    public string ServiceTitle { get; set; }

    public string ServiceDescription { get; set; }

    public Visibility ServiceVisibility { get; set; }

    /// <summary>
    /// Computed on each read, so the view sees a change only when the relay in
    /// CreateWindowsServiceController raises a notification.
    /// </summary>
    public string ServiceStatus
    {
      get
      {
        if (_windowsServiceController == null)
        {
          return string.Empty;
        }
        return _windowsServiceController.ToStatusString();
      }
    }

    public string ServiceMessage
    {
      get
      {
        if (_windowsServiceController == null)
        {
          return string.Empty;
        }

        return _windowsServiceController.ServiceMessage;
      }
    }

    public Visibility ServiceMessageVisibility
    {
      get
      {
        if (!string.IsNullOrEmpty(ServiceMessage))
        {
          return Visibility.Visible;
        }
        return Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Visible only in the four pending states, while a transition is in progress.
    /// </summary>
    public Visibility ProgressVisibility
    {
      get
      {
        switch(_windowsServiceController.ServiceStatus) 
        {
          case WindowsServiceControllerStatus.StartPending:
          case WindowsServiceControllerStatus.StopPending:
          case WindowsServiceControllerStatus.ContinuePending:
          case WindowsServiceControllerStatus.PausePending:
            return Visibility.Visible;

          default:
            return Visibility.Collapsed;
        }
      }
    }
    /// <summary>
    /// Start is offered only from Stopped with no error; an error disables all three actions until
    /// a later poll or command clears it.
    /// </summary>
    public bool CanStartService
    {
      get
      {
        if (_windowsServiceController == null)
        {
          return false;
        }

        if (_windowsServiceController.HasServiceError)
        {
          return false;
        }

        return _windowsServiceController.ServiceStatus == WindowsServiceControllerStatus.Stopped;
      }
    }

    public bool CanStopService
    {
      get
      {
        if (_windowsServiceController == null)
        {
          return false;
        }

        if (_windowsServiceController.HasServiceError)
        {
          return false;
        }

        return _windowsServiceController.ServiceStatus == WindowsServiceControllerStatus.Running;
      }
    }

    /// <summary>
    /// Restart is allowed from Stopped or Running, matching the two branches of the controller's
    /// RestartService.
    /// </summary>
    public bool CanRestartService
    {
      get { return CanStartService || CanStopService; }
    }

    public void StartService()
    {
      _windowsServiceController.StartService();
    }

    public void StopService()
    {
      _windowsServiceController.StopService();
    }

    public void RestartService()
    {
      _windowsServiceController.RestartService();
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Each activation starts a new poll and keeps its token source for OnDeactivate.
    /// </summary>
    protected override void OnActivate()
    {
      if (_windowsServiceController != null)
      {
        _monitorServiceCancelSource = _windowsServiceController.MonitorServiceStatus();
      }

      base.OnActivate();
    }

    /// <summary>
    /// Cancelling ends the poll at its next wait, and nulling the field makes a repeated
    /// deactivation do nothing.
    /// </summary>
    protected override void OnDeactivate(bool close)
    {
      if (_monitorServiceCancelSource != null)
      {
        // stop monitoring for service changes.
        _monitorServiceCancelSource.Cancel();
        _monitorServiceCancelSource.Dispose();
        _monitorServiceCancelSource = null;
      }

      base.OnDeactivate(close);
    }

    #endregion

    #region Private Methods

    private IWindowsServiceController CreateWindowsServiceController(string serviceName)
    {
      if (string.IsNullOrEmpty(serviceName))
      {
        return null;
      }

      var serviceController = new WindowsServiceController(serviceName);

      // Any controller change re-raises all seven view properties, because each is computed from
      // controller state and the event's property name is not checked.
      if (serviceController is INotifyPropertyChanged)
      {
        (serviceController as INotifyPropertyChanged).PropertyChanged += (sender, e) =>
          {
            NotifyOfPropertyChange(() => ServiceStatus);
            NotifyOfPropertyChange(() => CanStartService);
            NotifyOfPropertyChange(() => CanStopService);
            NotifyOfPropertyChange(() => CanRestartService);
            NotifyOfPropertyChange(() => ServiceMessage);
            NotifyOfPropertyChange(() => ServiceMessageVisibility);
            NotifyOfPropertyChange(() => ProgressVisibility);
          };
      }

      return serviceController;  
    }
    #endregion
  }
}
