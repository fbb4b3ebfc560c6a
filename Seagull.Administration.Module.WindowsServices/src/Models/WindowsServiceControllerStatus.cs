/*
 * Names the states a controlled Windows service can report.
 */
namespace Seagull.Administration.Module.WindowsServices.Models
{
    public enum WindowsServiceControllerStatus
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 names no member.
        /// </summary>
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
        NotInstalled = 8,
        Unknown = 9
    }
}
