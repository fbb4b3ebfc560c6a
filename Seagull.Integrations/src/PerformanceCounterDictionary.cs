/*
 * Maps short counter names, the last segment after '/', to CounterDataSet objects that
 * CounterDataSetManager creates from full names. Callers set, reset, increment and decrement by
 * short name. An unknown name is logged and ignored, and a dictionary with no counters returns at
 * once. Add and Clear(bool) change the map under a lock. The update methods and lookups read the
 * concurrent dictionary without that lock.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

using Seagull.Framework.Logging;

using Seagull.Performance.CounterDataSets;

namespace Seagull.Integrations
{
    public class PerformanceCounterDictionary
    {
        /// <summary>
        /// The key is the short name and each value's Name is the full path. If two full paths end
        /// in the same segment, the later Add replaces the earlier entry here.
        /// </summary>
        private ConcurrentDictionary<string, CounterDataSet> _counters = new System.Collections.Concurrent.ConcurrentDictionary<string, Seagull.Performance.CounterDataSets.CounterDataSet>();
        /// <summary>
        /// Serializes Add, Clear and ToList. The single-key reads elsewhere rely on the concurrent
        /// dictionary alone.
        /// </summary>
        private object _dictionaryLock = new object();
        private static Log _log = new Log();

        #region "Constructors..."
        public PerformanceCounterDictionary() {   }
        #endregion

        #region "Public properties..."
        public int Count
        {
            get {  return _counters.Count; }
        }
        #endregion

        #region "Public methods..."
        /// <summary>
        /// Adds rawValue as a new record in the counter's data set. A missing name is logged as a
        /// warning, and any exception is logged at trace level and not rethrown.
        /// </summary>
        public void SetValue(string name, long rawValue)
        {
            try
            {
                if (_counters.Count == 0)
                    return;

                CounterDataSet counter;

                if (_counters.TryGetValue(name, out counter) == false)
                {
                    _log.Warning("Error: Could not set performance counter value because it was not found in the cache. Name: {0}: Count: {1}", name, _counters.Count.ToString());
                    return;
                }

                _log.Trace("Set performance counter: Name: {0}, Value: {1}", counter.Name, rawValue.ToString());
                counter.AddRecord(rawValue);
            }
            catch (Exception ex)
            {
                _log.Trace("Error: Unable to update performance counter '{0}'. This is typically due to the performance counter not existing in the dictionary. Details: {1}", name, ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other updaters, this method has no try/catch, so an exception from
        /// counter.Clear reaches the caller.
        /// </summary>
        public void ResetValue(string name)

        {
            if (_counters.Count == 0)
                return;

            CounterDataSet counter;

            if (_counters.TryGetValue(name, out counter) == false)
            {
                _log.Warning("Error: Could not reset performance counter value because it was not found in the cache. Name: {0}: Count: {1}", name, _counters.Count.ToString());
                return;
            }

            counter.Clear();
        }

        /// <summary>
        /// A missing name is logged only at trace level here, not as a warning as in SetValue.
        /// </summary>
        public void Increment(string name)
        {
            try
            {
                if (_counters.Count == 0)
                    return;

                CounterDataSet counter;

                if (_counters.TryGetValue(name, out counter) == false)
                {
                    _log.Trace("Error: Could not increment performance counter value because it was not found in the cache. Name: {0}, Count: {1}", name, _counters.Count.ToString());
                    return;
                }

                _log.Trace("Increment performance counter: Name: {0}", counter.Name);
                counter.Increment();
            }
            catch (Exception ex)
            {
                _log.Trace("Error: Unable to increment performance counter '{0}' Details: {1}", name, ex.Message);
            }
        }

        public void Decrement(string name)
        {
            try
            {
                if (_counters.Count == 0)
                    return;

                CounterDataSet counter;

                if (_counters.TryGetValue(name, out counter) == false)
                {
                    _log.Trace("Error: Could not decrement performance counter value because it was not found in the cache. Name: {0}, Count: {1}", name, _counters.Count.ToString());
                    return;
                }

                _log.Trace("Decrement performance counter: Name: {0}", counter.Name);
                counter.Decrement();
            }
            catch (Exception ex)
            {
                _log.Trace("Error: Unable to decrement performance counter '{0}' Details: {1}", name, ex.Message);
            }
        }

        /// <summary>
        /// Joins the base path and name with '/'. For example, "Root/Jobs" and "Queued" give
        /// "Root/Jobs/Queued", which is stored under "Queued".
        /// </summary>
        public void Add(string basePath, string counterName)
        {
            string counterFullPath = basePath + "/" + counterName;

            Add(counterFullPath);
        }

        public void Add(string counterName)
        {
            lock (_dictionaryLock)
            {
                _log.Trace("Adding performance counter {0}.", counterName);

                CounterDataSet counterDataSet = CounterDataSetManager.CreateNewCounterDataSet(counterName);

                // The record cap defaults to 100. A non-empty MaxDataSetRecords setting that is
                // not an integer makes Int32.Parse throw out of Add.
                int limit = 100;

                if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["MaxDataSetRecords"]))
                {
                    limit = Int32.Parse(ConfigurationManager.AppSettings["MaxDataSetRecords"]);
                }

                counterDataSet.MaxNumberOfRecordsToKeep = limit;

                // A name with no '/' is used whole as its own key.
                string counterShortName = counterName.Split('/').Last();

                _counters[counterShortName] = counterDataSet;
            }
        }

        public void CopyFrom(PerformanceCounterDictionary source)
        {
            // This dictionary's own entries are dropped without removing their data sets from the
            // manager, and each source counter is shared through Add by its full name.
            _counters.Clear();

            foreach (KeyValuePair<String, CounterDataSet> counterPair in source._counters)
            {
                // Each copy rereads the record cap from configuration rather than taking it from
                // the source data set.
                Add(counterPair.Value.Name);
            }
        }

        /// <summary>
        /// The same as Clear(true): the data sets are removed from the manager as well.
        /// </summary>
        public void Clear()
        {
            Boolean removeCounters = true;
            Clear(removeCounters);
        }

        /// <summary>
        /// With false, only this dictionary's references are dropped and the manager keeps its data
        /// sets. With true, each data set is removed from the manager by full name before the map
        /// is emptied.
        /// </summary>
        public void Clear(Boolean removeCounters)
        {
            lock (_dictionaryLock)
            {
                if (removeCounters)
                {
                    foreach (KeyValuePair<String, CounterDataSet> counterPair in _counters)
                    {
                        _log.Trace("Removing performance counter {0}.", counterPair.Key);

                        CounterDataSetManager.RemoveCounterDataSet(counterPair.Value.Name);
                    }
                }

                _counters.Clear();
            }
        }

        /// <summary>
        /// Looks up by short name only, so passing a full path returns false.
        /// </summary>
        public Boolean Exists(String name)
        {
            if (_counters.Count == 0)
                return false;

            CounterDataSet counter;

            if (_counters.TryGetValue(name, out counter) == false)
            {
                return false;
            }

            return true;
        }

        public List<String> ToList()
        {
            Boolean includePath = false;
            return ToList(includePath);
        }

        /// <summary>
        /// Builds a new list under the lock, so later changes to the map do not affect it. It holds
        /// full names when includePath is true and short keys otherwise.
        /// </summary>
        public List<String> ToList(Boolean includePath)
        {
            List<String> list;

            lock (_dictionaryLock)
            {
                list = new List<string>();

                foreach (KeyValuePair<String, CounterDataSet> counterPair in _counters)
                {
                    list.Add(includePath ? counterPair.Value.Name : counterPair.Key);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns String.Empty for an unknown short name. The second lookup also covers an entry
        /// removed between Exists and TryGetValue.
        /// </summary>
        public String ToFullPath(String name)
        {
            if (!Exists(name))
            {
                return String.Empty;
            }

            CounterDataSet counter;

            if (_counters.TryGetValue(name, out counter) == false)
            {
                return String.Empty;
            }

            return counter.Name;
        }
        #endregion
    }
}
