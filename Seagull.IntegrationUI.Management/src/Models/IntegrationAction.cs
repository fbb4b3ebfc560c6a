using System;
using System.Collections.Generic;
using System.Security.Principal;
using Seagull.IntegrationUI.Management.Properties;
using Seagull.IntegrationUI.Messaging;
using Seagull.Services.Integration.Management;
using Seagull.Wpf.Mvvm;

namespace Seagull.IntegrationUI.Management.Models
{
    /// <summary>
    /// An integration action is the smallest unit of work within Seagull.
    /// </summary>
    public class IntegrationAction : PropertyNotifierBase
    {
        /// <summary>
        /// Ninject uses this attributed constructor when it creates the action.
        /// </summary>
        [Ninject.Inject]
        public IntegrationAction()
        {
        }

        private string _name = string.Empty;

        /// <summary>
        /// Name of the Integration Action
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, () => Name); }
        }

        private string _description = string.Empty;

        /// <summary>
        /// Description of what the Integration Action does.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value, () => Description); }
        }


        /// <summary>
        /// Unique Identifier for this specific action
        /// </summary>
        public Guid GUID { get; set; }

        /// <summary>
        /// The GUID of the Integration this action is a part of.
        /// </summary>
        public Guid IntegrationGUID { get; set; }

        /// <summary>
        /// The GUID of the integration file this action is part of.
        /// </summary>
        public Guid IntegrationFileGUID { get; set; }

        private string _lastErrorMessage = string.Empty;

        /// <summary>
        /// The last error message from the last time this action caused an error.
        /// </summary>
        public string LastErrorMessage
        {
            get { return _lastErrorMessage; }
            set { SetProperty(ref _lastErrorMessage, value, () => LastErrorMessage); }
        }

        private int _errorCountSinceStart = 0;

        /// <summary>
        /// Number of times this action has had an error since the integration it is a part of was started.
        /// </summary>
        public int ErrorCountSinceStart
        {
            get { return _errorCountSinceStart; }
            set
            {
                SetProperty(ref _errorCountSinceStart, value, () => ErrorCountSinceStart);
                // StatusColor depends on ErrorCountSinceStart, so bindings on the colour must be
                // told when the count changes.
                NotifyOfPropertyChange(() => StatusColor);
            }
        }

        private int _eventCountSinceStart = 0;

        /// <summary>
        /// Number of times this action has raised its execution event since the integration it is a part of was started.
        /// </summary>
        public int EventCountSinceStart
        {
            get { return _eventCountSinceStart; }
            set { SetProperty(ref _eventCountSinceStart, value, () => EventCountSinceStart); }
        }

        /// <summary>
        /// The action status as a string, useful for data binding.
        /// </summary>
        public string StatusString
        {
            get
            {
                string statusString = string.Empty;
                // Stopped and WaitingToRun show the same text. A status not listed here yields an
                // empty string.
                switch (Status)
                {
                    case IntegrationActionStatus.Stopped:
                    case IntegrationActionStatus.WaitingToRun:
                        statusString = Resources.WaitingToRun;
                        break;
                    case IntegrationActionStatus.Running:
                        statusString = Resources.Running;
                        break;
                    case IntegrationActionStatus.Canceled:
                        statusString = Resources.Canceled;
                        break;
                    case IntegrationActionStatus.Faulted:
                        statusString = Resources.Faulted;
                        break;
                    case IntegrationActionStatus.Disabled:
                        statusString = Resources.Disabled;
                        break;
                }

                return statusString;
            }
        }

        private IntegrationActionStatus _status;

        /// <summary>
        /// Current Status of the action
        /// </summary>
        public IntegrationActionStatus Status
        {
            get { return _status; }
            set
            {
                SetProperty(ref _status, value, () => Status);
                // StatusString is derived from Status, so it needs its own change notice for bound
                // views to update.
                NotifyOfPropertyChange(() => StatusString);
            }
        }

        /// <summary>
        /// Starts as the not-started text until a non-empty time is assigned.
        /// </summary>
        private string _lastRunTime = Resources.IntegrationStatus_NotStarted;

        /// <summary>
        /// The time which the action last ran.
        /// </summary>
        public string LastRunTime
        {
            get { return _lastRunTime; }
            set
            {
                // Null or empty input is replaced with the not-started text instead of being
                // stored.
                var val = Resources.IntegrationStatus_NotStarted;
                if (!string.IsNullOrEmpty(value))
                {
                    val = value;
                }

                SetProperty(ref _lastRunTime, val, () => LastRunTime);
            }
        }

        private string _lastExecutedEventTime = Resources.IntegrationStatus_NotStarted;

        /// <summary>
        /// The time which the action last ran because it raised its execution event.
        /// </summary>
        public string LastExecutedEventTime
        {
            get { return _lastExecutedEventTime; }
            set
            {
                // Same rule as LastRunTime: null or empty becomes the not-started text.
                var val = Resources.IntegrationStatus_NotStarted;
                if (!string.IsNullOrEmpty(value))
                {
                    val = value;
                }

                SetProperty(ref _lastExecutedEventTime, val, () => LastExecutedEventTime);
            }
        }

        private TimeSpan _runTime = TimeSpan.Zero;

        /// <summary>
        /// How long the last execution took.
        /// </summary>
        public TimeSpan RunTime
        {
            get { return _runTime; }
            set { SetProperty(ref _runTime, value, () => RunTime); }
        }

        private TimeSpan _averageRunTime = TimeSpan.Zero;

        /// <summary>
        /// The average run time of the integration since it has started.
        /// </summary>
        public TimeSpan AverageRunTime
        {
            get { return _averageRunTime; }
            set { SetProperty(ref _averageRunTime, value, () => AverageRunTime); }
        }

        private long _executionOccurances = 0;

        /// <summary>
        /// How often this action has executed since it has started.
        /// </summary>
        public long ExecutionOccurances
        {
            get { return _executionOccurances; }
            set { SetProperty(ref _executionOccurances, value, () => ExecutionOccurances); }
        }

        /// <summary>
        /// Read-only reference, so callers fill this list in place. Adding or removing items raises
        /// no property change.
        /// </summary>
        private List<string> _performanceCounterPathNames = new List<string>();

        /// <summary>
        /// List of performance counters available for this action.
        /// </summary>
        public List<string> PerformanceCounterPathNames
        {
            get { return _performanceCounterPathNames; }
        }

        /// <summary>
        /// Reference to the Service Client that is hosting this action.
        /// </summary>
        public IntegrationServiceClient ServiceClient { get; set; }

        private string _typeName = string.Empty;

        /// <summary>
        /// The Full .NET Qualified type name of this action, including the type.
        /// </summary>
        public string TypeName
        {
            get { return _typeName; }
            set { SetProperty(ref _typeName, value, () => TypeName); }
        }

        /// <summary>
        /// Does this action have integration errors.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                // Both conditions are required. A positive count with a blank message, or a
                // message with a zero count, reports no errors.
                if (ErrorCountSinceStart > 0 && !string.IsNullOrWhiteSpace(LastErrorMessage))
                {
                    return true;
                }

                return false;
            }
        }

        private bool _isActionGroup = false;

        /// <summary>
        /// Is this integration action an action group.  An action group runs multiple integration actions as a group.
        /// </summary>
        public bool IsActionGroup
        {
            get { return _isActionGroup; }
            set { SetProperty(ref _isActionGroup, value, () => IsActionGroup); }
        }

        private bool _isEnabled = true;

        /// <summary>
        /// Is this action enabled from the integration file.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }

            set
            {
                SetProperty(ref _isEnabled, value, () => IsEnabled);
                // A disabled action is always gray, so toggling IsEnabled changes StatusColor.
                NotifyOfPropertyChange(() => StatusColor);
            }
        }

        /// <summary>
        /// the color the action status needs to be.  Useful for data binding
        /// </summary>
        public IntegrationActionStatusColor StatusColor
        {
            get
            {
                // Disabled takes precedence over the error count, so a disabled action with errors
                // is still gray.
                if (!IsEnabled)
                {
                    return IntegrationActionStatusColor.Gray;
                }

                // A count of zero or below is green. Any positive count is red, whether or not
                // LastErrorMessage is set.
                return ErrorCountSinceStart <= 0 ? IntegrationActionStatusColor.Green : IntegrationActionStatusColor.Red;
            }
        }

        /// <summary>
        /// Convert from the Integration Management ActionStatus enum to the IntegrationActionStatus enum.
        /// </summary>
        /// <param name="status"></param>
        /// <returns>The corresponding IntegrationActionStatus</returns>
        public IntegrationActionStatus ToIntegrationActionStatus(ActionStatus status)
        {
            // Any ActionStatus not listed below falls through to Stopped.
            IntegrationActionStatus result = IntegrationActionStatus.Stopped;
            // This reads IsEnabled on this instance, so set IsEnabled before converting. Otherwise
            // a disabled action reports the service's status.
            if (!IsEnabled)
            {
                return IntegrationActionStatus.Disabled;
            }
            switch (status)
            {
                case ActionStatus.Stopped:
                // Updated is shown the same as Stopped.
                case ActionStatus.Updated:
                    result = IntegrationActionStatus.Stopped;
                    break;
                case ActionStatus.Starting:
                case ActionStatus.Waiting:
                case ActionStatus.WaitAllWaiting:
                    result = IntegrationActionStatus.WaitingToRun;
                    break;
                case ActionStatus.Canceled:
                    result = IntegrationActionStatus.Canceled;
                    break;
                case ActionStatus.Faulted:
                    result = IntegrationActionStatus.Faulted;
                    break;
                case ActionStatus.Run:
                    result = IntegrationActionStatus.Running;
                    break;
            }

            return result;
        }

        private static Seagull.Framework.Logging.Log _log = new Framework.Logging.Log();

        /// <summary>
        /// Helper method for creating an IntegrationMessage object.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="messageText"></param>
        /// <returns></returns>
        private IntegrationMessage CreateIntegrationMessage(IntegrationMessageSeverityLevel level, string messageText)
        {
            // Stamps the current Windows user, the machine name and local-time ticks. Source is
            // always the fixed management label.
            var message = new IntegrationMessage()
            {
                SeverityLevel = level,
                ActionGUID = this.GUID,
                ActionName = this.Name,
                Source = "Integration Management",
                User = WindowsIdentity.GetCurrent().Name,
                MachineName = Environment.MachineName,
                MessageTimestampTicks = DateTime.Now.Ticks,
                Message = messageText
            };

            return message;
        }
    }
}
