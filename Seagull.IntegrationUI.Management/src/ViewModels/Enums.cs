namespace Seagull.IntegrationUI.Management.ViewModels
{
    /// <summary>
    /// The dashboard's pages.
    /// </summary>
    public enum PageIdentifiers
    {
        NoService,
        NoServerConnection,
        IntegrationServers,
        NoIntegrations,
        LoadIntegrations,
        Integrations
    }

    /// <summary>
    /// The program that hosts the dashboard.
    /// </summary>
    public enum AppSource
    {
        AdminConsole,
        IntegrationBuilder
    }

    /// <summary>
    /// The page of the deployment schedule options.
    /// </summary>
    public enum ScheduleMethodPage
    {
        Immediately,
        OnSpecifiedDate,
        OnSpecifiedDayOfWeek,
        OnSpecifiedDayOfMonth,
        OnSpecifiedWeekDayOfMonth
    }

    /// <summary>
    /// Days of a month, as a deployment schedule picks them (the value is the day).
    /// </summary>
    public enum MonthDays
    {
        Day01 = 1, Day02, Day03, Day04, Day05, Day06, Day07, Day08, Day09, Day10,
        Day11, Day12, Day13, Day14, Day15, Day16, Day17, Day18, Day19, Day20,
        Day21, Day22, Day23, Day24, Day25, Day26, Day27, Day28, Day29, Day30, Day31
    }

    /// <summary>
    /// How the deployment plan dialog was opened.
    /// </summary>
    public enum DeploymentPlanType
    {
        New,
        Edit,
        Duplicate
    }
}
