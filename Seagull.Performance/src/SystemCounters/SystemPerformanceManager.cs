using System;
using System.Diagnostics;

namespace Seagull.Performance.SystemCounters
{
    /// <summary>
    /// Readers of the operating system's performance counters (a category is a counter group).
    /// </summary>
    public static class SystemPerformanceManager
    {
        private class SystemPerformanceCounterReader : IPerformanceCounterReader
        {
            private readonly PerformanceCounter _counter;

            public SystemPerformanceCounterReader(PerformanceCounter counter)
            {
                _counter = counter;
            }

            public float NextValue()
            {
                return _counter.NextValue();
            }
        }

        /// <summary>
        /// Returns null when the host has no such category, counter or instance.
        /// </summary>
        public static IPerformanceCounterReader GetPerformanceCounterReader(string groupName, PerformanceCounterDefinition counterDefinition, string instanceName)
        {
            try
            {
                var counter = new PerformanceCounter(groupName, counterDefinition.Name, instanceName ?? string.Empty, true);
                counter.NextValue();
                return new SystemPerformanceCounterReader(counter);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is NotImplementedException || ex is PlatformNotSupportedException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
