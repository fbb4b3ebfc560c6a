using System.Xml.Serialization;

namespace Seagull.Services.PrintScheduler.Server.Data
{
    #region PrintEngineSetting.RestartEngineMethod enumeration
    /// <summary>Specifies when to restart the BarTender Automation engines.</summary>
    [System.Serializable]
    public enum RestartEngineMethod 
    {
        /// <summary>
        /// Restarts BarTender after a failure, scheduled time or after every print job.
        /// </summary>
        [XmlEnum("EveryCommand")]
        EveryCommand,

        /// <summary>
        /// Restarts BarTender every 1 hour.
        /// </summary>
        [XmlEnum("EveryHour")] 
        EveryHour,

        /// <summary>
        /// Restarts BarTender every 30 minutes.
        /// </summary>
        [XmlEnum("EveryMinute")]
        EveryMinute,

        /// <summary>
        /// Restarts BarTender every Sunday at midnight.
        /// </summary>
        [XmlEnum("EveryWeek")]
        EveryWeek,

        /// <summary>Restart BarTender only after specific failure conditions.</summary>
        [XmlEnum("OnlyOnFailure")]
        OnlyOnFailure,
    }
    #endregion PrintEngineSetting.RestartEngineMethod enumeration
}
