/*
 * Snapshot of one action's state: its identity, status, counters, last error and run statistics,
 * with a deep Clone and an equality check.
 */
using System;

namespace Seagull.Services.Integration.Management
{
    public class ActionStatusPoint : IEquatable<ActionStatusPoint>
    {
        /// <summary>
        /// RunStatistics starts non-null here, which Clone and Equals both rely on.
        /// </summary>
        public ActionStatusPoint()
        {
            RunStatistics = new ActionRunStatistics();
        }

        public bool Valid { get; set; }
        public string Name { get; set; }
        public Guid GUID { get; set; }
        public ActionStatus Status { get; set; }
        public int ErrorCountSinceStart { get; set; }
        public ActionRunStatistics RunStatistics { get; set; }
        public string LastErrorMessage { get; set; }
        public int EventCountSinceStart { get; set; }

        /// <summary>
        /// The clone's own RunStatistics object is filled by Copy rather than shared, so changing
        /// the clone's statistics leaves this point untouched.
        /// </summary>
        public ActionStatusPoint Clone()
        {
            var clone = new ActionStatusPoint
            {
                Name = Name,
                GUID = GUID,
                Status = Status,
                ErrorCountSinceStart = ErrorCountSinceStart,
                LastErrorMessage = LastErrorMessage,
                EventCountSinceStart = EventCountSinceStart
            };

            ActionRunStatistics.Copy(RunStatistics, clone.RunStatistics);
            return clone;
        }

        /// <summary>
        /// Compares status, error and event counts, last error text (ordinal string equality) and
        /// run statistics; Name, GUID and Valid are not compared.
        /// </summary>
        public bool Equals(ActionStatusPoint other)
        {
            if (other == null) return false;
            if (Status != other.Status) return false;
            if (ErrorCountSinceStart != other.ErrorCountSinceStart) return false;
            if (LastErrorMessage != other.LastErrorMessage) return false;
            if (!RunStatistics.Equals(other.RunStatistics)) return false;
            if (EventCountSinceStart != other.EventCountSinceStart) return false;
            return true;
        }
    }
}
