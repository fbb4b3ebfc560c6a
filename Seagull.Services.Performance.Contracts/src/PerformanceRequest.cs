using System.Collections.Generic;
using System.Runtime.Serialization;
using Seagull.Performance;

namespace Seagull.Services.Performance.Contracts
{
    /// <summary>
    /// One counter to read: Name in the counter group GroupName (a system category, or the path of
    /// a counter data set), of InstanceName for system counters.
    /// </summary>
    [DataContract]
    public class PerformanceServiceCounterDefinition
    {
        [DataMember]
        public string GroupName { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string InstanceName { get; set; }

        [DataMember]
        public CounterCategory Category { get; set; }
    }

    [DataContract]
    public class PerformanceRequest
    {
        [DataMember]
        public List<PerformanceServiceCounterDefinition> Counters { get; set; }
    }

    /// <summary>
    /// The values in the order of the request's counters.
    /// </summary>
    [DataContract]
    public class PerformanceResponse
    {
        [DataMember]
        public List<float> Counters { get; set; }
    }
}
