/*
 * Bit flags for the seven weekdays, which can be combined with | so that one value holds several
 * days.
 */
namespace Seagull.Services.Deployment
{
    [System.Flags]
    public enum DaysOfTheWeek
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
        All = 255
    }
}
