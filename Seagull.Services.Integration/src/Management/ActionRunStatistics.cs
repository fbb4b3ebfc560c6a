/*
 * Records timing for one action run: start, stop and last executed event times, each in local and
 * UTC form, plus run and wait durations. It provides value equality, and a field-by-field copy
 * used when action status points are compared and cloned.
 */
using System;

namespace Seagull.Services.Integration.Management
{
    public class ActionRunStatistics : IEquatable<ActionRunStatistics>
    {
        public DateTime? StartDateTime { get; set; }
        public DateTime? StartDateTimeUtc { get; set; }
        public DateTime? StopDateTime { get; set; }
        public DateTime? StopDateTimeUtc { get; set; }
        public DateTime? LastExecutedEventDateTime { get; set; }
        public DateTime? LastExecutedEventDateTimeUtc { get; set; }
        public long RunTimeMilliseconds { get; set; }
        public long WaitToRunMilliseconds { get; set; }

        /// <summary>
        /// Compares all eight values; nullable dates are equal when both are null or both hold the
        /// same value, so null against a set date counts as different.
        /// </summary>
        public bool Equals(ActionRunStatistics other)
        {
            if (other == null) return false;

            if (RunTimeMilliseconds != other.RunTimeMilliseconds) return false;
            if (WaitToRunMilliseconds != other.WaitToRunMilliseconds) return false;

            if (!StartDateTime.Equals(other.StartDateTime)) return false;
            if (!StartDateTimeUtc.Equals(other.StartDateTimeUtc)) return false;
            if (!StopDateTime.Equals(other.StopDateTime)) return false;
            if (!StopDateTimeUtc.Equals(other.StopDateTimeUtc)) return false;
            if (!LastExecutedEventDateTime.Equals(other.LastExecutedEventDateTime)) return false;
            if (!LastExecutedEventDateTimeUtc.Equals(other.LastExecutedEventDateTimeUtc)) return false;

            return true;
        }

        /// <summary>
        /// Overwrites every field of to with the value from from; all of them are value types, so
        /// afterwards to shares nothing with from. Both arguments must be non-null.
        /// </summary>
        public static void Copy(ActionRunStatistics from, ActionRunStatistics to)
        {
            if (from == null) throw new ArgumentNullException(nameof(from));
            if (to == null) throw new ArgumentNullException(nameof(to));

            to.RunTimeMilliseconds = from.RunTimeMilliseconds;
            to.WaitToRunMilliseconds = from.WaitToRunMilliseconds;
            to.StartDateTime = from.StartDateTime;
            to.StartDateTimeUtc = from.StartDateTimeUtc;
            to.StopDateTime = from.StopDateTime;
            to.StopDateTimeUtc = from.StopDateTimeUtc;
            to.LastExecutedEventDateTime = from.LastExecutedEventDateTime;
            to.LastExecutedEventDateTimeUtc = from.LastExecutedEventDateTimeUtc;
        }
    }
}
