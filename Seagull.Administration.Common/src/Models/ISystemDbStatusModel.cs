using System.ComponentModel;

namespace Seagull.Administration.Common.Models
{
    /// <summary>
    /// System database status used to determine the state of the system service and the system database
    /// connection status. These values are used:
    /// 
    /// (1) to determine the set of predefined, database-dependent UI elements that are available or unavailable
    ///     based on the current status of the system service/database
    /// (2) to connect backwards to the server if configured or connected
    /// </summary>
    public enum SystemDatabaseStatus
    {
        /// <summary>
        /// Order runs from worst to best state; code comparing values numerically depends on this
        /// order, so new members should keep it.
        /// </summary>
        SystemServiceError,
        SystemDbNotConfigured,
        SystemDbConnectionFailure,
        /// <summary>
        /// Only this value means the database-dependent UI elements may be enabled.
        /// </summary>
        SystemDbConnected,
        // Names the modules use for the same states.
        SystemDbConnectionError = SystemDbConnectionFailure,
        ConnectionError = SystemDbConnectionFailure,
        ConnectionFailed = SystemDbConnectionFailure,
        DoesNotExist = SystemDbNotConfigured,
        NotExists = SystemDbNotConfigured,
        NeedSetup = SystemDbNotConfigured,
        RepositoryMissing = SystemDbNotConfigured,
        AccessOk = SystemDbConnected,
        Available = SystemDbConnected,
        Initialized = SystemDbConnected,
        Ok = SystemDbConnected,
        Online = SystemDbConnected
    }

    /// <summary>
    /// Interface that defines the asynchronous data binding supports for a model that needs to use
    /// the system service/database status values to configure UI elements that are only available
    /// when there is a correct system database connection and the service is running.
    /// </summary>
    public interface ISystemDbStatusModel : IStatusModel, INotifyPropertyChanged
    {
        ///<summary>
        /// Indicates whether the system service is currently running
        ///</summary>
        bool IsServiceRunning { get;  }

        ///<summary>
        /// Indicates whether the system service is installed but the system database
        /// cannot be found because it is not configured or the data service is unable
        /// to connect with the system database configured
        ///</summary>
        bool IsServiceInErrorState { get;  }

        ///<summary>
        /// Indicates whether the system service has a system database configured
        ///</summary>
        bool IsConfigured { get;  }

        ///<summary>
        /// Indicates whether the system service is connected to the system database
        ///</summary>
        bool IsConnected { get;  }

        ///<summary>
        /// Indicates the status of the system database connectivity as defined by the 
        /// SystemDatabaseStatus enumeration
        ///</summary>
        SystemDatabaseStatus Status { get;  }

        ///<summary>
        /// Connection error message (provided if not connected)
        ///</summary>
        string ConnectionErrorMessage { get; }
    }
}
