namespace Seagull.Administration.Common.Models
{
    #region Using Directives

    using System;
    using System.ServiceProcess;

    using Seagull.Administration.Common.ValueConverters;
    using Seagull.Wpf.Mvvm;

    #endregion

    /// <summary>
    /// Has the ability to determine the status of the system service.
    /// </summary>
    public class SystemServiceStatusModel
        : RecurringAction, ISystemServiceStatusModel
    {
        #region Constants

        private const Int32    _updateInterval = 500;
        /// <summary>
        /// Service name passed to ServiceController. It must match the installed service's name, or
        /// every poll reports NotInstalled.
        /// </summary>
        private const String _btSystemServiceId = "BarTender System Service";

        #endregion

        #region Private Fields

        private readonly ServiceControllerStatusToSystemServiceStatusConverter _converter;
        private readonly ServiceController _controller;
        private readonly AutoNotifyProperty<SystemServiceStatus> _status;

        #endregion

        #region Constructors

        public SystemServiceStatusModel()
        {
            _converter = new ServiceControllerStatusToSystemServiceStatusConverter();
            _controller = new ServiceController(_btSystemServiceId);

            _status = new AutoNotifyProperty<SystemServiceStatus>(() => Status, NotifyOfPropertyChange, true);

            Interval = _updateInterval;

            Action = () =>
                     {
                         try
                         {
                             ServiceControllerStatus status;
                             // The same lock as StartSystemService and StopSystemService, because
                             // ServiceController is not shared across threads without it. The lock
                             // shares its object with Start and Cancel in the base class.
                             lock (_lock)
                             {
                                 _controller.Refresh();
                                 status = _controller.Status;
                             }
                             // A status outside the mapped seven makes Convert return UnsetValue,
                             // and this cast then throws InvalidCastException. That exception is
                             // not caught here.
                             Status = (SystemServiceStatus) _converter.Convert(status, typeof (SystemServiceStatus), null, null);
                         }
                         catch (InvalidOperationException)
                         {
                             Status = SystemServiceStatus.NotInstalled;
                         }
                     };

            Start();
        }

        ~SystemServiceStatusModel()
        {
            if (_isStarted)
            {
                Cancel();
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether <see cref="Status"/> is not <see cref="SystemServiceStatus.NotInstalled"/>.
        /// </summary>
        /// <value>
        /// <c>true</c> if <see cref="Status"/> is not <see cref="SystemServiceStatus.NotInstalled"/>, otherwise <c>false</c>.
        /// </value>
        public Boolean IsInstalled
        {
            get
            {
                return Status != SystemServiceStatus.NotInstalled;
            }
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="Status"/> is <see cref="SystemServiceStatus.Running"/>.
        /// </summary>
        /// <value>
        /// <c>true</c> if <see cref="Status"/> is <see cref="SystemServiceStatus.Running"/>, otherwise <c>false</c>.
        /// </value>
        public Boolean IsRunning
        {
            get
            {
                return Status == SystemServiceStatus.Running;
            }
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="Status"/> is <see cref="SystemServiceStatus.Stopped"/>.
        /// </summary>
        /// <value>
        /// <c>true</c> if <see cref="Status"/> is <see cref="SystemServiceStatus.Stopped"/>, otherwise <c>false</c>.
        /// </value>
        public Boolean IsStopped
        {
            get
            {
                return Status == SystemServiceStatus.Stopped;
            }
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="Status"/> is <see cref="SystemServiceStatus.StartPending"/>.
        /// </summary>
        /// <value>
        /// <c>true</c> if <see cref="Status"/> is <see cref="SystemServiceStatus.StartPending"/>, otherwise <c>false</c>.
        /// </value>
        public Boolean IsStarting
        {
            get
            {
                return Status == SystemServiceStatus.StartPending;
            }
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="Status"/> is <see cref="SystemServiceStatus.StopPending"/>.
        /// </summary>
        /// <value>
        /// <c>true</c> if <see cref="Status"/> is <see cref="SystemServiceStatus.StopPending"/>, otherwise <c>false</c>.
        /// </value>
        public Boolean IsStopping
        {
            get
            {
                return Status == SystemServiceStatus.StopPending;
            }
        }

        public SystemServiceStatus Status
        {
            get { return _status.Value; }
            // Notifies all derived flags, because they are computed from Status and have no
            // notification of their own.
            private set
            {
                _status.Value = value;
                NotifyOfPropertyChange(() => IsInstalled);
                NotifyOfPropertyChange(() => IsRunning);
                NotifyOfPropertyChange(() => IsStopped);
                NotifyOfPropertyChange(() => IsStarting);
                NotifyOfPropertyChange(() => IsStopping);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Acts only when the service is fully stopped. In a pending or running state the call does
        /// nothing, rather than letting Start throw.
        /// </summary>
        public void StartSystemService()
        {
            lock (_lock)
            {
                _controller.Refresh();
                if (_controller.Status == ServiceControllerStatus.Stopped)
                {
                    _controller.Start();
                }
            }
        }

        /// <summary>
        /// Skips the call when the service is already stopped or stopping, because Stop would
        /// otherwise throw or be redundant.
        /// </summary>
        public void StopSystemService()
        {
            lock (_lock)
            {
                _controller.Refresh();
                if (_controller.Status != ServiceControllerStatus.StopPending && _controller.Status != ServiceControllerStatus.Stopped)
                {
                    _controller.Stop();
                }
            }
        }
        #endregion
    }
}
