using System.ComponentModel;

namespace Seagull.Administration.Common.Models
{
    /// <summary>
    /// System service status provides the state of the windows service used to control access to the system database.
    /// These values are used:
    /// 
    /// (1) to determine the set of predefined, service-dependent UI elements that are available or unavailable
    ///     based on the current status of the system service
    /// (2) to determine whether the windows service must be launched first 
    /// </summary>
    public enum SystemServiceStatus
    {
        /// <summary>
        /// NotInstalled is the default value, so an uninitialized status reads as not installed
        /// rather than stopped.
        /// </summary>
        NotInstalled,
        /// <summary>
        /// The remaining members mirror the states reported by the Windows service controller,
        /// letting the mapping stay one-to-one.
        /// </summary>
        ContinuePending,
        Paused,
        PausePending,
        Running,
        StartPending,
        Stopped,
        StopPending,
        // Names the modules use for the same states; Installed and Disabled name a running service
        // (installed, with security off).
        Missing = NotInstalled,
        Inactive = Stopped,
        Starting = StartPending,
        Stopping = StopPending,
        Installed = Running,
        Disabled = Running
    }

    /// <summary>
    /// Interface that defines the asynchronous data binding supports for a model that needs to use
    /// the system service status values to configure UI elements that are only available
    /// when the service is running and control access to the windows service
    /// </summary>
    public interface ISystemServiceStatusModel : IStatusModel, INotifyPropertyChanged
    {
        ///<summary>
        /// Indicates whether the system service is currently installed
        ///</summary>
        bool IsInstalled { get; }

        ///<summary>
        /// Indicates whether the service is running
        ///</summary>
        bool IsRunning { get; }

        ///<summary>
        /// Indicates whether the service is stopped
        ///</summary>
        bool IsStopped { get;  }

        ///<summary>
        /// Indicates whether the service is starting
        ///</summary>
        bool IsStarting { get; }
        
        ///<summary>
        /// Indicates whether the service is in the process of stopping
        ///</summary>
        bool IsStopping { get; }

        ///<summary>
        /// Gets the current service status that indicates the state of the service
        ///</summary>
        SystemServiceStatus Status { get;  }

        ///<summary>
        /// Starts the windows service used to provide access to the system database
        ///</summary>
        void StartSystemService();

        ///<summary>
        /// Stops the windows service used to provide access to the system database
        ///</summary>
        void StopSystemService();
    }
}
