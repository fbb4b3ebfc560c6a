/*
 * Ways a deployment can be scheduled, numbered 0 to 5. The later members are aliases that share
 * those values; for example, Daily and Weekly both equal OnSpecifiedDayOfWeek, so Enum.ToString
 * may return either name.
 */
namespace Seagull.Services.Deployment
{
    public enum DeploymentScheduleMethod
    {
        Immediately,
        OnSpecifiedDate,
        OnSpecifiedDayOfWeek,
        OnSpecifiedDayOfMonth,
        OnSpecifiedWeekDayOfMonth,
        WhenPublishedInLibrarian,
        // Names 001's screens use for the same methods.
        Manual = Immediately,
        Once = OnSpecifiedDate, OnceOnly = OnSpecifiedDate, OneTime = OnSpecifiedDate,
        Daily = OnSpecifiedDayOfWeek, Weekly = OnSpecifiedDayOfWeek,
        Monthly = OnSpecifiedDayOfMonth,
        MonthlyDay = OnSpecifiedWeekDayOfMonth, MonthlyDayOfWeek = OnSpecifiedWeekDayOfMonth
    }
}
