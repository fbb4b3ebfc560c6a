namespace Seagull.Administration.Common.Models
{
    #region Using Directives

    using System;

    using Seagull.Administration.Common.Properties;
    using Seagull.Security;
    using Seagull.Wpf.Mvvm;

    #endregion

    /// <summary>
    /// Has the ability to determine the status of the BarTender System Database.
    /// </summary>
    public class SystemDbStatusModel
        : RecurringAction, ISystemDbStatusModel
    {
        #region Constants

        /// <summary>
        /// Polls every 500 milliseconds, so the database status lags the service status by at most
        /// about one tick plus the connection check.
        /// </summary>
        private const Int32 _updateInterval = 500;

        #endregion

        #region Private Fields

        private readonly ISystemServiceStatusModel         _serviceStatusModel;
        private readonly AutoNotifyProperty<String>        _connectionErrorMessage;
        private readonly AutoNotifyProperty<SystemDatabaseStatus> _status;

        #endregion
        
        #region Constructors

        public SystemDbStatusModel(ISystemServiceStatusModel serviceStatusModel)
        {
            Interval = _updateInterval;

            // The database is only examined while the service is running. Any other service state
            // is reported as a service error, with a message chosen from that state.
            Action = () =>
                     {
                         // Reads the last polled service status rather than querying the service
                         // directly. Until that model's first tick, the value is its default.
                         SystemServiceStatus serviceStatus = _serviceStatusModel.Status;

                         if (serviceStatus == SystemServiceStatus.Running)
                         {
                             if (SystemDatabase.Configured)
                             {
                                 String errorMessage = null;
                                 // CanConnect fills in errorMessage on failure. It is copied to
                                 // ConnectionErrorMessage even on success, so a stale message is
                                 // replaced.
                                 Boolean success = SystemDatabase.CanConnect(ref errorMessage);
                                 Status                = success ? SystemDatabaseStatus.SystemDbConnected : SystemDatabaseStatus.SystemDbConnectionError;
                                 ConnectionErrorMessage = errorMessage;
                             }
                             else
                             {
                                 // The error message is left unchanged in this branch, so it keeps
                                 // whatever the previous tick set.
                                 Status = SystemDatabaseStatus.SystemDbNotConfigured;
                             }
                         }
                         else
                         {
                             Status                = SystemDatabaseStatus.SystemServiceError;
                             ConnectionErrorMessage = GetConnectionErrorMessageForServiceStatus(serviceStatus);
                         }
                     };

            // The action reads this field only when it runs, and Start is called later in the
            // constructor, so assigning it after the lambda is fine.
            _serviceStatusModel = serviceStatusModel;

            _status = new AutoNotifyProperty<SystemDatabaseStatus>(() => Status, NotifyOfPropertyChange, true);
            _connectionErrorMessage = new AutoNotifyProperty<String>(() => ConnectionErrorMessage, NotifyOfPropertyChange, true);

            // Polling starts as soon as the model is constructed. Until the first tick, Status
            // holds its default value.
            Start();
        }

        /// <summary>
        /// Stops the polling loop when the object is finalized. The loop's delegate refers to this
        /// instance, so collection may not occur while it runs.
        /// </summary>
        ~SystemDbStatusModel()
        {
            if (_isStarted)
            {
                Cancel();
            }
        }

        private String GetConnectionErrorMessageForServiceStatus(SystemServiceStatus serviceStatus)
        {
            switch (serviceStatus)
            {
                case SystemServiceStatus.NotInstalled:
                    return String.Format(Resources.ComponentNotInstalled, Resources.SystemServiceName);
                case SystemServiceStatus.StartPending:
                    return String.Format(Resources.ServiceStarting, Resources.SystemServiceName);
                case SystemServiceStatus.StopPending:
                    return String.Format(Resources.ServiceStopping, Resources.SystemServiceName);
                case SystemServiceStatus.Stopped:
                    return String.Format(Resources.ServiceNotRunningNoLink, Resources.SystemServiceName);
            }
            // Paused and pending pause or continue states have no message and give null.
            return null;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether <see cref="Status"/> is one of the allowed states while
        /// the service is running.
        /// </summary>
        /// <value>
        /// <c>true</c> if <see cref="Status"/> is one of the allowed states while
        /// the services is running, otherwise <c>false</c>.
        /// </value>
        public Boolean IsServiceRunning
        {
            get { return Status != SystemDatabaseStatus.SystemServiceError; }
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="Status"/> is one of the allowed states while
        /// the service is bad.
        /// </summary>
        /// <value>
        /// <c>true</c> if <see cref="Status"/> is one of the allowed states while
        /// the services is bad, otherwise <c>false</c>.
        /// </value>
        public Boolean IsServiceInErrorState
        {
            get { return Status == SystemDatabaseStatus.SystemServiceError; }
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="Status"/> is one of the states one could expect to have
        /// if the service has been installed and configured.
        /// </summary>
        /// <value>
        /// <c>true</c> if <see cref="Status"/> is one of the expected installed and configured states,
        /// otherwise <c>false</c>.
        /// </value>
        public Boolean IsConfigured
        {
            // A database that has not been configured is still treated as configured-capable only
            // when the service is running. A connection error still counts as configured.
            get { return IsServiceRunning && Status != SystemDatabaseStatus.SystemDbNotConfigured; }
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="Status"/> is <see cref="SystemDatabaseStatus.SystemDbConnected"/>.
        /// </summary>
        /// <value>
        /// <c>true</c> if <see cref="Status"/> is <see cref="SystemDatabaseStatus.SystemDbConnected"/>, otherwise <c>false</c>.
        /// </value>
        public Boolean IsConnected
        {
            get
            {
                return Status == SystemDatabaseStatus.SystemDbConnected;
            }
        }

        public SystemDatabaseStatus Status
        {
            get { return _status.Value; }
            // The setter raises change notifications for every derived flag, because those flags
            // depend on Status and cannot notify on their own.
            private set
            {
                _status.Value = value;
                NotifyOfPropertyChange(() => IsConnected);
                NotifyOfPropertyChange(() => IsServiceRunning);
                NotifyOfPropertyChange(() => IsServiceInErrorState);
                NotifyOfPropertyChange(() => IsConfigured);
            }
        }

        public String ConnectionErrorMessage
        {
            get { return _connectionErrorMessage.Value; }
            private set
            {
                _connectionErrorMessage.Value = value;
            }
        }

        #endregion
    }
}
