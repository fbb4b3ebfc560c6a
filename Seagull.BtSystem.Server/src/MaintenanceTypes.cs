using System;

namespace Seagull.BtSystem.Server
{
    /// <summary>Bit numbers of the purge categories.</summary>
    public enum EMaintenanceCategoryBits
    {
        BtMessages = 0,
        BtLabelImages = 1,
        BtLabelData = 2,
        BtPrintJobs = 3,
        BtFormatBlobs = 4,
        BtFormats = 5,
        AppMessages = 6,
        PmPrinterEvents = 7,
        PmInventoryEvents = 8,
        ScSecurityEvents = 9,
        AllCategories = 10
    }

    public enum EMaintenanceCategories
    {
        DbPurgeAll = EMaintenanceCategoryBits.AllCategories
    }

    /// <summary>
    /// Maintenance schedules are kept in the database server's clock: this keeps the offset of
    /// that clock from this machine's and computes a plan's next run.
    /// </summary>
    public class RemoteMaintenanceCalc
    {
        private static readonly RemoteMaintenanceCalc s_instance = new RemoteMaintenanceCalc();
        private TimeSpan m_utcOffset = TimeSpan.Zero;
        private TimeSpan m_zoneOffset = TimeSpan.Zero;

        public static RemoteMaintenanceCalc Instance { get { return s_instance; } }

        /// <summary>Takes the database server's clock, read now.</summary>
        public void Update(DateTime serverTimeUtc, DateTime serverTime)
        {
            lock (this)
            {
                m_utcOffset = serverTimeUtc - DateTime.UtcNow;
                m_zoneOffset = serverTime - serverTimeUtc;
            }
        }

        public DateTime ToRemoteUTC(DateTime localUtc)
        {
            lock (this)
                return localUtc + m_utcOffset;
        }

        public DateTime ToLocalUTC(DateTime remoteUtc)
        {
            lock (this)
                return remoteUtc - m_utcOffset;
        }

        /// <summary>
        /// The next run: the scheduled time of day (server local time) on the next day, or on the
        /// plan's weekday for a weekly plan, after now; kept as server UTC in NextRunTime.
        /// </summary>
        public void CalcNextRunTime(DbMaintenanceInfo info)
        {
            DateTime nowLocal;
            TimeSpan zone;
            lock (this)
            {
                zone = m_zoneOffset;
                nowLocal = DateTime.UtcNow + m_utcOffset + zone;
            }
            TimeSpan timeOfDay = DbMaintenanceInfo.IsUninitialized(info.ScheduledTime) ? TimeSpan.Zero : info.ScheduledTime.TimeOfDay;
            DateTime next = nowLocal.Date + timeOfDay;
            if (info.Recurrence == EMaintenancePeriods.EMaintenancePeriodWeeks)
            {
                next = next.AddDays(((int)info.Weekday - (int)next.DayOfWeek + 7) % 7);
                if (next <= nowLocal)
                    next = next.AddDays(7);
            }
            else if (info.Recurrence == EMaintenancePeriods.EMaintenancePeriodMonths)
            {
                if (next <= nowLocal)
                    next = next.AddMonths(1);
            }
            else if (next <= nowLocal)
            {
                next = next.AddDays(1);
            }
            info.NextRunTime = next - zone;
        }
    }

    /// <summary>Codes the purge notifier sends to its pipe clients.</summary>
    public static class SDSClientNotifyTask
    {
        public const int ShutDown = 1;
        public const int Restart = 2;
    }
}
