/*
 * Schedule kinds numbered 0 to 4. Their values differ from the same-named DeploymentScheduleMethod
 * aliases; Daily is 0 here but 2 there.
 */
namespace Seagull.Services.Deployment
{
    public enum ScheduleMethod
    {
        Daily,
        Monthly,
        MonthlyDayOfWeek,
        OneTime,
        Weekly
    }
}
