namespace Seagull.Services.Deployment
{
    /// <summary>
    /// Values are positional, so reordering them changes serialized and stored values.
    /// </summary>
    public enum DeploymentScheduleMethod
    {
        Immediately,
        OnSpecifiedDate,
        OnSpecifiedDayOfWeek,
        OnSpecifiedDayOfMonth,
        OnSpecifiedWeekDayOfMonth,
        WhenPublishedInLibrarian
    }
}
