using Seagull.Performance.CounterDataSets;

namespace Seagull.Performance.SharedMemoryCounters
{
    /// <summary>
    /// Counters that the services of this process publish in memory: the counter data set named
    /// "group/counter", whose last record is the counter's value.
    /// </summary>
    public static class MemoryPerformanceManager
    {
        public static MemoryPerformanceCounterGroup GetReadMemoryPerformanceCounterGroup(string groupName)
        {
            return string.IsNullOrEmpty(groupName) ? null : new MemoryPerformanceCounterGroup(groupName);
        }
    }

    public class MemoryPerformanceCounterGroup
    {
        private class MemoryPerformanceCounterReader : IPerformanceCounterReader
        {
            private readonly string _dataSetName;

            public MemoryPerformanceCounterReader(string dataSetName)
            {
                _dataSetName = dataSetName;
            }

            /// <summary>
            /// 0 while the data set is missing or empty.
            /// </summary>
            public float NextValue()
            {
                CounterDataSet dataSet = CounterDataSetManager.GetCounterDataSet(_dataSetName);
                CounterRecord record = dataSet == null ? null : dataSet.GetLastRecord();
                return record == null ? 0f : record.Value;
            }
        }

        public MemoryPerformanceCounterGroup(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public IPerformanceCounterReader GetMemoryPerformanceCounterReader(PerformanceCounterDefinition counterDefinition)
        {
            return new MemoryPerformanceCounterReader(Name + "/" + counterDefinition.Name);
        }
    }
}
