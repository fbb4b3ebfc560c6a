using System;

namespace Seagull.Integrations
{
    /// <summary>
    /// Provides various counters and statistics related to execution time of Integration. 
    /// </summary>
    public class ActionRunStatistics
    {
        /// <summary>
        /// Local time, assigned when all preconditions (wait for activation event, wait
        /// until start date) are met.
        /// </summary>
        public DateTime? StartDateTime { get; set; }

        /// <summary>
        /// UTC time, assigned when all preconditions (wait for activation event, wait
        /// until start date) are met.
        /// </summary>
        public DateTime? StartDateTimeUtc { get; set; }

        /// <summary>
        /// Local time, assigned when the Integration execution is finished.
        /// </summary>
        public DateTime? StopDateTime { get; set; }

        /// <summary>
        /// UTC time, assigned when the Integration execution is finished.
        /// </summary>
        public DateTime? StopDateTimeUtc { get; set; }

        /// <summary>
        /// Local time, assigned as early as possible.
        /// </summary>
        public DateTime InitializedStartDateTime { get; set; }

        /// <summary>
        /// UTC time, assigned as early as possible.
        /// </summary>
        public DateTime InitializedStartDateTimeUtc { get; set; }

        /// <summary>
        /// Net execution time in milliseconds. 
        /// </summary>
        public Int64 RunTimeMilliseconds { get; set; }

        /// <summary>
        /// Time in milliseconds between entering the running state and the actual
        /// start of the Integration execution. This value represents time spent on
        /// checking for preconditions.
        /// </summary>
        public Int64 WaitToRunMilliseconds { get; set; }
    }
}
