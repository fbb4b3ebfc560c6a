/*
 * Bit flags for the twelve months. AllMonths is 4095, the sum of all twelve bits.
 */
namespace Seagull.Services.Deployment
{
    [System.Flags]
    public enum Months
    {
        January = 1,
        February = 2,
        March = 4,
        April = 8,
        May = 16,
        June = 32,
        July = 64,
        August = 128,
        September = 256,
        October = 512,
        November = 1024,
        December = 2048,
        AllMonths = 4095,
    }
}
