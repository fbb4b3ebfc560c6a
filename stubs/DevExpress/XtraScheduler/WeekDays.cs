// Stand-in for DevExpress.XtraScheduler.WeekDays (DevExpress scheduler library, not served): the days 001's
// deployment schedule names, as bit flags sharing their values with Seagull.Services.Deployment.DaysOfTheWeek.
using System;

namespace DevExpress.XtraScheduler
{
    [Flags]
    public enum WeekDays
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }
}
