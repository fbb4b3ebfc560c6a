using System.Collections.Concurrent;

namespace Seagull.Performance.CounterDataSets
{
    /// <summary>
    /// The process-wide register of counter data sets by name.
    /// </summary>
    public static class CounterDataSetManager
    {
        private static readonly ConcurrentDictionary<string, CounterDataSet> _dataSets = new ConcurrentDictionary<string, CounterDataSet>();

        public static CounterDataSet CreateNewCounterDataSet(string name)
        {
            return _dataSets[name] = new CounterDataSet(name);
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
