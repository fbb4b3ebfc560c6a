namespace Seagull.Framework.Logging
{
    /// <summary>
    /// Levels written by Log. The values follow NLog's ordinals, so a higher value is more severe.
    /// </summary>
    public enum LogLevel
    {
        Trace = 0,
        Info = 2,
        Information = Info,
        Warning = 3,
        Error = 4
    }
}
