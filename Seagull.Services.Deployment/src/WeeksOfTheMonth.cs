/*
 * Bit values for weeks of a month. All (63) covers the six numbered weeks but not Last (64).
 */
namespace Seagull.Services.Deployment
{
    public enum WeeksOfTheMonth
    {
        First = 1,
        Second = 2,
        Third = 4,
        Fourth = 8,
        Fifth = 16,
        Sixth = 32,
        All = 63,
        Last = 64
    }
}
