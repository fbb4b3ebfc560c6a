/*
 * Defines the WCF service contract and the data contracts for deploying integration files to
 * target servers. Deployments can run at once or on a schedule, can be grouped into deployment
 * plans, and are kept as history. Add and update calls send a request carrying the content, the
 * target servers, a DeploymentScheduleContract and a DeploymentRetrySettingsContract. They get
 * back a response with a DeployMethod, messages, and the servers that already hold the integration
 * file. Scheduled and history records share the DeploymentContract base. A plan holds a list of
 * IntegrationDeploymentSettingsContract entries. Schedules express repetition as bit-flag enums
 * for days, weeks and months.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Seagull.Services.Integration.Management;

namespace Seagull.Services.Deployment.Contracts
{
    /// <summary>
    /// Every member is a request/reply operation. Each out list is sent back to the caller inside
    /// the reply message, next to the bool result.
    /// </summary>
    [ServiceContract]
    public interface IIntegrationDeploymentService
    {
        /// <summary>
        /// The response names the servers that already hold the integration file, and the request
        /// carries an Overwrite flag, so a caller can learn about conflicts from this reply.
        /// </summary>
        [OperationContract]
        AddDeploymentResponse AddDeployment(AddDeploymentRequest request);

        /// <summary>
        /// The scheduled deployment is identified by the GUID that the scheduled collection reports
        /// for it, and the outcome comes back as a bool.
        /// </summary>
        [OperationContract]
        bool RemoveScheduledDeployment(Guid deploymentGUID);

        /// <summary>
        /// The caller passes userChoseToOverwrite, and
        /// TargetServersWithAlreadyDeployedIntegrationFile is filled in the reply, so a caller can
        /// run this again with the flag set after seeing that list.
        /// </summary>
        [OperationContract]
        bool DeployScheduledDeploymentNow(Guid deploymentGUID, bool userChoseToOverwrite, out List<string> TargetServersWithAlreadyDeployedIntegrationFile);

        /// <summary>
        /// The request's GUID picks which scheduled deployment to change. The response has the same
        /// shape of result as AddDeploymentResponse.
        /// </summary>
        [OperationContract]
        UpdateScheduledDeploymentResponse UpdateScheduledDeployment(UpdateScheduledDeploymentRequest request);

        /// <summary>
        /// Returns records with one TargetServer each, as opposed to
        /// GetScheduledDeploymentCollection, whose records carry a list of servers.
        /// </summary>
        [OperationContract]
        List<IntegrationDeploymentContract> GetDeploymentCollection();

        [OperationContract]
        List<ScheduleIntegrationDeploymentContract> GetScheduledDeploymentCollection();

        /// <summary>
        /// A call that returns at all shows the service endpoint is answering. A failed call
        /// surfaces as a communication exception on the client, not as false.
        /// </summary>
        [OperationContract]
        bool Ping();

        /// <summary>
        /// The plan arrives as an XML string rather than as a DeploymentPlanContract.
        /// hasSpecificOrder is sent with it as a separate flag.
        /// </summary>
        [OperationContract]
        bool AddDeploymentPlan(string planXML, bool hasSpecificOrder);

        [OperationContract]
        bool RemoveDeploymentPlan(Guid planGUID);

        [OperationContract]
        bool UpdateDeploymentPlan(string planXML);

        /// <summary>
        /// Works like DeployScheduledDeploymentNow, but for a whole plan identified by its GUID,
        /// with the same overwrite flag and out list of servers.
        /// </summary>
        [OperationContract]
        bool SubmitDeploymentPlan(Guid planGUID, bool userChoseToOverwrite, out List<string> TargetServersWithAlreadyDeployedIntegrationFile);

        [OperationContract]
        List<DeploymentPlanContract> GetDeploymentPlanCollection();

        /// <summary>
        /// Takes a proposed plan name and returns a name string from the service.
        /// </summary>
        [OperationContract]
        string GetUniqueDeploymentPlanName(string planName);

        /// <summary>
        /// Each pair links a plan GUID to an integer. Nothing comes back in the reply besides
        /// completion or a fault.
        /// </summary>
        [OperationContract]
        void ChangeDeploymentPlansOrder(List<KeyValuePair<Guid, int>> guids);

        [OperationContract]
        void ClearDeploymentHistory();
    }

    /// <summary>
    /// Scheduled is value 0, so any DeploymentContract whose Status is never set reads as
    /// Scheduled. Deployed and Success share one value, so comparisons cannot tell them apart.
    /// </summary>
    [DataContract]
    public enum IntegrationDeploymentStatus
    {
        [EnumMember]
        Scheduled,
        [EnumMember]
        Failed,
        [EnumMember]
        Success,
        // The deployment service's name for a history entry that succeeded (not a member of the contract).
        Deployed = Success
    }

    /// <summary>
    /// Base record for both scheduled and history deployments. Derived contracts add either a
    /// single TargetServer or a TargetServers list.
    /// </summary>
    [DataContract]
    public class DeploymentContract
    {
        /// <summary>
        /// These defaults hold only for objects built in code. DataContractSerializer does not run
        /// constructors when deserializing, so members missing from an incoming message stay null,
        /// zero or false. Status and DeploymentTimestamp are not set here, so they start as
        /// Scheduled and DateTime.MinValue.
        /// </summary>
        public DeploymentContract()
        {
            // Default instance name, used when no other value is assigned.
            ServiceInstanceName = "Service";
            IsTest = false;
            // The nested schedule and retry objects are created eagerly, so code that builds a
            // contract locally can set their members without a null check.
            DeploymentScheduleContract = new DeploymentScheduleContract();
            Messages = new List<string>();
            DeploymentRetrySettingsContract = new DeploymentRetrySettingsContract();
            // An empty string, not null, so plan-name comparisons on a fresh object do not need a
            // null check.
            DeploymentPlanName = string.Empty;
            Overwrite = false;
        }

        [DataMember]
        public Guid GUID
        {
            get;
            set;
        }

        [DataMember]
        public string Name
        {
            get;
            set;
        }

        [DataMember]
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Not set by the constructor, so it stays 0 unless assigned. Compare ServicePort on
        /// IntegrationDeploymentSettingsContract, which carries the same kind of value under
        /// another name.
        /// </summary>
        [DataMember]
        public int Port
        {
            get;
            set;
        }

        [DataMember]
        public string ServiceInstanceName
        {
            get;
            set;
        }

        [DataMember]
        public IntegrationDeploymentStatus Status
        {
            get;
            set;
        }

        [DataMember]
        public string SourcePath
        {
            get;
            set;
        }

        /// <summary>
        /// The content can travel as XML here. The request types also carry ContentBytes and
        /// SourcePath, and more than one of them may be filled.
        /// </summary>
        [DataMember]
        public string ContentXML
        {
            get;
            set;
        }

        [DataMember]
        public bool IsTest
        {
            get;
            set;
        }

        [DataMember]
        public DateTime DeploymentTimestamp
        {
            get;
            set;
        }

        [DataMember]
        public DeploymentScheduleContract DeploymentScheduleContract
        {
            get;
            set;
        }

        /// <summary>
        /// Starts as an empty list in code-built objects, so callers can Add to it straight away.
        /// </summary>
        [DataMember]
        public List<string> Messages
        {
            get;
            set;
        }

        [DataMember]
        public DeploymentRetrySettingsContract DeploymentRetrySettingsContract
        {
            get;
            set;
        }

        [DataMember]
        public string DeploymentPlanName
        {
            get;
            set;
        }

        [DataMember]
        public string Checksum
        {
            get;
            set;
        }

        [DataMember]
        public bool Overwrite
        {
            get;
            set;
        }
    }

    /// <summary>
    /// History form of a deployment: one record per TargetServer. Its empty constructor still runs
    /// the base constructor and so picks up the base defaults.
    /// </summary>
    [DataContract]
    public class IntegrationDeploymentContract : DeploymentContract
    {
        public IntegrationDeploymentContract()
        {

        }
        [DataMember]
        public string TargetServer
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Scheduled form, which aims one deployment at several servers. The list is created empty so
    /// targets can be appended.
    /// </summary>
    [DataContract]
    public class ScheduleIntegrationDeploymentContract : DeploymentContract
    {
        public ScheduleIntegrationDeploymentContract()
        {
            TargetServers = new List<string>();
        }

        [DataMember]
        public List<string> TargetServers
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Has no constructor, so TargetServers, the schedule and the retry settings are null unless
    /// the caller sets them. Through IExtensibleDataObject, members this version does not know are
    /// kept in ExtensionData and written back out on re-serialization.
    /// </summary>
    [DataContract]
    public class AddDeploymentRequest : IExtensibleDataObject
    {
        private ExtensionDataObject _extensionData;

        [DataMember]
        public string Name
        {
            get;
            set;
        }

        [DataMember]
        public string SourcePath
        {
            get;
            set;
        }

        [DataMember]
        public string ContentXML
        {
            get;
            set;
        }

        [DataMember]
        public bool IsTest
        {
            get;
            set;
        }

        /// <summary>
        /// A list of servers, which the service may expand into per-server
        /// IntegrationDeploymentContract records in its history.
        /// </summary>
        [DataMember]
        public List<string> TargetServers
        {
            get;
            set;
        }

        [DataMember]
        public int Port
        {
            get;
            set;
        }

        [DataMember]
        public string Description
        {
            get;
            set;
        }

        [DataMember]
        public byte[] ContentBytes
        {
            get;
            set;
        }

        [DataMember]
        public DeploymentScheduleContract DeploymentScheduleContract
        {
            get;
            set;
        }

        [DataMember]
        public DateTime DeploymentTimestamp
        {
            get;
            set;
        }

        [DataMember]
        public DeploymentRetrySettingsContract DeploymentRetrySettingsContract
        {
            get;
            set;
        }

        /// <summary>
        /// Lets the caller ask to replace a file that already exists on a target server. Servers
        /// that hold one are reported back in AddDeploymentResponse.
        /// </summary>
        [DataMember]
        public bool Overwrite
        {
            get;
            set;
        }

        /// <summary>
        /// Holds unknown incoming members for round-tripping. Setting it to null discards them.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return _extensionData;
            }
            set
            {
                _extensionData = value;
            }
        }
    }

    /// <summary>
    /// Same fields as AddDeploymentRequest plus GUID, which selects the scheduled deployment to
    /// replace. No constructor runs, so the nested objects are null unless set.
    /// </summary>
    [DataContract]
    public class UpdateScheduledDeploymentRequest : IExtensibleDataObject
    {
        private ExtensionDataObject _extensionData;

        [DataMember]
        public Guid GUID
        {
            get;
            set;
        }

        [DataMember]
        public string Name
        {
            get;
            set;
        }

        [DataMember]
        public string SourcePath
        {
            get;
            set;
        }

        [DataMember]
        public string ContentXML
        {
            get;
            set;
        }

        [DataMember]
        public bool IsTest
        {
            get;
            set;
        }

        [DataMember]
        public List<string> TargetServers
        {
            get;
            set;
        }

        [DataMember]
        public int Port
        {
            get;
            set;
        }

        [DataMember]
        public string Description
        {
            get;
            set;
        }

        [DataMember]
        public byte[] ContentBytes
        {
            get;
            set;
        }

        [DataMember]
        public DeploymentScheduleContract DeploymentScheduleContract
        {
            get;
            set;
        }

        [DataMember]
        public DateTime DeploymentTimestamp
        {
            get;
            set;
        }

        [DataMember]
        public DeploymentRetrySettingsContract DeploymentRetrySettingsContract
        {
            get;
            set;
        }

        [DataMember]
        public bool Overwrite
        {
            get;
            set;
        }

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return _extensionData;
            }
            set
            {
                _extensionData = value;
            }
        }
    }

    /// <summary>
    /// Messages and TargetServersWithAlreadyDeployedIntegrationFile are never initialized, so
    /// readers must allow for null as well as empty lists.
    /// </summary>
    [DataContract]
    public class UpdateScheduledDeploymentResponse : IExtensibleDataObject
    {
        public UpdateScheduledDeploymentResponse()
        {
            
        }

        private ExtensionDataObject _extensionData;

        [DataMember]
        public DeployMethod DeployMethod
        {
            get;
            set;
        }

        [DataMember]
        public List<string> Messages
        {
            get;
            set;
        }

        [DataMember]
        public List<string> TargetServersWithAlreadyDeployedIntegrationFile
        {
            get;
            set;
        }

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return _extensionData;
            }
            set
            {
                _extensionData = value;
            }
        }
    }

    /// <summary>
    /// Each day is its own bit, so days combine with bitwise OR, for example Monday | Friday = 2 +
    /// 32 = 34. All includes every day bit: 255 &amp; 127 = 127, and 127 is the sum of the seven
    /// day values.
    /// </summary>
    [DataContract]
    [Flags]
    public enum DaysOfTheWeek
    {
        [EnumMember]
        Sunday = 1,
        [EnumMember]
        Monday = 2,
        [EnumMember]
        Tuesday = 4,
        [EnumMember]
        Wednesday = 8,
        [EnumMember]
        Thursday = 16,
        [EnumMember]
        Friday = 32,
        [EnumMember]
        Saturday = 64,
        [EnumMember]
        All = 255
    }

    /// <summary>
    /// Says when a deployment runs. Immediately is value 0, so a default
    /// DeploymentScheduleContract, or one deserialized without this member, means run now.
    /// </summary>
    [DataContract]
    public enum DeploymentScheduleMethod
    {
        [EnumMember]
        Immediately,
        [EnumMember]
        OnSpecifiedDate,
        [EnumMember]
        OnSpecifiedDayOfWeek,
        [EnumMember]
        OnSpecifiedDayOfMonth,
        [EnumMember]
        OnSpecifiedWeekDayOfMonth,
        [EnumMember]
        WhenPublishedInLibrarian
    }

    /// <summary>
    /// The values are powers of two: All = 1 + 2 + 4 + 8 + 16 + 32 = 63 covers First through Sixth.
    /// Last is a separate bit (64) outside All, so All | Last = 127 is needed to name both.
    /// </summary>
    [DataContract]
    public enum WeeksOfTheMonth
    {
        [EnumMember]
        First = 1,
        [EnumMember]
        Second = 2,
        [EnumMember]
        Third = 4,
        [EnumMember]
        Fourth = 8,
        [EnumMember]
        Fifth = 16,
        [EnumMember]
        Sixth = 32,
        [EnumMember]
        All = 63,
        [EnumMember]
        Last = 64
    }

    [DataContract]
    public enum ScheduleMethod
    {
        [EnumMember]
        Daily,
        [EnumMember]
        Monthly,
        [EnumMember]
        MonthlyDayOfWeek,
        [EnumMember]
        OneTime,
        [EnumMember]
        Weekly
    }

    /// <summary>
    /// One bit per month: AllMonths = 2^12 - 1 = 4095 sets all twelve. A selection like March |
    /// June is 4 + 32 = 36.
    /// </summary>
    [DataContract]
    [Flags]
    public enum Months
    {
        [EnumMember]
        January = 1,
        [EnumMember]
        February = 2,
        [EnumMember]
        March = 4,
        [EnumMember]
        April = 8,
        [EnumMember]
        May = 16,
        [EnumMember]
        June = 32,
        [EnumMember]
        July = 64,
        [EnumMember]
        August = 128,
        [EnumMember]
        September = 256,
        [EnumMember]
        October = 512,
        [EnumMember]
        November = 1024,
        [EnumMember]
        December = 2048,
        [EnumMember]
        AllMonths = 4095
    }

    /// <summary>
    /// One deployment entry inside a DeploymentPlanContract. It carries TargetServers and the
    /// content fields, and its port is named ServicePort rather than Port.
    /// </summary>
    public class IntegrationDeploymentSettingsContract
    {
        /// <summary>
        /// Same defaults as DeploymentContract: empty plan name, overwrite off, and fresh schedule,
        /// retry and target-server objects.
        /// </summary>
        public IntegrationDeploymentSettingsContract()
        {
            IsTest = false;
            DeploymentScheduleContract = new DeploymentScheduleContract();
            DeploymentRetrySettingsContract = new DeploymentRetrySettingsContract();
            TargetServers = new List<string>();
            DeploymentPlanName = string.Empty;
            Overwrite = false;
        }

        [DataMember]
        public string Name
        {
            get;
            set;
        }

        [DataMember]
        public List<string> TargetServers
        {
            get;
            set;
        }

        [DataMember]
        public int ServicePort
        {
            get;
            set;
        }

        [DataMember]
        public string Description
        {
            get;
            set;
        }

        [DataMember]
        public DeploymentScheduleContract DeploymentScheduleContract
        {
            get;
            set;
        }

        [DataMember]
        public string SourcePath
        {
            get;
            set;
        }

        [DataMember]
        public byte[] ContentBytes
        {
            get;
            set;
        }

        [DataMember]
        public string ContentXML
        {
            get;
            set;
        }

        [DataMember]
        public bool IsTest
        {
            get;
            set;
        }

        [DataMember]
        public DateTime DeploymentTimestamp
        {
            get;
            set;
        }

        [DataMember]
        public DeploymentRetrySettingsContract DeploymentRetrySettingsContract
        {
            get;
            set;
        }

        [DataMember]
        public string DeploymentPlanName
        {
            get;
            set;
        }

        [DataMember]
        public bool Overwrite
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A named, ordered deployment plan. DeploymentsContract holds the plan's entries, and
    /// PositionID is an integer position value.
    /// </summary>
    [DataContract]
    public class DeploymentPlanContract
    {
        /// <summary>
        /// Strings start empty and the entry list starts empty, so a locally built plan can be
        /// filled without null checks.
        /// </summary>
        public DeploymentPlanContract()
        {
            Name = string.Empty;
            DeploymentName = string.Empty;
            DeploymentsContract = new List<IntegrationDeploymentSettingsContract>();
        }

        [DataMember]
        public string Name
        {
            get;
            set;
        }

        [DataMember]
        public string DeploymentName
        {
            get;
            set;
        }

        [DataMember]
        public Guid GUID
        {
            get;
            set;
        }

        [DataMember]
        public string Checksum
        {
            get;
            set;
        }

        [DataMember]
        public List<IntegrationDeploymentSettingsContract> DeploymentsContract
        {
            get;
            set;
        }

        [DataMember]
        public int PositionID
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The default constructor turns retrying on and sets 3 retries with a TimeBetweenRetries value
    /// of 30. The four-argument constructor sets all four members explicitly, with no range checks,
    /// so zero or negative values pass through unchanged.
    /// </summary>
    [DataContract]
    public class DeploymentRetrySettingsContract
    {
        public DeploymentRetrySettingsContract()
        {
            RetryDeployment = true;
            RetryWhenServiceStarts = true;
            DeploymentRetries = 3;
            TimeBetweenRetries = 30;
        }

        public DeploymentRetrySettingsContract(bool retryDeployment, bool retryWhenServiceStarts, int deploymentRetries, int timeBetweenRetries)
        {
            RetryDeployment = retryDeployment;
            RetryWhenServiceStarts = retryWhenServiceStarts;
            DeploymentRetries = deploymentRetries;
            TimeBetweenRetries = timeBetweenRetries;
        }

        [DataMember]
        public bool RetryDeployment
        {
            get;
            set;
        }

        [DataMember]
        public bool RetryWhenServiceStarts
        {
            get;
            set;
        }
        
        [DataMember]
        public int DeploymentRetries
        {
            get;
            set;
        }

        [DataMember]
        public int TimeBetweenRetries
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Pairs the trigger method with the detailed Schedule. The Schedule is created with its own
    /// defaults even when the method is Immediately.
    /// </summary>
    [DataContract]
    public class DeploymentScheduleContract
    {
        public DeploymentScheduleContract()
        {
            DeploymentScheduleMethod = DeploymentScheduleMethod.Immediately;
            Schedule = new Schedule();
        }

        [DataMember]
        public DeploymentScheduleMethod DeploymentScheduleMethod
        {
            get;
            set;
        }

        [DataMember]
        public Schedule Schedule
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Holds the recurrence details: start time, day and month flags, days of the month, week
    /// interval and week-of-month flags.
    /// </summary>
    [DataContract]
    public class Schedule
    {
        /// <summary>
        /// Defaults to the first run at local midnight at the start of tomorrow. Built at 15:20 on
        /// 10 March, StartTime becomes 11 March 00:00. On 31 March, AddDays rolls over to 1 April
        /// 00:00. The DateTime Kind is Unspecified because the value is rebuilt from its year,
        /// month and day parts.
        /// </summary>
        public Schedule()
        {
            DateTime now = DateTime.Now.AddDays(1);
            // Day 1 of the month, Sundays, every month, every week and the first week are preset,
            // so each recurrence kind has usable values before a caller changes them.
            DaysOfMonth = new int[] { 1 };
            DaysOfWeek = DaysOfTheWeek.Sunday;
            MonthsOfYear = Months.AllMonths;
            WeeksInterval = 1;
            WeeksOfMonth = WeeksOfTheMonth.First;
            RunOnLastDayOfMonth = false;
            StartTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
        }

        [DataMember]
        public DateTime StartTime
        {
            get;
            set;
        }

        [DataMember]
        public DaysOfTheWeek DaysOfWeek
        {
            get;
            set;
        }

        [DataMember]
        public Months MonthsOfYear
        {
            get;
            set;
        }

        /// <summary>
        /// Day numbers held as plain integers with no range check. The constructor starts it as a
        /// one-element array holding 1.
        /// </summary>
        [DataMember]
        public int[] DaysOfMonth
        {
            get;
            set;
        }

        [DataMember]
        public int WeeksInterval
        {
            get;
            set;
        }

        [DataMember]
        public WeeksOfTheMonth WeeksOfMonth
        {
            get;
            set;
        }

        [DataMember]
        public bool RunOnLastDayOfMonth
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Returned by AddDeployment. Like UpdateScheduledDeploymentResponse, its lists are not
    /// initialized, and unknown members are kept in ExtensionData.
    /// </summary>
    [DataContract]
    public class AddDeploymentResponse : IExtensibleDataObject
    {
        public AddDeploymentResponse()
        {
            
        }
        
        private ExtensionDataObject _extensionData;

        [DataMember]
        public DeployMethod DeployMethod
        {
            get;
            set;
        }

        /// <summary>
        /// Filled with the targets that already hold the integration file, so a caller can decide
        /// whether to resend with Overwrite set.
        /// </summary>
        [DataMember]
        public List<string> TargetServersWithAlreadyDeployedIntegrationFile
        {
            get;
            set;
        }

        [DataMember]
        public List<string> Messages
        {
            get;
            set;
        }

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return _extensionData;
            }
            set
            {
                _extensionData = value;
            }
        }
    }
}
