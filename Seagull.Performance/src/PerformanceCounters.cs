namespace Seagull.Performance
{
    /// <summary>
    /// Where a counter is read: a system performance counter, or a counter that the services
    /// publish in memory (their counter data sets).
    /// </summary>
    public enum CounterCategory
    {
        System,
        SharedMemory
    }

    /// <summary>
    /// Reads the current value of one counter.
    /// </summary>
    public interface IPerformanceCounterReader
    {
        float NextValue();
    }

    /// <summary>
    /// Names one counter of a counter group.
    /// </summary>
    public class PerformanceCounterDefinition
    {
        public PerformanceCounterDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
