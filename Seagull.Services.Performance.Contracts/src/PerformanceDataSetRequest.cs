using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Seagull.Services.Performance.Contracts
{
    /// <summary>
    /// Names a counter data set, and for the "since" queries the time stamp or occurrence after
    /// which records are wanted.
    /// </summary>
    [DataContract]
    public class PerformanceDataSetRequest
    {
        [DataMember]
        public string CounterName { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        [DataMember]
        public ulong Occurrence { get; set; }
    }

    [DataContract]
    public class PerformanceDataRecordContract
    {
        [DataMember]
        public ulong Occurrence { get; set; }

        [DataMember]
        public long Value { get; set; }

        [DataMember]
        public DateTime AddedDate { get; set; }
    }

    /// <summary>
    /// The records found, or the exception the service met (a data set that doesn't exist gives
    /// a NullReferenceException).
    /// </summary>
    [DataContract]
    [KnownType(typeof(NullReferenceException))]
    public class PerformanceDataSetResponse
    {
        [DataMember]
        public List<PerformanceDataRecordContract> DataRecords { get; set; }

        [DataMember]
        public Exception Exception { get; set; }
    }
}
