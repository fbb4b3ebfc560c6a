using System.Collections.Concurrent;

namespace Seagull.Performance.CounterDataSets
{
    /// <summary>
    /// The process-wide register of counter data sets by name.
    /// </summary>
    public static class CounterDataSetManager
    {
        private static readonly ConcurrentDictionary<string, CounterDataSet> _dataSets = new ConcurrentDictionary<string, CounterDataSet>();

        /// <summary>
        /// A name already registered keeps its data set, so the copies of an action that the engine
        /// runs add their records to the set the service reads.
        /// </summary>
        public static CounterDataSet CreateNewCounterDataSet(string name)
        {
            return _dataSets.GetOrAdd(name, n => new CounterDataSet(n));
        }

        public static CounterDataSet GetCounterDataSet(string name)
        {
            CounterDataSet dataSet;
            return _dataSets.TryGetValue(name, out dataSet) ? dataSet : null;
        }

        public static void RemoveCounterDataSet(string name)
        {
            CounterDataSet dataSet;
            _dataSets.TryRemove(name, out dataSet);
        }
    }
}
