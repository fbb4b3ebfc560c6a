using System;
using System.Collections.Generic;
using System.Linq;

namespace Seagull.Performance.CounterDataSets
{
    /// <summary>
    /// One value of a counter data set; Occurrence is its sequence number within the set.
    /// </summary>
    public class CounterRecord
    {
        public ulong Occurrence { get; set; }
        public long Value { get; set; }
        public DateTime AddedData { get; set; }
    }

    /// <summary>
    /// A named performance counter kept in memory as its last MaxNumberOfRecordsToKeep values.
    /// </summary>
    public class CounterDataSet
    {
        private readonly object _lock = new object();
        private readonly LinkedList<CounterRecord> _records = new LinkedList<CounterRecord>();
        private ulong _occurrence;
        private long _value;

        public CounterDataSet(string name)
        {
            Name = name;
            MaxNumberOfRecordsToKeep = 100;
        }

        public string Name { get; private set; }
        public int MaxNumberOfRecordsToKeep { get; set; }

        public void AddRecord(long value)
        {
            lock (_lock)
            {
                _value = value;
                _records.AddLast(new CounterRecord { Occurrence = ++_occurrence, Value = value, AddedData = DateTime.Now });
                while (_records.Count > Math.Max(1, MaxNumberOfRecordsToKeep))
                    _records.RemoveFirst();
            }
        }

        public void Increment()
        {
            lock (_lock) AddRecord(_value + 1);
        }

        public void Decrement()
        {
            lock (_lock) AddRecord(_value - 1);
        }

        public void Clear()
        {
            lock (_lock)
            {
                _records.Clear();
                _value = 0;
            }
        }

        public CounterRecord GetLastRecord()
        {
            lock (_lock) return _records.Last?.Value;
        }

        public List<CounterRecord> GetAllRecords()
        {
            lock (_lock) return _records.ToList();
        }

        public List<CounterRecord> GetRecordsSince(DateTime timeStamp)
        {
            lock (_lock) return _records.Where(r => r.AddedData > timeStamp).ToList();
        }

        public List<CounterRecord> GetRecordsSince(ulong occurrence)
        {
            lock (_lock) return _records.Where(r => r.Occurrence > occurrence).ToList();
        }
    }
}
